/*
 * Stores control points in the object's local space, converts them through its transform into
 * world space for a Curve, and draws the result as editor gizmos. Refresh rebuilds the curve from
 * the current points on Start and again before each gizmo draw, so moving the object or editing
 * points shows up at once.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;


public sealed class SplinePath : MonoBehaviour
{
	/// <summary>
	/// Bundles a path, the kind of edit and the affected control point index into one record.
	/// </summary>
	public class Changes
	{
		public enum ChangeType
		{
			None,
			ControlPointMoved,
			ControlPointAdded,
			ControlPointDeleted,
		};

		public SplinePath path;
		public ChangeType type;
		public int index;

		public Changes(SplinePath i_path, ChangeType i_type, int i_index)
		{
			path = i_path;
			type = i_type;
			index = i_index;
		}
	};

	public List<Vector3> points	= new List<Vector3>();
	public Color colour			= Color.white;
	public enum SplineVisibility{
		Hidden,
		Visible
	};
	public bool showLabels		= true;
	public SplineVisibility splineVisibility	= SplineVisibility.Visible;

	/// <summary>
	/// Built from world-space points by Refresh; when points is empty it keeps whatever control
	/// points it last received.
	/// </summary>
	Curve spline = new Curve();


	public Curve GetSpline()
	{
		return spline;
	}

	public Vector3[] BuildWorldPoints()
	{
		Transform cachedTransform = transform;
		Vector3[] worldPoints = new Vector3[points.Count];
		for(int i = 0; i < worldPoints.Length; ++i)
		{
			worldPoints[i] = cachedTransform.TransformPoint(points[i]);
		}
		return worldPoints;
	}

	public void Refresh()
	{
		if(points.Count != 0)
		{
			Vector3[] worldPoints = BuildWorldPoints();
			spline.SetControlPoints(worldPoints);
		}
	}

	void Start()
	{
		Refresh();
	}
	
	void OnDrawGizmos()
	{
		if(points.Count != 0)
		{
			Refresh();

			RenderSpline();
			RenderControlPoints();
		}
	}
	
	void RenderSpline()
	{
		if(splineVisibility == SplineVisibility.Hidden)
			return;

		int numSegments = spline.NumSegments;
		if(numSegments == 0)
			return;

		// Segments from -1 through NumSegments inclusive are sampled at 50 points each (step
		// 0.02), so 3 segments give 5 segment indices and 250 line pieces.
		int startSegment = -1;
		int endSegment = numSegments;
		float step = 0.02f;
		
		Gizmos.color = colour;
		
		Vector3 prevPosition = spline.Position(0.0f, startSegment);
		
		for (int i = startSegment; i <= endSegment; i++)
		{
			for (float t = 0.0f; t < 1.0f; t += step)
			{
				Vector3 position = spline.Position(t, i);
				Gizmos.DrawLine(prevPosition, position);
				prevPosition = position;
			}
		}
	}

	public bool ControlPointVisible{
		get{ return true;}
		set{}
	}
	public float ControlPointRadius{
		get{ return 0.5f;}
		set{}
	}
	void RenderControlPoints()
	{
		if(!ControlPointVisible)
			return;

		Color controlPointColour = colour;
		controlPointColour.a = 0.5f;
		Gizmos.color = controlPointColour;

		float radius = ControlPointRadius;
		for(int i = 0; i < spline.NumControlPoints; ++i)
		{
			Gizmos.DrawSphere(spline.ControlPoint(i), radius);
		}
	}
}
