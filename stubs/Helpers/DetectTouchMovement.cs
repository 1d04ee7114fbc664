// Stand-in for the DetectTouchMovement helper (two-finger pinch), for running the game outside Unity.
using UnityEngine;

public static class DetectTouchMovement
{
	// How far two fingers moved apart (positive) or together (negative) this frame, in pixels; else 0.
	public static float pinchDistanceDelta;

	// The engine stand-in reports how many touches there are but not where they are, so no pinch is seen.
	public static void Calculate()
	{
		pinchDistanceDelta = 0f;
	}
}
