// Stand-in for the Unity engine's TouchScreenKeyboard: no on-screen keyboard on this desktop host; the host types into the open keyboard (PlayerHost.TypeText), which then is done.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		private static TouchScreenKeyboard sOpen;

		private bool mActive;
		private bool mDone;

		public string text;
		public bool wasCanceled;

		private TouchScreenKeyboard(string text)
		{
			this.text = text;
			mActive = true;
		}

		/// <summary>
		/// Only text is kept; type, flags and placeholder are ignored.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			sOpen = new TouchScreenKeyboard(text);
			return sOpen;
		}

		// the user types into the open keyboard and presses Done
		internal static bool HostType(string text)
		{
			if (sOpen == null || !sOpen.mActive)
			{
				return false;
			}
			sOpen.text = text;
			sOpen.active = false;
			return true;
		}

		public bool active
		{
			get { return mActive; }
			set
			{
				if (mActive && !value)
				{
					mDone = true;
				}
				mActive = value;
			}
		}

		public bool done { get { return mDone; } }
	}
}
