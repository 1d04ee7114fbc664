/*
 * OnGUI handler with an empty body; it draws nothing.
 */
using UnityEngine;

public class DebugTools : MonoBehaviour {

	void OnGUI()
	{
	}
}
