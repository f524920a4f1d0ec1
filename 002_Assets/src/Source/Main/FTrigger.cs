/*
 * A trigger loaded from XML holds a list of requirements and two lists of effects. CanInvoke
 * passes only when the trigger is Active and every requirement passes. Invoke then applies the
 * main effects and counts the call, moving the trigger to Complete once InvokeLimit is reached;
 * start effects are applied separately through ApplyStartEffects. Effects with a delay are queued
 * on the owning FTriggerManager instead of being applied at once. While requirements are checked,
 * the first one that reports progress is tracked, so the HUD objective list can refresh and
 * GetProgress can report the value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using System.Xml;

public class FTrigger
{
	public enum States
	{
		None,
		Inactive,
		Active,
		Complete,
	};

	public FTrigger(FTriggerManager tm)
	{
		mTriggerManager = tm;
	}
	
	public FTriggerManager TriggerManager { get { return mTriggerManager; } }
	public int ID { get; set; }
	public string Name { get; set; }
	public States State { get; set; }
	public bool Inactive { get { return State == States.Inactive; } }
	public bool Active { get { return State == States.Active; } }
	public bool Complete { get { return State == States.Complete; } }
	
	public List<FLootRequirement> Requirements { get { return mRequirements; } }
	public int InvokeCount { get; set; }
	public int InvokeLimit { get; set; }
	
	public List<FTriggerEffect> StartEffects { get { return mStartEffects; } }
	public List<FTriggerEffect> Effects { get { return mEffects; } }
	
	public bool StartEffectsApplied { get { return mStartEffectsApplied; } }
	
	public bool ShowInLog { get; set; }
	public bool ShowInTimer { get; set; }
	public string ProgressText { get; set; }
	
	public string TimerName { get { return mTimerName; } set { mTimerName = value; } }
	
	public bool UpdateWhenPaused { get; set; }
	
	protected FTriggerManager mTriggerManager;
	protected bool mStartEffectsApplied = false;
	protected bool mHasProgressValue = false;
	/// <summary>
	/// Last value seen from the first progress-reporting requirement; mHasProgressValue records
	/// whether any such requirement exists.
	/// </summary>
	protected float mProgressValue = 0.0f;
	
	protected List<FLootRequirement> mRequirements = new List<FLootRequirement>();
	protected List<FTriggerEffect> mStartEffects = new List<FTriggerEffect>();
	protected List<FTriggerEffect> mEffects = new List<FTriggerEffect>();

	protected static Dictionary<string, ConstructorInfo> mTriggerConstructors = new Dictionary<string, ConstructorInfo>();
	
	protected string mTimerName = string.Empty;
	

	public static FTrigger CreateFromXmlNode(XmlElement root, int newID, FTriggerManager tm, string stringTablePrefix)
	{
		FTrigger t = new FTrigger(tm);
		if (t == null)
            return null;
		
		bool success = t.LoadXml(root, newID, stringTablePrefix);
        if (!success)
        {
            return null;
        }
		
		return t;
	}

	// <Trigger Name="Entering1_SpawnMonster" Active="true" InvokeLimit="1">
	//
	// <Require Type="InBounds" Bounds="LargeEntry1" />
	//
	// <StartEffect Type="DisplayText" Text="Entering1_1TriggerText" Red="255" Green="255" Blue="181" DisplayType="MultiSession" />
	// <StartEffect Type="TriggerActivate" Name="Entering1_KillAllMonsters" />
	//
	// <Effect Type="SpawnMonster" Family="EntryMonsters" Quantity="5" Bounds="EntranceSpawn" Target="Player.0" EffectRange="50" MonsterType="Templates/Monsters/LargeEntryMonster" />
	// <Effect Type="TriggerDeactivate" Name="Entering1_SpawnMonster" />
	//
	// </Trigger>
	public bool LoadXml(XmlElement root, int newID, string stringTablePrefix)
    {
		bool returnValue = true;
		
		ID = newID;
		Name = root.GetAttrib("Name", string.Empty);
		if (FUtil.Valid(Name) == false)
		{
			// Unnamed triggers get a generated name, e.g. ID 7 gives "Trigger7", which also
			// becomes part of the localization key below.
			Name = "Trigger" + ID;
		}
		
		bool active = root.GetAttrib("Active", true);
		bool inactive = root.GetAttrib("Inactive", false);
		// Inactive="true" wins over Active, and a trigger with neither attribute starts active.
		if (inactive || !active)
			State = States.Inactive;
		else
			State = States.Active;

		InvokeCount = 0;
		// Defaults to 1, so a trigger fires once unless the file says otherwise; a negative limit
		// never completes it (see Invoke).
		InvokeLimit = root.GetAttrib("InvokeLimit", 1);
		ShowInLog = root.GetAttrib("ShowInLog", false);
		ShowInTimer = root.GetAttrib("ShowInTimer", false);
		TimerName = root.GetAttrib("Timer", string.Empty);
		UpdateWhenPaused = root.GetAttrib("UpdateWhenPaused", false);

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement element = node as XmlElement;
			if (element == null)
				continue;
			
			// Unknown child elements are ignored, and entries whose factory returns null are
			// dropped.
			if (node.Name == "Require")
			{
				FLootRequirement requirement = FLootRequirement.CreateFromXml(element);
				if (requirement != null)
				{
					mRequirements.Add(requirement);
				}
			}
			else if (node.Name == "StartEffect")
			{
				FTriggerEffect effect = FTriggerEffect.CreateFromXml(element);
				if (effect != null)
				{
					mStartEffects.Add(effect);
				}
			}
			else if (node.Name == "Effect")
			{
				FTriggerEffect effect = FTriggerEffect.CreateFromXml(element);
				if (effect != null)
				{
					mEffects.Add(effect);
				}
			}
		}

		//prepare loc text if required
		if(ShowInLog)
		{
			// The key is built as prefix.Name.ProgressText, e.g.
			// "Level1.Entering1_SpawnMonster.ProgressText" for the prefix "Level1".
			ProgressText = FLoc.GetString(stringTablePrefix + "." + Name + ".ProgressText", true);
			//for objective tracking
			for(int idx = 0; idx < mRequirements.Count; ++idx)
			{
				float progressValue_ = 0.0f;
				if(mRequirements[idx].GetProgressValue(out progressValue_))
				{
					mHasProgressValue = true;
					break;
				}
			}
			
		}

		return returnValue;
    }

	public bool ChangeState(States newState)
	{
		// Complete is final; any other state can be set freely, including going back from Active
		// to Inactive.
		if (Complete)
			return false;

		State = newState;
		return true;
	}
	
	public bool CanInvoke(FPlayer invokeAsPlayer)
	{
		if (State != States.Active)
			return false;
		
		if (CheckRequirements(invokeAsPlayer) == false)
			return false;
		
		return true;
	}

	public bool Invoke(bool preAuthorized, FPlayer invokeAsPlayer)
	{
		// A preauthorized call skips both the state and requirement checks, so it applies effects
		// even when the trigger is Inactive or Complete.
		if (preAuthorized == false && CanInvoke(invokeAsPlayer) == false)
			return false;
		
		// Only the main effects run here; start effects need their own ApplyStartEffects call.
		ApplyEffects(invokeAsPlayer);

		InvokeCount += 1;
		// With InvokeLimit 2, the second call completes the trigger; with 0, the first call does;
		// a negative limit never completes it.
		if (InvokeLimit >= 0 && InvokeCount >= InvokeLimit)
		{
			State = States.Complete;
		}
		
		return true;
	}

	//NOTE: Any trigger requirement with progress needs to be checked every tick inside this
	public bool CheckRequirements(FPlayer evaluateAsPlayer)
	{
		bool progressRequirement = false;
		// Requirements are evaluated in order and the loop stops at the first failure, so a
		// progress requirement listed after a failing one is not updated on that call. With no
		// requirements, the result is true.
		for (int requirementsCount = mRequirements.Count, idx = 0; idx < requirementsCount; ++idx)
		{
			// A fresh context for each requirement, carrying the player and this trigger's
			// manager.
			FLootContext context = new FLootContext() { Player = evaluateAsPlayer, Triggers = mTriggerManager };
			bool evaluation = mRequirements[idx].Evaluate(context);
			
			//NOTE: only the first requirement with a progress value is tracked
			if(!progressRequirement)
			{
				float progressValue_ = 0.0f;
				if(mRequirements[idx].GetProgressValue(out progressValue_))
				{
					//if requirement has changed set update
					if(Mathf.Abs(mProgressValue - progressValue_) > FUtil.Epsilon)
					{
						mProgressValue = progressValue_;
						if(ShowInLog)
							FApp.HUD.PageGame.UpdateObjectives = true;
					}
					if(ShowInLog && !mHasProgressValue)
						FApp.HUD.PageGame.UpdateObjectives = true;
					
					mHasProgressValue = true;
					progressRequirement = true;
				}
			}

			if (evaluation == false)
			{
				return false;
			}
		}
		
		return true;
	}

	public void ApplyStartEffects(FPlayer applyAsPlayer)
	{
		for (int startEffectsCount = mStartEffects.Count, idx = 0; idx < startEffectsCount; ++idx)
		{
			// Without a manager, delayed effects cannot be queued, so they are applied at once
			// instead.
			if (mTriggerManager != null && mStartEffects[idx].Delay > FUtil.Epsilon)
			{
				mTriggerManager.AddDelayedEffect(mStartEffects[idx], mStartEffects[idx].Delay, applyAsPlayer);
			}
			else
			{
				mStartEffects[idx].Apply(mTriggerManager, applyAsPlayer);
			}
		}
		
		// Set after every start effect has been applied or queued, whatever its delay.
		mStartEffectsApplied = true;
	}
	
	public void ApplyEffects(FPlayer applyAsPlayer)
	{
		for (int effectsCount = mEffects.Count, idx = 0; idx < effectsCount; ++idx)
		{
			if (mTriggerManager != null && mEffects[idx].Delay > FUtil.Epsilon)
			{
				mTriggerManager.AddDelayedEffect(mEffects[idx], mEffects[idx].Delay, applyAsPlayer);
			}
			else
			{
				mEffects[idx].Apply(mTriggerManager, applyAsPlayer);
			}
		}
	}
	
	public string GetProgressString()
	{
		return ProgressText;
	}

	public bool GetProgress(out float progressAmount)
	{
		progressAmount = mProgressValue;
		return mHasProgressValue;
	}

	public bool GetTimeProgress(out float timeProgress, out string timeString)
	{
		// With no manager, no timer name, or a named timer that is not found, this reports 0 and
		// "0:00" and returns false.
		if (mTriggerManager == null || FUtil.Valid(mTimerName) == false)
		{
			timeProgress = 0.0f;
			timeString = "0:00";
			return false;
		}

		FTriggerTimer timer = mTriggerManager.GetTimer(mTimerName, false);
		if (timer == null)
		{
			timeProgress = 0.0f;
			timeString = "0:00";
			return false;
		}

		timeProgress = timer.GetProgress();
		timeString = timer.GetTimeString();
		return true;
	}
}
