// Stand-in for the Unity engine's AudioSource and AudioListener: settings kept, a played clip counts as playing for its length in game time.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool mPlaying;
		private float mStartTime;

		public AudioClip clip;
		public float volume = 1.0f;
		public float pitch = 1.0f;
		public float panStereo;
		public bool loop;

		public bool isPlaying
		{
			get
			{
				if (!mPlaying || clip == null)
				{
					return false;
				}
				if (!loop && (Time.time - mStartTime) * Mathf.Abs(pitch) >= clip.length)
				{
					mPlaying = false;
				}
				return mPlaying;
			}
		}

		public void Play()
		{
			mPlaying = clip != null;
			mStartTime = Time.time;
		}

		public void Stop()
		{
			mPlaying = false;
		}
	}

	public class AudioListener : Behaviour
	{
	}
}
