// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept as PlayerPrefs.json in Application.persistentDataPath. Not Unity's code.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>Small saved settings: read from disk on first use, written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, int> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out int v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value; }

		/// <summary>Writes every key to the file.</summary>
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		internal static void Discard()
		{
			values = null;
		}
	}
}
