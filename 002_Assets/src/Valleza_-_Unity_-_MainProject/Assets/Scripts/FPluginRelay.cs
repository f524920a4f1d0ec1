using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace ValviLix
{
	// The object native plugins send callbacks to, and the host of coroutines that have no object of their own. With no
	// native plugin (desktop) pause and resume come through OnApplicationPause or WillResignActive/DidBecomeActive.
	public class FPluginRelay : MonoBehaviour
	{
		protected static FPluginRelay mInstance = null;

		protected bool mAppInitComplete = false;
		protected bool mActive = true;

		public static FPluginRelay Instance
		{
			get
			{
				if (mInstance == null)
				{
					Init();
				}
				return mInstance;
			}
		}

		public bool AppInitialized
		{
			get { return mAppInitComplete; }
		}

		public static void Init()
		{
			if (mInstance != null)
			{
				return;
			}
			GameObject relayObject = new GameObject("FPluginRelay");
			UnityEngine.Object.DontDestroyOnLoad(relayObject);
			mInstance = relayObject.AddComponent<FPluginRelay>();
		}

		// from here on the app's pause and resume are passed on to FApp
		public void AppInitComplete()
		{
			mAppInitComplete = true;
			mActive = true;
		}

		public void HandleCustomURL(string url)
		{
			if (!FUtil.Valid(url))
			{
				return;
			}
			Application.OpenURL(url);
		}

		// the native config editor (FDebugFileEditor) calls back here once UserConfig.txt is saved
		public void FAppConfigSaved(string message)
		{
			FApp.ConfigSaved();
		}

		// writes <persistentDataPath>/BugReport.txt: the version and the current log file
		public static void ReportBug()
		{
			StringBuilder report = new StringBuilder();
			report.AppendLine("Bug report, version " + FVersionInfo.GetVersionString() + " / " + FVersionInfo.Branch + " / " + FConfig.VallezaServerName);
			report.AppendLine("Time (UTC): " + DateTime.UtcNow.ToString("u"));
			if (FUtil.Valid(FLog.FilePath) && File.Exists(FLog.FilePath))
			{
				report.AppendLine("Log " + FLog.FilePath + ":");
				using (FileStream stream = new FileStream(FLog.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						report.Append(reader.ReadToEnd());
					}
				}
			}
			string filename = Path.Combine(Application.persistentDataPath, "BugReport.txt");
			File.WriteAllText(filename, report.ToString());
			Debug.Log("FPluginRelay: bug report written to " + filename);
		}

		public void WillResignActive(string message)
		{
			if (!mAppInitComplete || !mActive)
			{
				return;
			}
			mActive = false;
			FApp.WillResignActive();
		}

		public void DidBecomeActive(string message)
		{
			if (!mAppInitComplete || mActive)
			{
				return;
			}
			mActive = true;
			FApp.DidBecomeActive();
		}

		public void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				WillResignActive(string.Empty);
			}
			else
			{
				DidBecomeActive(string.Empty);
			}
		}

		// PlayerData.Save only marks the data; the marked data, or a save queued while another was being written, is
		// written once a frame
		protected void LateUpdate()
		{
			if (mAppInitComplete && FApp.PlayerData != null && (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave))
			{
				FApp.PlayerData.RealSave();
			}
		}
	}
}
