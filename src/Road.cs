/*
 * Builds a closed road strip mesh from ordered control transforms. Gen runs in order: a looping
 * spline through the points, evenly spaced cross-sections whose width follows the interpolated up
 * vectors, then a mesh with two vertices per cross-section, v coordinates from travelled distance,
 * and two triangles between neighbours.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( MeshFilter ) )]
[RequireComponent( typeof( MeshRenderer ) )]
public class Road : MonoBehaviour {

	public List<Transform> lp;
	Transform[] p;
	
	public int resolution;
	public float size;
	
	private CRSpline spline_;
	private MySegment[] segments_;

	void Awake() {
		Gen();
	}

	/// <summary>
	/// No control points leaves the previous spline, segments and mesh untouched. The order matters
	/// because each step reads the previous step's result.
	/// </summary>
	public void Gen() {
		if ( lp.Count <= 0 )
			return;

		p = lp.ToArray();

		BuildSpline();
		BuildSegment();
		BuildMesh();
	}
	
	void BuildSpline() {
		
		// The array wraps around: for points A, B, C it holds C, A, B, C, A, B. With one point all
		// four entries are that point.
		Vector3[] realPoint = new Vector3[ p.Length + 3 ];
		int it = 0;
		
		realPoint[ it++ ] = p[ p.Length - 1 ].position;
		for ( int i = 0; i < p.Length; ++i )
			realPoint[ it++ ] = p[ i ].position;
		realPoint[ it++ ] = p[ 0 ].position;
		realPoint[ it++ ] = p[ 1 % p.Length ].position;
		
		spline_ = new CRSpline( realPoint);
	}
	
	void BuildMesh() {
		
		// Reuses the mesh already on the filter; Clear empties it first so old triangles never
		// point past the new vertex count.
		Mesh m = GetComponent<MeshFilter>().sharedMesh;
		if ( m == null )
			m = new Mesh();
		
		m.Clear();
		
		Vector3[] v = new Vector3[ segments_.Length * 2 ];
		for ( int i = 0; i < segments_.Length; ++i ) {
			v[ i * 2 ] = segments_[ i ].points[ 0 ];
			v[ i * 2 + 1 ] = segments_[ i ].points[ 1 ];
		}
		m.vertices = v;
		
		Vector2[] uv = new Vector2[ segments_.Length * 2 ];
		float distance = 0;
		for ( int i = 0; i < segments_.Length; ++i ) {
			// Adds the mean distance each edge travelled since the previous segment, divided by
			// the width, keeping the texture square. Segment 0 compares with itself and starts at
			// 0.
			distance += ( Vector3.Distance( segments_[ i ].points[ 0 ], segments_[ i == 0 ? 0 : i - 1 ].points[ 0 ] ) + Vector3.Distance( segments_[ i ].points[ 1 ], segments_[ i == 0 ? 0 : i - 1 ].points[ 1 ] ) ) / 2 / size;
			uv[ i * 2 ] = new Vector2( 0.0f, distance );
			uv[ i * 2 + 1 ] = new Vector2( 1.0f, distance );
		}
		m.uv = uv;
		
		int[] t = new int[ segments_.Length * 3 * 2 ];
		for ( int i = 0; i < segments_.Length; ++i ) {
			int id = i * 2;
			int tid = i * 6;
			
			// Indices wrap with the modulo. With resolution 3 there are 4 segments and 8 vertices,
			// and segment 3 uses 7, 1, 6 and 1, 0, 6.
			t[ tid ] = ( id + 1 ) % ( segments_.Length * 2 );
			t[ tid + 1 ] = ( id + 3 ) % ( segments_.Length * 2 );
			t[ tid + 2 ] = id % ( segments_.Length * 2 );
			
			t[ tid + 3 ] = ( id + 3 ) % ( segments_.Length * 2 );
			t[ tid + 4 ] = ( id + 2 ) % ( segments_.Length * 2 );
			t[ tid + 5 ] = id % ( segments_.Length * 2 );
		}
		m.triangles = t;
		
		m.RecalculateNormals();
		
		GetComponent<MeshFilter>().sharedMesh = m;
	}
	
	void OnDrawGizmos() {
		
		if ( p == null || p.Length <= 0 || spline_ == null || segments_ == null )
			return;
		
		foreach ( Transform i in p )
			Gizmos.DrawWireSphere( i.position, 0.1f );
		
		spline_.GizmoDraw( 1f );
		foreach ( MySegment i in segments_ )
			i.GizmoDraw();
	}
	
	public CRSpline GetSpline() {
		return spline_;
	}
	
	/// <summary>
	/// step is samples per control point. With resolution 10 and 4 points, step is 2.5. For i = 3,
	/// t is 0.3, id is 1 and 3 % 2.5 / 2.5 is 0.2, so up is 20 percent of the way from point 1 to
	/// point 2.
	/// </summary>
	void BuildSegment() {
		
		float step = (float)resolution / p.Length;
		segments_ = new MySegment[ resolution + 1 ];
		
		for(int i = 0 ; i < resolution ; ++i) {
			Vector3 point = spline_.Interp( (float)i / (float)resolution);
			int id = (int)((float) i / (float) resolution * p.Length);
			Vector3 vectUp = Vector3.Lerp( this.p[ id ].up, this.p[ ( id + 1 ) % this.p.Length ].up, i % step / step );
			// The side direction is perpendicular to both the up vector and the travel direction;
			// the edges sit half the width on either side.
			Vector3 right = Vector3.Cross( vectUp, spline_.Velocity((float) i / (float) resolution).normalized );

			segments_[ i ] = new MySegment( point + right * size / 2.0f, point - right * size / 2.0f );
		}
		// The extra slot holds the first segment itself, closing the loop.
		segments_[ resolution ] = segments_[ 0 ];
	}
}
