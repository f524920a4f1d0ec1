// Stand-in for the Unity engine's Resources: text files and prefab files (component name lists) from the Resources folder, blank placeholders for missing art; a missing text asset is null.
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] cTextExtensions = { ".xml", ".txt", ".bytes", ".json" };

		private static Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		private static string Root
		{
			get
			{
				string root = System.Environment.GetEnvironmentVariable("UNITY_RESOURCES");
				return string.IsNullOrEmpty(root) ? Path.Combine(System.AppContext.BaseDirectory, "Resources") : root;
			}
		}

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, System.Type systemTypeInstance)
		{
			string key = path + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
			Object asset;
			if (sLoaded.TryGetValue(key, out asset) && asset)
			{
				return asset;
			}
			asset = LoadFile(path, systemTypeInstance);
			if (asset == null && systemTypeInstance == typeof(TextAsset))
			{
				return null;
			}
			// Unity's Resources.Load gives null for any path it cannot find; this stub gives null
			// only for a missing text asset and otherwise a blank placeholder of the asked type.
			asset = asset ?? CreatePlaceholder(path, systemTypeInstance);
			sLoaded[key] = asset;
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			// Unity frees the asset's data and refuses GameObjects; this stub only drops the cache
			// entries, so the next Load reads the file again.
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> pair in sLoaded)
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					keys.Add(pair.Key);
				}
			}
			foreach (string key in keys)
			{
				sLoaded.Remove(key);
			}
		}

		private static Object LoadFile(string path, System.Type type)
		{
			string basePath = Path.Combine(Root, path);
			if (type == null || type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string extension in cTextExtensions)
				{
					if (File.Exists(basePath + extension))
					{
						TextAsset text = new TextAsset(File.ReadAllText(basePath + extension));
						text.name = Path.GetFileName(path);
						return text;
					}
				}
			}
			if ((type == null || type.IsAssignableFrom(typeof(GameObject))) && File.Exists(basePath + ".prefab"))
			{
				return LoadPrefab(Path.GetFileName(path), File.ReadAllLines(basePath + ".prefab"));
			}
			return null;
		}

		/// <summary>
		/// Unity stores prefabs as serialized object data; here each line names component types,
		/// optionally after a child path and local position, so "Arm@0 1 0: Collider AudioSource"
		/// makes a child Arm at (0, 1, 0) whose clones get those two components.
		/// </summary>
		private static GameObject LoadPrefab(string name, string[] lines)
		{
			GameObject template = new GameObject(name, true);
			template.mTemplateTypes = new List<System.Type>();
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (line.StartsWith("name="))
				{
					template.name = line.Substring(5).Trim();
					continue;
				}
				GameObject target = template;
				int colon = line.IndexOf(':');
				if (colon >= 0)
				{
					string[] place = line.Substring(0, colon).Split('@');
					target = TemplateChild(template, place[0].Trim());
					if (place.Length > 1)
					{
						string[] xyz = place[1].Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
						target.transform.localPosition = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));
					}
					line = line.Substring(colon + 1);
				}
				foreach (string typeName in line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
				{
					System.Type type = FindComponentType(typeName);
					if (type == null)
					{
						Debug.LogError("Prefab '" + name + "': no component type named " + typeName);
					}
					else
					{
						target.mTemplateTypes.Add(type);
					}
				}
			}
			return template;
		}

		private static GameObject TemplateChild(GameObject template, string path)
		{
			GameObject parent = template;
			foreach (string childName in path.Split('/'))
			{
				Transform child = parent.transform.Find(childName);
				if (child == null)
				{
					GameObject created = new GameObject(childName, true);
					created.mTemplateTypes = new List<System.Type>();
					created.transform.SetParent(parent.transform, false);
					child = created.transform;
				}
				parent = child.gameObject;
			}
			return parent;
		}

		private static System.Type FindComponentType(string typeName)
		{
			foreach (System.Reflection.Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
			{
				System.Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (System.Type type in types)
				{
					if (type != null && (type.Name == typeName || type.FullName == typeName) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
					{
						return type;
					}
				}
			}
			return null;
		}

		private static Object CreatePlaceholder(string path, System.Type type)
		{
			string name = Path.GetFileName(path);
			if (type == null && path.StartsWith("Sounds/"))
			{
				type = typeof(AudioClip);
			}
			Object blank;
			if (type == null || type == typeof(Object) || type == typeof(GameObject))
			{
				blank = new GameObject(name, true);
			}
			else if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				blank = new Texture2D(2, 2);
			}
			else if (type == typeof(AudioClip))
			{
				blank = new AudioClip(name, 0.0f);
			}
			else if (type == typeof(Material))
			{
				blank = new Material(Shader.Find("Diffuse"));
			}
			else
			{
				blank = (Object)System.Activator.CreateInstance(type, true);
			}
			blank.name = name;
			return blank;
		}
	}
}
