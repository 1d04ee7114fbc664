// Stand-in for Unity's PlayerPrefs (UnityEngine): kept in a file of the data folder, for running the game outside Unity.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string folder;
		static Dictionary<string, string[]> prefs;

		// The keys of Application.persistentDataPath, read again when that folder changes; each change is written.
		static Dictionary<string, string[]> Prefs
		{
			get
			{
				string dir = Application.persistentDataPath;
				if (prefs == null || dir != folder)
				{
					folder = dir;
					string file = Path.Combine(dir, "playerprefs.json");
					prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
				}
				return prefs;
			}
		}
		internal static void Forget() { prefs = null; }
		/// <summary>
		/// Every Set call writes the whole JSON file to disk at once. Unity keeps changes in memory
		/// and writes them on quit or on PlayerPrefs.Save.
		/// </summary>
		static void Write() { File.WriteAllText(Path.Combine(folder, "playerprefs.json"), JsonSerializer.Serialize(prefs)); }

		static void Set(string key, string kind, string value) { Prefs[key] = new[] { kind, value }; Write(); }
		static string Get(string key, string kind)
		{
			return Prefs.TryGetValue(key, out string[] v) && v[0] == kind ? v[1] : null;
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			string v = Get(key, "int");
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "string") ?? defaultValue; }
	}
}
