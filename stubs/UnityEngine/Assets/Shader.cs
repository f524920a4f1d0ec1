// Stand-in for the Unity engine's Shader: a named handle (nothing is compiled or drawn) and the global values set on shaders.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		private static Dictionary<string, float> sGlobalFloats = new Dictionary<string, float>();

		public static Shader Find(string name)
		{
			Shader shader;
			if (!sShaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				sShaders[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalFloat(string propertyName, float value)
		{
			sGlobalFloats[propertyName] = value;
		}

		public static float GetGlobalFloat(string propertyName)
		{
			float value;
			sGlobalFloats.TryGetValue(propertyName, out value);
			return value;
		}
	}
}
