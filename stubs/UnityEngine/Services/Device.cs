// Stand-in for Unity's SystemInfo, Screen, SleepTimeout, RuntimePlatform and iPhoneGeneration (UnityEngine), for running the game outside Unity.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// A device id kept in the data folder, so it stays the same across runs on one folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				// Unlike Unity, which takes the id from the device, this stub makes a random id on
				// the first read and reuses the one in its file.
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (File.Exists(file)) return File.ReadAllText(file).Trim();
				string id = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, id);
				return id;
			}
		}
		/// <summary>
		/// The model and the graphics figures below are fixed values, where Unity reports the real
		/// device's.
		/// </summary>
		public static string deviceModel { get { return "Generic Device"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int maxTextureSize { get { return 4096; } }
		public static bool supportsShadows { get { return true; } }
	}

	public static class Screen
	{
		static int w = 1136, h = 640;
		public static int width { get { return w; } internal set { w = value; } }
		public static int height { get { return h; } internal set { h = value; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void Reset() { w = 1136; h = 640; sleepTimeout = SleepTimeout.SystemSetting; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public enum iPhoneGeneration
	{
		Unknown
	}
}
