// Stand-in for the Unity engine's Plane: normal and distance, with a ray test.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 mNormal;
		private float mDistance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			mNormal = inNormal.normalized;
			mDistance = -Vector3.Dot(mNormal, inPoint);
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, mNormal);
			float ndot = -Vector3.Dot(ray.origin, mNormal) - mDistance;
			if (Math.Abs(vdot) < 1E-06f)
			{
				enter = 0.0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0.0f;
		}
	}
}
