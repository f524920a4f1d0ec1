// Stand-in for the Unity engine's AudioClip: a named sound of a given length in seconds (nothing is played).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private float mLength;

		public AudioClip(string name, float length)
		{
			this.name = name;
			mLength = length;
		}

		public float length { get { return mLength; } }
	}
}
