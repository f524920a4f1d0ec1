/*
 * Builds a small panel in the bottom-left corner that shows one selected hero. It holds a
 * full-size collider and background, plus a hero node containing a backdrop, a portrait, a
 * hitpoint bar and a name label. Initialize must run first: it creates any missing children,
 * attaches them, then calls Layout, which places every part using the fixed constants below.
 * SetHero only writes into parts that already exist, so a hero set before Initialize is stored but
 * not displayed.
 */
using System;
using UnityEngine;

public class FUIBGEditSelectionPanel : FNode
{
  public static Vector2 cEdgeMargin = new Vector2(2f, 2f);
  public static Vector2 cInteriorSpacing = new Vector2(6f, 6f);
  /// <summary>
  /// Panel and hero-node sizes fit together exactly: the 108-wide hero node sits 6 in from the
  /// left, so 6 + 108 = 114 reaches the panel's right edge, and its 136 height centred in 142
  /// leaves 3 above and below.
  /// </summary>
  public static Vector2 cSize = new Vector2(114f, 142f);
  public static Vector2 cBackgroundSize = new Vector2(114f, 142f);
  public static Vector2 cHeroNodeSize = new Vector2(108f, 136f);
  public static Vector2 cHeroBackgroundSize = new Vector2(108f, 136f);
  public static Vector2 cHeroBackgroundOffset = new Vector2(0f, 0f);
  public static Vector2 cHeroIconSize = new Vector2(96f, 96f);
  /// <summary>
  /// Measured from the hero node's top-left corner, 6 right and 6 down, so the 96-square icon spans
  /// x 6..102 of the 108-wide node.
  /// </summary>
  public static Vector2 cHeroIconOffset = new Vector2(6f, -6f);
  public static Vector2 cHeroHitpointBarSize = new Vector2(96f, 8f);
  /// <summary>
  /// Fill layers are 4 narrower and 4 shorter than the 96x8 bar they sit in.
  /// </summary>
  public static Vector2 cHeroHitpointBarForegroundSize = new Vector2(92f, 4f);
  public static Vector2 cHeroHitpointBarOffset = new Vector2(0f, 0f);
  public static Vector2 cHeroNameSize = new Vector2(110f, 24f);
  public static Vector2 cHeroNameOffset = new Vector2(0f, 8f);
  /// <summary>
  /// Set at the start of Initialize; Layout returns false while it is unset.
  /// </summary>
  protected bool mInitialized;
  protected FUICollider mBackgroundCollider;
  protected FSlicedSprite mBackground;
  protected FNode mHeroNode;
  protected FSlicedSprite mHeroBackground;
  protected FSprite mHeroIcon;
  protected FUIProgressBar mHeroHitpointBar;
  protected FLabel mHeroName;
  protected FUIButton mDeselectButton;
  /// <summary>
  /// Compared by reference in SetHero to skip a refresh when the same squad is passed again.
  /// </summary>
  protected FSquad mHero;
  protected Vector2 mOffset;

  public FUICollider BackgroundCollider
  {
    get
    {
      return this.mBackgroundCollider;
    }
  }

  /// <summary>
  /// Passing the current hero returns immediately, so a changed health value on that squad is not
  /// shown by calling this again. Passing null only clears the field and leaves the previous
  /// portrait, name and bar on screen. The portrait is preferred, with the type's icon used when
  /// FUtil.Valid rejects the portrait. The name is blanked on phones, and the bar takes
  /// GetHeroHealth.
  /// </summary>
  public void SetHero(FSquad hero)
  {
    if (hero == this.mHero)
      return;
    this.mHero = hero;
    if (this.mHero == null)
      return;
    if (this.mHeroIcon != null)
    {
      if (FUtil.Valid(this.mHero.Type.Portrait))
        this.mHeroIcon.SetSprite(this.mHero.Type.Portrait);
      else
        this.mHeroIcon.SetSprite(this.mHero.Type.Icon);
    }
    if (this.mHeroName != null)
      this.mHeroName.Text = !FHUD.isPhone() ? this.mHero.Type.VisibleName : string.Empty;
    if (this.mHeroHitpointBar == null)
      return;
    this.mHeroHitpointBar.SetPercentage(this.mHero.GetHeroHealth(), true, true);
  }

  public FSquad Hero
  {
    get
    {
      return this.mHero;
    }
  }

  public FUIBGEditSelectionPanel()
    : base("UIBGEditSelectionPanel")
  {
  }

  /// <summary>
  /// Each child is created only while its field is null, so a second call reuses the existing nodes
  /// and just re-adds and re-lays them out. The flag is set before anything else, so the Layout
  /// call at the end is not rejected.
  /// </summary>
  public void Initialize()
  {
    this.mInitialized = true;
    if (this.mBackgroundCollider == null)
    {
      this.mBackgroundCollider = new FUICollider("BGEditSelectionPanelBackgroundCollider", false);
      this.mBackgroundCollider.ReleaseActivationDistance = 40f;
    }
    this.AddChild(this.mBackgroundCollider);
    if (this.mBackground == null)
      this.mBackground = new FSlicedSprite("BGTrans.png", -1f);
    this.AddChild(this.mBackground);
    if (this.mHeroNode == null)
      this.mHeroNode = new FNode("HeroNode");
    this.AddChild(this.mHeroNode);
    if (this.mHeroBackground == null)
      this.mHeroBackground = new FSlicedSprite("BGTrans.png", -1f);
    this.mHeroNode.AddChild(this.mHeroBackground);
    if (this.mHeroIcon == null)
      this.mHeroIcon = new FSprite("HeroNodeIcon", "SwordsmanWaterHeroPortrait.png");
    this.mHeroNode.AddChild(this.mHeroIcon);
    if (this.mHeroHitpointBar == null)
    {
      this.mHeroHitpointBar = new FUIProgressBar(string.Empty);
      this.mHeroHitpointBar.Name = "HeroNodeHitpointBar";
      // Black backdrop with white squares for the midground and foreground layers; the colour
      // points added next tint those layers by fill level.
      this.mHeroHitpointBar.SetData("BlackSquare.png", FUIBGEditSelectionPanel.cHeroHitpointBarSize, "WhiteSquare.png", FUIBGEditSelectionPanel.cHeroHitpointBarForegroundSize, "WhiteSquare.png", FUIBGEditSelectionPanel.cHeroHitpointBarForegroundSize, null);
      this.mHeroHitpointBar.AddMidgroundPoint(1f, Color.yellow);
      this.mHeroHitpointBar.AddForegroundPoint(0.3f, Color.red);
      this.mHeroHitpointBar.AddForegroundPoint(1f, Color.green);
      // Starts full until SetHero supplies real health.
      this.mHeroHitpointBar.SetPercentage(1f, true, false);
    }
    this.mHeroNode.AddChild(this.mHeroHitpointBar);
    if (this.mHeroName == null)
    {
      this.mHeroName = new FLabel(FHUD.DefaultCleanFontStyle, "Hero Name", 16f);
      this.mHeroName.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
    }
    this.mHeroNode.AddChild(this.mHeroName);
    this.Layout();
    this.HandleResize();
  }

  /// <summary>
  /// Anchors the panel 2 points in from its parent's left and bottom edges. It sizes the collider
  /// and background to the whole panel, then positions hero parts relative to the hero node or the
  /// icon, returning true.
  /// </summary>
  public bool Layout()
  {
    if (!this.mInitialized)
      return false;
    this.AddSimpleConstraintX(FUIBGEditSelectionPanel.cSize.x, null, FNode.Sides.Left, FNode.Sides.Left, FUIBGEditSelectionPanel.cEdgeMargin.x, FNode.ScaleControls.Self);
    this.AddSimpleConstraintY(FUIBGEditSelectionPanel.cSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, FUIBGEditSelectionPanel.cEdgeMargin.y, FNode.ScaleControls.Self);
    if (this.mBackgroundCollider != null)
      this.mBackgroundCollider.AddSimpleConstraint(FUIBGEditSelectionPanel.cSize);
    if (this.mBackground != null)
      this.mBackground.AddSimpleConstraint(FUIBGEditSelectionPanel.cBackgroundSize);
    if (this.mHeroNode != null)
    {
      this.mHeroNode.AddSimpleConstraintX(FUIBGEditSelectionPanel.cHeroNodeSize.x, null, FNode.Sides.Left, FNode.Sides.Left, FUIBGEditSelectionPanel.cInteriorSpacing.x, FNode.ScaleControls.Self);
      this.mHeroNode.AddSimpleConstraintY(FUIBGEditSelectionPanel.cHeroNodeSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    }
    if (this.mHeroBackground != null)
      this.mHeroBackground.AddSimpleConstraint(FUIBGEditSelectionPanel.cHeroBackgroundSize, FUIBGEditSelectionPanel.cHeroBackgroundOffset);
    if (this.mHeroIcon != null)
    {
      this.mHeroIcon.AddSimpleConstraintX(FUIBGEditSelectionPanel.cHeroIconSize.x, this.mHeroNode, FNode.Sides.Left, FNode.Sides.Left, FUIBGEditSelectionPanel.cHeroIconOffset.x, FNode.ScaleControls.Self);
      this.mHeroIcon.AddSimpleConstraintY(FUIBGEditSelectionPanel.cHeroIconSize.y, this.mHeroNode, FNode.Sides.Top, FNode.Sides.Top, FUIBGEditSelectionPanel.cHeroIconOffset.y, FNode.ScaleControls.Self);
    }
    if (this.mHeroHitpointBar != null)
    {
      // Centred on the icon horizontally and resting on the icon's bottom edge, so the bar
      // overlays the portrait's lower strip.
      this.mHeroHitpointBar.AddSimpleConstraintX(FUIBGEditSelectionPanel.cHeroHitpointBarSize.x, this.mHeroIcon, FNode.Sides.CenterX, FNode.Sides.CenterX, FUIBGEditSelectionPanel.cHeroHitpointBarOffset.x, FNode.ScaleControls.Self);
      this.mHeroHitpointBar.AddSimpleConstraintY(FUIBGEditSelectionPanel.cHeroHitpointBarSize.y, this.mHeroIcon, FNode.Sides.Bottom, FNode.Sides.Bottom, FUIBGEditSelectionPanel.cHeroHitpointBarOffset.y, FNode.ScaleControls.Self);
    }
    if (this.mHeroName != null)
    {
      this.mHeroName.AddSimpleConstraintX(FUIBGEditSelectionPanel.cHeroNameSize.x, this.mHeroIcon, FNode.Sides.Left, FNode.Sides.Left, FUIBGEditSelectionPanel.cHeroNameOffset.x, FNode.ScaleControls.Self);
      // Left-aligned with the icon but anchored vertically to the hero node's bottom, raised 8
      // points.
      this.mHeroName.AddSimpleConstraintY(FUIBGEditSelectionPanel.cHeroNameSize.y, this.mHeroNode, FNode.Sides.Bottom, FNode.Sides.Bottom, FUIBGEditSelectionPanel.cHeroNameOffset.y, FNode.ScaleControls.Self);
    }
    return true;
  }
}
