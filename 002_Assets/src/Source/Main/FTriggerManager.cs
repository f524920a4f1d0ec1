/*
 * Owns a set of triggers, the variables and timers they share by name, and a queue of effects
 * waiting out a delay. CreateFromXml builds the triggers in document order and seeds the variables
 * and timers. Effects and triggers then reach shared state through GetVariable and GetTimer. Each
 * Update advances timers, applies delayed effects that came due, then starts and invokes every
 * active trigger, so effects applied in a frame are visible to the triggers checked in that same
 * frame.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// The triggers of a level or an AI wave with the variables and timers they share:
// <Triggers><Variable Name Value/><Timer Name Duration Running/><Trigger ...>(see FTrigger)</Trigger></Triggers>
public class FTriggerManager
{
	/// <summary>
	/// An effect queued by AddDelayedEffect, with its remaining seconds and the player later passed
	/// to Apply.
	/// </summary>
	protected class DelayedEffect
	{
		public FTriggerEffect Effect;
		public float TimeLeft;
		public FPlayer Player;
	}

	protected List<FTrigger> mTriggers = new List<FTrigger>();
	protected Dictionary<string, FTriggerVariable> mVariables = new Dictionary<string, FTriggerVariable>();
	protected Dictionary<string, FTriggerTimer> mTimers = new Dictionary<string, FTriggerTimer>();
	protected List<DelayedEffect> mDelayedEffects = new List<DelayedEffect>();

	public string Name { get; set; }

	public static FTriggerManager CreateFromXml(string name, XmlElement root, string stringTablePrefix)
	{
		FTriggerManager manager = new FTriggerManager();
		manager.Name = name;
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			if (element.Name == "Trigger")
			{
				// The index passed is the count of triggers accepted so far, so indexes stay
				// contiguous when a trigger fails to parse and is skipped.
				FTrigger trigger = FTrigger.CreateFromXmlNode(element, manager.mTriggers.Count, manager, stringTablePrefix);
				if (trigger != null)
				{
					manager.mTriggers.Add(trigger);
				}
			}
			else if (element.Name == "Variable")
			{
				// A missing Name gives the empty string as key; a repeated name reuses the
				// existing variable and the later Value wins.
				manager.GetVariable(element.GetAttrib("Name", string.Empty), true).Value = element.GetAttrib("Value", 0);
			}
			else if (element.Name == "Timer")
			{
				FTriggerTimer timer = manager.GetTimer(element.GetAttrib("Name", string.Empty), true);
				timer.Duration = element.GetAttrib("Duration", 0.0f);
				timer.Running = element.GetAttrib("Running", false);
			}
		}
		return manager;
	}

	public FTrigger GetTrigger(string name)
	{
		// Returns the first trigger with that name, or null.
		return mTriggers.Find(t => t.Name == name);
	}

	public FTriggerVariable GetVariable(string name, bool create)
	{
		FTriggerVariable variable;
		if (name == null)
		{
			return null;
		}
		// With create false, a missing name returns null through TryGetValue's default; a null
		// name returns null even with create true.
		if (!mVariables.TryGetValue(name, out variable) && create)
		{
			variable = new FTriggerVariable();
			variable.Name = name;
			mVariables.Add(name, variable);
		}
		return variable;
	}

	public FTriggerTimer GetTimer(string name, bool create)
	{
		FTriggerTimer timer;
		if (name == null)
		{
			return null;
		}
		if (!mTimers.TryGetValue(name, out timer) && create)
		{
			timer = new FTriggerTimer();
			timer.Name = name;
			mTimers.Add(name, timer);
		}
		return timer;
	}

	public void AddDelayedEffect(FTriggerEffect effect, float delay, FPlayer player)
	{
		DelayedEffect delayed = new DelayedEffect();
		delayed.Effect = effect;
		delayed.TimeLeft = delay;
		delayed.Player = player;
		mDelayedEffects.Add(delayed);
	}

	// timers run, due delayed effects apply, active triggers start and fire when their requirements hold
	public void Update(float deltaTime, FPlayer player, bool paused)
	{
		// While paused, timers and delayed countdowns freeze, and only triggers marked
		// UpdateWhenPaused keep running.
		if (!paused)
		{
			foreach (FTriggerTimer timer in mTimers.Values)
			{
				timer.Update(deltaTime);
			}
			List<DelayedEffect> due = new List<DelayedEffect>();
			// Walks backward so RemoveAt does not shift entries still to be visited, and inserting
			// at the front keeps due effects in queue order. A delay of 0 comes due on the first
			// unpaused update.
			for (int i = mDelayedEffects.Count - 1; i >= 0; i--)
			{
				mDelayedEffects[i].TimeLeft -= deltaTime;
				if (mDelayedEffects[i].TimeLeft <= 0.0f)
				{
					due.Insert(0, mDelayedEffects[i]);
					mDelayedEffects.RemoveAt(i);
				}
			}
			// Applied after the scan, once the due entries are out of the queue.
			foreach (DelayedEffect delayed in due)
			{
				delayed.Effect.Apply(this, delayed.Player);
			}
		}

		for (int i = 0; i < mTriggers.Count; i++)
		{
			FTrigger trigger = mTriggers[i];
			if ((paused && !trigger.UpdateWhenPaused) || !trigger.Active)
			{
				continue;
			}
			// Start effects run before the first Invoke of an active trigger, for as long as
			// StartEffectsApplied is false.
			if (!trigger.StartEffectsApplied)
			{
				trigger.ApplyStartEffects(player);
			}
			trigger.Invoke(false, player);
		}
	}
}
