/*
 * Caches the Unity layer index for each member of the Layers enum. For each of the 32 Unity
 * layers, it also caches a bitmask of the layers it collides with under the physics settings. Init
 * must run before any getter, since every getter reads arrays that Init allocates.
 */
using System;
using UnityEngine;

public class FPhysicsLayers
{
    public FPhysicsLayers()
    {

    }

    public static int DefaultIndex
    {
        get { return mLayerIndices[(int)Layers.Default]; }
    }
    public static int TransparentFXIndex
    {
        get { return mLayerIndices[(int)Layers.TransparentFX]; }
    }
    public static int IgnoreRaycastIndex
    {
        get { return mLayerIndices[(int)Layers.IgnoreRaycast]; }
    }
    public static int WaterIndex
    {
        get { return mLayerIndices[(int)Layers.Water]; }
    }
    public static int UIIndex
    {
        get { return mLayerIndices[(int)Layers.UI]; }
    }
    public static int GroundIndex
    {
        get { return mLayerIndices[(int)Layers.Ground]; }
    }
    public static int HeroIndex
    {
        get { return mLayerIndices[(int)Layers.Hero]; }
    }

    public static int GetLayerIndex(Layers layer)
    {
        return mLayerIndices[(int)layer];
    }

    /// <summary>
    /// A single bit at the layer's index; a layer at index 8 gives 256.
    /// </summary>
    public static int GetLayerMask(Layers layer)
    {
        return (1 << GetLayerIndex(layer));
    }

    public static int GetLayerCollisionMask(Layers layer)
    {
        return GetLayerCollisionMaskByIndex(GetLayerIndex(layer));
    }

    public static int GetLayerCollisionMaskByIndex(int index)
    {
        return mLayerCollisionMasks[index];
    }

    public static void Init()
    {
        // Entry i holds the Unity layer for the i-th name from Enum.GetNames. Lookups by
        // (int)layer line up only when the member values run 0, 1, 2 in order. A name with no
        // matching Unity layer stores -1.
        string[] layerNames = Enum.GetNames(typeof(Layers));

        int numLayers = layerNames.Length;
        mLayerIndices = new int[numLayers];

        for (int index = 0; index < numLayers; index++)
        {
            mLayerIndices[index] = LayerMask.NameToLayer(layerNames[index]);
        }




        mLayerCollisionMasks = new int[cLayerMax];

        // Bit j of entry i is set when layers i and j are not set to ignore collisions with each
        // other.
        for (int index = 0; index < cLayerMax; index++)
        {
            int mask = 0;

            for (int index2 = 0; index2< cLayerMax; index2++)
            {
                if (Physics.GetIgnoreLayerCollision(index, index2) == false)
                {
                    mask |= (1 << (index2 & 0x1F));
                }
                
            }

            mLayerCollisionMasks[index] = mask;
        }
    }

    protected const int cLayerMax = 32;
    protected static int[] mLayerIndices;
    protected static int[] mLayerCollisionMasks;
}
