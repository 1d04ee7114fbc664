/*
 * Zooms the content by scaling it on pinch or arrow keys, clamped to 20% either side of the unzoom
 * scale. While zooming, it blocks the parent scroll view's drag. Once fewer than two touches
 * remain, drag returns after 0.2 s and the scale eases back.
 */
using UnityEngine;
using System.Collections;

public class ZoomScript : MonoBehaviour {
	
	public float maxUnZoomX;
	public float maxUnZoomY;
	public float maxZoomX;
	public float maxZoomY;
	private Vector3 localScale;
	private Vector3 velocity;
	private bool coroutineRunning;
	private bool canDrag = true;
	
	void LateUpdate () {
		DetectTouchMovement.Calculate();
		
		// Arrow keys replace the pinch delta with +1 or -1 for this frame.
		if(Input.GetKey(KeyCode.UpArrow)) {
			DetectTouchMovement.pinchDistanceDelta = 1;
		}else if ( Input.GetKey(KeyCode.DownArrow))
		{
			DetectTouchMovement.pinchDistanceDelta = -1;
		}
		
		if(DetectTouchMovement.pinchDistanceDelta != 0){
			transform.parent.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Custom;
			// A zero custom movement keeps the scroll view from dragging during the zoom.
			transform.parent.GetComponent<UIScrollView>().customMovement = Vector2.zero;
			canDrag = false;
			localScale = transform.localScale;
			localScale += new Vector3(DetectTouchMovement.pinchDistanceDelta / 100, DetectTouchMovement.pinchDistanceDelta / 100, 0);
			// With maxUnZoomX 1, the scale stays within 0.8 to 1.2.
			localScale.x = Mathf.Clamp(localScale.x, maxUnZoomX - maxUnZoomX * 20 / 100, maxUnZoomX + maxUnZoomX * 20 / 100);
			localScale.y = Mathf.Clamp(localScale.y, maxUnZoomY - maxUnZoomY * 20 / 100, maxUnZoomY + maxUnZoomY * 20 / 100);
			transform.localScale = localScale;
		}else if(Input.touchCount < 2)
		{
			// coroutineRunning stops a second EnableDrag from starting while one is waiting.
			if(!canDrag && !coroutineRunning){
				StartCoroutine(EnableDrag());
			}
			// Below maxUnZoomX or above maxZoomX, the scale eases toward the unzoom scale with a
			// 0.5 s smoothing time, using velocity between frames.
			if(localScale.x < maxUnZoomX)
			{
				localScale = Vector3.SmoothDamp(localScale, new Vector3(maxUnZoomX, maxUnZoomY, 1), ref velocity, 0.5f);
				transform.localScale = localScale;
			}
			else if(localScale.x > maxZoomX)
			{
				localScale = Vector3.SmoothDamp(localScale, new Vector3(maxUnZoomX, maxUnZoomY, 1), ref velocity, 0.5f);
				transform.localScale = localScale;
			}
		}
	}
	
	/// <summary>
	/// Restores full drag with custom movement (1, 1) after the 0.2 s delay.
	/// </summary>
	private IEnumerator EnableDrag(){
		coroutineRunning = true;
		yield return new WaitForSeconds(0.2f);
		canDrag = true;
		coroutineRunning = false;
		transform.parent.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Custom;
		transform.parent.GetComponent<UIScrollView>().customMovement = new Vector2(1.0f, 1.0f);
	}
}
