/*
 * Picks one entry at random, with each entry's share equal to its weight.
 */
using System.Collections.Generic;

// the clips one anim type of an anim def chooses from, by weight
public class FAnimSet
{
	protected List<FAnimEntry> mEntries = new List<FAnimEntry>();

	public int AnimTypeID { get; set; }
	public List<FAnimEntry> Entries { get { return mEntries; } }

	public FAnimEntry Select()
	{
		int totalWeight = 0;
		foreach (FAnimEntry entry in mEntries)
		{
			// Negative weights count as zero.
			totalWeight += UnityEngine.Mathf.Max(0, entry.Weight);
		}
		if (totalWeight <= 0)
		{
			// When all weights are zero, the first entry is used, or null if there are none.
			return mEntries.Count > 0 ? mEntries[0] : null;
		}
		// With weights 1 and 3, a pick of 0 gives the first entry and 1 to 3 give the second.
		int pick = FRandom.Generic.RangeIntExclusive(0, totalWeight);
		foreach (FAnimEntry entry in mEntries)
		{
			pick -= UnityEngine.Mathf.Max(0, entry.Weight);
			if (pick < 0)
			{
				return entry;
			}
		}
		// Reached only if the subtraction never goes below zero.
		return mEntries[mEntries.Count - 1];
	}

	public int GetIndexForAnimEntry(FAnimEntry entry)
	{
		return mEntries.IndexOf(entry);
	}

	public FAnimEntry GetEntry(int index)
	{
		if (index < 0 || index >= mEntries.Count)
		{
			return null;
		}
		return mEntries[index];
	}
}
