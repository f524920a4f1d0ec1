/*
 * Shows one slot of a squad list: a half-transparent background, an icon tinted by state, and a
 * radial wipe that shows training progress. The owner calls Initialize once, then calls
 * SetItemType whenever NeedsSet reports that the unit, item type or train index has changed. While
 * the node is on stage, HandleUpdate runs each frame to recolor the icon, show or hide it, and ask
 * the responder whether the slot's item is still training.
 */
using System;
using UnityEngine;

public class FUIHeroSelectionPanelSquadEntry : FNode
{
	protected IHeroSquadEntryResponder mRecipient;
	protected FItemType mItemType;
	protected FUnit mUnit;
	protected Vector2 mSize = Vector2.one;
	protected FSprite mBackground;
	protected FSprite mIcon;
	protected FRadialWipeSprite mTimer = null;
	/// <summary>
	/// Stays -1 until SetItemType passes an index; it is sent with the item type to the responder's
	/// IsTraining.
	/// </summary>
	protected int mTrainIndex = -1;
	
	public FUIHeroSelectionPanelSquadEntry(IHeroSquadEntryResponder p, Vector2 size)
	{
		mRecipient = p;
		mSize = size;
	}

	public Vector2 Size
	{ 
		get
		{ 
			return mSize;
		} 
	}
	
	public FUnit Unit
	{ 
		get
		{ 
			return mUnit;
		} 
	}
	
	public FItemType ItemType
	{ 
		get
		{ 
			return mItemType;
		} 
	}

	public int TrainIndex
	{
		get
		{
			return mTrainIndex;
		}
	}
	
	public void Initialize()
	{
		if (mBackground == null)
		{
			mBackground = new FSprite("PipBG.png");
			mBackground.Alpha = 0.5f;
		}
		mBackground.AddSimpleConstraint(mSize);
		AddChild(mBackground);

		if (mIcon == null)
		{
			mIcon = new FSprite("WhiteSquare.png");
		}
		mIcon.AddSimpleConstraint(mSize);
		AddChild(mIcon);

		if (mTimer == null)
		{
			mTimer = new FRadialWipeSprite("PipBG.png", false, 0.0f, 1.0f);
			mTimer.Alpha = 0.8f;
			mTimer.Name = Name + "Wipe";
		}
		mTimer.AddSimpleConstraint(mSize);
		AddChild(mTimer);

		HandleResize();
	}
	
	public bool NeedsSet(FUnit unit, FItemType it, int index)
	{
		if (unit != mUnit)
		{
			return true;
		}
		if (it != mItemType)
		{
			return true;
		}
		if (index != mTrainIndex)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A live unit wins over the passed type: the unit's own Type is stored and the it argument is
	/// ignored. The icon falls back to the plain square when there is no type or no valid selection
	/// pip.
	/// </summary>
	public void SetItemType(FUnit unit, FItemType it, int index)
	{
		mUnit = unit;
		if (unit != null)
		{
			mItemType = unit.Type;
		}
		else if (it != null)
		{
			mItemType = it;
		}
		else
		{
			mItemType = null;
		}
		mTrainIndex = index;

		if (mIcon != null)
		{
			if (mItemType != null && FUtil.Valid(mItemType.SelectionPip))
			{
				mIcon.SetSprite(mItemType.SelectionPip);
			}
			else
			{
				mIcon.SetSprite("WhiteSquare.png");
			}
		}
		mIcon.Width = mSize.x;
		mIcon.Height = mSize.y;

		HandleResize();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing the handler before adding it keeps it from being subscribed twice when the node
		// is added to the stage again.
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.SignalUpdate -= HandleUpdate;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if (mUnit != null && mIcon != null)
		{
			// Example thresholds: health 0.7 gives green, 0.5 gives yellow and 0.2 gives red. A
			// type with no unit is always green.
			float health = mUnit.Health;
			if (health >= 0.66f)
			{
				mIcon.Color = Color.green;
			}
			else if (health >= 0.33f)
			{
				mIcon.Color = Color.yellow;
			}
			else 
			{
				mIcon.Color = Color.red;
			} 
		}
		else if (mItemType != null)
		{
			mIcon.Color = Color.green;
		}
		
		if (mIcon != null)
		{
			if (mUnit == null && mItemType == null)
			{
				RemoveChild(mIcon);
			}
			else
			{
				AddChild(mIcon);
				if (mTimer.OnStage)
				{
					mTimer.MoveToTop();
				}
			}
		}
		
		// The wipe shows only for a slot that has a type but no unit. The percentLeft value from
		// the responder drives the wipe directly, and the wipe is detached as soon as training
		// stops.
		if (mUnit == null && mRecipient != null && mItemType != null && mTimer != null)
		{
			float percentLeft = 0.0f;
			if (mRecipient.IsTraining(mItemType, mTrainIndex, out percentLeft))
			{
				if (!mTimer.OnStage)
				{
					AddChild(mTimer);
					mTimer.MoveToTop();
					HandleResize();
				}
				mTimer.percentage = percentLeft;
			}
			else if (mTimer.OnStage)
			{
				RemoveChild(mTimer);
				HandleResize();
			}
		}
		else if (mTimer.OnStage)
		{
			RemoveChild(mTimer);
			HandleResize();
		}
	}
}
