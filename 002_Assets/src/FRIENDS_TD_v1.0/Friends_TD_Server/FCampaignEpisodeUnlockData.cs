using System;
using System.Collections.Generic;

/// <summary>
/// 
/// FCampaignEpisodeUnlockData
/// 
/// Holds the data that a player must deliver to the server to prove that an alternative
/// episode was unlocked.
/// 
/// </summary>
public class FCampaignEpisodeUnlockData
{

    public FCampaignEpisodeUnlockData()
    {
    }

    public string EpisodeName
    {
        get;
        set;
    }

    public bool Unlocked
    {
        get;
        set;
    }

    protected List<string> mFacebookFriendIDs = new List<string>();
    /// <summary>
    /// This returns the live list, so adding through it skips the duplicate check in
    /// AddFacebookFriendID.
    /// </summary>
    public List<string> FacebookFriendIDs
    {
        get { return mFacebookFriendIDs; }
    }

    public int GetNumFacebookFriendIDs()
    {
        return mFacebookFriendIDs.Count;
    }

    /// <summary>
    /// An out-of-range index returns null instead of throwing.
    /// </summary>
    public string GetFacebookFriendID( int friendIndex )
    {
        if ( friendIndex >= 0 && friendIndex < mFacebookFriendIDs.Count )
            return mFacebookFriendIDs[ friendIndex ];

        return null;
    }

    /// <summary>
    /// Returns false and leaves the list unchanged when the ID is already present.
    /// </summary>
    public bool AddFacebookFriendID( string friendID )
    {
        if ( !mFacebookFriendIDs.Contains( friendID ) )
        {
            mFacebookFriendIDs.Add( friendID );
            return true;
        }

        return false;
    }
}
