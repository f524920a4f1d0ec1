/*
 * Keeps a static, name-keyed registry of experiments and answers lookups with a default for
 * unknown names. Init fills the registry from the bundled asset. LoadXml replaces the whole
 * registry on each call. When the data comes from the server, LoadXml also records each
 * experiment's first chosen value in the player data, once per name. AddMixpanelStats copies both
 * the current and the recorded values into an analytics parameter map.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FExperimentManager {
	protected static Dictionary<string, FExperiment> mExperiments = new Dictionary<string, FExperiment>();


	public static bool Init() {
		return LoadDefaultExperiments();
	}

	public static bool LoadDefaultExperiments() {
		XmlElement xml = FUtil.LoadXmlAsset("Data/Experiments");
		return LoadXml(xml, false);
	}

	public static string GetExperimentValue(string experimentName, string defaultValue) {
		FExperiment exp = FUtil.Get<string, FExperiment>(mExperiments, experimentName);
		if (exp != null) {
			return exp.GetValue();
		}
		return defaultValue;
	}

	public static bool LoadXml(XmlElement root, bool fromServer) {
		// The registry is cleared before the null check, so a null root leaves it empty and
		// returns false.
		mExperiments.Clear();

		if (root == null) {
			return false;
		}

		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element) {
				continue;
			}

			XmlElement entry = node as XmlElement;
			if (entry == null) {
				continue;
			}

			if (!FNewsManager.ShouldLoad(entry)) {
				continue;
			}

			FExperiment exp = new FExperiment();
			bool result = exp.LoadXml(entry);
			if (result) {
				// A later entry with the same name replaces an earlier one.
				mExperiments[exp.Name] = exp;

				if (fromServer) {
					// set experiment init if it hasn't been set yet.
					string init = FApp.PlayerData.GetExperimentInit(exp.Name);
					// The value is only written while none is stored, so later server loads keep
					// the value chosen first.
					if (init == null) {
						FApp.PlayerData.SetExperimentInit(exp.Name, exp.GetValue());
					}
				}
			}
		}

		// Returns true even when no entry loaded.
		return true;
	}

	public static void AddMixpanelStats(Dictionary<string, object> parameters) {
		foreach (KeyValuePair<string, FExperiment> kvp in mExperiments) {
			FExperiment experiment = kvp.Value;

			string var = experiment.GetValue();
			// Keys are "experiment_" plus the name. The recorded first value goes under the same
			// key with "_init" appended.
			parameters["experiment_" + experiment.Name] = var;

			// add experiment_ var for init values
			string varInit = FApp.PlayerData.GetExperimentInit(experiment.Name);
			if (varInit != null) {
				parameters["experiment_" + experiment.Name + "_init"] = varInit;
			}
		}
	}
}
