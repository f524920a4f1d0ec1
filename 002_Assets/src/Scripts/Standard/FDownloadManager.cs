using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class FDownloadCacheEntry
{
	public string OriginalURL;
	public string Filename;
	public float TTL = -1.0f; // #s of seconds the entry stays valid, -1.0f means valid forever
	public DateTime LastAccess;
	public DateTime Created;

	public string FullFilename
	{
		// CacheDirectory already ends in a slash, so plain concatenation forms the path.
		get { return FDownloadManager.CacheDirectory + Filename; }
	}

	public static FDownloadCacheEntry CreateFromXml(XmlElement root)
	{
		FDownloadCacheEntry result = new FDownloadCacheEntry();
		bool loaded = result.LoadFromXml(root);
		if (!loaded)
		{
			return null;
		}

		return result;
	}

	/// <summary>
	/// Checks run in order: Filename is required, the file must exist (logged when missing), then
	/// OriginalURL is required and both timestamps must parse as longs. Any failure returns false,
	/// and the record is then dropped from the index.
	/// </summary>
	public bool LoadFromXml(XmlElement root)
	{
		Filename = root.GetAttribute("Filename");
		if (string.IsNullOrEmpty(Filename))
		{
			return false;
		}

		OriginalURL = root.GetAttribute("OriginalURL");
		if (!File.Exists(this.FullFilename))
		{
			UnityEngine.Debug.LogError("File '" + Filename + "' in download cache db for '" + OriginalURL + "' but was not found, purging from db");
			return false;
		}
		if (string.IsNullOrEmpty(OriginalURL))
		{
			return false;
		}

		long longtemp;

		string attrib = root.GetAttribute("LastAccess");
		if (!long.TryParse(attrib, out longtemp))
		{
			return false;
		}
		// Stored as UTC file time, matching ToFileTimeUtc in WriteToXml.
		LastAccess = DateTime.FromFileTimeUtc(longtemp);

		attrib = root.GetAttribute("Created");
		if (!long.TryParse(attrib, out longtemp))
		{
			return false;
		}
		Created = DateTime.FromFileTimeUtc(longtemp);

		TTL = FParse.Long(root.GetAttribute("TTL"), -1);

		return true;
	}

	public void WriteToXml(XmlElement node)
	{
		node.SetAttribute("OriginalURL", OriginalURL);
		node.SetAttribute("Filename", Filename);
		node.SetAttribute("LastAccess", LastAccess.ToFileTimeUtc().ToString());
		node.SetAttribute("Created", Created.ToFileTimeUtc().ToString());
		node.SetAttribute("TTL", TTL.ToString("R"));
	}

	public bool IsExpired
	{
		get
		{
			// A negative TTL never expires. Otherwise age is measured from Created: with TTL 3600,
			// an entry created 7200 seconds ago is expired, while one exactly 3600 seconds old is
			// not.
			if (TTL < 0.0f)
				return false;

			double secSinceCreated = (DateTime.UtcNow - Created).TotalSeconds;
			if (secSinceCreated > TTL)
				return true;

			return false;
		}
	}

	public bool IsValid
	{
		get
		{
			// A valid entry must be unexpired and still have its file on disk.
			if (IsExpired)
				return false;

			if (!File.Exists(FullFilename))
				return false;

			return true;
		}
	}
}

public class FDownloadManager
{
	public static string CacheDirectory
	{
		get { return mCacheDirectory; }
	}

	public static void Init()
	{
		// set up the cache directory
		mCacheDirectory = UnityEngine.Application.persistentDataPath + "/DownloadCache/";
		// A failure here is only logged; later writes into the missing directory then fail inside
		// SaveToCache's catch.
		try
		{
			Directory.CreateDirectory(mCacheDirectory);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError("could not create cache directory: " + e);
		}

		// set up simple filename
		mFilename = UnityEngine.Application.persistentDataPath + "/DownloadCache.xml";

		ReadCacheDB();

		// rewrite cache db to get rid of old (maybe duplicate?) entries
		WriteCacheDB();
	}

	public static void ReadCacheDB()
	{
		// Clearing first makes a reread replace the in-memory entries rather than merge with them.
		mCacheEntries.Clear();
		
		XmlDocument xml = new XmlDocument();
		try
		{
			xml.Load(mFilename);
			XmlElement root = xml.DocumentElement;
			if (root != null)
			{
				LoadCacheDBXml(root);
			}
		}
		catch (FileNotFoundException)
		{
			// no biggie
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError("Failed to load/parse download cache db: " + e.ToString());
		}
	}

	public static bool LoadCacheDBXml(XmlElement root)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
				continue;

			FDownloadCacheEntry entry = FDownloadCacheEntry.CreateFromXml(childNode as XmlElement);
			if (entry != null)
			{
				bool useEntry = true;
				// An expired entry is dropped only if its file could be deleted; when deletion
				// fails, the entry stays listed.
				if (entry.IsExpired)
				{
					try
					{
						File.Delete(entry.FullFilename);
						useEntry = false;
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.Log("could not delete " + entry.FullFilename + " from cache: " + e.ToString());
					}
				}

				if (useEntry)
				{
					mCacheEntries.Add(entry.OriginalURL, entry);
				}
			}
		}

		return true;
	}

	public static void WriteCacheDB()
	{
		XmlDocument xml = new XmlDocument();
		XmlDeclaration xnDecl = xml.CreateXmlDeclaration("1.0", null, null);
		xml.AppendChild(xnDecl);

		XmlElement root = xml.CreateElement("DownloadCache");
		xml.AppendChild(root);

		foreach (KeyValuePair<string, FDownloadCacheEntry> pair in mCacheEntries)
		{
			XmlElement entryElement = xml.CreateElement("Entry");
			pair.Value.WriteToXml(entryElement);
			root.AppendChild(entryElement);
		}

		xml.Save(mFilename);
	}

	public static FDownloadCacheEntry GetCacheEntry(string url)
	{
		FDownloadCacheEntry result;
		if (mCacheEntries.TryGetValue(url, out result))
		{
			return result;
		}

		return null;
	}

	public static void RemoveCacheEntry(string url)
	{
		FDownloadCacheEntry result;
		if (mCacheEntries.TryGetValue(url, out result))
		{
			// Removes the index entry and the file but does not rewrite the index; the removal is
			// persisted by the next WriteCacheDB.
			mCacheEntries.Remove(url);

			if (File.Exists(result.FullFilename))
			{
				File.Delete(result.FullFilename);
			}
		}
	}

	public static bool IsInCache(string url)
	{
		return mCacheEntries.ContainsKey(url);
	}

	public static FDownloadEntry DownloadURL(string url, bool saveToCache, bool loadFromCache, float cacheTTL)
	{
		if (loadFromCache)
		{
			// check cache for it
			FDownloadCacheEntry cacheEntry = GetCacheEntry(url);
			// A listed entry that has expired or lost its file falls through to a fresh download.
			if (cacheEntry != null && cacheEntry.IsValid)
			{
				// The cached entry is created with saveToCache false, so serving it never rewrites
				// the cache, and its OriginalURL stays the requested url.
				FDownloadEntry cachedEntry = FDownloadEntry.Create("file://" + cacheEntry.FullFilename, url, false, 0.0f, true);

				return cachedEntry;
			}
		}

		// download it
		return FDownloadEntry.Create(url, url, saveToCache, cacheTTL, false);
	}

	public static void SaveToCache(string originalURL, byte[] bytes, float cacheTTL)
	{
		FDownloadCacheEntry cacheEntry = GetCacheEntry(originalURL);

		string filename;
		// Reusing the existing filename lets FileMode.Create overwrite the old file in place; a
		// new URL gets a GUID filename.
		if (cacheEntry != null)
		{
			// overwrite existing cache entry
			filename = cacheEntry.Filename;
		}
		else
		{
			// create new filename
			filename = Guid.NewGuid().ToString();
		}

		string fullFilename = CacheDirectory + filename;
		try
		{
			using (FileStream fs = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
			{
				fs.Write(bytes, 0, bytes.Length);
			}
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError("could not save cache file for: " + originalURL + " (" + e + ")");
			// On write failure the index is left unchanged.
			return;
		}

		if (cacheEntry == null)
		{
			cacheEntry = new FDownloadCacheEntry();
			cacheEntry.Filename = filename;
			cacheEntry.OriginalURL = originalURL;
			mCacheEntries.Add(originalURL, cacheEntry);
		}
		// Created is reset on every save, so the TTL restarts from this write.
		cacheEntry.Created = DateTime.UtcNow;
		cacheEntry.TTL = cacheTTL;
		cacheEntry.LastAccess = DateTime.Now;

		// The whole index is rewritten on each save.
		WriteCacheDB();
	}

	protected static string mFilename;
	protected static Dictionary<string, FDownloadCacheEntry> mCacheEntries = new Dictionary<string, FDownloadCacheEntry>();
	protected static string mCacheDirectory;
}
