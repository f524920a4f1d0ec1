// Stand-in for the Unity engine's Gradient: colour and alpha keys blended linearly over 0..1.
namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	/// <summary>
	/// Unity's Gradient also exposes colorKeys, alphaKeys and mode; here keys can only be set
	/// through SetKeys and cannot be read back.
	/// </summary>
	public class Gradient
	{
		private GradientColorKey[] mColorKeys = { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) };
		private GradientAlphaKey[] mAlphaKeys = { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			mColorKeys = (GradientColorKey[])colorKeys.Clone();
			mAlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			System.Array.Sort(mColorKeys, (a, b) => a.time.CompareTo(b.time));
			System.Array.Sort(mAlphaKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		private Color EvaluateColor(float time)
		{
			if (mColorKeys.Length == 0)
			{
				return Color.white;
			}
			if (time <= mColorKeys[0].time)
			{
				return mColorKeys[0].color;
			}
			for (int i = 1; i < mColorKeys.Length; i++)
			{
				if (time <= mColorKeys[i].time)
				{
					GradientColorKey a = mColorKeys[i - 1];
					GradientColorKey b = mColorKeys[i];
					float span = b.time - a.time;
					return Color.Lerp(a.color, b.color, span > 0.0f ? (time - a.time) / span : 1.0f);
				}
			}
			return mColorKeys[mColorKeys.Length - 1].color;
		}

		private float EvaluateAlpha(float time)
		{
			if (mAlphaKeys.Length == 0)
			{
				return 1.0f;
			}
			if (time <= mAlphaKeys[0].time)
			{
				return mAlphaKeys[0].alpha;
			}
			for (int i = 1; i < mAlphaKeys.Length; i++)
			{
				if (time <= mAlphaKeys[i].time)
				{
					GradientAlphaKey a = mAlphaKeys[i - 1];
					GradientAlphaKey b = mAlphaKeys[i];
					float span = b.time - a.time;
					return Mathf.Lerp(a.alpha, b.alpha, span > 0.0f ? (time - a.time) / span : 1.0f);
				}
			}
			return mAlphaKeys[mAlphaKeys.Length - 1].alpha;
		}
	}
}
