using UnityEngine;

/// <summary>
/// Volume a music source plays at when musics are on (AudioController uses 1 without it).
/// </summary>
public class VolumeManager : MonoBehaviour {

	public float volume = 1f;
}
