// Stand-in for the DetectTouchMovement helper (two-finger pinch), for running the game outside Unity.
using UnityEngine;

public static class DetectTouchMovement
{
	// How far two fingers moved apart (positive) or together (negative) this frame, in pixels; else 0.
	public static float pinchDistanceDelta;

	// From the engine's touches: two of them, at least one moving.
	public static void Calculate()
	{
		pinchDistanceDelta = 0f;
		if (Input.touchCount != 2) return;
		Touch a = Input.GetTouch(0), b = Input.GetTouch(1);
		if (a.phase != TouchPhase.Moved && b.phase != TouchPhase.Moved) return;
		pinchDistanceDelta = Vector2.Distance(a.position, b.position) - Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition);
	}
}
