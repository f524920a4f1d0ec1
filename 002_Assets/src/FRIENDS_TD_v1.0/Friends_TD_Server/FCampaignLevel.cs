/*
 * Describes one campaign level and works out its player-facing data from the player's saved
 * progress. Many members look up this level's progress record through FApp.PlayerData, keyed by
 * the alternate key. From that record they pick an entry from the per-win level data list, the
 * separate FVP entry, or the level's own filename and localization keys. LoadXml, ProcessChildNode
 * and ProcessCardNode extend the base parsing to read player types, the opponent name and the
 * story-event groups, which are stored in a dictionary keyed by story type. The current upgrade's
 * loot table, craft time and craft amount are cached in fields and filled lazily from the upgrade
 * whose UID is saved on the progress record.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

/// <summary>
/// FCampaignLevel
/// 
/// A level in the campaign. Add meta data here for displaying and awarding
/// the rewards for the level.
/// 
/// 
/// Note: Occupied levels are completed levels that can be
/// attacked and re-won.
/// </summary>
[Serializable]
public class FCampaignLevel : FCampaignLevelBase
{
    /// <summary>
    /// Story events grouped by type. The dictionary stays null until the first event loads
    /// successfully, so each story getter returns null both when the level has no events at all and
    /// when it has none of that type.
    /// </summary>
    protected Dictionary<FLevelInfo.StoryType, List<FStoryEvent>> mStoryEventsDictionary;

    public FCampaignLevel()
    {
    }

    /// <summary>
    /// Returns the list filed under StoryEvent, which is filled from the StoryEvents element. The
    /// game-over, picker and redirect getters below follow the same pattern for their own types.
    /// </summary>
    public List<FStoryEvent> StoryEvents
    {
        get
        {
            if ( mStoryEventsDictionary == null ) 
            { 
                return null; 
            }
            else
            {
                if ( mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.StoryEvent ) )
                {
                    return mStoryEventsDictionary[ FLevelInfo.StoryType.StoryEvent ];
                }
                else
                {
                    return null;
                }
            }
        }
    }

    public List<FStoryEvent> GameOverStoryEvents
    {
        get
        {
            if ( mStoryEventsDictionary == null ) 
            {
                return null; 
            }
            else
            {
                if ( mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.GameOverStoryEvent ) )
                {
                    return mStoryEventsDictionary[ FLevelInfo.StoryType.GameOverStoryEvent ];
                }
                else
                {
                    return null;
                }
            }
        }
    }

    public List<FStoryEvent> HeroPickerTutorialStoryEvents
    {
        get
        {
            if ( mStoryEventsDictionary == null )
            {
                return null;
            }
            else
            {
                if ( mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.PickerStoryEvent ) )
                {
                    return mStoryEventsDictionary[ FLevelInfo.StoryType.PickerStoryEvent ];
                }
                else
                {
                    return null;
                }
            }
        }
    }

    public List<FStoryEvent> RedirectStoryEvents
    {
        get
        {
            if ( mStoryEventsDictionary == null ) 
            { 
                return null;
            }
            else
            {
                if ( mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.RedirectStoryEvent ) )
                {
                    return mStoryEventsDictionary[ FLevelInfo.StoryType.RedirectStoryEvent ];
                }
                else
                {
                    return null;
                }
            }
        }
    }
    /// <summary>
    /// True if level has been won
    /// </summary>
    public bool Won
    {
        get
        {
            // Winning is judged by a saved score above zero for the alternate key, not by the Wins
            // count on the progress record.
            return ( FApp.PlayerData.GetLevelScore( AlternateKey ) > 0 );
        }
    }

    public FPlayer.Types P1Type
    {
        get;
        set;
    }

    public FPlayer.Types P2Type
    {
        get;
        set;
    }

    public string OpponentName
    {
        get;
        set;
    }

    /// <summary>
    /// Write-only. It sets mFilename, which GetFilename and LoadLevel paths fall back to when no
    /// win-specific map applies.
    /// </summary>
    public string Filename
    {
        set { this.mFilename = value; }
    }

    /// <summary>
    /// The name is chosen in a fixed order. An FVP request with a valid FVP filename wins first. A
    /// battleground level uses the entry at BuildableLevel. An occupied level uses the FVP entry. A
    /// level with fewer wins than WinsToOwn uses the entry at index Wins; for example, Wins 1 and
    /// WinsToOwn 3 gives mWinLevelData[1]. Anything else falls through to the key
    /// "Map.&lt;AlternateKey&gt;.VisibleName".
    /// </summary>
    public string VisibleName( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        // The progress record is fetched only when the alternate key is valid. With an invalid
        // key, every branch is skipped and the final fallback is used.
        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );

            if ( mapType == FWorld.MapSubtype.FVP )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VisibleName" );
                }
            }
        }

        if ( levelInfo != null )
        {
            if ( IsBattlegroundLevel )
            {
                if ( levelInfo.BuildableLevel >= 0 && levelInfo.BuildableLevel < mWinLevelData.Count )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.BuildableLevel ].Filename + ".VisibleName" );
                }
            }
            else if ( levelInfo.Occupied )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VisibleName" );
                }
            }
            else if ( levelInfo.Wins < WinsToOwn )
            {
                if ( FUtil.Valid( mWinLevelData[ levelInfo.Wins ].Filename ) )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.Wins ].Filename + ".VisibleName" );
                }
            }
        }

        return FLoc.GetString( "Map." + AlternateKey + ".VisibleName" );
    }

    /// <summary>
    /// Unlike VisibleName, the second branch tests Wins &gt;= WinsToOwn rather than Occupied. There
    /// is also no per-win lookup, so a level that is not yet owned shows its base name.
    /// </summary>
    public string VisibleNameShort( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );

            if ( mapType == FWorld.MapSubtype.FVP )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VisibleName" );
                }
            }
        }

        if ( levelInfo != null )
        {
            if ( IsBattlegroundLevel )
            {
                if ( levelInfo.BuildableLevel >= 0 && levelInfo.BuildableLevel < mWinLevelData.Count )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.BuildableLevel ].Filename + ".VisibleName" );
                }
            }
            else if ( levelInfo.Wins >= WinsToOwn )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VisibleName" );
                }
            }
        }

        return FLoc.GetString( "Map." + AlternateKey + ".VisibleName" );
    }

    /// <summary>
    /// Follows the same order as VisibleName. A level that is not yet owned reads the intro of the
    /// entry at index Wins, which is the map for the next win.
    /// </summary>
    public string IntroText( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );

            if ( mapType == FWorld.MapSubtype.FVP )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".Intro" );
                }
            }
        }

        if ( levelInfo != null )
        {
            if ( IsBattlegroundLevel )
            {
                if ( levelInfo.BuildableLevel >= 0 && levelInfo.BuildableLevel < mWinLevelData.Count )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.BuildableLevel ].Filename + ".Intro" );
                }
            }
            else if ( levelInfo.Wins >= WinsToOwn )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".Intro" );
                }
            }
            else if ( FUtil.Valid( mWinLevelData[ levelInfo.Wins ].Filename ) )
            {
                return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.Wins ].Filename + ".Intro" );
            }
        }

        return FLoc.GetString( "Map." + AlternateKey + ".Intro" );
    }

    /// <summary>
    /// The not-yet-owned branch reads index Wins-1, the map that was just beaten. For example, Wins
    /// 2 reads mWinLevelData[1]. Wins 0 skips to the base key.
    /// </summary>
    public string VictoryText( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );

            if ( mapType == FWorld.MapSubtype.FVP )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VictoryText" );
                }
            }
        }

        if ( levelInfo != null )
        {
            if ( IsBattlegroundLevel )
            {
                if ( levelInfo.BuildableLevel >= 0 && levelInfo.BuildableLevel < mWinLevelData.Count )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.BuildableLevel ].Filename + ".VictoryText" );
                }
            }
            else if ( levelInfo.Wins >= WinsToOwn )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".VictoryText" );
                }
            }
            else if ( levelInfo.Wins != 0 )
            {
                if ( FUtil.Valid( mWinLevelData[ levelInfo.Wins-1 ].Filename ) )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.Wins-1 ].Filename + ".VictoryText" );
                }
            }
        }

        return FLoc.GetString( "Map." + AlternateKey + ".VictoryText" );
    }

    /// <summary>
    /// The not-yet-owned branch reads index Wins, the map currently being attempted, which matches
    /// IntroText.
    /// </summary>
    public string DefeatText( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );

            if ( mapType == FWorld.MapSubtype.FVP )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".DefeatText" );
                }
            }
        }

        if (levelInfo != null)
        {
            if ( IsBattlegroundLevel )
            {
                if ( levelInfo.BuildableLevel >= 0 && levelInfo.BuildableLevel < mWinLevelData.Count )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[ levelInfo.BuildableLevel ].Filename + ".DefeatText" );
                }
            }
            else if ( levelInfo.Wins >= WinsToOwn )
            {
                if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
                {
                    return FLoc.GetString( "Map." + mFVPWinLevelData.Filename + ".DefeatText" );
                }
            }
            else
            {
                if ( FUtil.Valid( mWinLevelData[ levelInfo.Wins ].Filename ) )
                {
                    return FLoc.GetString( "Map." + mWinLevelData[levelInfo.Wins].Filename + ".DefeatText" );
                }
            }
        }

        return FLoc.GetString( "Map." + AlternateKey + ".DefeatText" );
    }

    /// <summary>
    /// Starts from the player's own BuildableLevel for this key, looked up with the extra true
    /// argument. That value is replaced by the selected opponent's BuildableLevel when the opponent
    /// has an entry for this key. The result is 0 when the key is invalid and no opponent entry
    /// exists.
    /// </summary>
    public int GetOpponentLevel()
    {
        int level = 0;

        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey, true );
            level = levelInfo.BuildableLevel;
        }

        Valleza.Server.Data.FCandidateOpponent opponent = Valleza.Server.FServer.Game.SelectedOpponent;
        Valleza.Server.Data.FCandidateOpponentLevel opponentLevel;

        // The opponent's entry, when present, takes precedence over the player's own level.
        if ( opponent != null && opponent.Levels != null && opponent.Levels.TryGetValue( mAlternateKey, out opponentLevel ) )
        {
            level = opponentLevel.BuildableLevel;
        }

        return level;
    }

    /// <summary>
    /// Resolution order. With no progress record, mFilename is returned. A FauxVP territory or an
    /// FVP request, with an opponent selected, uses the entry at the opponent's level. Battleground
    /// edit and repel use the player's BuildableLevel entry. An owned level uses the FVP filename.
    /// Otherwise the entry at index Wins is used. Each branch falls back to mFilename when its
    /// index is out of range or its filename is blank.
    /// </summary>
    public override string GetFilename( FWorld.MapSubtype mapType = FWorld.MapSubtype.None )
    {
        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey, true);
        }

        if ( levelInfo == null )
            return mFilename;

        if ( mTerritoryData != null )
        {
            if ( mTerritoryData.FauxVP || mapType == FWorld.MapSubtype.FVP )
            {
                // With no selected opponent, this branch returns nothing and the checks below
                // decide the filename.
                if ( Valleza.Server.FServer.Game.SelectedOpponent != null )
                {
                    int level = GetOpponentLevel();
                    if ( level >= 0 && level < mWinLevelData.Count )
                    {
                        return mWinLevelData[ level ].Filename;
                    }
                    else
                    {
                        return mFilename;
                    }
                }
            }
        }

        if ( ( mapType == FWorld.MapSubtype.BattlegroundEdit ) || ( mapType == FWorld.MapSubtype.Repel ) )
        {
            int level = levelInfo.BuildableLevel;
            if ( level >= 0 && level < mWinLevelData.Count )
            {
                return mWinLevelData[ level ].Filename;
            }
            else
            {
                return mFilename;
            }
        }

        if ( levelInfo.Wins >= WinsToOwn )
        {
            if ( mFVPWinLevelData != null && FUtil.Valid( mFVPWinLevelData.Filename ) )
            {
                return mFVPWinLevelData.Filename;
            }
            else
            {
                return mFilename;
            }
        }

        // An empty per-win list returns mFilename here.
        if ( mWinLevelData != null && mWinLevelData.Count <= 0 )
        { 
            return mFilename;
        }

        // The map for the next win, at index Wins, is used unless its filename is blank.
        if ( FUtil.Valid( mWinLevelData[ levelInfo.Wins ].Filename ) )
        {
            return mWinLevelData[ levelInfo.Wins ].Filename;
        }
        else
        {
            return mFilename;
        }


    }

    /// <summary>
    /// Loads the map asset from under "Maps/" and parses it with LoadLevelXml. Returns false on an
    /// empty name, a missing asset or a failed parse.
    /// </summary>
    protected override bool LoadLevel( string filename = "" )
    {
        if ( string.IsNullOrEmpty( filename ) )
            return false;

        string path = "Maps/" + filename;
        XmlElement rootElement = FUtil.LoadXmlAsset( path );
        if ( rootElement == null )
            return false;

        if ( !LoadLevelXml( rootElement ) )
            return false;

        return true;
    }

    public override bool LoadXml(  XmlElement root  )
    {
        // Base parsing must succeed first. If it fails, none of the fields below are read.
        if ( !base.LoadXml( root ) )
            return false;

        string buffer;

        buffer = root.GetAttrib( "P1Type", string.Empty );
        FPlayer.Types typeBuffer = FPlayer.Types.None;
        // A missing or unparseable type attribute leaves the player type as None rather than
        // failing the load.
        if ( !FUtil.EnumTryParse<FPlayer.Types>( buffer, ref typeBuffer ) )
        {
            this.P1Type = FPlayer.Types.None;
        }
        else
        {
            this.P1Type = typeBuffer;
        }

        this.P1Civ = root.GetAttrib( "P1Civ", string.Empty );
        // Defaults to 1.0 when the attribute is absent. This is the same value GetResourceHandicap
        // returns when neither player type matches.
        this.P1ResourceHandicap = root.GetAttrib( "P1ResourceHandicap", 1.0f );

        buffer = root.GetAttrib( "P2Type", string.Empty );
        typeBuffer = FPlayer.Types.None;
        if ( !FUtil.EnumTryParse<FPlayer.Types>( buffer, ref typeBuffer ) )
        {
            this.P2Type = FPlayer.Types.None;
        }
        else
        {
            this.P2Type = typeBuffer;
        }



        this.OpponentName = root.GetAttrib( "OpponentName", string.Empty );
        return true;
    }

    /// <summary>
    /// When the cache is empty, it is filled from the entry in PossibleUpgrades whose UID equals
    /// the saved UpgradeUID. If none matches, the cache stays empty and the lookup repeats on every
    /// read. The setter, used by SetCurrentUpgrade, bypasses the lookup.
    /// </summary>
    public string CurrentLootTable
    {
        get
        {
            if ( string.IsNullOrEmpty( mCurrentLootTable ) )
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

                UpgradeData upgrade = this.PossibleUpgrades.Find( x => x.UID == levelInfo.UpgradeUID );
                if ( upgrade != null )
                {
                    this.mCurrentLootTable = upgrade.LootTable;
                }
            }

            return mCurrentLootTable;
        }

        set
        {
            this.mCurrentLootTable = value;
        }
    }

    /// <summary>
    /// A negative value means the craft time has not been resolved yet. It is filled lazily from
    /// the matching upgrade in the same way as CurrentLootTable, and stays negative when no upgrade
    /// matches.
    /// </summary>
    public int CurrentCraftTimeInSeconds
    {
        get
        {
            if ( mCurrentCraftTimeInSeconds < 0 )
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

                UpgradeData upgrade = this.PossibleUpgrades.Find( x => x.UID == levelInfo.UpgradeUID );
                if ( upgrade != null )
                {
                    this.mCurrentCraftTimeInSeconds = upgrade.CraftTimeInSeconds;
                }
            }

            return mCurrentCraftTimeInSeconds;
        }

        set
        {
            this.mCurrentCraftTimeInSeconds = value;
        }
    }

    /// <summary>
    /// Uses the same negative sentinel and lazy lookup as CurrentCraftTimeInSeconds, taking
    /// MaxAmount from the matching upgrade.
    /// </summary>
    public int CurrentMaxCraftAmount
    {
        get
        {
            if ( mCurrentMaxCraftAmount < 0 )
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

                UpgradeData upgrade = this.PossibleUpgrades.Find( x => x.UID == levelInfo.UpgradeUID );
                if ( upgrade != null )
                {
                    this.mCurrentMaxCraftAmount = upgrade.MaxAmount;
                }
            }

            return mCurrentMaxCraftAmount;
        }

        set
        {
            this.mCurrentMaxCraftAmount = value;
        }
    }

    /// <summary>
    /// Returns true is this level can currently be occupied.
    /// </summary>
    public bool CanBeOccupied
    {
        // True only when the level is flagged as occupiable and more than 3600 seconds (one hour)
        // have passed since the last win, measured against FApp.UtcNow. A missing progress record
        // gives false.
        get
        {
            if ( this.mCanBeOccupied )
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

                if ( levelInfo != null )
                {
                    if ( ( FApp.UtcNow - levelInfo.LastWinTime ).TotalSeconds > 3600d )
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true if this level is in the locked (gray) state.
    /// </summary>
    public bool Locked
    {
        get 
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( this.AlternateKey );

            if ( levelInfo != null )
            {
                return levelInfo.Locked;
            }

            // A level with no progress record counts as locked, whereas Occupied and Owned report
            // false in the same case.
            return true;
        }
    }

    /// <summary>
    /// Returns true if this territory is currently occupied (red).
    /// </summary>
    public bool Occupied
    {
        get
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

            if ( levelInfo != null )
            {
                return levelInfo.Occupied;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true if this territory is currently owned (green).
    /// </summary>
    public bool Owned
    {
        get
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(AlternateKey);
            if(levelInfo != null)
            {
                return levelInfo.Owned;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns the number of wins remaining until owned state is achieved.
    /// </summary>
    public int WinsUntilOwned
    {
        // Computes WinsToOwn minus Wins, clamped at zero. For example, WinsToOwn 3 with Wins 1
        // gives 2, and Wins 5 gives 0. With no progress record the result is 1.
        get
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( this.AlternateKey );

            if ( levelInfo == null )
                return 1;

            int wins = this.WinsToOwn - levelInfo.Wins;

            return Mathf.Max( wins, 0 );
        }
    }

    /// <summary>
    /// Mirrors GetRequiredCiv and must stay in step with it. An explicit RequiredCivName wins
    /// first, then the civ of a human P1, then that of a human P2.
    /// </summary>
    public bool HaveRequiredCiv()
    {
        if ( FUtil.Valid( RequiredCivName ) )
        {
            return true;
        }

        if ( P1Type == FPlayer.Types.Human && FUtil.Valid( P1Civ ) )
        {
            return true;
        }

        if ( P2Type == FPlayer.Types.Human && FUtil.Valid( P2Civ ) )
        {
            return true;
        }

        return false;
    }

    public string GetRequiredCiv()
    {
        if ( FUtil.Valid( RequiredCivName ) )
        {
            return RequiredCivName;
        }

        if ( P1Type == FPlayer.Types.Human && FUtil.Valid( P1Civ ) )
        {
            return P1Civ;
        }

        if ( P2Type == FPlayer.Types.Human && FUtil.Valid( P2Civ ) )
        {
            return P2Civ;
        }

        return null;
    }

    /// <summary>
    /// A per-win override is tried first, from the entry at index Wins when the list is long
    /// enough. In that entry a negative handicap means no override. Otherwise the level-wide
    /// handicap of the matching player is used, and 1 is returned when the type matches neither
    /// player. When both players share the type, P1's value is taken.
    /// </summary>
    public float GetResourceHandicap( FPlayer.Types playerType )
    {
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );

        if ( levelInfo != null && mWinLevelData.Count > levelInfo.Wins )
        {
            FWinLevelData winLevelData = mWinLevelData[ levelInfo.Wins ];

            if ( P1Type == playerType && winLevelData.P1ResourceHandicap >= 0 )
            {
                return winLevelData.P1ResourceHandicap;
            }
            else if ( P2Type == playerType && winLevelData.P2ResourceHandicap >= 0 )
            {
                return winLevelData.P2ResourceHandicap;
            }
        }

        if ( P1Type == playerType )
        {
            return P1ResourceHandicap;
        }
        else if ( P2Type == playerType )
        {
            return P2ResourceHandicap;
        }

        return 1f;
    }

    /// <summary>
    /// Maps a score onto the bronze, silver and gold thresholds. For example, with thresholds 100,
    /// 200 and 300, a score of 250 gives 2 stars and 300 gives 3. With testWithWinCheck true, an
    /// unwon level always gives 0; passing false rates the score alone.
    /// </summary>
    public int ComputeStarCountForScore( int score, bool testWithWinCheck = true )
    {
        if ( ( testWithWinCheck && !Won ) || score < BronzeScore )
        {
            return 0;
        }
        else if ( score < SilverScore )
        {
            return 1;
        }
        else if ( score < GoldScore )
        {
            return 2;
        }


        return 3;
    }

    public FNode GetUnlockVisual()
    {
        if ( mWinEffects != null )
        {
            return mWinEffects.GetUnlockVisual();
        }

        return null;
    }

    public int GetStarCount()
    {
        return FApp.PlayerData.GetLevelStars( this.AlternateKey );
    }

    /// <summary>
    /// Tries the localized opponent name of the entry at index Wins, then the level's OpponentName.
    /// As a last resort it returns the unlocalized key "Map.&lt;GetFilename()&gt;.OpponentName"
    /// itself, not a string looked up from it.
    /// </summary>
    public string GetOpponentName()
    {
        string s = string.Empty;

        FLevelInfo levelInfo = null;

        if ( FUtil.Valid( mAlternateKey ) )
        {
            levelInfo = FApp.PlayerData.GetLevelInfo( mAlternateKey );
        }

        if ( levelInfo != null && levelInfo.Wins < mWinLevelData.Count )
        {
            s = FLoc.GetString( mWinLevelData[ levelInfo.Wins ].OpponentName, true );
        }

        if ( !FUtil.Valid( s ) )
        {
            s = FLoc.GetString( OpponentName, true );
        }

        if ( !FUtil.Valid( s ) )
        {
            s = "Map." + GetFilename() + ".OpponentName";
        }

        return s;
    }

    /// <summary>
    /// Applies each win effect to playerData except effects whose exact type is
    /// FEffectUnlockNextLevel, which are never applied here. Those flagged
    /// UnlockWithFastForwardToLevel are queued instead. Because the check is on the exact type,
    /// subclasses of that effect take the default Apply path.
    /// </summary>
    public void ApplyPreviousLevelWinEffects( FPlayerData playerData )
    {
        if ( mWinEffects != null )
        {
            for ( int i = 0; i < mWinEffects.GetNumEffects(); ++i )
            {
                FEffect effect = mWinEffects.GetEffect( i );

                if ( effect != null )
                {
                    bool shouldDefaultApply = true;

                    if ( effect.GetType() == typeof( FEffectUnlockNextLevel ) )
                    {
                        shouldDefaultApply = false;

                        FEffectUnlockNextLevel nextLevel = effect as FEffectUnlockNextLevel;
                        if ( nextLevel != null )
                        {
                            if ( nextLevel.UnlockWithFastForwardToLevel )
                            {
                                // The queue is FApp.PlayerData's, not the playerData argument.
                                FApp.PlayerData.UnlockNextLevels.Add( nextLevel );
                            }
                        }
                    }

                    if ( shouldDefaultApply )
                    {
                        effect.Apply( playerData );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Determine if a level unlocks at a specific level of the castle.
    /// </summary>
    public bool UnlocksAt( int level, out int unlockLevel )
    {
        // int.MaxValue stands for "no castle requirement". The loop keeps the last building-level
        // requirement it finds, so with several of them only the last one is compared.
        unlockLevel = int.MaxValue;

        for ( int i = 0; i < mRequirements.Count; ++i )
        {
            FLootRequirementBuildingLevel castleRequirement = mRequirements[i] as FLootRequirementBuildingLevel;
            if ( castleRequirement != null )
            {
                unlockLevel = castleRequirement.Level;
            }
        }

        if ( level == unlockLevel )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the string showing the details of how to unlock this item.
    /// </summary>
    public string GetLockedDetails( FPlayer player )
    {
        // Joins the fail string of each requirement the player does not pass, each followed by a
        // newline, and builds a fresh FLootContext for every evaluation. Returns an empty string
        // when all requirements pass.
        string unlockStrings = string.Empty;

        for ( int i = 0; i < mRequirements.Count; ++i )
        {
            bool didPass = mRequirements[i].Evaluate( new FLootContext( player ) );
            if ( !didPass )
            {
                unlockStrings += mRequirements[i].GetFailString();
                unlockStrings += "\n";
            }
        }

        if ( FUtil.Valid( unlockStrings ) )
        {
            return unlockStrings;
        }


        return string.Empty;
    }

    /// <summary>
    /// The index is clamped to the last entry. For example, with three entries index 7 returns
    /// entry 2. An empty list or a negative index gives null.
    /// </summary>
    public FWinLevelData GetWinLevelData( int index )
    {
        if ( mWinLevelData.Count > 0 && index >= 0 )
        {
            int actualIndex = Mathf.Min( index, mWinLevelData.Count - 1 );
            return mWinLevelData[ actualIndex ];
        }

        return null;
    }

    public void GetUnlockStrings( List<string> r )
    {
        if ( mWinEffects != null )
            mWinEffects.GetUnlockStrings( r );
    }

    public FItemType GetUnlockItemType()
    {
        if ( mWinEffects != null )
        {
            return mWinEffects.GetUnlockItemType();
        }

        return null;
    }

    public FUpgrade GetUnlockUpgrade()
    {
        if ( mWinEffects != null )
        {
            return mWinEffects.GetUnlockUpgrade();
        }

        return null;
    }

    /// <summary>
    /// Copies the chosen upgrade's values into the cached fields, so the lazy getters return them
    /// without a lookup. It then stores the upgrade's UID on the progress record and saves, so
    /// later lookups by UpgradeUID find the same upgrade.
    /// </summary>
    public void SetCurrentUpgrade( int index )
    {
        if ( index < PossibleUpgrades.Count )
        {
            this.CurrentCraftTimeInSeconds = PossibleUpgrades[index].CraftTimeInSeconds;
            this.CurrentLootTable = PossibleUpgrades[index].LootTable;
            this.CurrentMaxCraftAmount = PossibleUpgrades[index].MaxAmount;

            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( AlternateKey );
            levelInfo.UpgradeUID = PossibleUpgrades[index].UID;
            FApp.PlayerData.Save();
        }
    }

    public bool GetUpgradeType( int index, out LevelUpgradeType upgradeType )
    {
        bool didFind = false;

        // Past the end of the list, the method returns false and sets the type to None.
        if ( index < PossibleUpgrades.Count )
        {
            upgradeType = PossibleUpgrades[ index ].Type;
            didFind = true;
        }
        else
        {
            upgradeType = LevelUpgradeType.None;
        }

        return didFind;
    }

    protected override string GetUpgradeDisplayName( LevelUpgradeType type )
    {
        return FLoc.GetStringOrNull( "TerritoryUpgrade.GoldMine" );
    }

    protected override void ProcessChildNode( XmlNode child )
    {
        // The base class handles the child first. Three story groups are then recognised.
        // StoryEvents and RedirectStoryEvents stamp each event with the group's TutorialName and
        // LevelName attributes, while GameOverStoryEvents does not. Non-element children are
        // skipped, and events whose LoadXml fails are dropped.
        base.ProcessChildNode( child );

        if ( child.Name == "StoryEvents" )
        {
            XmlElement storyEvents = child as XmlElement;
            string tutorialName = string.Empty;
            string levelName = string.Empty;
            if ( storyEvents != null )
            {
                tutorialName = storyEvents.GetAttrib(
                    "TutorialName", string.Empty );
                levelName = storyEvents.GetAttrib( "LevelName", string.Empty );
            }

            foreach ( XmlNode storyEventNode in child.ChildNodes )
            {
                if ( storyEventNode.NodeType != XmlNodeType.Element )
                {
                    continue;
                }

                XmlElement storyEventRoot = storyEventNode as XmlElement;

                FStoryEvent storyEvent = new FStoryEvent();
                bool didLoad = storyEvent.LoadXml( storyEventRoot );

                if ( didLoad )
                {
                    // The dictionary and each type's list are created on the first event that
                    // loads successfully for that type.
                    if ( mStoryEventsDictionary == null )
                    {
                        mStoryEventsDictionary = new Dictionary<FLevelInfo.StoryType, List<FStoryEvent>>();
                    }

                    if ( !mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.StoryEvent ) )
                    {
                        mStoryEventsDictionary.Add( FLevelInfo.StoryType.StoryEvent, new List<FStoryEvent>() );
                    }

                    List<FStoryEvent> storyEventList = null;
                    if ( mStoryEventsDictionary.TryGetValue( FLevelInfo.StoryType.StoryEvent, out storyEventList ) )
                    {
                        if ( storyEventList == null )
                        {
                            storyEventList = new List<FStoryEvent>();
                        }

                        storyEvent.TutorialName = tutorialName;
                        storyEvent.LevelName = levelName;

                        storyEventList.Add( storyEvent );
                    }
                }
            }
        }
        else if ( child.Name == "GameOverStoryEvents" )
        {
            foreach ( XmlNode gameOverStoryEventNode in child.ChildNodes )
            {
                if ( gameOverStoryEventNode.NodeType != XmlNodeType.Element )
                {
                    continue;
                }

                XmlElement gameOverStoryEventRoot = gameOverStoryEventNode as XmlElement;

                FStoryEvent storyEvent = new FStoryEvent();
                bool didLoad = storyEvent.LoadXml( gameOverStoryEventRoot );

                if ( didLoad )
                {
                    if ( mStoryEventsDictionary == null )
                    {
                        mStoryEventsDictionary = new Dictionary<FLevelInfo.StoryType, List<FStoryEvent>>();
                    }

                    if ( !mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.GameOverStoryEvent ) )
                    {
                        mStoryEventsDictionary.Add( FLevelInfo.StoryType.GameOverStoryEvent, new List<FStoryEvent>() );
                    }

                    List<FStoryEvent> gameOverStoryEventList = null;
                    if ( mStoryEventsDictionary.TryGetValue( FLevelInfo.StoryType.GameOverStoryEvent, out gameOverStoryEventList ) )
                    {
                        if ( gameOverStoryEventList == null )
                        {
                            gameOverStoryEventList = new List<FStoryEvent>();
                        }

                        gameOverStoryEventList.Add( storyEvent );
                    }
                }
            }
        }
        else if ( child.Name == "RedirectStoryEvents" )
        {
            XmlElement redirectStoryEvents = child as XmlElement;
            string tutorialName = string.Empty;
            string levelName = string.Empty;

            if ( redirectStoryEvents != null )
            {
                tutorialName = redirectStoryEvents.GetAttrib(
                    "TutorialName", string.Empty );
                levelName = redirectStoryEvents.GetAttrib( "LevelName", string.Empty );
            }

            foreach ( XmlNode redirectStoryEventNode in child.ChildNodes )
            {
                if ( redirectStoryEventNode.NodeType != XmlNodeType.Element )
                {
                    continue;
                }

                XmlElement redirectStoryEventRoot = redirectStoryEventNode as XmlElement;

                FStoryEvent storyEvent = new FStoryEvent();
                bool didLoad = storyEvent.LoadXml( redirectStoryEventRoot );

                if ( didLoad )
                {
                    if ( mStoryEventsDictionary == null )
                    {
                        mStoryEventsDictionary = new Dictionary<FLevelInfo.StoryType, List<FStoryEvent>>();
                    }

                    if ( !mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.RedirectStoryEvent ) )
                    {
                        mStoryEventsDictionary.Add( FLevelInfo.StoryType.RedirectStoryEvent, new List<FStoryEvent>() );
                    }

                    List<FStoryEvent> redirectStoryEventList = null;
                    if ( mStoryEventsDictionary.TryGetValue( FLevelInfo.StoryType.RedirectStoryEvent, out redirectStoryEventList ) )
                    {
                        if ( redirectStoryEventList == null )
                        {
                            redirectStoryEventList = new List<FStoryEvent>();
                        }

                        storyEvent.TutorialName = tutorialName;
                        storyEvent.LevelName = levelName;

                        redirectStoryEventList.Add( storyEvent );
                    }
                }
            }
        }
    }

    protected override void ProcessCardNode( XmlNode cardChild )
    {
        // Reads picker tutorial events nested in a PickerTutorialEvent card node into the
        // PickerStoryEvent list. Non-element nodes are ignored at both levels.
        base.ProcessCardNode( cardChild );

        if ( cardChild.NodeType != XmlNodeType.Element )
            return;

        XmlElement cardBehaviorNode = cardChild as XmlElement;

        if ( cardBehaviorNode.Name == "PickerTutorialEvent" )
        {
            foreach ( XmlNode pickerTutorialEventNode in cardBehaviorNode.ChildNodes )
            {
                if ( pickerTutorialEventNode.NodeType != XmlNodeType.Element )
                {
                    continue;
                }

                XmlElement pickerTutorialEventRoot = pickerTutorialEventNode as XmlElement;

                PickerTutorialStoryEvent storyEvent = new PickerTutorialStoryEvent();
                bool didLoad = storyEvent.LoadXml( pickerTutorialEventRoot );

                // When the event names a card known to FApp.CardManager, its Text is treated as a
                // composite format string, and the card's visible name is placed into {0}.
                if ( didLoad && !string.IsNullOrEmpty( storyEvent.mCardName ) )
                {
                    FCard card = FApp.CardManager.GetCard( storyEvent.mCardName );

                    if ( card != null )
                    {
                        string s = string.Format( storyEvent.Text, card.VisibleName );
                        storyEvent.Text = s;
                    }
                }

                // An event is stored even when its card is unknown. In that case its text stays
                // unformatted.
                if ( didLoad )
                {
                    if ( mStoryEventsDictionary == null )
                    {
                        mStoryEventsDictionary = new Dictionary<FLevelInfo.StoryType, List<FStoryEvent>>();
                    }

                    if ( !mStoryEventsDictionary.ContainsKey( FLevelInfo.StoryType.PickerStoryEvent ) )
                    {
                        mStoryEventsDictionary.Add( FLevelInfo.StoryType.PickerStoryEvent, new List<FStoryEvent>() );
                    }

                    List<FStoryEvent> storyEventList = null;
                    if ( mStoryEventsDictionary.TryGetValue( FLevelInfo.StoryType.PickerStoryEvent, out storyEventList ) )
                    {
                        if ( storyEventList == null )
                        {
                            storyEventList = new List<FStoryEvent>();
                        }

                        storyEventList.Add( storyEvent );
                    }
                }
            }
        }
    }
}
