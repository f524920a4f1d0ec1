/*
 * Holds one named ad placement loaded from XML: a list of provider entries and a rule for choosing
 * among them. Show picks an entry by weighted random choice, by round-robin, or by round-robin
 * that reshuffles at each wrap. Each rule skips entries that are not ready, and Show does nothing
 * when none is.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FAdPlacement
{
	public enum SelectTypes
	{
		Random,
		Cycle,
		ShuffledCycle,
	}
	
    public string Name { get; set; }

    /// <summary>
    /// Set from the SelectType attribute; a value that does not parse as a SelectTypes name makes
    /// LoadXml reject the placement.
    /// </summary>
    protected SelectTypes mSelectType;
    /// <summary>
    /// Index of the entry last returned by cycling; LoadXml sets it to the last index, so the first
    /// SelectCycle wraps to 0 and, for ShuffledCycle, shuffles.
    /// </summary>
    protected int mCurrentIndex = 0;
    protected List<FAdPlacementEntry> mEntries = new List<FAdPlacementEntry>();

    protected FAdPlacementEntry SelectRandom()
    {
        // Only ready entries add to the total, so an entry that isn't ready takes no share of the
        // draw.
        int totalWeight = 0;
            foreach (FAdPlacementEntry p in mEntries)
            {
                if( p.IsReady() == false )
                    continue;
                totalWeight += p.Weight;
            }
        if (totalWeight <= 0)
            return null;
         
        int pick = FRandom.Generic.RangeInt(0, totalWeight - 1);
        
        // pick is compared with running totals: with ready weights 3 and 1, picks 0 to 2 choose
        // the first entry and 3 chooses the second.
        int cumulativeWeight = 0;
        foreach (FAdPlacementEntry p in mEntries)
        {
            if (p.IsReady() == false)
                continue;
            
            cumulativeWeight += p.Weight;
            
            if (pick < cumulativeWeight )
            {
                return p;
            }
        }

        return null;
    }

    protected FAdPlacementEntry SelectCycle(bool shuffleOnRollover)
    {
        // Advances at most Count times, so each entry is tried once before null is returned.
        for (int tries = 0; tries < mEntries.Count; tries++)
        {
            mCurrentIndex++;
            if( mCurrentIndex >= mEntries.Count )
            {
                // With more than two entries, a randomly chosen entry is swapped to the front and
                // FUtil.Shuffle is then applied starting at index 1.
                if (shuffleOnRollover && mEntries.Count > 2)
                {
                    int zeroIndex = (int)(FRandom.Generic.RangeUInt(0, (uint)(mEntries.Count - 2)));
                    FAdPlacementEntry swap = mEntries[zeroIndex];
                    mEntries[zeroIndex] = mEntries[0];
                    mEntries[0] = swap;

                    FUtil.Shuffle<FAdPlacementEntry>(mEntries, 1, -1);
                }

                mCurrentIndex = 0;
            }
            if( mEntries[mCurrentIndex].IsReady() )
            {
                return mEntries[mCurrentIndex];
            }
        }
        return null;
    }

    protected FAdPlacementEntry Select()
    {
        switch( mSelectType)
        {
        case SelectTypes.Random:
            return SelectRandom();
        case SelectTypes.Cycle:
            return SelectCycle(false);
        case SelectTypes.ShuffledCycle:
            return SelectCycle(true);
        }

        // A select type not handled above gives null, so Show does nothing.
        return null;
    }

    public void Show()
    {
        FAdPlacementEntry entry = Select();
        if (entry == null)
            return;

        entry.Show();
    }

    public bool LoadXml(XmlElement root)
    {
        // A missing name or an unparseable SelectType makes the caller drop this placement.
        Name = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(Name))
            return false;
        if (!FUtil.EnumTryParse( root.GetAttribute("SelectType"), ref mSelectType ))
            return false;

        foreach (XmlNode grandNode in root.ChildNodes)
        {
            if (grandNode.NodeType != XmlNodeType.Element)
                continue;
            XmlElement newsElement = grandNode as XmlElement;
            if (newsElement == null)
                continue;
            if (!FNewsManager.ShouldLoad(newsElement))
                continue;

            // Entries with an unknown provider or a failed load come back null and are skipped.
            FAdPlacementEntry entry = FAdPlacementEntry.CreateFromXml(newsElement);
            if (entry != null)
                mEntries.Add(entry);
        }

        // A placement with no valid entries is rejected.
        if (mEntries.Count <= 0)
            return false;

        mCurrentIndex = mEntries.Count - 1;

        return true;
    }
}
