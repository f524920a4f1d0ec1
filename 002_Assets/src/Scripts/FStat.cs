/*
 * Tracks gameplay and economy counters as static stat items held in one name-keyed registry, and
 * turns them into a per-session summary event and saved player data. Init registers every public
 * static FStatItem field under its field name, and GetOrCreateStat and LoadPlayerData add further
 * items at run time. SessionStart closes out the previous session: it adds that session's length
 * to the lifetime total, logs a summary built from that session's counts, then tells each item
 * that a new session began. Init needs to run before LoadPlayerData, so that loaded values land in
 * the static field instances rather than in extra objects that Init would then replace.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FStat
{
    /// <summary>
    /// Init picks up each static counter through reflection, so adding a field here is enough to
    /// register, save and load it under its field name.
    /// </summary>
    public static FStatItemCounterInt Match4 = new FStatItemCounterInt();
    public static FStatItemCounterInt Match5 = new FStatItemCounterInt();
    public static FStatItemCounterInt MatchSpecial = new FStatItemCounterInt();
    public static FStatItemCounterInt PowersUsed = new FStatItemCounterInt();
    public static FStatItemCounterInt PlayerXPEarned = new FStatItemCounterInt();
    public static FStatItemCounterInt GoldEarned = new FStatItemCounterInt();
    public static FStatItemCounterInt GoldSpent = new FStatItemCounterInt();
    public static FStatItemCounterInt SuppliesEarned = new FStatItemCounterInt();
    public static FStatItemCounterInt SuppliesSpent = new FStatItemCounterInt();
    public static FStatItemCounterInt GemsEarned = new FStatItemCounterInt();
    public static FStatItemCounterInt GemsSpent = new FStatItemCounterInt();
    public static FStatItemCounterInt LivesSent = new FStatItemCounterInt();
    public static FStatItemCounterInt LivesReceived = new FStatItemCounterInt();
    public static FStatItemCounterInt EpisodeTokensSent = new FStatItemCounterInt();
    public static FStatItemCounterInt EpisodeTokensReceived = new FStatItemCounterInt();
    public static FStatItemCounterInt ServerRequests = new FStatItemCounterInt();
    public static FStatItemCounterInt ForcedShuffles = new FStatItemCounterInt();

    // The base stat items we are going to track.

    protected static Dictionary<string, FStatItem> mItems = new Dictionary<string, FStatItem>();
    /// <summary>
    /// Both totals are saved as attributes of the Stats element and restored by LoadPlayerData;
    /// SessionStart increments the count and adds each finished session's seconds.
    /// </summary>
    protected static int mSessionCount = 0;
    protected static int mLifetimeSessionTime = 0;

    public static void Init()
    {
        // find all stat items and add them to the world

        const System.Reflection.BindingFlags kBindings = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy;
        // FlattenHierarchy together with Static also returns public static fields declared on base
        // types; only fields whose type derives from FStatItem are kept.
        System.Reflection.FieldInfo[] aFields = typeof(FStat).GetFields(kBindings);
        foreach (System.Reflection.FieldInfo fieldInfo in aFields)
        {
            if (typeof(FStatItem).IsAssignableFrom(fieldInfo.FieldType))
            {
                // Registering by field name means a later GetOrCreateStat or load with the same
                // name returns this static instance instead of creating a new one.
                mItems[fieldInfo.Name] = fieldInfo.GetValue(null) as FStatItem;
                mItems[fieldInfo.Name].Name = fieldInfo.Name;
            }
        }
    }

    // The number of sessions started.

    public static int SessionCount { get { return mSessionCount; } }

    // The total duration in seconds that the player has used the game.

    public static int LifetimeSessionTime { get { return mLifetimeSessionTime; } }

    // Create dynamic stats.

    public static T GetOrCreateStat<T>(string name) where T : FStatItem, new()
    {
        FStatItem item = GetStat(name);
        if (item != null)
        {
            // An existing item of a different type makes this cast throw InvalidCastException, so
            // one name has to be used with one stat type.
            return (T)item;
        }

        item = new T();
        mItems[name] = item;
        item.Name = name;

        return (T)item;
    }

    // Global functions.

    public static FStatItem GetStat(string name)
    {
        FStatItem item = null;
        mItems.TryGetValue(name, out item);
        return item;
    }

    public static void LevelStart()
    {
        foreach (KeyValuePair<string, FStatItem> item in mItems)
        {
            item.Value.LevelStart();
        }
    }

    public static void SessionStart()
    {
        // Save the date/time of last play

        FApp.PlayerData.LastSessionDateTime = FApp.PlayerData.SessionSavedDateTime;
        // Only the whole-hour part of the offset is kept, so +5:30 is recorded as "5" and -3:30 as
        // "-3".
        FApp.PlayerData.LastSessionTimeZone = TimeZone.CurrentTimeZone.GetUtcOffset(FApp.Now).Hours.ToString();

        // Send out stats for last session

        TimeSpan diff = (FApp.PlayerData.SessionSavedDateTime - FApp.PlayerData.SessionStartDateTime);
        // This is the length of the session that just ended, measured from its start stamp to its
        // last saved stamp; for example, 10:00:00 to 10:12:30 gives 750 seconds, and a saved stamp
        // earlier than the start clamps to 0.
        int sessionDuration = (int)diff.TotalSeconds;
        if (sessionDuration < 0)
        {
            sessionDuration = 0;
        }

        mLifetimeSessionTime += sessionDuration;

        // No summary is sent while the count is still 0; because the count is restored from saved
        // data, this is only the case on the first session ever.
        if (mSessionCount > 0)
        {
            Dictionary<string, object> stats;

            stats = new Dictionary<string, object>();

            stats["match4"] = Match4.SessionTotal;
            stats["match5"] = Match5.SessionTotal;
            stats["match_special"] = MatchSpecial.SessionTotal;
            stats["crystals_used"] = PowersUsed.SessionTotal;

            // The hint flag is reported inverted: hints count as on when ManualHints is false.
            stats["config_hints_on"] = FApp.PlayerData.ManualHints ? 0 : 1;
            stats["config_healthbars_on"] = FApp.PlayerData.HitpointBarsAlwaysOn ? 1 : 0;
            stats["config_sound_on"] = FApp.SoundManager.EffectVolume > 0f ? 1 : 0;
            stats["config_music_on"] = FApp.SoundManager.MusicVolume > 0f ? 1 : 0;

            stats["lives_sent"] = LivesSent.SessionTotal;
            stats["lives_collected"] = LivesReceived.SessionTotal;
            stats["episode_tokens_sent"] = EpisodeTokensSent.SessionTotal;
            stats["episode_tokens_collected"] = EpisodeTokensReceived.SessionTotal;
            stats["lives_sent_total"] = LivesSent.LifetimeTotal;
            stats["lives_collected_total"] = LivesReceived.LifetimeTotal;
            stats["episode_tokens_sent_total"] = EpisodeTokensSent.LifetimeTotal;
            stats["episode_tokens_collected_total"] = EpisodeTokensReceived.LifetimeTotal;
            stats["server_requests"] = ServerRequests.SessionTotal;
            
            stats["session_duration"] = sessionDuration;

            // upgrade stats

            foreach (KeyValuePair<string, int> pair in FApp.PlayerData.UpgradesOwnedOrder)
            {
                // Each owned upgrade adds one entry, and the "upgrade_" prefix keeps these keys
                // from overwriting the fixed keys above.
                stats["upgrade_" + pair.Key] = pair.Value;
            }

            // Log consumables (hardware)

            FApp.ConsumableManager.AddSessionStats(stats);

            // The summary is sent before the items are told a new session began at the end of this
            // method, so the SessionTotal values read above still belong to the session that just
            // ended.
            FMixpanel.LogEvent("session_summary", stats);
        }

        mSessionCount++;

        // Reset the session start date time so the next session starts at this time, not when you first entered main screen.

        FApp.PlayerData.SessionStartDateTime = FApp.UtcNow;
        FApp.PlayerData.SessionSavedDateTimeLocked = false;

        foreach (KeyValuePair<string, FStatItem> item in mItems)
        {
            item.Value.SessionStart();
        }
    }

    public static void Log()
    {
        foreach (KeyValuePair<string, FStatItem> item in mItems)
        {
            item.Value.Log();
        }
    }

    // Read/Write from XML.

    public static void SavePlayerData(XmlElement root)
    {
        root = root.AddChild("Stats");

        root.AddAttribute("SessionCount", mSessionCount);
        root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime);

        // save out all the items with a stat type

        foreach (KeyValuePair<string, FStatItem> item in mItems)
        {
            // Each stat is written with its registry name and its runtime type name;
            // LoadPlayerData needs both and skips an element that lacks either.
            XmlElement itemRoot = root.AddChild("Stat", null, "Name", item.Key);
            // find the typename
            itemRoot.AddAttribute("Type", item.Value.GetType().ToString());
            item.Value.SavePlayerData(itemRoot);
        }
    }

    /// <summary>
    /// Maps a saved Type attribute back to a class; only FStatItemCounterInt is recognised, so
    /// stats of any other type are skipped on load.
    /// </summary>
    public static Type GetTypeFromName(string typeName)
    {
        if (typeName == "FStatItemCounterInt")
        {
            return typeof(FStatItemCounterInt);
        }

        return null;
    }

    public static void LoadPlayerData(XmlElement root)
    {
        // A save without a Stats element leaves every counter and total unchanged.
        root = root.GetChild("Stats");

        if (root == null)
        {
            return;
        }

        mSessionCount = root.GetAttrib("SessionCount", mSessionCount);
        mLifetimeSessionTime = root.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime);

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement itemRoot = node as XmlElement;

            // get the name

            string name = itemRoot.GetAttrib("Name");

            if (name == null)
            {
                continue;
            }

            // get what type we should be

            string typeName = itemRoot.GetAttrib("Type");

            if (typeName == null)
            {
                continue;
            }

            // get the appropriate type

            Type type = FStat.GetTypeFromName(typeName);

            if (type == null)
            {
                continue;
            }

            // either we already have an item that exists, or we don't.  If we
            // do, we simply insure it is populated, otherwise, we'll attempt
            // to create and initialize it based on the type.

            FStatItem item = GetStat(name);

            // An existing item, such as a static counter registered by Init, is loaded in place;
            // if its type differs from the saved type, the saved data is ignored rather than
            // replacing the item.
            if (item != null)
            {
                if (type != item.GetType())
                {
                    continue;
                }
            }
            else
            {
                // create it, add it, and name it

                item = (FStatItem)Activator.CreateInstance(type);
                // A saved stat with no registered item is recreated from its type, so dynamic
                // stats made by GetOrCreateStat survive a save and load.
                mItems[name] = item;
                item.Name = name;
            }

            // load the data

            item.LoadPlayerData(itemRoot);
        }
    }
}
