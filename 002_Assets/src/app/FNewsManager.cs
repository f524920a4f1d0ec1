/*
 * Loads the news feed for the app from the server's /News/News.xml and turns it into a list of
 * news items sorted by ID. The same file also carries ad placements, experiments and config
 * strings. DownloadNewsFile loads any cached copy first and raises NewsUpdated. It then starts a
 * download when the cache is missing or older than SecondsBetweenDownloads. DownloadSucceeded
 * parses the new bytes and raises NewsUpdated again. Every element is filtered through ShouldLoad,
 * which checks platform, version range, language and build variant, and each load replaces the
 * item list completely. All state is static, and Init must run before any download happens.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using Valleza.Server;
using UnityEngine;

public class FNewsManager
{
    /// <summary>
    /// Set by Init; while it is false, DownloadNewsFile does nothing.
    /// </summary>
    protected static bool mInitialized;
    
    /// <summary>
    /// News items sorted by decreasing ID. The list is null until the first load and is cleared at
    /// the start of every later load.
    /// </summary>
    protected static List<FNewsItem>    mNewsItems;
    /// <summary>
    /// The pending download whose Succeeded and Failed events are hooked here. ClearHandlers
    /// unhooks them and sets this back to null.
    /// </summary>
    protected static FDownloadEntry     mDownloadEntry;

    /// <summary>
    /// Guards against starting a second download. At the end of DownloadNewsFile it is true only
    /// while mDownloadEntry is pending.
    /// </summary>
    protected static bool               mIsDownloading;
    
    // How long do we wait between attempts to download 
    protected static float   SecondsBetweenDownloads = 300;
    // This comes from the configs, make sure it's exactly the same as code
    protected static string mNewsFileName = "News.xml";


    //
    // Delegates
    //
    public static event System.Action NewsUpdated;



    // ------------------------------------------------------------------------
    public static void Init()
    {
        mInitialized = true;
    }


    // ------------------------------------------------------------------------
    public static int GetNumNewsItems()
    {
        if(mNewsItems != null)
            return mNewsItems.Count;

        return 0;
    }


    // ------------------------------------------------------------------------
    public static FNewsItem GetNewsItem(int itemIndex)
    {
        if(mNewsItems != null)
        {
            if(itemIndex >= 0 && itemIndex < mNewsItems.Count)
                return mNewsItems[itemIndex];
        }

        return null;
    }


    // ------------------------------------------------------------------------
    public static void GetUnseenNewsItemData(int lastNewsItemIDSeen, out int numUnseenItems, out bool haveUnseenPopupItem)
    {
        // Counts items whose ID is above the last ID the user has seen. For example, with item IDs
        // 7, 5 and 3 and a last seen ID of 4, the result is 2 unseen items.
        numUnseenItems = 0;
        haveUnseenPopupItem = false;

        if(mNewsItems != null)
        {
            for(int i = 0; i < mNewsItems.Count; ++i)
            {
                if(mNewsItems[i].ID > lastNewsItemIDSeen)
                {
                    ++numUnseenItems;
                    if(mNewsItems[i].Popup)
                        haveUnseenPopupItem = true;
                }
            }
        }
    }


    // ------------------------------------------------------------------------
    public static int GetMaxNewsItemID()
    {
        // Returns -1 when there are no items, so any real ID counts as newer than this value.
        int maxNewsItemID = -1;
        
        if(mNewsItems != null)
        {
            for(int i = 0; i < mNewsItems.Count; ++i)
            {
                if(mNewsItems[i].ID > maxNewsItemID)
                    maxNewsItemID = mNewsItems[i].ID;
            }
        }
        
        return maxNewsItemID;
    }


    // ------------------------------------------------------------------------
    protected static void ClearHandlers()
    {
        // Unhooks this class from the finished entry so it is not called again, and allows the
        // next DownloadNewsFile call to start a new download.
        if(mDownloadEntry != null)
        {
            mDownloadEntry.Succeeded -= DownloadSucceeded;
            mDownloadEntry.Failed -= DownloadFailed;
            mDownloadEntry = null;
        }
        mIsDownloading = false;
    }

    
    // ------------------------------------------------------------------------
    public static void DidBecomeActive()
    {
        DownloadNewsFile();
    }


    // ------------------------------------------------------------------------
    public static void DownloadNewsFile()
    {
        if( !mInitialized || !FServer.EnableServer )
            return;

        // Only ever download one news file
        if(mIsDownloading)
            return;

        mIsDownloading = true;

        // Only update if we're initialized
        if(!mInitialized)
            return;


        // The same URL is the cache key and the download address, so the cache lookups and
        // DownloadURL all refer to one entry.
        string newsDownloadUrl = FServer.Client.ServerUri + "/News/" + mNewsFileName;
        bool downloadIt = true;
        // Load up disk news if we have it
        if(FDownloadManager.IsInCache(newsDownloadUrl))
        {
            FDownloadCacheEntry cacheEntry = FDownloadManager.GetCacheEntry(newsDownloadUrl);
            if(cacheEntry != null)
            {
                try
                {
                    // A cached file that is not valid XML throws XmlException. The catch below
                    // deletes that cache entry, so the next attempt fetches a new copy.
                    LoadNewsXMLFromFile(cacheEntry.FullFilename);
                }
                catch(XmlException)
                {
                    // Just delete the file since it's not valid xml...
                    FDownloadManager.RemoveCacheEntry(newsDownloadUrl);
                }
                
                // Let everybody know we've updated
                if(NewsUpdated != null)
                    NewsUpdated();

                // Only bother getting it if the news is not that fresh
                if((DateTime.UtcNow - cacheEntry.Created).TotalSeconds < SecondsBetweenDownloads)
                    downloadIt = false;
            }
        }

        // Only download it if there's not already one in progress
        if(downloadIt && mDownloadEntry == null)
        {
            // The last argument is the same 300-second window that is used for the freshness check
            // above.
            mDownloadEntry = FDownloadManager.DownloadURL(newsDownloadUrl, true, false, SecondsBetweenDownloads);
            // Would have been loaded synchronously if not updated
            if(mDownloadEntry != null)
            {
                mDownloadEntry.Succeeded += DownloadSucceeded;
                mDownloadEntry.Failed += DownloadFailed;
            }
        }
        // After a cache-only load this resets the flag to false, so a later call can try again.
        mIsDownloading = mDownloadEntry != null;
    }

    
    // ------------------------------------------------------------------------
    public static void WillResignActive()
    {
    }

    // ------------------------------------------------------------------------
    protected static bool DownloadSucceeded(FDownloadEntry entry)
    {
        // Returns false only when the downloaded bytes are not valid XML. A null entry still
        // counts as success, and the handlers are cleared either way.
        bool result = true;
        if(entry != null)
        {
            try
            {
                // XmlException from a malformed download is caught below, and in that case
                // NewsUpdated is not raised.
                LoadNewsXMLFromDownloadEntry(entry);
                if(NewsUpdated != null)
                    NewsUpdated();
            }
            catch(XmlException)
            {
                result = false;
            }
            
        }

        ClearHandlers();
        return result;
    }


    // ------------------------------------------------------------------------
    protected static void DownloadFailed(FDownloadEntry entry, string errorMessage)
    {
        ClearHandlers();
    }


    // Load the news XML from download entry
    // ------------------------------------------------------------------------
    public static void LoadNewsXMLFromDownloadEntry(FDownloadEntry entry)
    {
        if(entry != null)
        {
            byte[] bytes = entry.Bytes;
            if(bytes != null)
            {
                // The download is decoded as UTF-8 text before it is parsed.
                string xmlString = Encoding.UTF8.GetString(bytes);

                if(xmlString != null)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities that
                    // the document refers to.
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlString);
                    XmlElement node = doc.DocumentElement;
                    if(node != null)
                        LoadNewsXML(node);
                }
            }
        }
    }


    // ------------------------------------------------------------------------
    public static void LoadNewsXMLFromFile(string fileName)
    {
        // Missing files and most other errors are ignored here. XmlException alone is rethrown, so
        // DownloadNewsFile can drop a corrupt cache entry.
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            doc.Load(fileName);
            XmlElement node = doc.DocumentElement;
            if(node != null)
            {
                LoadNewsXML(node);
            }
        }
        catch( System.IO.FileNotFoundException )
        {
        }
        catch( XmlException )
        {
            throw;
        }
        catch( Exception )
        {
        }   
    }

    // Do the actual lower level load
    // ------------------------------------------------------------------------
    public static void LoadNewsXML(XmlElement root)
    {
        // Each load replaces the items. A feed without a News element therefore leaves the list
        // empty.
        if(mNewsItems != null)
            mNewsItems.Clear();
        else
            mNewsItems = new List<FNewsItem>();

        if(root != null)
        {
            foreach(XmlNode node in root.ChildNodes)
            {
                if(node.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement elem = node as XmlElement;
                // ShouldLoad is applied at the top level and again to each child, so a whole
                // section can be limited to one platform, version range, language or build
                // variant.
                if(!ShouldLoad(elem))
                    continue;

                // Also allow News tag no need to specify a type but put it all
                // inside of News tags
                if(String.Compare(elem.Name, "News", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach(XmlNode subNode in elem.ChildNodes)
                    {
                        if(subNode.NodeType != XmlNodeType.Element)
                            continue;

                        XmlElement subElem = subNode as XmlElement;
                        if(!ShouldLoad(subElem))
                            continue;

                        FNewsItem item = new FNewsItem();
                        // Items without an ID attribute get -1.
                        item.ID = subElem.GetAttrib("ID", -1);
                        item.Title = subElem.GetAttribute("Title");
                        item.Description = subElem.GetAttribute("Description");
                        item.URL = subElem.GetAttribute("URL");
                        item.Popup = subElem.GetAttrib("Popup", false);

                        // Now search for the per-locale version of this item which would
                        // override things like Title and description and URL
                        foreach(XmlNode locNode in subElem.ChildNodes)
                        {
                            if(locNode.NodeType != XmlNodeType.Element)
                                continue;

                            XmlElement locElem = locNode as XmlElement;
                            string lang = locElem.GetAttrib("Language");
                            // The first child element whose Language matches the desired language,
                            // the full UI language or the short UI language wins. Its Title and
                            // Description replace the base values, and URL passes the base URL as
                            // the default.
                            if(lang == FLoc.DesiredLanguage || lang == FLoc.UILanguage || lang == FLoc.UILanguageShort)
                            {
                                item.Title = locElem.GetAttribute("Title");
                                item.Description = locElem.GetAttribute("Description");
                                item.URL = locElem.GetAttrib("URL", item.URL);
                                break;
                            }
                        }

                        // Items that end up with no title are dropped. This includes a matching
                        // locale child that has no Title attribute.
                        if(!String.IsNullOrEmpty(item.Title))
                        {
                            // Insert into mNewsItems, ordered by decreasing ID
                            int index = 0;
                            // The new item goes before the first item with a smaller ID. For
                            // example, with existing IDs 9, 5 and 2, a new item with ID 6 goes in
                            // at index 1, giving 9, 6, 5, 2. An item with the same ID as an
                            // existing one goes after it.
                            for(int i = 0; i < mNewsItems.Count; ++i)
                            {
                                if(item.ID > mNewsItems[i].ID)
                                    break;
                                else
                                    ++index;
                            }

                            mNewsItems.Insert(index, item);
                        }
                    }
                }

                else if(String.Compare(elem.Name, "AdPlacements", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FAdManager.LoadXml(elem);
                }
                
                else if(String.Compare(elem.Name, "Experiments", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FExperimentManager.LoadXml(elem, true);
                }
                else if(String.Compare(elem.Name, "Configs", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach(XmlNode subNode in elem.ChildNodes)
                    {
                        if(subNode.NodeType != XmlNodeType.Element)
                            continue;
                        
                        XmlElement subElem = subNode as XmlElement;
                        if(!ShouldLoad(subElem))
                            continue;

                        // Each config child becomes "Name=Value", or just "Name" when Value is
                        // empty. Children without a Name are skipped.
                        string key = subElem.GetAttrib("Name");
                        if(String.IsNullOrEmpty(key))
                            continue;

                        string value = subElem.GetAttrib("Value");
                        string temp = key;
                        if(!String.IsNullOrEmpty(value))
                        {
                            temp += "=";
                            temp += value;
                        }

                        FConfigCore.ProcessString(temp);
                    }
                }
            }
        }
    }
    
    public static bool IsPlatformOk(XmlElement root)
    {
        string platformTypes = root.GetAttrib("Platform");
        if(String.IsNullOrEmpty(platformTypes))
            return true;

        // The Platform attribute is split on commas and semicolons, and each entry is trimmed and
        // lowercased. Only "android" and "play" match. For example, "iOS; Android" passes, while
        // "ios" alone fails.
        string[] types = platformTypes.Split(new string[]{",", ";"}, StringSplitOptions.RemoveEmptyEntries);
        for(int i = 0; i < types.Length; ++i)
        {
            string platform = types[i].Trim();
            platform = platform.ToLower();
            if(platform == "android")
                return true;
            if(platform == "play")
                return true;
        }
        
        return false;
    }

    public static bool IsMinVersionOk(XmlElement root)
    {
        string min = root.GetAttrib("MinVersion");
        if(String.IsNullOrEmpty(min))
            return true;

        // A MinVersion that does not parse, or parses to a negative number, is treated as no
        // limit. Otherwise the core build must be at or above it. For example, MinVersion 120
        // rejects build 118.
        int minBuild = FParse.Int(min, -1);
        if(minBuild < 0)
            return true;

        if(FVersionInfo.CoreBuildNumber >= minBuild)
            return true;
        
        return false;
    }

    public static bool IsMaxVersionOk(XmlElement root)
    {
        string max = root.GetAttrib("MaxVersion");
        if(String.IsNullOrEmpty(max))
            return true;

        // The same rule as MinVersion: an unparsable or negative MaxVersion means no upper limit.
        int maxBuild = FParse.Int(max, -1);
        if(maxBuild < 0)
            return true;

        if(FVersionInfo.CoreBuildNumber <= maxBuild)
            return true;
        
        return false;
    }

    public static bool IsLanguageOk(XmlElement root)
    {
        string lang = root.GetAttrib("Language");
        if(String.IsNullOrEmpty(lang))
            return true;

        // This is an exact, case-sensitive match against the two-letter ISO code of the UI
        // culture, such as "en".
        if(FLoc.UICulture.TwoLetterISOLanguageName == lang)
            return true;

        return false;
    }

    public static bool IsBuildVariantOk(XmlElement root)
    {
        string build = root.GetAttrib("BuildVariant");
        if(String.IsNullOrEmpty(build))
            return true;

        if(FVersionInfo.BuildVariant == build)
            return true;

        return false;
        
    }

    /// <summary>
    /// An element loads only if all five checks pass. Each check passes when its attribute is
    /// absent.
    /// </summary>
    public static bool ShouldLoad(XmlElement root)
    {
        if(!IsPlatformOk(root))
            return false;

        if(!IsMinVersionOk(root))
            return false;

        if(!IsMaxVersionOk(root))
            return false;

        if(!IsLanguageOk(root))
            return false;

        if(!IsBuildVariantOk(root))
            return false;

        return true;
    }
}
