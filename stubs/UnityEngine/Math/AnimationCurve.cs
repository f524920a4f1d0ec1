// Stand-in for the Unity engine's AnimationCurve: keys with tangents, evaluated as cubic Hermite segments, clamped at the ends.
namespace UnityEngine
{
	public class AnimationCurve
	{
		private float[] mTimes;
		private float[] mValues;
		private float[] mInTangents;
		private float[] mOutTangents;

		private AnimationCurve(float[] times, float[] values, float[] inTangents, float[] outTangents)
		{
			mTimes = times;
			mValues = values;
			mInTangents = inTangents;
			mOutTangents = outTangents;
		}

		/// <summary>
		/// When both times are equal, this gives two keys, so Evaluate returns valueEnd after
		/// timeStart; Unity makes a single key and keeps valueStart there.
		/// </summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0.0f;
			return new AnimationCurve(new float[] { timeStart, timeEnd }, new float[] { valueStart, valueEnd },
				new float[] { slope, slope }, new float[] { slope, slope });
		}

		public float Evaluate(float time)
		{
			int last = mTimes.Length - 1;
			if (last < 0)
			{
				return 0.0f;
			}
			if (time <= mTimes[0])
			{
				return mValues[0];
			}
			if (time >= mTimes[last])
			{
				return mValues[last];
			}
			int i = 1;
			while (time > mTimes[i])
			{
				i++;
			}
			float dt = mTimes[i] - mTimes[i - 1];
			float t = (time - mTimes[i - 1]) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2.0f * t3 - 3.0f * t2 + 1.0f) * mValues[i - 1] + (t3 - 2.0f * t2 + t) * dt * mOutTangents[i - 1]
				+ (-2.0f * t3 + 3.0f * t2) * mValues[i] + (t3 - t2) * dt * mInTangents[i];
		}
	}
}
