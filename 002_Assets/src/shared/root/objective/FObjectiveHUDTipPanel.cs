/*
 * Shows one objective tip at a time in a fixed-size tab, chosen from an array of priority slots in
 * which the highest filled slot wins. Layout must run before ShowTip or ShowHighPriorityTip have
 * any effect, since both return early until the label exists. Showing a tip writes its slot and
 * refreshes the label only when that slot's content changed. Update lets each stored tip check its
 * completion condition, drops the finished ones and then refreshes the label.
 */
using UnityEngine;

//------------------------------------------------------------------------------------
public class FObjectiveHUDTipPanel : FNode
{
	public static	Vector2			cSize = new Vector2(484.0f, 36.0f);
	public static	Vector2			cOffset = new Vector2(0.0f, 4.0f);
	
	/// <summary>
	/// These are slot indices into an array of cNumTipPriorities entries, and a higher index takes
	/// precedence.
	/// </summary>
	public static	int				cTipPriorityNormal = 0;
	public static	int				cTipPriorityHigh = 1;
	public static	int				cNumTipPriorities = 2;
	
	protected 		FObjectiveTip[]	mTips = null;
	protected		FSlicedSprite	mBackground = null;
	protected 		FLabel 			mTipLabel = null;
	
	// --------------------------------------------------------------------
	public FObjectiveHUDTipPanel()
	{
		mTips = new FObjectiveTip[cNumTipPriorities];
		// Clear the tips
		for (int i = 0; i < mTips.Length; i++)
		{
			mTips[i] = null;
		}
	}
	
	// --------------------------------------------------------------------
	public void Layout()
	{
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBox03Tab2.png");
		}
		mBackground.AddSimpleConstraintX(cSize.x, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.ALL);
		mBackground.AddSimpleConstraintY(cSize.y, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.ALL);
		AddChild(mBackground);

		if (mTipLabel == null)
		{
			mTipLabel = new FLabel(FHUD.DefaultCleanFontStyle, string.Empty, 16.0f);
			// On phones the label keeps its default color.
			if (!FHUD.isPhone())
				mTipLabel.Color = FUtil.FromHex(Color, "aaaaaa");
		}
		mTipLabel.AddSimpleConstraintX(cSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.ALL);
		mTipLabel.AddSimpleConstraintY(cSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.ALL);
		AddChild(mTipLabel);
	}

	// --------------------------------------------------------------------
	public void StartGame()
	{
		// Clear the tips
		for (int i = 0; i < mTips.Length; i++)
		{
			// Slots are emptied here without touching the label, whose text stays until the next
			// display refresh.
			mTips[i] = null;
		}
	}

	// --------------------------------------------------------------------
	public bool HaveValidTip()
	{
		// Scans from the highest priority down; any filled slot counts.
		for (int i = mTips.Length - 1; i >= 0; i--)
		{
			if (mTips[i] != null)
			{
				return true;
			}
		}
		return false;
	}

	// --------------------------------------------------------------------
	public FObjectiveTip GetCurrentTip()
	{
		for (int i = mTips.Length - 1; i >= 0; i--)
		{
			if (mTips[i] != null)
			{
				return mTips[i];
			}
		}
		return null;
	}

	// --------------------------------------------------------------------
	public void ShowTip(FObjectiveTip tip)
	{
		if (mTipLabel == null)
		{
			return;
		}
		// Passing null clears the normal slot and, if it was filled, refreshes the display.
		bool tipChanged = UpdateTipData(cTipPriorityNormal, tip);
		if (tipChanged == true)
		{
			UpdateTipDisplay();
		}
	}
	
	// --------------------------------------------------------------------
	public void ShowHighPriorityTip(FObjectiveTip tip)
	{
		if (mTipLabel == null)
		{
			return;
		}
		bool tipChanged = UpdateTipData(cTipPriorityHigh, tip);
		if (tipChanged == true)
		{
			UpdateTipDisplay();
		}
	}
	
	// --------------------------------------------------------------------
	public void Update()
	{
		bool tipChanged = false;
		for (int i = 0; i < mTips.Length; i++)
		{
			if (mTips[i] == null)
			{
				continue;
			}
			bool monitoringComplete = false;
			mTips[i].Update(out monitoringComplete);
			if (monitoringComplete == true)
			{
				mTips[i] = null;
				// A completed tip is removed from its slot; the label is refreshed once, after all
				// slots have been checked.
				tipChanged = monitoringComplete;
			}
		}
		if (tipChanged == true)
		{
			UpdateTipDisplay();
		}
	}
	
	// --------------------------------------------------------------------
	protected bool UpdateTipData(int priority, FObjectiveTip tip)
	{
		bool tipChanged = false;
		
		// A change is reported when a tip fills an empty slot, when its text differs from the
		// stored tip's text, or when null clears a filled slot. The new tip is stored in every
		// case, so a different object with equal text replaces the old one without a refresh.
		if (tip != null)
		{
			if (mTips[priority] == null)
			{
				tipChanged = true;
			}
			else if (mTips[priority].TipText != tip.TipText)
			{
				tipChanged = true;
			}
		}
		else if (mTips[priority] != null)
		{
			tipChanged = true;
		}
		mTips[priority] = tip;
		
		return tipChanged;
	}
	
	// --------------------------------------------------------------------
	protected void UpdateTipDisplay()
	{
		// With all slots empty the text stays null while the label remains visible.
		string tipText = null;

		for (int i = mTips.Length - 1; i >= 0; i--)
		{
			if (mTips[i] != null)
			{
				tipText = mTips[i].TipText;
				break;
			}
		}
		mTipLabel.Visible = true;
		mTipLabel.Text = tipText;
	}
}
