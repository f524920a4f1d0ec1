/*
 * Holds a tip's text together with a completion condition on a squad found by trigger name: the
 * squad's current control action must either target the squad named TargetSquadName or aim within
 * TargetRadius of TargetPosition. Update evaluates that condition and reports it through its out
 * flag, which stays false whenever the world, the squad name, the squad or its action is
 * unavailable.
 */
using UnityEngine;

//------------------------------------------------------------------------------------
public class FObjectiveTip
{
	public FObjectiveTip()
	{
		Reset();
	}

	public FObjectiveTip(FObjectiveTip src)
	{
		// Copies every field from src; a null src gives the same empty state as the default
		// constructor.
		if (src != null)
		{
			TipText = src.TipText;
			SquadName = src.SquadName;
			TargetSquadName = src.TargetSquadName;
			TargetPosition = src.TargetPosition;
			TargetRadius = src.TargetRadius;
		}
		else
		{
			Reset();
		}
	}
	
	protected string			mTipText = null;
	protected string			mSquadName = null;
	protected string			mTargetSquadName = null;
	protected Vector3			mTargetPosition = Vector3.zero;
	protected float				mTargetRadius = 0.0f;

	// --------------------------------------------------------------------
	// Properties
	public string TipText						{ get { return mTipText; 				} set { mTipText = value;				} }
	public string SquadName						{ get { return mSquadName; 				} set { mSquadName = value;				} }
	public string TargetSquadName				{ get { return mTargetSquadName; 		} set { mTargetSquadName = value;		} }
	public Vector3 TargetPosition				{ get { return mTargetPosition; 		} set { mTargetPosition = value;		} }
	public float TargetRadius					{ get { return mTargetRadius; 			} set { mTargetRadius = value;			} }

	// --------------------------------------------------------------------
	public void Reset()
	{
		mTipText = null;
		mSquadName = null;
		mTargetSquadName = null;
		mTargetPosition = Vector3.zero;
		mTargetRadius = 0.0f;
	}

	// --------------------------------------------------------------------
	public void Update(out bool monitoringComplete)
	{
		monitoringComplete = false;
		
		if (FApp.World == null)
		{
			return;
		}
		if (FUtil.Valid(SquadName) == false)
		{
			return;
		}
		FSquad squad = FApp.World.GetSquadByTriggerName(SquadName);
		if (squad == null)
		{
			return;
		}
		FSquadAction squadAction = squad.AI.GetControlAction();
		if (squadAction == null)
		{
			return;
		}
		
		// When a target squad name is set, only the squad check applies and the position is never
		// examined.
		if (FUtil.Valid(TargetSquadName) == true)
		{
			FSquad targetSquad = FApp.World.GetSquadByTriggerName(TargetSquadName);
			if ((targetSquad != null) && (targetSquad == squadAction.TargetSquad))
			{
				monitoringComplete = true;
			}
			return;
		}
		
		float distanceToTarget = Vector3.Distance(squadAction.TargetPosition, TargetPosition);
		// The test is strictly less than. With a radius of 5 around the origin, an action target
		// at (3,0,4) is exactly 5 away and does not complete, and a radius of 0 never completes.
		if (distanceToTarget < TargetRadius)
		{
			monitoringComplete = true;
			return;
		}
	}
}
