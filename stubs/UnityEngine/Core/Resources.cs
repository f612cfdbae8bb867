// Stand-in for the Unity engine (UnityEngine core): Resources and TextAsset — text and data files of Assets/Resources as TextAsset, other existing assets as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Reads files from Application.dataPath/Resources at call time and caches each result by file
	/// and requested type. Unlike Unity, only files with the listed text extensions give real
	/// content, as a TextAsset of their bytes. Other assets come back as blank instances from their
	/// own constructor, and GameObject or Component types such as prefabs load as null.
	/// </summary>
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] bytes) { m_bytes = bytes; }

		public string text
		{
			get
			{
				int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
			}
		}

		public override string ToString() { return text; }
	}

	public sealed class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		static bool IsText(string file)
		{
			return Array.IndexOf(s_textExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
		}

		// files named path.<any extension> under Assets/Resources
		static IEnumerable<string> Candidates(string path)
		{
			string full = Path.Combine(Root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) yield break;
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")) yield return f;
		}

		static Object Make(string file, Type type)
		{
			string key = file + "|" + type.FullName;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object o = null;
			if (IsText(file))
			{
				if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file));
			}
			else if (type != typeof(Object) && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				try { o = (Object)Activator.CreateInstance(type, true); }
				catch (Exception) { o = null; }
			}
			if (o == null) return null;
			o.name = Path.GetFileNameWithoutExtension(file);
			s_cache[key] = o;
			return o;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (string f in Candidates(path))
			{
				Object o = Make(f, systemTypeInstance);
				if (o != null) return o;
			}
			return null;
		}
	}
}
