// Stand-in for the Unity engine (UnityEngine core): PlayerPrefs — kept in a JSON file under Application.persistentDataPath, written by Save() and on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each pref as a typed string entry in a dictionary read lazily from a JSON file under
	/// Application.persistentDataPath and written by Save; an unreadable file gives an empty set
	/// with a warning. Unity stores prefs per platform instead (the registry on Windows, a plist on
	/// macOS), and this stub has no SetFloat, GetFloat or DeleteAll.
	/// </summary>
	public class PlayerPrefs
	{
		sealed class Entry
		{
			public string type;
			public string value;
		}

		static Dictionary<string, Entry> s_prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, Entry> Prefs
		{
			get
			{
				if (s_prefs == null)
				{
					s_prefs = new Dictionary<string, Entry>();
					try
					{
						if (File.Exists(FilePath))
							s_prefs = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, Entry>();
					}
					catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
				}
				return s_prefs;
			}
		}

		static void Set(string key, string type, string value)
		{
			if (key == null) throw new ArgumentNullException("key");
			Prefs[key] = new Entry { type = type, value = value };
		}

		static Entry Get(string key, string type)
		{
			Entry e;
			return key != null && Prefs.TryGetValue(key, out e) && e.type == type ? e : null;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			Entry e = Get(key, "int");
			return e != null ? int.Parse(e.value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			Entry e = Get(key, "string");
			return e != null ? e.value : defaultValue;
		}

		public static bool HasKey(string key) { return key != null && Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (key != null) Prefs.Remove(key); }

		public static void Save()
		{
			if (s_prefs == null) return;
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_prefs, Formatting.Indented));
		}

		// unsaved changes are dropped; the file is read again on next use
		internal static void ResetAll() { s_prefs = null; }
	}
}
