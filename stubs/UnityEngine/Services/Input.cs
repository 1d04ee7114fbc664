// Stand-in for Unity's Input, Touch and KeyCode (UnityEngine), for running the game outside Unity; the host feeds it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		static Touch[] touches = new Touch[0];

		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		// The touches from now on, all in that phase; each one's delta is its move since the last ones.
		internal static void SetTouches(TouchPhase phase, Vector2[] positions)
		{
			Touch[] next = new Touch[positions.Length];
			for (int i = 0; i < next.Length; i++)
				next[i] = new Touch { m_Position = positions[i], m_PositionDelta = i < touches.Length ? positions[i] - touches[i].position : Vector2.zero, m_Phase = phase };
			touches = next;
		}

		internal static void Reset() { keysHeld.Clear(); touches = new Touch[0]; }
	}

	public struct Touch
	{
		internal Vector2 m_Position, m_PositionDelta;
		internal TouchPhase m_Phase;

		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return m_PositionDelta; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public enum TouchPhase { Began, Moved, Ended }

	public enum KeyCode
	{
		UpArrow = 273, DownArrow = 274
	}

	public static partial class Host
	{
		// Fingers on the screen at these pixels from the next frame on (none without positions).
		public static void Touches(TouchPhase phase, params Vector2[] positions) { Input.SetTouches(phase, positions); }
	}
}
