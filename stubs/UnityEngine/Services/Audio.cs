// Stand-in for Unity's AudioClip, AudioSource and AudioListener (UnityEngine), for running the game outside Unity: values kept, nothing played.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;

		public void Play() { }
		public void PlayDelayed(float delay) { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		internal static void Reset() { volume = 1f; pause = false; }
	}
}
