/*
 * Turns float values into text range labels from named, sorted threshold lists. FBucketer.Init
 * reads an XML asset whose element children each carry a Name attribute and build one FBucketInfo
 * through LoadXml; infos that load no thresholds are skipped. FBucketer.Bucket then looks up the
 * info by name and asks it for the label, or returns an empty string for an unknown name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class FBucketInfo {
	public List<float> Thresholds = new List<float>();
	
	public FBucketInfo() {
	}
	
	public bool LoadXml(XmlElement root) {
		foreach (XmlNode rootChild in root.ChildNodes) {
			if (rootChild.NodeType != XmlNodeType.Element) {
				continue;
			}
			
			XmlElement child = rootChild as XmlElement;
			if (child == null) {
				continue;
			}
			
			if (child.Name == "Threshold") {
				float val;
				if (!float.TryParse(child.GetAttribute("Value"), out val)) {
					Debug.LogError("invalid bucket threshold value");
					continue;
				}
				
				Thresholds.Add(val);
			}
			else if (child.Name == "Thresholds") {
				float start;
				if (!float.TryParse(child.GetAttribute("Start"), out start)) {
					continue;
				}
				
				float end;
				if (!float.TryParse(child.GetAttribute("End"), out end)) {
					continue;
				}
				
				float inc;
				if (!float.TryParse(child.GetAttribute("Increment"), out inc)) {
					continue;
				}
				
				// Adds start, start+inc and so on while not past end; for Start 0, End 1,
				// Increment 0.25 that gives 0, 0.25, 0.5, 0.75, 1.
				for (float i = start; i <= end; i += inc) {
					Thresholds.Add(i);
				}
			}
		}
		
		// Sorting lets IndexOfFirstAbove scan in order, and a true result guarantees the non-empty
		// list that method needs.
		if (Thresholds.Count > 0) {
			Thresholds.Sort();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// With thresholds {10,20,30}: 5 gives 0, 20 gives 2, 30 gives 2 because the last bound is
	/// inclusive, and 31 gives 3.
	/// </summary>
	public int IndexOfFirstAbove(float val) {
		int n = Thresholds.Count;

		for(int i=0; i<n-1; i++)
			if(val < Thresholds[i])
				return i;

		return (val <= Thresholds[n-1]) ? n-1 : n;
	}
	
	public string Bucket(float val) {
		int idx = IndexOfFirstAbove(val);
		if (idx == 0) {
			return "< " + Thresholds[0];
		}
		else if (idx >= Thresholds.Count) {
			return "> " + Thresholds[Thresholds.Count - 1];
		}
		else {
			return Thresholds[idx - 1].ToString() + "-" + Thresholds[idx];
		}
	}
}

public class FBucketer {
	
	public FBucketer() {}
	
	protected static Dictionary<string, FBucketInfo> mBucketInfos = new Dictionary<string, FBucketInfo>();
	
	
	public static void Init(string filename) {
		XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return;
        }

		foreach (XmlNode rootChild in root.ChildNodes) {
			if (rootChild.NodeType != XmlNodeType.Element) {
				continue;
			}
			
			XmlElement child = rootChild as XmlElement;
			
			if (child == null) {
				continue;
			}
			
			string name = child.GetAttribute("Name");
			if (name == null) {
				continue;
			}
			
			FBucketInfo info = new FBucketInfo();
			if (!info.LoadXml(child)) {
				continue;
			}
			
			mBucketInfos.Add(name, info);
		}
	}
	
	public static string Bucket(string bucketInfoName, float val) {
		FBucketInfo info;
		if (!mBucketInfos.TryGetValue(bucketInfoName, out info)) {
			return string.Empty;
		}
		
		return info.Bucket(val);
	}
}
