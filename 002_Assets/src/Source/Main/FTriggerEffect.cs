/*
 * Parses one trigger effect from XML and applies it to a trigger manager. An effect turns a named
 * trigger on or off, sets or adds to a shared variable, or starts or stops a shared timer.
 * CreateFromXml rejects an element that LoadXml cannot read, logging it and returning null.
 */
using System.Xml;
using UnityEngine;

// what a trigger does when it starts or fires: <Effect Type="SetVariable" Name="Kills" Value="0" Delay="2"/>
public class FTriggerEffect
{
	public enum Types
	{
		TriggerActivate,
		TriggerDeactivate,
		SetVariable,
		AdjustVariable,
		StartTimer,
		StopTimer,
	}

	public Types Type { get; set; }
	public string Name { get; set; }
	public int Value { get; set; }
	public float Duration { get; set; }
	// seconds between the trigger firing and the effect
	public float Delay { get; set; }

	public static FTriggerEffect CreateFromXml(XmlElement root)
	{
		FTriggerEffect effect = new FTriggerEffect();
		if (!effect.LoadXml(root))
		{
			Debug.LogWarning("FTriggerEffect: bad effect " + root.OuterXml);
			return null;
		}
		return effect;
	}

	public bool LoadXml(XmlElement root)
	{
		Types type = Types.TriggerActivate;
		// Type must parse as one of Types; otherwise nothing is assigned and loading fails.
		if (!root.GetAttrib("Type", string.Empty).EnumTryParse<Types>(ref type))
		{
			return false;
		}
		Type = type;
		Name = root.GetAttrib("Name", string.Empty);
		Value = root.GetAttrib("Value", 0);
		Duration = root.GetAttrib("Duration", 0.0f);
		Delay = root.GetAttrib("Delay", 0.0f);
		// Properties are already assigned when this check fails, but CreateFromXml discards the
		// object in that case.
		return Name.Valid();
	}

	/// <summary>
	/// Delay is not read here; calling Apply runs the effect immediately.
	/// </summary>
	public void Apply(FTriggerManager triggers, FPlayer player)
	{
		if (triggers == null)
		{
			return;
		}
		switch (Type)
		{
			case Types.TriggerActivate:
			case Types.TriggerDeactivate:
			{
				// A name with no matching trigger makes this a no-op.
				FTrigger trigger = triggers.GetTrigger(Name);
				if (trigger != null)
				{
					trigger.ChangeState(Type == Types.TriggerActivate ? FTrigger.States.Active : FTrigger.States.Inactive);
				}
				break;
			}
			case Types.SetVariable:
				// Both variable cases create the variable when it is missing. AdjustVariable on a
				// new variable starts from 0, so Value 5 leaves it at 5.
				triggers.GetVariable(Name, true).Value = Value;
				break;
			case Types.AdjustVariable:
				triggers.GetVariable(Name, true).Value += Value;
				break;
			case Types.StartTimer:
			{
				FTriggerTimer timer = triggers.GetTimer(Name, true);
				// A Duration of zero keeps the timer's configured length, so an effect can restart
				// a timer declared in XML without repeating its length.
				if (Duration > FUtil.Epsilon)
				{
					timer.Duration = Duration;
				}
				timer.Elapsed = 0.0f;
				timer.Running = true;
				break;
			}
			case Types.StopTimer:
			{
				// Stopping does not create a timer that was never declared or started.
				FTriggerTimer timer = triggers.GetTimer(Name, false);
				if (timer != null)
				{
					timer.Running = false;
				}
				break;
			}
		}
	}
}
