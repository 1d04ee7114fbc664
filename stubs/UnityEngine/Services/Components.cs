// Stand-in for Unity's Collider, BoxCollider, TextMesh, ParticleSystem, audio filters, Gizmos and StaticBatchingUtility (UnityEngine), for running the game outside Unity: values kept, nothing drawn.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public sealed class TextMesh : Component
	{
		public string text;
	}

	public sealed class ParticleSystem : Component
	{
		public void Play() { }
	}

	public sealed class AudioReverbFilter : Behaviour { }
	public sealed class AudioLowPassFilter : Behaviour { }

	// Editor drawing: nothing to draw outside the editor.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	// Unity merges the meshes for drawing only; the objects and their meshes stay as they are.
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}
}
