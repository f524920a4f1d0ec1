/*
 * Keeps a list of unit modifiers plus one combined modifier that is rebuilt after every change,
 * and the multiplier, effect and icon getters read only that combined value. Apply stores timed
 * modifiers as private copies and untimed ones by reference, Unapply removes them by ID, and
 * Update ages them and rebuilds the combined value once any expire.
 */
using System.Collections.Generic;

public class FUnitModifierCollection
{
	protected List<FUnitModifier> mMods = new List<FUnitModifier>();
	protected FUnitModifier mAggregateMod = new FUnitModifier();

	public FUnitModifierCollection() {	}

	public float DamageTakenMultiplier
	{
		get
		{
			return mAggregateMod.DamageTakenMultiplier;
		}
	}

	public float ArmorMultiplier
	{
		get
		{
			return mAggregateMod.ArmorMultiplier;
		}
	}

	public string DamageEffect
	{
		get
		{
			return mAggregateMod.DamageEffect;
		}
	}

	public string Icon
	{
		get
		{
			return mAggregateMod.Icon;
		}
	}

	public List<FUnitModifier> Mods
	{
		get
		{
			return mMods;
		}
	}

	public void Apply(FUnitModifier m)
	{
		if (m.NeedsInstance())
		{
			// The copy keeps its own elapsed time but the source's ID, so a later Unapply with the
			// original modifier still finds it.
			mMods.Add(m.DeepCopy());
		}
		else
		{
			mMods.Add(m);
		}
		UpdateAggregate();
	}

	public void Unapply(FUnitModifier m)
	{
		// Walks backward so RemoveAt doesn't skip the next entry; every entry sharing the ID is
		// removed, and null entries are swept out as well.
		for (int i = mMods.Count - 1; i >= 0; --i)
		{
			if ((mMods[i] == null) || (mMods[i].ID == m.ID))
			{
				mMods.RemoveAt(i);
			}
		}
		UpdateAggregate();
	}

	public void Copy(FUnitModifierCollection collection)
	{
		mMods.Clear();
		mAggregateMod.Reset();
		if (collection == null)
		{
			return;
		}

		List<FUnitModifier> mods = collection.Mods;
		for (int m = 0; m < mods.Count; ++m)
		{
			if (mods[m] != null)
			{
				Apply(mods[m]);
			}
		}
	}

	public bool Update(float deltaTime)
	{
		bool needsUpdateAggregate = false;
		for (int i = mMods.Count - 1; i >= 0; --i)
		{
			bool needsRemove = mMods[i].Update(deltaTime);
			if (needsRemove)
			{
				mMods.RemoveAt(i);
				needsUpdateAggregate = true;
			}
		}
		if (needsUpdateAggregate)
		{
			UpdateAggregate();
			return true;
		}
		return false;
	}

	protected void UpdateAggregate()
	{
		mAggregateMod.Reset();
		for (int i = 0; i < mMods.Count; ++i)
		{
			FUnitModifier mod = mMods[i];
			if (mod == null) {continue;}
			// Multipliers compound: mods of 0.5 and 0.8 give an aggregate of 0.4.
			mAggregateMod.DamageTakenMultiplier *= mod.DamageTakenMultiplier;
			mAggregateMod.ArmorMultiplier *= mod.ArmorMultiplier;
			//Last wins; but will not reset / clear on no modifiers set
			mAggregateMod.DamageEffect = mod.DamageEffect;
			mAggregateMod.Icon = mod.Icon;
		}
	}

}
