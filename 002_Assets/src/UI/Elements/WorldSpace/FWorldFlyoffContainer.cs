using UnityEngine;

/// <summary>
/// A worldspace icon flyoff thing that holds many children.
/// </summary>
/// <remarks>
/// It is common for this to hold one FWorldFlyoffString per element (e.g. one string for a squad, one for each resource) with a FFramesAction
/// attached to make the string move on to the next icon
/// </remarks>
public class FWorldFlyoffContainer
{
    // the add layer
    public FNode MainNode { get; set; }

    // the content layer, have different effects on this layer
    public FNode ContentNode { get; set; }

    public Vector3 WorldAnchorPosition { get; set; }
    public bool Complete { get; set; }

    public FWorldFlyoffContainer()
    {
    }

    /// <summary>
    /// Each call builds a new MainNode, and the content goes under it. Update must not run before
    /// Create, since MainNode is null until then.
    /// </summary>
    public void Create(Vector3 worldAnchorPosition, FNode content)
    {
        WorldAnchorPosition = worldAnchorPosition;
        Complete = false;

        MainNode = new FNode("WorldFlyoffContainer");
        MainNode.Position = Vector3.zero;
        MainNode.AddChild(content);
    }

    public void Update()
    {
        UpdateMainNodePosition();
    }

    /// <summary>
    /// The node is re-projected every update so it follows its world point as the camera moves.
    /// This is skipped while there is no world.
    /// </summary>
    protected void UpdateMainNodePosition()
    {
        if (FApp.World == null)
        {
            return;
        }

        Vector3 pos = FApp.World.GetScreenPosition(WorldAnchorPosition);
        MainNode.Position = pos;
    }

}
