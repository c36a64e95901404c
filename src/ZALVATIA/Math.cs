using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Small maths helpers of the engine layer (inside namespace ZALVATIA every Math.* call binds here).
	/// </summary>
	public static class Math
	{
		public static float Abs(float value)
		{
			return value < 0.0f ? -value : value;
		}

		public static int Abs(int value)
		{
			return value < 0 ? -value : value;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		/// <summary>
		/// Rounds to the given number of decimal digits.
		/// </summary>
		public static float Round(float value, int digits)
		{
			return (float)System.Math.Round((double)value, digits);
		}

		/// <summary>
		/// Clamps value between min and max (inclusive).
		/// </summary>
		public static float Limit(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static int Limit(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		/// <summary>
		/// Wraps value into the range [min, max): max wraps round to min.
		/// </summary>
		public static int Wrap(int value, int min, int max)
		{
			int range = max - min;
			if (range <= 0)
			{
				return min;
			}
			int offset = (value - min) % range;
			if (offset < 0)
			{
				offset += range;
			}
			return min + offset;
		}

		public static float Wrap(float value, float min, float max)
		{
			float range = max - min;
			if (range <= 0.0f)
			{
				return min;
			}
			float offset = (value - min) % range;
			if (offset < 0.0f)
			{
				offset += range;
			}
			return min + offset;
		}

		/// <summary>
		/// Brings an angle in degrees into the range (-180, 180].
		/// </summary>
		public static float MakeAngleBiPolar(float angle)
		{
			angle = angle % 360.0f;
			if (angle > 180.0f)
			{
				angle -= 360.0f;
			}
			else if (angle <= -180.0f)
			{
				angle += 360.0f;
			}
			return angle;
		}

		/// <summary>
		/// Length of the vector in the XY plane (z ignored).
		/// </summary>
		public static float magnitudeXY(Vector3 v)
		{
			return Mathf.Sqrt(v.x * v.x + v.y * v.y);
		}
	}
}
