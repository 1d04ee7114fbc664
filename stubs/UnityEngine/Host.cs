// Stand-in for the host side of Unity (Unity has no such class): scenes and prefabs built in code, the frame loop; for running the game outside Unity.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public static partial class Host
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double clockOffset;

		// The player paces frames to the wall clock; tests run them without waiting.
		public static bool RealTime;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void RegisterPrefab(string path, Func<GameObject> build) { prefabBuilders[path] = build; prefabs.Remove(path); }

		public static void Frame()
		{
			Engine.Frame();
			if (!RealTime) return;
			double ahead = Engine.realtime + clockOffset - clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			else if (ahead < -0.5) clockOffset -= ahead;
		}

		public static void Run(float seconds)
		{
			double end = Engine.realtime + seconds - 1e-6;
			while (Engine.realtime < end) Frame();
		}

		// Runs frames until the condition holds (checked before each frame) or the time is over.
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			double end = Engine.realtime + maxSeconds - 1e-6;
			while (!cond())
			{
				if (Engine.realtime >= end) return false;
				Frame();
			}
			return true;
		}

		// The app goes to the background (true) or comes back (false).
		public static void Pause(bool paused) { Engine.SendAll("OnApplicationPause", paused); }

		// For tests: every object destroyed, the engine's state cleared; registered builders stay.
		public static void Reset()
		{
			Engine.Clear();
			prefabs.Clear();
			Resources.loaded.Clear();
			PlayerPrefs.Forget();
			Application.m_targetFrameRate = -1;
			clockOffset = clock.Elapsed.TotalSeconds;
			ResetServices();
		}
		static partial void ResetServices();

		internal static bool HasScene(string name)
		{
			if (scenes.ContainsKey(name)) return true;
			Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		internal static void BuildScene(string name)
		{
			Engine.BeginBuild();
			try { scenes[name](); }
			finally { Engine.EndBuild(); }
		}

		internal static IEnumerable<string> PrefabPaths() { return prefabBuilders.Keys; }

		// The prefab registered under the path, built once (its objects are not in the scene), or null.
		internal static GameObject FindPrefab(string path)
		{
			if (prefabs.TryGetValue(path, out GameObject go)) return go;
			if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build)) return null;
			Engine.prefabDepth++;
			try { go = build(); }
			finally { Engine.prefabDepth--; }
			return prefabs[path] = go;
		}

		internal static GameObject MakePrefab(string name)
		{
			Engine.prefabDepth++;
			try { return new GameObject(name); }
			finally { Engine.prefabDepth--; }
		}

		internal static TextAsset MakeTextAsset(string name, string text)
		{
			return new TextAsset { m_name = name, m_bytes = System.Text.Encoding.UTF8.GetBytes(text) };
		}

		// A blank asset of that type (texture, sprite, clip, material...) named after the path.
		internal static Object MakePlaceholder(string name, Type type)
		{
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.m_name = name;
			return asset;
		}
	}
}
