// Stand-in for Unity's Resources and TextAsset (UnityEngine), for running the game outside Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// A GameObject: the prefab registered under the path; a component: the one on that prefab (or on a
		// blank prefab); a TextAsset: the file Resources/<path>.* of the build output; art: a blank placeholder
		// (a texture when the type is not given).
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + "|" + path;
			if (loaded.TryGetValue(key, out Object found)) return found;
			Object asset;
			Type type = systemTypeInstance;
			if (type == typeof(Object)) asset = (Object)Host.FindPrefab(path) ?? (Object)LoadText(path) ?? Host.MakePlaceholder(Path.GetFileName(path), typeof(Texture2D));
			else if (type == typeof(GameObject)) asset = Host.FindPrefab(path);
			else if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Host.FindPrefab(path);
				asset = prefab != null ? prefab.GetComponent(type) : Host.MakePrefab(Path.GetFileName(path)).AddComponent(type);
			}
			else if (type == typeof(TextAsset)) asset = LoadText(path);
			else asset = Host.MakePlaceholder(Path.GetFileName(path), type);
			if (asset != null) loaded[key] = asset;
			return asset;
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// Every registered prefab under the folder.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var all = new List<T>();
			foreach (string p in Host.PrefabPaths())
				if (p.StartsWith(path.TrimEnd('/') + "/") && Load(p, typeof(T)) is T t) all.Add(t);
			return all.ToArray();
		}

		// Done at the end of the frame, or at once when its asset is read.
		public static ResourceRequest LoadAsync(string path)
		{
			var request = new ResourceRequest { m_path = path, m_type = typeof(Object) };
			Engine.loads.Add(request.Complete);
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true }; }
		public static void UnloadAsset(Object assetToUnload) { }

		static TextAsset LoadText(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
				if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path))
					return new TextAsset { m_name = Path.GetFileName(path), m_bytes = File.ReadAllBytes(file) };
			return null;
		}
	}

	public class TextAsset : Object
	{
		internal byte[] m_bytes;

		public string text { get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }
	}
}
