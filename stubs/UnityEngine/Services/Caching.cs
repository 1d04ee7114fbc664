// Stand-in for Unity's Caching (UnityEngine), for running the game outside Unity: bundles kept under the data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Caching
	{
		static string Root { get { return Path.Combine(Application.persistentDataPath, "Caching"); } }

		internal static string PathFor(string url, int version)
		{
			string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
			return Path.Combine(Root, key, version.ToString());
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(PathFor(url, version)); }

		public static bool CleanCache()
		{
			if (Directory.Exists(Root)) Directory.Delete(Root, true);
			return true;
		}
	}
}
