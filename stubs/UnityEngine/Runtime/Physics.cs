// Stand-in for the Unity engine's physics parts: Collider (a box around its mesh or unit cube, ray-tested), Rigidbody (a holder), Physics layer table.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				// Unity takes bounds from the collider's own shape; this stub boxes the mesh
				// bounds, or a unit cube when there is no mesh, in world space.
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Matrix4x4 toWorld = transform.localToWorldMatrix;
				Vector3 lo = local.min;
				Vector3 hi = local.max;
				Bounds world = new Bounds(toWorld.MultiplyPoint3x4(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
					world.Encapsulate(toWorld.MultiplyPoint3x4(corner));
				}
				return world;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Bounds box = bounds;
			float distance;
			if (!enabled || !box.IntersectRay(ray, out distance) || distance > maxDistance)
			{
				return false;
			}
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.distance = distance;
			Vector3 local = hitInfo.point - box.center;
			Vector3 extents = box.extents;
			int axis = 0;
			float best = -1.0f;
			for (int i = 0; i < 3; i++)
			{
				float ratio = extents[i] > 0.0f ? Mathf.Abs(local[i]) / extents[i] : 0.0f;
				if (ratio > best)
				{
					best = ratio;
					axis = i;
				}
			}
			Vector3 normal = Vector3.zero;
			normal[axis] = local[axis] >= 0.0f ? 1.0f : -1.0f;
			hitInfo.normal = normal;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;

		public void Sleep()
		{
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}
	}

	public static class Physics
	{
		private static bool[,] sIgnoreLayers = new bool[32, 32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			sIgnoreLayers[layer1, layer2] = ignore;
			sIgnoreLayers[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return sIgnoreLayers[layer1, layer2];
		}
	}
}
