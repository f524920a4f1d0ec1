/*
 * Shows a full-screen comic image for a campaign level and starts that level when closed.
 * SetCampaignLevel picks the image and the level, and it needs Initialize to have created the
 * sprite first. Adding the page to the stage fades it in. The close button fades it out and starts
 * the level, while the Android back button only fades it out.
 */
using UnityEngine;
using System.Text;


public class FPageComic : FUIPage
{
	protected FNode mDialog;
	protected FSprite mBackground;
	protected FSprite mComicSprite;
	protected FUIButton mCloseButton;
	protected FCampaignLevel mLevelToStart;

	public FPageComic() : base("Comic") 
	{
	}

	public override void Initialize()
	{
		base.Initialize();
	
		if(mDialog == null)
		{
			mDialog = new FNode("ComicDialog");
		}
		
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		AddChild(mDialog);
		
		if(mBackground == null) {
			mBackground = new FSprite("WhiteSquare.png");
			mBackground.Color = Color.black;
		}
		
		mBackground.AddConstraint( Sides.Left, null, Sides.Left, 0, ScaleControls.Internal);
		mBackground.AddConstraint( Sides.Right, null, Sides.Right, 0, ScaleControls.Internal);
		mBackground.AddConstraint( Sides.Top, null, Sides.Top, 0, ScaleControls.Internal);
		mBackground.AddConstraint( Sides.Bottom, null, Sides.Bottom, 0, ScaleControls.Internal);
		
		mDialog.AddChild(mBackground);
		
		if(mComicSprite == null) {
			mComicSprite = new FSprite("WhiteSquare.png");
		}
		// The comic is a fixed 1024x768 box centred on a black full-screen background.
		mComicSprite.AddSimpleConstraintX(1024, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mComicSprite.AddSimpleConstraintY(768, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		mDialog.AddChild(mComicSprite);
		
		if(mCloseButton == null) {
			mCloseButton = new FUIButton(Name + "CloseButton");
			mCloseButton.SetColliderSizeScale(1.2f, 2f);
			mCloseButton.SetBackground("VectorBox01.png");
			mCloseButton.SetText(FLoc.GetString("ComicPage.CloseButton"), FHUD.DefaultFontStyle, 36, 14);
			mCloseButton.SetForegroundColor(Color.white);
			mCloseButton.HandleRelease -= HandleCloseButton;
			mCloseButton.HandleRelease += HandleCloseButton;
		}
		mCloseButton.AddSimpleConstraintX(180, null, Sides.Right, Sides.Right, -20, ScaleControls.Internal);
		mCloseButton.AddSimpleConstraintY(90, null, Sides.Bottom, Sides.Bottom, 20, ScaleControls.Internal);
		mDialog.AddChild(mCloseButton);
		
		TransitionStyle = TransitionStyles.Fade;

		HandleResize();
	}
	
	public void SetCampaignLevel(FCampaignLevel level)
	{
		mLevelToStart = level;
		
		// A null level is stored but leaves the previous image in place, and StartLevel then does
		// nothing.
		if(mLevelToStart == null) {
			return;
		}
		mComicSprite.SetSprite(mLevelToStart.ComicFile);
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}
	
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
		
		StartLevel();
	}
	
	/// <summary>
	/// Back closes the comic without starting the level and reports the button as handled.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
	
	protected void StartLevel()
	{
		if(mLevelToStart == null) {
			return;
		}

		// Map updates are paused during the start attempt and restored only if it fails. On
		// success, a level with no pre-game screen gets the game page pushed under the map, and
		// the map page transitions out in either case.
		FApp.HUD.PageMetaMap.AllowUpdates = false;
		bool successful = FApp.StartLevel(mLevelToStart, FWorld.MapSubtype.None, null);

		if(successful) {
			
			if(mLevelToStart.ShowPreGame == false) {
				FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageMetaMap);
			}
			FApp.HUD.PageMetaMap.TransitionOut();
		}
		else {
			FApp.HUD.PageMetaMap.AllowUpdates = true;
		}
	}
}
