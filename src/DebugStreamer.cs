using UnityEngine;

/// <summary>
/// Last step reported by the Facebook flow; each new message goes to the log.
/// </summary>
public class DebugStreamer : MonoBehaviour {

	static string _message;
	public static string message {
		get { return _message; }
		set {
			_message = value;
			Debug.Log("DebugStreamer : " + value);
		}
	}
}
