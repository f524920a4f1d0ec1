/*
 * Builds nodes on the main menu page, runs the game for a set number of frames through Player,
 * then checks layout, touch handling, scrolling and timed animation on the live nodes. AddToPage
 * puts each test's root node on the shared page, and every test removes its roots again in
 * finally, so later tests find the page as it was.
 */
using UnityEngine;
using Xunit;

// Futile, GoKit and the game's UI toolkit as the pages use them, on a page of the game.
public class UITests
{
	// on the main menu page, which spans the screen
	static FNode AddToPage(FNode node)
	{
		// Home comes first, so the page the node joins is the one on screen.
		Player.Home();
		FApp.HUD.PageMainMenu.AddChild(node);
		return node;
	}

	[Fact]
	public void ConstraintsPlaceNodesAndATapRunsTheButtonHandler()
	{
		FNode panel = AddToPage(new FNode("TestPanel"));
		panel.AddSimpleConstraintX(400f, null, FNode.Sides.Left, FNode.Sides.Left, 10f);
		panel.AddSimpleConstraintY(300f, null, FNode.Sides.Top, FNode.Sides.Top, -20f);
		FUIButton button = new FUIButton("TestButton");
		button.SetBackground("InnerButtonBlue.png");
		button.SetText("Go");
		button.AddSimpleConstraintX(100f, panel, FNode.Sides.Right, FNode.Sides.Right, 0f);
		button.AddSimpleConstraintY(50f, panel, FNode.Sides.Bottom, FNode.Sides.Bottom, 0f);
		panel.AddChild(button);
		int released = 0;
		button.HandleRelease += (b, touch) => released++;
		// The panel is already on the page, so its constraints with a null target resolve against
		// the page, as the asserted extents show.
		panel.HandleResize();
		try
		{
			Player.Run("frames 2");
			// on the 1024x768 points of the page: the panel spans x -502..-102, y 64..364; the button its bottom right corner
			Assert.Equal(new Rect(-502f, 64f, 400f, 300f), panel.Extents);
			// Relative to the panel's centre, x is 400/2 - 100/2 = 150 and y is -(300/2 - 50/2) =
			// -125.
			Assert.Equal(new Vector2(150f, -125f), button.Position);
			Player.Tap("TestButton", 2);
			Assert.Equal(1, released);
			// A tap at 100,100 lands off the button, so the count must stay at 1.
			Player.Run("tap 100 100");
			Assert.Equal(1, released);
		}
		finally
		{
			// The button goes with the panel, since it is the panel's child.
			panel.RemoveFromContainer();
		}
	}

	[Fact]
	public void DraggingAScrollListScrollsIt()
	{
		FUIScrollList list = new FUIScrollList("TestList");
		list.Initialize(new Vector2(300f, 200f), new Vector2(300f, 100f));
		for (int i = 0; i < 6; i++)
		{
			FUIScrollListItem item = new FUIScrollListItem();
			item.Initialize();
			list.AddItem(item);
		}
		list.AddSimpleConstraintX(300f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f);
		list.AddSimpleConstraintY(200f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f);
		list.LayoutVertical(new Vector2(300f, 200f), new Vector2(300f, 100f));
		// Only y can scroll, so the vertical drag below can change nothing but ScrollPosition.y.
		list.CanScrollX = false;
		list.CanScrollY = true;
		AddToPage(list);
		list.HandleResize();
		try
		{
			Player.Run("frames 2");
			float before = list.ScrollPosition.y;
			// x stays at 1024 while y goes from 700 to 900, a 200-point vertical drag.
			Player.Run("drag 1024 700 1024 900 10");
			Player.Run("frames 60");
			Assert.NotEqual(before, list.ScrollPosition.y);
		}
		finally
		{
			list.RemoveFromContainer();
		}
	}

	[Fact]
	public void NodeActionsAndTweensMoveNodesOverFrames()
	{
		FNode actioned = AddToPage(new FNode("Actioned"));
		FNode tweened = AddToPage(new FNode("Tweened"));
		bool called = false;
		actioned.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(0.5f, "x", 100f),
			new FNodeActionCallMethod(() => called = true)));
		// A GoKit tween of y to 50 over the same 0.5 s, run beside the node action so both take
		// the same frames.
		Go.to(tweened, 0.5f, new GoTweenConfig().floatProp("y", 50f));
		try
		{
			// The checks need 15 frames to fall inside the 0.5 s both animations take, and 45
			// frames to pass it.
			Player.Run("frames 15");
			Assert.InRange(actioned.x, 1f, 99f);
			Assert.InRange(tweened.y, 1f, 49f);
			// In the sequence the call runs only after the tween ends, so it has not run yet.
			Assert.False(called);
			Player.Run("frames 30");
			// Compared to 3 decimal places.
			Assert.Equal(100f, actioned.x, 3);
			Assert.Equal(50f, tweened.y, 3);
			Assert.True(called);
		}
		finally
		{
			actioned.RemoveFromContainer();
			tweened.RemoveFromContainer();
		}
	}
}
