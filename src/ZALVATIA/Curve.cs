using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A Catmull-Rom spline through its control points: segment i runs from control point i to i + 1, and a segment
	/// or neighbour index past either end stands on the end point.
	/// </summary>
	public class Curve
	{
		private Vector3[] controlPoints = new Vector3[0];

		public int NumControlPoints
		{
			get { return controlPoints.Length; }
		}

		public int NumSegments
		{
			get { return Mathf.Max(controlPoints.Length - 1, 0); }
		}

		public void SetControlPoints(Vector3[] points)
		{
			controlPoints = (Vector3[])points.Clone();
		}

		public Vector3 ControlPoint(int index)
		{
			return controlPoints[index];
		}

		/// <summary>
		/// The point at t (0 to 1) along the segment.
		/// </summary>
		public Vector3 Position(float t, int segment)
		{
			if (controlPoints.Length == 0)
			{
				return Vector3.zero;
			}

			Vector3 p0 = ClampedPoint(segment - 1);
			Vector3 p1 = ClampedPoint(segment);
			Vector3 p2 = ClampedPoint(segment + 1);
			Vector3 p3 = ClampedPoint(segment + 2);

			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2f * p1)
				+ (p2 - p0) * t
				+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
				+ (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}

		private Vector3 ClampedPoint(int index)
		{
			return controlPoints[Mathf.Clamp(index, 0, controlPoints.Length - 1)];
		}
	}
}
