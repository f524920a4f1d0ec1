// Stand-in for the Unity engine's TouchScreenKeyboard: no on-screen keyboard on this desktop host; an opened keyboard holds its text until it is closed.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		private bool mActive;
		private bool mDone;

		public string text;
		public bool wasCanceled;

		private TouchScreenKeyboard(string text)
		{
			this.text = text;
			mActive = true;
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return new TouchScreenKeyboard(text);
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
