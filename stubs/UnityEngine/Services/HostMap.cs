// Stand-in for the network Unity reaches: the host map of UnityEngine.Host (Unity has none), for running the game outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		static readonly Dictionary<string, string> hostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		// Requests to `host` go to `baseUrl` (an address on this machine), same path and query.
		public static void MapHost(string host, string baseUrl)
		{
			if (!new Uri(baseUrl).IsLoopback) throw new ArgumentException("only addresses on this machine may be mapped: " + baseUrl);
			lock (hostMap) hostMap[host] = baseUrl.TrimEnd('/');
		}

		// The address a request for `url` is sent to, or null when its host is not mapped (offline).
		internal static string MapUrl(string url)
		{
			Uri u;
			if (!Uri.TryCreate(url, UriKind.Absolute, out u) || (u.Scheme != "http" && u.Scheme != "https")) return null;
			string b;
			lock (hostMap) if (!hostMap.TryGetValue(u.Host, out b)) return null;
			return b + u.PathAndQuery;
		}

		// Host.Reset: the services' own state (the host map stays, as registered builders do).
		static partial void ResetServices() { Input.Reset(); Screen.Reset(); AudioListener.Reset(); OnePF.OpenIAB.Reset(); FB.Reset(); }
	}
}
