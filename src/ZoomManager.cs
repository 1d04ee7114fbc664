using UnityEngine;

/// <summary>
/// Map zoom state: zoom 1 is fully zoomed in, camPositionBuffer the map camera's resting position,
/// zoomSpeed 0 freezes the zoom (shop and DLC window open).
/// </summary>
public class ZoomManager : MonoBehaviour {

	public static float zoom = 1f;
	public static Vector3 camPositionBuffer;
	public static float zoomSpeed = 0.005f;
}
