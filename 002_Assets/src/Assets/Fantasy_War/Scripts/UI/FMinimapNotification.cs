using UnityEngine;

/// Minimap notification combo.
public class FMinimapNotification {
    /// The sprite to show on the minimap.
    public FNode Node;
    /// The name of the sprite to show on the minimap.
    public string Name;
}
