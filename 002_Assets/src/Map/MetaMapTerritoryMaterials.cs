/*
 * A Unity component that only exposes two assignable material slots, one corrupted and one
 * cleansed.
 */
namespace ValviLix.Maps
{
    using UnityEngine;

    namespace Pooling
    {
        public class MetaMapTerritoryMaterials : MonoBehaviour
        {
            public Material corruptedMaterial;
            public Material cleansedMaterial;
        }
    }
}
