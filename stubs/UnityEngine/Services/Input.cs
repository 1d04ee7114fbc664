// Stand-in for Unity's Input and KeyCode (UnityEngine), for running the game outside Unity; the host feeds it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
		public static int touchCount { get; internal set; }

		internal static void Reset() { keysHeld.Clear(); touchCount = 0; }
	}

	public enum KeyCode
	{
		UpArrow = 273, DownArrow = 274
	}
}
