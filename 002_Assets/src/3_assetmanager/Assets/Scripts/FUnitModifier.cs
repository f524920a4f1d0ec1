using System.Xml;
using UnityEngine;

/// <summary>
/// Stat modifier for a unit, with an optional lifetime. Instances that share an ID count as the
/// same modifier when it is removed from a collection.
/// </summary>
public class FUnitModifier
{
	protected float mTimeElapsed = 0.0f;
	protected int mID;
	protected static int mNextID = 0;

	public FUnitModifier()
	{
		// Every new instance takes the next ID from a counter shared by all instances. DeepCopy
		// then overwrites it with the source's ID, so copies still match their source.
		mID = mNextID++;
		Reset();
	}

	//Reset to default values
	public void Reset()
	{
		DamageTakenMultiplier = 1.0f;
		ArmorMultiplier = 1.0f;
		DamageEffect = string.Empty;
		Icon = string.Empty;
		// Any Duration at or below Epsilon means permanent: Update never expires it and
		// NeedsInstance returns false.
		Duration = -1.0f;
		mTimeElapsed = 0.0f;
	}

	public FUnitModifier DeepCopy()
	{
		FUnitModifier copy = new FUnitModifier()
		{
			DamageTakenMultiplier = DamageTakenMultiplier,
			ArmorMultiplier = ArmorMultiplier,
			DamageEffect = DamageEffect,
			Icon = Icon,
			Duration = Duration,
			mTimeElapsed = mTimeElapsed,
			mID = mID
		};
		return copy;
	}

	public bool NeedsInstance()
	{
		if (Duration > FUtil.Epsilon)
		{
			return true;
		}
		return false;
	}

	//returns true if modifier has expired
	public bool Update(float deltaTime)
	{
		if (Duration > FUtil.Epsilon)
		{
			// Time is counted only for timed modifiers, and expiry needs strictly more than
			// Duration. With Duration 2, elapsed exactly 2 does not expire.
			mTimeElapsed += deltaTime;
			if (mTimeElapsed > Duration)
			{
				return true;
			}
		}
		return false;
	}

	//there is no UnitModifierDef because this is just an ItemPropertyDef sub-compponent when in XML,
	//so its XML parsing only and always gets called by ItemPropertyDef's XML parsing
	public static FUnitModifier ParseXML(XmlElement root)
	{
		if (root == null)
		{
			return null;
		}

		FUnitModifier retVal = new FUnitModifier();

		retVal.DamageTakenMultiplier = root.GetAttrib("DamageTakenMultiplier", retVal.DamageTakenMultiplier);
		retVal.ArmorMultiplier = root.GetAttrib("ArmorMultiplier", retVal.ArmorMultiplier);

		retVal.DamageEffect = root.GetAttrib("DamageEffect", retVal.DamageEffect);
		retVal.Icon = root.GetAttrib("Icon", retVal.Icon);

		// Missing Duration defaults to -1, so the modifier is permanent.
		retVal.Duration = root.GetAttrib("Duration", -1.0f);

		return retVal;
	}

	//data-driven data-members
	public float DamageTakenMultiplier { get; set; }
	public float ArmorMultiplier {get;set;}
	public string DamageEffect {get;set;}
	public string Icon {get;set;}
    public float Duration { get; set; }
	public int ID { get { return mID; } }
}
