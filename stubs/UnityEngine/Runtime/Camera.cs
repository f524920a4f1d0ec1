// Stand-in for the Unity engine's Camera: view settings kept, with real projection math for WorldToScreenPoint/ScreenPointToRay.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		private float mAspect = -1.0f;
		private bool mCustomProjection;
		private Matrix4x4 mProjection;

		public float fieldOfView = 60.0f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000.0f;
		public bool orthographic;
		public float orthographicSize = 5.0f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.0f);
		public Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in GameObject.AllLive())
				{
					Camera cam = go.GetComponent<Camera>();
					if (cam == null || !cam.isActiveAndEnabled)
					{
						continue;
					}
					// Unity's Camera.main matches only the MainCamera tag and gives null when no
					// such camera is found; this stub also matches the name and otherwise returns
					// the first active camera.
					if (go.tag == "MainCamera" || go.name == "Main Camera")
					{
						return cam;
					}
					if (first == null)
					{
						first = cam;
					}
				}
				return first;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public float aspect
		{
			get
			{
				if (mAspect > 0.0f)
				{
					return mAspect;
				}
				Rect r = pixelRect;
				return r.height > 0.0f ? r.width / r.height : 1.0f;
			}
			set { mAspect = value; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (mCustomProjection)
				{
					return mProjection;
				}
				if (orthographic)
				{
					float halfWidth = orthographicSize * aspect;
					return Matrix4x4.Ortho(-halfWidth, halfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set
			{
				mCustomProjection = true;
				mProjection = value;
			}
		}

		public void ResetProjectionMatrix()
		{
			mCustomProjection = false;
		}

		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1.0f, 1.0f, -1.0f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1.0f);
			float w = clip.w != 0.0f ? clip.w : 1.0f;
			Rect r = pixelRect;
			return new Vector3(r.x + (clip.x / w + 1.0f) * 0.5f * r.width, r.y + (clip.y / w + 1.0f) * 0.5f * r.height, -view.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			float x = (position.x - r.x) / r.width * 2.0f - 1.0f;
			float y = (position.y - r.y) / r.height * 2.0f - 1.0f;
			Matrix4x4 inverse = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1.0f));
			Vector3 far = inverse.MultiplyPoint(new Vector3(x, y, 1.0f));
			return new Ray(near, far - near);
		}

		public void Render()
		{
			// Nothing is drawn: the target texture keeps its blank contents.
		}
	}
}
