/*
 * Holds one campaign episode's settings, read from an XML element, and the ordered list of IDs of
 * the levels it contains. LoadXml fills the name, IAP name and unlock flag but never sets ID,
 * which callers assign; GetVisibleName prefers a localized name keyed by Name and otherwise builds
 * a numbered default from ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// 
/// FCampaignEpisode
/// Holds information about an episode
/// 
/// </summary>
public class FCampaignEpisode
{
    /// <summary>
    /// Level IDs in the order they were added. Duplicates are kept, and ResetLevelIDs empties the
    /// list before it is refilled.
    /// </summary>
    protected List<int> mLevelIDs = new List<int>();

    public FCampaignEpisode()
	{
	}

    public int ID
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string IAPName
    {
        get;
        set;
    }

    public bool StartsUnlocked
    {
        get;
        set;
    }

    public bool LoadXml( XmlElement root )
    {
        this.Name = root.GetAttribute( "Name" );
        // Name is required. When the attribute is missing or empty the load fails, and IAPName and
        // StartsUnlocked keep their previous values.
        if ( string.IsNullOrEmpty( this.Name ) )
            return false;

        this.IAPName = root.GetAttrib( "IAPName", (string)null );
        this.StartsUnlocked = root.GetAttrib( "StartsUnlocked", false );

        return true;
    }

    public string GetVisibleName()
    {
        string key = "Episode." + Name + ".VisibleName";
        string value = FLoc.GetString( key, false );

        if ( !string.IsNullOrEmpty( value ) )
            return value;

        // The fallback counts from one, so ID 0 is formatted into the default name as 1.
        return FLoc.Format( "Episode.DefaultName", ID + 1 );
    }

    public void ResetLevelIDs()
    {
        if ( mLevelIDs == null )
        {
            mLevelIDs = new List<int>();
        }
        else
        {
            mLevelIDs.Clear();
        }
    }

    public void AddLevelID( int levelID )
    {
        mLevelIDs.Add( levelID );
    }

    public int GetNumLevelIDs()
    {
        return mLevelIDs.Count;
    }

    public int GetLevelID( int index )
    {
        // An out-of-range index returns -1 instead of throwing.
        if ( index >= 0 && index < mLevelIDs.Count )
            return mLevelIDs[index];

        return -1;
    }

    public bool ContainsLevelID( int levelID )
    {
        return mLevelIDs.Contains( levelID );
    }
}
