// Stand-in for the Unity engine's TextAsset: the text of a file under Resources.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		private string mText;

		public TextAsset(string text)
		{
			mText = text ?? "";
		}

		public string text { get { return mText; } }

		public override string ToString()
		{
			return mText;
		}
	}
}
