using UnityEngine;

public class BackgroundZoomFix : MonoBehaviour {

	public Camera camera;

	private Vector3 baseScale;
	private float baseZoom;
	private float percent;

	// Use this for initialization
	void Start () {
		baseScale = transform.localScale;
		baseZoom = camera.orthographicSize;
	}
	
	// Update is called once per frame
	void Update () {
		// Scales the background with the camera zoom; doubling orthographicSize doubles the scale.
		percent = camera.orthographicSize / baseZoom;
		transform.localScale = baseScale * percent;
	}
}
