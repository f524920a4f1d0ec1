// Stand-in for the Unity engine's renderers, MeshFilter, Projector and Light: holders of their settings (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] mMaterials = new Material[0];
		private bool[] mInstanced = new bool[0];

		public bool enabled = true;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		internal override void ResetClone()
		{
			mMaterials = (Material[])mMaterials.Clone();
			mInstanced = new bool[mMaterials.Length];
		}

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set
			{
				mMaterials = value == null ? new Material[0] : (Material[])value.Clone();
				mInstanced = new bool[mMaterials.Length];
			}
		}

		public Material material
		{
			get { return mMaterials.Length > 0 ? materials[0] : null; }
			set
			{
				sharedMaterial = value;
				mInstanced[0] = true;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mMaterials.Length; i++)
				{
					if (!mInstanced[i] && mMaterials[i] != null)
					{
						// Copies made here carry Instantiate's "(Clone)" suffix, where Unity names
						// a renderer's own material copies with " (Instance)".
						mMaterials[i] = Object.Instantiate(mMaterials[i]);
						mInstanced[i] = true;
					}
				}
				return (Material[])mMaterials.Clone();
			}
			set
			{
				sharedMaterials = value;
				for (int i = 0; i < mInstanced.Length; i++)
				{
					mInstanced[i] = true;
				}
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform rootBone;
		public Transform[] bones = new Transform[0];
	}

	public class TrailRenderer : Renderer
	{
		public float startWidth = 1.0f;
		public float endWidth = 1.0f;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Projector : Behaviour
	{
		public Material material = new Material(Shader.Find("Projector"));
		public float orthographicSize = 10.0f;
	}

	public class Light : Behaviour
	{
		public float intensity = 1.0f;
	}
}
