// Stand-in for the Unity engine (UnityEngine): Resources.Load from <build output>/Resources, and TextAsset. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>A text file's contents.</summary>
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	/// <summary>
	/// Loads assets by path (no extension; '/' only, as Unity): .json/.txt -> TextAsset, .wav/.ogg -> AudioClip,
	/// .mat -> Material, .prefab -> GameObject asset whose lines name the component types to add.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		/// <summary>The asset at path of that type (a component type gives the prefab's component); null if none.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				return null;
			}
			string dir = Root;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => Same(Path.GetFileName(d), parts[i])) : null;
				if (dir == null)
				{
					return null;
				}
			}
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string last = parts[parts.Length - 1];
			foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
			{
				// A name that still carries its extension also matches here, while Unity's
				// Resources.Load finds nothing when the extension is given.
				if (!Same(Path.GetFileNameWithoutExtension(file), last) && !Same(Path.GetFileName(file), last))
				{
					continue;
				}
				Object asset = LoadFile(file);
				if (systemTypeInstance.IsInstanceOfType(asset))
				{
					return asset;
				}
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) && go.GetComponent(systemTypeInstance) is Component c)
				{
					return c;
				}
			}
			return null;
		}

		static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		static Object LoadFile(string file)
		{
			if (cache.TryGetValue(file, out Object cached))
			{
				return cached;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".json":
				case ".txt":
					asset = new TextAsset { name = name, text = File.ReadAllText(file) };
					break;
				case ".wav":
				case ".ogg":
					asset = new AudioClip { name = name };
					break;
				case ".mat":
					// The file's contents are never read: each .mat gives a Standard-shader
					// material with the default white colour, while Unity loads the material's
					// saved shader and properties.
					asset = new Material(Shader.Find("Standard")) { name = name };
					break;
				case ".prefab":
					asset = LoadPrefab(name, file);
					break;
				default:
					asset = null;
					break;
			}
			cache[file] = asset;
			return asset;
		}

		static GameObject LoadPrefab(string name, string file)
		{
			var go = new GameObject(name, true);
			foreach (string raw in File.ReadAllLines(file))
			{
				string typeName = raw.Trim();
				if (typeName.Length == 0)
				{
					continue;
				}
				Type type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
				if (type == null || !typeof(Component).IsAssignableFrom(type))
				{
					Debug.LogWarning("Prefab " + name + ": no component type " + typeName);
					continue;
				}
				if (type != typeof(Transform))
				{
					go.AddComponent(type);
				}
			}
			return go;
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}
	}
}
