/*
 * Draws terrain positions onto a fixed-size node. Init reads the terrain's size and minimap
 * texture, and it must run before AddIcon or SpawnAttackNotification do anything. Icons are plain
 * sprites handed back to the caller, who moves, recolors and removes them through the Update and
 * Remove methods. Notifications stay in mNotifications until their fade action removes them.
 */
using System.Collections.Generic;
using UnityEngine;

// The battle minimap: the terrain's minimap image with an icon per squad in its player's color, and short-lived
// notifications where the control player is attacked off screen. Terrain x/z map to the node's x/y, centered.
public class FMinimap : FNode
{
    /// <summary>
    /// These are static and writable, so they can be tuned at runtime; changes apply to
    /// notifications spawned afterwards.
    /// </summary>
    public static string cAttackNotificationIcon = "MinimapAttack.png";
    public static float cAttackNotificationDuration = 2.0f;
    public static float cAttackNotificationSpacing = 12.0f;
    public static float cAttackNotificationSize = 24.0f;
    public static float cDefaultIconSize = 8.0f;

    protected Vector2 mSize;
    protected float mWorldSizeX = 0;
    protected float mWorldSizeZ = 0;
    protected bool mInited = false;
    protected FSprite mBackground;
    protected FNode mIconLayer;
    protected FNode mNotificationLayer;
    protected List<FMinimapNotification> mNotifications = new List<FMinimapNotification>();

    public FMinimap(Vector2 size) : base("Minimap")
    {
        mSize = size;
    }

    public bool Inited
    {
        get { return mInited; }
    }

    public void Init(FTerrain terrain)
    {
        if (terrain == null)
            return;

        // World extent in world units: tile count times tile size on x and z.
        mWorldSizeX = terrain.SizeX * FTerrain.cTerrainTileSize.x;
        mWorldSizeZ = terrain.SizeZ * FTerrain.cTerrainTileSize.z;

        // The three layers are made only on the first Init; later calls swap the background
        // texture and keep the existing icons and notifications.
        if (mBackground == null)
        {
            mBackground = new FSprite(terrain.MinimapTexName);
            AddChild(mBackground);
            mIconLayer = new FNode("MinimapIcons");
            AddChild(mIconLayer);
            mNotificationLayer = new FNode("MinimapNotifications");
            AddChild(mNotificationLayer);
        }
        else
        {
            mBackground.SetSprite(terrain.MinimapTexName);
        }
        mBackground.Width = mSize.x;
        mBackground.Height = mSize.y;

        mInited = true;
    }

    protected Vector2 WorldToMinimap(Vector3 worldPos)
    {
        // Before Init the sizes are zero, so every position maps to the center.
        if (mWorldSizeX < FUtil.Epsilon || mWorldSizeZ < FUtil.Epsilon)
            return Vector2.zero;

        // Positions are clamped to the terrain, then shifted so the center is 0. With a 100 by 100
        // terrain and a 200 by 200 minimap, world (75, y, 25) gives (0.25 * 200, -0.25 * 200) =
        // (50, -50); positions off the terrain stick to the edge.
        float x = Mathf.Clamp01(worldPos.x / mWorldSizeX) - 0.5f;
        float y = Mathf.Clamp01(worldPos.z / mWorldSizeZ) - 0.5f;
        return new Vector2(x * mSize.x, y * mSize.y);
    }

    public FNode AddIcon(string iconName, float size, Color color, Vector3 worldPos)
    {
        if (!mInited)
            return null;

        // A size of zero or less picks cDefaultIconSize.
        if (size < FUtil.Epsilon)
            size = cDefaultIconSize;

        FSprite icon = new FSprite(iconName);
        icon.Width = size;
        icon.Height = size;
        icon.Color = color;
        icon.Position = WorldToMinimap(worldPos);
        mIconLayer.AddChild(icon);
        return icon;
    }

    public void RemoveIcon(FNode icon)
    {
        if (icon != null)
            icon.RemoveFromContainer();
    }

    public void UpdateIconPos(FNode icon, Vector3 worldPos)
    {
        if (icon != null)
            icon.Position = WorldToMinimap(worldPos);
    }

    public void UpdateIconColor(FNode icon, Color color)
    {
        if (icon != null)
            icon.Color = color;
    }

    public void SpawnAttackNotification(Vector3 worldPos)
    {
        if (!mInited)
            return;

        Vector2 pos = WorldToMinimap(worldPos);
        for (int i = 0; i < mNotifications.Count; i++)
        {
            // A new notification within cAttackNotificationSpacing minimap units of a live one is
            // dropped, so repeated hits at one spot show a single marker.
            if ((mNotifications[i].Node.Position - pos).magnitude < cAttackNotificationSpacing)
                return;
        }

        FMinimapNotification notification = new FMinimapNotification();
        notification.Name = cAttackNotificationIcon;
        FSprite sprite = new FSprite(cAttackNotificationIcon);
        sprite.Width = cAttackNotificationSize;
        sprite.Height = cAttackNotificationSize;
        sprite.Position = pos;
        notification.Node = sprite;
        mNotificationLayer.AddChild(sprite);
        mNotifications.Add(notification);

        // Fades to alpha 0 over cAttackNotificationDuration seconds, then removes itself from both
        // the list and the layer.
        sprite.AddAction(new FNodeActionSequence(
            new FNodeActionTweenPropertyToFloat(cAttackNotificationDuration, "Alpha", 0.0f),
            new FNodeActionCallMethod(() => RemoveNotification(notification))));
    }

    protected void RemoveNotification(FMinimapNotification notification)
    {
        mNotifications.Remove(notification);
        notification.Node.RemoveFromContainer();
    }
}
