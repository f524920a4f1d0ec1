/*
 * Keeps a list of player profiles in PlayerProfiles.xml and tracks which one is active. Each
 * Profile holds a small summary of gold, level, upgrades, life-regen time and save time, so a menu
 * can show it without loading that profile's full save file. Init must run before anything else,
 * because Save writes through the save file that Init creates and ActiveProfile reads the active
 * name that Init sets. Changing ActiveProfile first snapshots the outgoing profile, then saves the
 * list, reloads player data for the new profile and reapplies its upgrades. AddProfile and
 * DeleteProfile save the list and raise ProfileListChanged.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class FProfileManager
{
    protected const string sProfilesFilename = "PlayerProfiles.xml";
    protected const string sDefaultProfileName = "Default";

    public static event Action ActiveChanged;
    public static event Action ProfileListChanged;

    private FProfileManager()
    {
    }

    public class Profile
    {
        protected string mName;
        protected string mFilename;

        protected int mGold;
        protected int mLevel;
        protected int mUpgrades;

        protected DateTime mLifeRegenTime = DateTime.MinValue;
        protected DateTime mSaveTime = DateTime.MinValue;


        public Profile(string name, string filename = null)
        {
            if (filename == null)
            {
                // With no filename given, the player-data file name is built from the profile
                // name, so a profile named "A" uses "PlayerData_A.xml".
                filename = string.Format("PlayerData_{0}.xml", name);
            }

            mName = name;
            mFilename = filename;
        }


        public string Name { get { return mName; } }
        public int Gold { get { return mGold; } }
        public int Level { get { return mLevel; } }
        public int Upgrades { get { return mUpgrades; } }
        public DateTime LifeRegenTime { get { return mLifeRegenTime; } }
        public DateTime SaveTime { get { return mSaveTime; } }
        public string Filename { get { return mFilename; } }
        /// <summary>
        /// The active profile refreshes its snapshot from live player data before the text is
        /// built, while inactive profiles show their last saved values.
        /// </summary>
        public string Status
        {
            get
            {
                if (Active)
                {
                    // Update our status.
                    Update();
                }

                StringBuilder status = new StringBuilder();

                status.Append("Level: ");
                status.Append(mLevel);

                status.Append("\nGold: ");
                status.Append(mGold);

                status.Append("\nUpgrades: ");
                status.Append(mUpgrades);

                status.Append("\nSave Time: ");
                // A profile that has never been saved prints the date of DateTime.MinValue here.
                status.Append(mSaveTime.ToLongDateString());

                return status.ToString();
            }
        }

        /// <summary>
        /// This compares references with the dictionary entry for the active name, so only the
        /// instance stored in the profile list counts as active.
        /// </summary>
        public bool Active { get { return this == FProfileManager.ActiveProfile; } }
        public bool IsDefault { get { return mName == sDefaultProfileName; } }
        public bool IsDeletable { get { return (Active == false && IsDefault == false); } }
        /// <summary>
        /// SaveTime stays at DateTime.MinValue until Update or loaded XML sets it, so Empty means
        /// the profile has no recorded snapshot.
        /// </summary>
        public bool Empty { get { return mSaveTime == DateTime.MinValue; } }

        public override string ToString()
        {
            return string.Format("Profile '{0}': Filename='{1}', SaveTime={2}", mName, mFilename, mSaveTime);
        }


        /// <summary>
        /// Copies the summary fields from the loaded player data and stamps SaveTime with local
        /// now. When no player data is loaded it does nothing and keeps the old values.
        /// </summary>
        public void Update()
        {
            if (FApp.PlayerData != null)
            {
                mLevel = FApp.PlayerData.CurrentStoryLevel;
                mGold = FApp.PlayerData.Gold;
                mUpgrades = FApp.PlayerData.GetUpgradesOwnedCount();
                mLifeRegenTime = FApp.PlayerData.LifeRegenTime;
                mSaveTime = DateTime.Now;
            }
        }


        /// <summary>
        /// Reads the name from an attribute and the summary from child elements, with the same
        /// element names that ToXmlElement writes. A missing Filename element gives an empty
        /// string, not null, so the constructor does not derive a name for it. A missing date
        /// element passes an empty string to XmlConvert.ToDateTime, which throws, and Init's catch
        /// handles that exception.
        /// </summary>
        public static Profile Create(XmlElement profileXml)
        {
            string name = profileXml.GetAttribute("Name");
            string filename = profileXml.GetChildValue("Filename", string.Empty);

            Profile profile = new Profile(name, filename);

            // Saved data about the profile which can be queried without loading the full save file.
            profile.mGold = profileXml.GetChildValue("Gold", 0);
            profile.mLevel = profileXml.GetChildValue("Level", 0);
            profile.mUpgrades = profileXml.GetChildValue("Upgrades", 0);
            profile.mLifeRegenTime = XmlConvert.ToDateTime(profileXml.GetChildValue("LifeRegenTime", string.Empty), XmlDateTimeSerializationMode.Local);
            profile.mSaveTime = XmlConvert.ToDateTime(profileXml.GetChildValue("SaveTime", string.Empty), XmlDateTimeSerializationMode.Local);

            return profile;
        }

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement profileElement = doc.CreateElement("Profile");

            profileElement.AddAttribute("Name", mName);

            profileElement.AddChild("Gold", mGold);
            profileElement.AddChild("Level", mLevel);
            profileElement.AddChild("Upgrades", mUpgrades);
            // Dates are written and read in Local mode on both sides, so a value keeps its local
            // clock time when it goes through the file and back.
            profileElement.AddChild("LifeRegenTime", XmlConvert.ToString(mLifeRegenTime, XmlDateTimeSerializationMode.Local));
            profileElement.AddChild("SaveTime", XmlConvert.ToString(mSaveTime, XmlDateTimeSerializationMode.Local));

            profileElement.AddChild("Filename", mFilename);

            return profileElement;
        }

        /// <summary>
        /// Deletes the profile's player-data file, except for the Default profile, whose file is
        /// kept.
        /// </summary>
        public void CleanUp()
        {
            if (IsDefault == false)
            {
                // Remove our file from disk.
                FSaveFile saveFile = new FSaveFile(mFilename, true, true, false, true);
                saveFile.Delete();
            }
        }
    }


    /// <summary>
    /// Keyed by profile name, and each key must equal the stored Profile's Name, because
    /// ActiveProfile and Active look profiles up by that name.
    /// </summary>
    protected static Dictionary<string, Profile> sProfiles = new Dictionary<string, Profile>();
    protected static string sActiveProfileName = null;

    protected static FSaveFile sSaveFile = null;

    public static Dictionary<string, Profile> Profiles { get { return sProfiles; } }
    /// <summary>
    /// Builds a new list on every read. Default always comes first and the rest follow
    /// string.CompareTo order, so keys {"B", "Default", "A"} give Default, A, B.
    /// </summary>
    public static List<Profile> ProfilesSorted
    {
        get
        {
            List<string> profileNames = new List<string>(sProfiles.Keys);

            profileNames.Sort(delegate(string a, string b)
            {
                if (a == b)
                {
                    return 0;
                }

                if (a == sDefaultProfileName)
                {
                    return -1;
                }

                if (b == sDefaultProfileName)
                {
                    return 1;
                }

                return a.CompareTo(b);
            });

            List<Profile> profiles = new List<Profile>(sProfiles.Count);

            foreach (string name in profileNames)
            {
                profiles.Add(sProfiles[name]);
            }

            return profiles;
        }
    }

    public static Profile ActiveProfile
    {
        get
        {
            // Indexes the dictionary by the active name, so reading this before Init has set a
            // name throws instead of returning null.
            return sProfiles[sActiveProfileName];
        }

        set
        {
            // Does nothing when the profile is not in the list or is already active, so no reload
            // or event happens in those cases.
            if (sProfiles.ContainsKey(value.Name) == true && value.Name != sActiveProfileName)
            {
                // Update our current profile.
                sProfiles[sActiveProfileName].Update();

                // The outgoing profile was updated before the name changes, so the Save below
                // stores its final summary together with the new Active attribute.
                sActiveProfileName = value.Name;

                // Save/update profile data.
                Save();

                // Upgradeable data is reset before the new player data is loaded, and owned
                // upgrades are applied only after that load, so the new profile's upgrades replace
                // the old ones.
                FApp.ResetUpgradeableData();

                // Update player data.
                FApp.ReloadPlayerData();

                // Apply upgrades.
                FApp.UpgradeManager.ApplyOwnedUpgrades(FApp.PlayerData);

                if (ActiveChanged != null)
                {
                    ActiveChanged();
                }
            }
        }
    }

    public static void Init()
    {
        // Save and CleanUp depend on this field being set here before they are called.
        sSaveFile = new FSaveFile(sProfilesFilename, true, true, true, true);
        sSaveFile.Load();

        string rawData = sSaveFile.DataAsUTF8String;

        // No data means there is no profile file yet, so the list starts with the Default profile
        // only.
        if (rawData == null)
        {
            // Populate profiles with defaults.
            PopulateDefault();
        }
        else
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml(rawData);

                XmlElement root = doc.DocumentElement;

                if (root == null)
                {
                    // Failure.
                    return;
                }

                // Any exception thrown while parsing or while building a profile, such as a
                // duplicate name or a bad date, falls through to the catch below.
                Load(root);
            }
            catch (Exception)
            {
                // Our save is likely corrupt. Do not let them save over it until next save.
                sProfiles.Clear();
                // The list is cleared first because PopulateDefault uses Dictionary.Add, which
                // would throw on a Default entry left behind by a Load that stopped partway.
                PopulateDefault();
            }
        }
    }

    /// <summary>
    /// With no name given, the code picks the first free single character counting up from 'A', so
    /// when "A" and "B" exist the new profile is "C". An explicit name that already exists returns
    /// without saving or raising the event.
    /// </summary>
    public static void AddProfile(string name = null)
    {
        if (name == null)
        {
            int tryCount = 65; // 'A'

            do
            {
                name = ((char)(tryCount++)).ToString();
            }
            while (sProfiles.ContainsKey(name) == true);
        }

        if (sProfiles.ContainsKey(name) == true)
        {
            return;
        }

        Profile newProfile = new Profile(name);

        sProfiles.Add(name, newProfile);

        Save();

        if (ProfileListChanged != null)
        {
            ProfileListChanged();
        }
    }

    /// <summary>
    /// An unknown name is ignored. Otherwise the entry is removed first, its file is cleaned up
    /// (Default's file is kept by CleanUp), and then the list is saved and listeners are told.
    /// </summary>
    public static void DeleteProfile(string name)
    {
        Profile profile;

        if (sProfiles.TryGetValue(name, out profile) == true)
        {
            sProfiles.Remove(name);

            profile.CleanUp();

            Save();

            if (ProfileListChanged != null)
            {
                ProfileListChanged();
            }
        }
    }

    /// <summary>
    /// Writes a "ComboProfiles" root with an Active attribute and one Profile element per entry,
    /// replacing the whole profile file through sSaveFile.
    /// </summary>
    protected static void Save()
    {
        XmlElement root = FUtil.CreateXmlDoc("ComboProfiles", "Active", sActiveProfileName);

        foreach (KeyValuePair<string, Profile> kvp in sProfiles)
        {
            root.AppendChild(kvp.Value.ToXmlElement(root.OwnerDocument));
        }

        sSaveFile.Save(root);
    }

    /// <summary>
    /// Only Profile elements directly under the root are read. If the stored Active name is not
    /// among them, Default becomes active, even when the file holds no Default entry.
    /// </summary>
    protected static void Load(XmlElement root)
    {
        Profile profile;

        XmlNodeList profileElements = root.SelectNodes("Profile");

        foreach (XmlNode xmlNode in profileElements)
        {
            profile = Profile.Create((XmlElement)xmlNode);

            sProfiles.Add(profile.Name, profile);
        }

        string activeProfileName = root.GetAttribute("Active");

        if (sProfiles.ContainsKey(activeProfileName) == true)
        {
            sActiveProfileName = activeProfileName;
        }
        else
        {
            sActiveProfileName = sDefaultProfileName;
        }
    }

    /// <summary>
    /// Default uses "PlayerData.xml" instead of the derived "PlayerData_Default.xml". Update fills
    /// its summary only if player data is already loaded.
    /// </summary>
    protected static void PopulateDefault()
    {
        Profile defaultProfile = new Profile(sDefaultProfileName, "PlayerData.xml");

        // Update with defaults.
        defaultProfile.Update();

        sProfiles.Add(sDefaultProfileName, defaultProfile);

        sActiveProfileName = sDefaultProfileName;
    }
}
