/*
 * Loads one named experiment and its weighted variations from XML, and picks a variation for the
 * current player. Setting Name also stores a SHA1 hash of it. GetValue passes that hash to the
 * player data to get a score, scales the score by the summed weights and walks the running total
 * of weights. GetValue depends on LoadXml having succeeded first.
 */
using System;
using System.Xml;
using System.Collections.Generic;

public class FExperiment {
	protected string mName;
	/// <summary>
	/// Hash of mName, kept in step with it by the Name setter and null when the name is null.
	/// </summary>
	protected byte[] mNameHash;
	protected int mTotalWeight;

	protected List<FExperimentVariation> mVariations = new List<FExperimentVariation>();

	public FExperiment() {
	}


	public string Name {
		get {
			return mName;
		}
		set {
			mName = value;
			if (mName != null) {
				mNameHash = FUtil.SHA1Hash(mName);
			} else {
				mNameHash = null;
			}
		}
	}


	public bool LoadXml(XmlElement root) {
		mVariations.Clear();

		Name = root.GetAttrib("Name", (string)null);
		if (string.IsNullOrEmpty(Name)) {
			return false;
		}

		mTotalWeight = 0;

		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element) {
				continue;
			}

			XmlElement childElem = node as XmlElement;
			if (childElem == null) {
				continue;
			}

			// Children rejected by FNewsManager.ShouldLoad, or failing their own LoadXml, add
			// nothing to the total weight.
			if (!FNewsManager.ShouldLoad(childElem)) {
				continue;
			}

			FExperimentVariation exp = new FExperimentVariation();
			bool result = exp.LoadXml(childElem);
			if (result) {
				mVariations.Add(exp);
				mTotalWeight += exp.Weight;
			}

		}

		if (mVariations.Count <= 0) {
			return false;
		}

		return true;
	}
	public string GetValue() {
		float randomScore = FApp.PlayerData.GetRandomSubsetScore(mNameHash);
	
		// Example: weights 2 and 3 give a total of 5, and a random score of 0.5 gives 2. The
		// running total reaches 2 (2 < 2 fails), then 5, so the second variation is returned.
		int score = (int)(randomScore * mTotalWeight);
		int weight = 0;

		foreach (FExperimentVariation var in mVariations) {
			weight += var.Weight;
			if (score < weight) {
				return var.Value;
			}
		}

		// Reached only when the score is not below the total weight, as when the random score is 1
		// or more.
		return mVariations[mVariations.Count - 1].Value;
	}
}
