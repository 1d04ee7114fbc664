/*
 * A static field holds the current mode; Training is its only value.
 */
using UnityEngine;

public class GameMode : MonoBehaviour {

	public enum Mode {
		Training
	}

	public static Mode mode;
}
