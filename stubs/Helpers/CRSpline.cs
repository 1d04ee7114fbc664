// Stand-in for the CRSpline helper (Catmull-Rom spline through points), for running the game outside Unity.
using UnityEngine;

// The curve runs from pts[1] to pts[pts.Length - 2]; the first and last points only shape its ends.
public class CRSpline
{
	Vector3[] pts;

	public CRSpline(Vector3[] pts) { this.pts = pts; }

	// The section of the curve at t (0..1) and the position u within it.
	void Section(float t, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d, out float u)
	{
		int sections = pts.Length - 3;
		int i = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		u = t * sections - i;
		a = pts[i]; b = pts[i + 1]; c = pts[i + 2]; d = pts[i + 3];
	}

	public Vector3 Interp(float t)
	{
		Vector3 a, b, c, d; float u;
		Section(t, out a, out b, out c, out d, out u);
		return .5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	public Vector3 Velocity(float t)
	{
		Vector3 a, b, c, d; float u;
		Section(t, out a, out b, out c, out d, out u);
		return 1.5f * (-a + 3f * b - 3f * c + d) * (u * u) + (2f * a - 5f * b + 4f * c - d) * u + .5f * c - .5f * a;
	}

	// Draws the curve up to t as lines in the editor's gizmos.
	public void GizmoDraw(float t)
	{
		Gizmos.color = Color.white;
		Vector3 prev = Interp(0f);
		for (int i = 1; i <= 20; i++)
		{
			float pm = i / 20f * t;
			Vector3 cur = Interp(pm);
			Gizmos.DrawLine(prev, cur);
			prev = cur;
		}
	}
}
