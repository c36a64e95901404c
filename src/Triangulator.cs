/*
 * Triangulate copies the polygon into the reused lists and orders its vertex indices
 * counter-clockwise by the sign of the shoelace area. It then clips one ear at a time: three
 * consecutive remaining vertices form an ear when they turn left and no other remaining vertex
 * lies inside them. The ear is emitted and its middle vertex removed, until two vertices are left.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ear-clipping triangulation of a simple polygon (the Unity wiki Triangulator), reusable between calls.
/// </summary>
public sealed class Triangulator
{
	private readonly List<Vector2> points = new List<Vector2>();
	private readonly List<int> indices = new List<int>();

	/// <summary>
	/// Triangle indices (three per triangle) into the polygon's points, wound like the polygon.
	/// </summary>
	public int[] Triangulate(Vector2[] polygon)
	{
		points.Clear();
		indices.Clear();
		if (polygon == null)
		{
			return new int[0];
		}
		points.AddRange(polygon);

		int n = points.Count;
		if (n < 3)
		{
			return new int[0];
		}

		// V holds the vertices still to be clipped, kept counter-clockwise. With a negative area,
		// the polygon's order is reversed.
		int[] V = new int[n];
		if (Area() > 0)
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = v;
			}
		}
		else
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = (n - 1) - v;
			}
		}

		int nv = n;
		// The loop is allowed 2 × nv tries without a clip. If they run out, as with a
		// self-crossing polygon, it stops and returns the triangles found so far.
		int count = 2 * nv;
		for (int v = nv - 1; nv > 2;)
		{
			if ((count--) <= 0)
			{
				break;
			}

			int u = v;
			if (nv <= u)
			{
				u = 0;
			}
			v = u + 1;
			if (nv <= v)
			{
				v = 0;
			}
			int w = v + 1;
			if (nv <= w)
			{
				w = 0;
			}

			if (Snip(u, v, w, nv, V))
			{
				indices.Add(V[u]);
				indices.Add(V[v]);
				indices.Add(V[w]);
				// Shifting the rest of V down one place removes the ear's middle vertex.
				for (int s = v, t = v + 1; t < nv; s++, t++)
				{
					V[s] = V[t];
				}
				nv--;
				count = 2 * nv;
			}
		}

		// Reversing the list turns each counter-clockwise triangle clockwise and puts the
		// triangles in reverse order.
		indices.Reverse();
		return indices.ToArray();
	}

	private float Area()
	{
		int n = points.Count;
		float A = 0.0f;
		// Shoelace sum. For the square (0,0),(1,0),(1,1),(0,1) the terms are 0, 0, 1 and 1, giving
		// 2, so the area is 1 and positive (counter-clockwise).
		for (int p = n - 1, q = 0; q < n; p = q++)
		{
			Vector2 pval = points[p];
			Vector2 qval = points[q];
			A += pval.x * qval.y - qval.x * pval.y;
		}
		return (A * 0.5f);
	}

	private bool Snip(int u, int v, int w, int n, int[] V)
	{
		Vector2 A = points[V[u]];
		Vector2 B = points[V[v]];
		Vector2 C = points[V[w]];
		// A cross product at or below Epsilon means a reflex or collinear corner, which cannot be
		// an ear.
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
		{
			return false;
		}
		for (int p = 0; p < n; p++)
		{
			if ((p == u) || (p == v) || (p == w))
			{
				continue;
			}
			Vector2 P = points[V[p]];
			if (InsideTriangle(A, B, C, P))
			{
				return false;
			}
		}
		return true;
	}

	private static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float ax = C.x - B.x, ay = C.y - B.y;
		float bx = A.x - C.x, by = A.y - C.y;
		float cx = B.x - A.x, cy = B.y - A.y;
		float apx = P.x - A.x, apy = P.y - A.y;
		float bpx = P.x - B.x, bpy = P.y - B.y;
		float cpx = P.x - C.x, cpy = P.y - C.y;

		float aCROSSbp = ax * bpy - ay * bpx;
		float cCROSSap = cx * apy - cy * apx;
		float bCROSScp = bx * cpy - by * cpx;

		// A point on an edge also counts as inside, so touching vertices block the ear.
		return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
}
