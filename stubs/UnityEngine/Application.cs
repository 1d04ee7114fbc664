// Stand-in for Unity's Application (UnityEngine): scenes, data folder, platform, for running the game outside Unity.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static int m_targetFrameRate = -1;

		public static int targetFrameRate { get { return m_targetFrameRate; } set { m_targetFrameRate = value; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		// The folder named by GAME_DATA_DIR (default: "data" under the working folder), created if missing.
		public static string persistentDataPath
		{
			get
			{
				string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		// Sends OnApplicationQuit to the scripts; stopping the loop is the host's part.
		public static void Quit() { Engine.SendAll("OnApplicationQuit", null); }

		// Nothing is opened.
		public static void OpenURL(string url) { }

		// Non-additive: at the end of the frame, every object not kept by DontDestroyOnLoad goes, then the scene is built.
		public static void LoadLevel(string name)
		{
			if (!Host.HasScene(name)) return;
			Engine.loads.Add(() =>
			{
				foreach (GameObject go in Engine.objects.ToArray())
					if (!go.m_destroyed && go.transform.m_parent == null && !go.m_keep) Engine.DestroyNow(go);
				Host.BuildScene(name);
			});
		}

		// The scene is built at the end of the frame; the operation is done after that.
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			if (!Host.HasScene(name)) return null;
			var op = new AsyncOperation();
			Engine.loads.Add(() => { Host.BuildScene(name); op.m_done = true; });
			return op;
		}
	}
}
