/*
 * Triangulates a simple polygon by ear clipping and returns indices into the points it was given.
 * Triangulate orders the vertex indices so the outline has a positive area from Area, then walks
 * round the remaining vertices and asks Snip whether three in a row form an ear. Each ear is
 * emitted and its middle vertex removed until two remain.
 */
using UnityEngine;
using System.Collections.Generic;

/**
    A simple class to triangulate a polygon.
    It takes a list of points as creator argument.
*/
public class Triangulator
{
    private List<Vector2> m_points = new List<Vector2>();  
    public Triangulator (Vector2[] points)
    {
        m_points = new List<Vector2>(points);
    }

	/**
	    This is the most important method.
	    It calculates the triangle indexes of our polygon and returns an array with these indexes
	*/
	public  int[] Triangulate(string order)   
	{
	    List<int> indices = new List<int>();
	
	    int n = m_points.Count;  
	    if (n < 3) 
	        return indices.ToArray(); 
	
	    int[] V = new int[n];
	    // With a negative area the index list is reversed, so Snip's convexity test holds for the
	    // same turn direction either way.
	    if (Area() > 0) 
	    { 
	        for (int v = 0; v < n; v++) 
	            V[v] = v; 
	    }
	    else 
	    {
	        for (int v = 0; v < n; v++) 
	            V[v] = (n - 1) - v; 
	    }
	
	    int nv = n;  
	    // count allows two full passes round the remaining vertices without finding an ear; when
	    // it runs out, the triangles found so far are returned.
	    int count = 2 * nv;
	    int m = 0;   
	    for (int v = nv - 1; nv > 2; ) 
	    {
	        if ((count--) <= 0) 
	            return indices.ToArray();
	
	        // u, v and w are three consecutive positions in V, wrapping past nv - 1 to 0, and v
	        // moves on by one each pass.
	        int u = v; 
	        if (nv <= u) 
	            u = 0;
	
	        v = u + 1;
	        if (nv <= v) 
	            v = 0; 
	
	        int w = v + 1; 
	        if (nv <= w) 
	            w = 0;  
	
	        if (Snip(u, v, w, nv, V))  
	        {
	            int a, b, c;
	 
	            a = V[u]; 
	            b = V[v]; 
	            c = V[w];

	            indices.Add(a);
	            indices.Add (b);
	            indices.Add (c);

	            // Shifting V left over position v removes the ear's tip; V = [0,1,2,3] with v = 1
	            // leaves [0,2,3] in its first three slots.
	            int s = v;
	            for (int t = v + 1; t < nv; t++,s++)  
	                V[s] = V[t]; 
	
	            nv--;
	            count = 2 * nv; 

	            m++;
	        } 
		}
		// Only the exact string "reverse" flips the whole list, which turns each triangle's
		// winding; any other value keeps it.
		if(order == "reverse"){
			indices.Reverse();
		}
	    return indices.ToArray();   
	}

	/**
	    Calculate area of the polygon 
	*/
	private float Area ()
	{
	    int n = m_points.Count;  
	    float A = 0.0f; 
	
	    // Shoelace sum over each edge from p to q, with p starting at the last point so the
	    // closing edge is included.
	    for (int p = n - 1, q = 0; q < n; p = q++) 
	    {
	        Vector2 pval = m_points[p];
	        Vector2 qval = m_points[q];

	        A += pval.x * qval.y - qval.x * pval.y; 
	    }
	    return A * 0.5f; 
	} 
	
	/**
	    Decide if the triangle u/v/w is an ear that can be cut off
	*/
	private bool Snip(int u, int v, int w, int n, int[] V)
	{
	    int p;   
	 
	    Vector2 A = m_points[V[u]];
	    Vector2 B = m_points[V[v]];
	    Vector2 C = m_points[V[w]];

	    // A cross product below float.Epsilon means the corner at B turns the wrong way or the
	    // points lie on a line, so it is no ear.
	    if (float.Epsilon > (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x))  
	        return false;

	    for (p = 0; p < n; p++)  
	    { 
	        if ((p == u) || (p == v) || (p == w))
	            continue; 
	        Vector2 P = m_points[V[p]];
	        if (InsideTriangle(A, B, C, P)) 
	            return false;
	    }
	  
	    return true;   
	} 

	private bool InsideTriangle (Vector2 A, Vector2 B, Vector2 C, Vector2 P){
	
	    float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
	    float cCROSSap, bCROSScp, aCROSSbp;
	
	    ax = C.x - B.x; 
		ay = C.y - B.y;
	    bx = A.x - C.x; 
		by = A.y - C.y;
	    cx = B.x - A.x; 
		cy = B.y - A.y;
	    apx = P.x - A.x; 
		apy = P.y - A.y;
	    bpx = P.x - B.x; 
		bpy = P.y - B.y;
	    cpx = P.x - C.x; 
		cpy = P.y - C.y;
	
	    aCROSSbp = ax * bpy - ay * bpx;
	    cCROSSap = bx * cpy - by * cpx;
	    bCROSScp = cx * apy - cy * apx;
	
	    // P counts as inside when it lies left of, or on, all three edges of the counter-clockwise
	    // triangle, so a point on an edge also blocks the ear.
	    return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
}
