using UnityEngine;

/// <summary>
/// Map zoom state: zoom 1 is fully zoomed in, camPositionBuffer the map camera's resting position,
/// zoomSpeed 0 freezes the zoom (shop and DLC window open).
/// Sits on the map camera and zooms it with a two-finger pinch.
/// </summary>
public class ZoomManager : MonoBehaviour {

	public static float zoom = 1f;
	public static Vector3 camPositionBuffer;
	public static float zoomSpeed = 0.005f;

	// Fully zoomed out (zoom 0) the camera sees this many times as much as at zoom 1: between the two,
	// DraggablePanelAdjust's limits move by 291, about half of half a screen's width (568).
	public float maxUnZoom = 1.5f;
	private float baseSize;

	void Awake () {
		baseSize = camera.orthographicSize;
		camPositionBuffer = transform.localPosition;
		Apply();
	}

	void Update () {
		DetectTouchMovement.Calculate();
		if (DetectTouchMovement.pinchDistanceDelta == 0) return;
		// Fingers moving apart zoom in: at 0.005, 200 pixels go from one limit to the other.
		zoom = Mathf.Clamp01(zoom + DetectTouchMovement.pinchDistanceDelta * zoomSpeed);
		Apply();
	}

	void Apply () {
		camera.orthographicSize = baseSize * Mathf.Lerp(maxUnZoom, 1f, zoom);
	}
}
