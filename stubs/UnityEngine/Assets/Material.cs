// Stand-in for the Unity engine's Material: a shader handle and the property values set on it (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private const string cColorProperty = "_Color";
		private const string cMainTexProperty = "_MainTex";

		private Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		private Dictionary<string, float> mFloats = new Dictionary<string, float>();
		private Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> mTextureOffsets = new Dictionary<string, Vector2>();
		private int mRenderQueue = -1;

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			// Every shader gets _Color (white) and _MainTex here, whatever its real properties.
			// Unity takes the properties from the shader.
			mColors[cColorProperty] = Color.white;
			mTextures[cMainTexProperty] = null;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyProperties(source);
		}

		private void CopyProperties(Material source)
		{
			mColors = new Dictionary<string, Color>(source.mColors);
			mFloats = new Dictionary<string, float>(source.mFloats);
			mTextures = new Dictionary<string, Texture>(source.mTextures);
			mTextureOffsets = new Dictionary<string, Vector2>(source.mTextureOffsets);
			mRenderQueue = source.mRenderQueue;
		}

		internal override Object CloneObject()
		{
			Material copy = (Material)base.CloneObject();
			copy.CopyProperties(this);
			return copy;
		}

		public Color color
		{
			get { return GetColor(cColorProperty); }
			set { SetColor(cColorProperty, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(cMainTexProperty); }
			set { SetTexture(cMainTexProperty, value); }
		}

		public int renderQueue
		{
			// A render queue of -1 reads as a fixed 2000 here, where Unity returns the shader's
			// own queue.
			get { return mRenderQueue >= 0 ? mRenderQueue : 2000; }
			set { mRenderQueue = value; }
		}

		public bool HasProperty(string propertyName)
		{
			return mColors.ContainsKey(propertyName) || mFloats.ContainsKey(propertyName) || mTextures.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color value)
		{
			mColors[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color value;
			mColors.TryGetValue(propertyName, out value);
			return value;
		}

		public void SetFloat(string propertyName, float value)
		{
			mFloats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			mFloats.TryGetValue(propertyName, out value);
			return value;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			mTextures[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture value;
			mTextures.TryGetValue(propertyName, out value);
			return value;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			mTextureOffsets[propertyName] = offset;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 value;
			mTextureOffsets.TryGetValue(propertyName, out value);
			return value;
		}
	}
}
