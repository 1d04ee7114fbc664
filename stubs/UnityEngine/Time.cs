// Stand-in for Unity's Time (UnityEngine): fixed steps of game time per frame, for running the game outside Unity.
namespace UnityEngine
{
	public class Time
	{
		public static float time { get { return (float)Engine.time; } }
		public static float deltaTime { get { return Engine.deltaTime; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		public static float realtimeSinceStartup { get { return (float)Engine.realtime; } }
	}
}
