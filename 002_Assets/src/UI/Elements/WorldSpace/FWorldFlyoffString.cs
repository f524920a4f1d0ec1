/*
 * Builds a floating label, with an optional icon, anchored to a world point and moved to that
 * point's screen projection on each Update. Create attaches two action sequences to the visual
 * layer. The first pops the scale to 1.2 times fontScalar, settles at 1.0 times, then slides to
 * endPosition. The second waits, then fades out and shrinks. Whichever sequence reaches its end
 * sets Complete. Create must run before Update, because MainNode is only assigned there.
 */
using UnityEngine;

/// <summary>
/// A worldspace icon flyoff thing.
/// </summary>
public class FWorldFlyoffString
{
    public FNode MainNode { get; set; }

    public Vector3 WorldAnchorPosition { get; set; }
    public bool Complete { get; set; }

    public FWorldFlyoffString()
    {
    }

    public void Create(Vector3 worldAnchorPosition,
                       string font, float fontSize, float fontScalar, string text, Color color,
                       Vector2 startPosition, Vector2 endPosition,
                       string icon, Color iconColor)
    {
        WorldAnchorPosition = worldAnchorPosition;
        Complete = false;

        MainNode = new FNode("WorldFlyoffString");

        FNode visualLayer = new FNode();
        visualLayer.AddSimpleConstraint(48f, 48f);

        if (FUtil.Valid(icon) == true)
        {
            FSprite iconNode = new FSprite(icon);
            if (iconNode != null)
            {
                iconNode.Color = iconColor;
                iconNode.AddSimpleConstraint(48f,48f);
                visualLayer.AddChild(iconNode);
            }
        }

        FLabel labelNode = new FLabel(font, text, fontSize);
        if (labelNode != null)
        {
            labelNode.Color = color;
            labelNode.AddSimpleConstraint(96f, 96f);
            visualLayer.AddChild(labelNode);
        }

        visualLayer.Position = startPosition;
        MainNode.AddChild(visualLayer);

        // set the scale to zero before doing anything
        visualLayer.Scale = 0.0f;

        // set up the position tween and scale up and down
        FNodeActionSequence seq = new FNodeActionSequence(new FNodeAction[]
        {
            new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.2f * fontScalar, GoEaseType.QuadInOut),
            new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f * fontScalar, GoEaseType.QuadInOut),
            new FNodeActionTweenPropertyToVector2(1.0f, "Position", endPosition, GoEaseType.BackInOut),
            new FNodeActionCallMethod(delegate(){ Complete = true; }, true)
        });
        // This sequence lasts 0.1 + 0.1 + 1.0 = 1.2 s before its callback.
        visualLayer.AddAction(seq);

        // then fade out and scale down in tandem
        // then set ourself to complete
        seq = new FNodeActionSequence(new FNodeAction[]
        {
            new FNodeActionDelay(0.8f),
            new FNodeActionSpawn(new FNodeAction[]
            {
                new FNodeActionTweenPropertyToFloat(0.4f, "Alpha", 0.0f, GoEaseType.QuadInOut),
                new FNodeActionTweenPropertyToFloat(0.4f, "Scale", 0.7f * fontScalar, GoEaseType.QuadInOut)
            }),
            new FNodeActionCallMethod(delegate(){ Complete = true; }, true )
        });
        // The delay plus the parallel tweens also add up to 0.8 + 0.4 = 1.2 s.
        visualLayer.AddAction(seq);
    }

    public void Update()
    {
        UpdateMainNodePosition();
    }

    protected void UpdateMainNodePosition()
    {
        if (FApp.World == null)
        {
            return;
        }

        // The root node is moved, so the layer's tweened Position stays relative to the anchor's
        // screen point.
        Vector3 pos = FApp.World.GetScreenPosition(WorldAnchorPosition);
        MainNode.Position = pos;
    }

}
