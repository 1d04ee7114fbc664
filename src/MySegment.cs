/*
 * Holds the two endpoints of one road cross-section and draws them as a green gizmo line.
 */
using UnityEngine;

public class MySegment : Object {
	
	public Vector3[] points;
	
	public MySegment( Vector3 p1, Vector3 p2 ) {
		
		points = new Vector3[ 2 ];
		points[ 0 ] = p1;
		points[ 1 ] = p2;
	}
	
	/// <summary>
	/// Copies both points into a new array, so changing the copy's points leaves the source segment
	/// unchanged.
	/// </summary>
	public MySegment( MySegment s ) {
		points = new Vector3[ 2 ];
		points[ 0 ] = s.points[ 0 ];
		points[ 1 ] = s.points[ 1 ];
	}
	
	public void GizmoDraw() {
		Gizmos.color = Color.green;
		Gizmos.DrawLine( points[ 0 ], points[ 1 ] );
	}
}
