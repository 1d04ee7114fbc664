// Stand-in for Unity's AssetBundle (UnityEngine), for running the game outside Unity: a bundle is a zip archive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		AssetBundle() { }

		// The bundle in these bytes, or null when they are not a zip archive.
		internal static AssetBundle Open(byte[] data)
		{
			try
			{
				AssetBundle b = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						b.entries[e.FullName] = ms.ToArray();
					}
				return b;
			}
			catch (InvalidDataException) { return null; }
		}

		// The entry named `name` or `name.<ext>`; null when there is none.
		byte[] Find(string name)
		{
			byte[] d;
			if (entries.TryGetValue(name, out d)) return d;
			foreach (KeyValuePair<string, byte[]> e in entries)
			{
				int dot = e.Key.LastIndexOf('.');
				if (dot > 0 && string.Equals(e.Key.Substring(0, dot), name, StringComparison.OrdinalIgnoreCase)) return e.Value;
			}
			return null;
		}

		public Object Load(string name, Type type)
		{
			byte[] d = Find(name);
			if (d == null) return null;
			if (type == typeof(TextAsset)) return Host.MakeTextAsset(name, Encoding.UTF8.GetString(d));
			if (type == typeof(GameObject)) return Host.FindPrefab(name) ?? Host.MakePrefab(name);
			return Host.MakePlaceholder(name, type);
		}

		public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); }
	}
}
