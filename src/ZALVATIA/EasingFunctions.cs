/*
 * Provides easing curves that map a time t from 0 to d onto a value moving from b to b + c, and
 * GetFunction picks one by EaseType. Each family has In (slow start), Out (slow end), InOut (In
 * over the first half, Out over the second) and OutIn, which runs Out up to the midpoint b + c / 2
 * and then In from there. Most bodies rescale t in place by compound assignment inside the
 * expression. They expect d > 0 and t within [0, d]; EaseValue.Calculate returns the end values
 * itself outside that range.
 */
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Robert Penner's easing equations. Each takes the current time t, the start value b, the change in value c
	/// and the duration d, and returns the eased value.
	/// </summary>
	public static class EasingFunctions
	{
		public enum EaseType
		{
			Linear,
			QuadEaseOut,
			QuadEaseIn,
			QuadEaseInOut,
			QuadEaseOutIn,
			CubicEaseOut,
			CubicEaseIn,
			CubicEaseInOut,
			CubicEaseOutIn,
			QuartEaseOut,
			QuartEaseIn,
			QuartEaseInOut,
			QuartEaseOutIn,
			QuintEaseOut,
			QuintEaseIn,
			QuintEaseInOut,
			QuintEaseOutIn,
			SineEaseOut,
			SineEaseIn,
			SineEaseInOut,
			SineEaseOutIn,
			ExpoEaseOut,
			ExpoEaseIn,
			ExpoEaseInOut,
			ExpoEaseOutIn,
			CircEaseOut,
			CircEaseIn,
			CircEaseInOut,
			CircEaseOutIn,
			ElasticEaseOut,
			ElasticEaseIn,
			ElasticEaseInOut,
			ElasticEaseOutIn,
			BackEaseOut,
			BackEaseIn,
			BackEaseInOut,
			BackEaseOutIn,
			BounceEaseOut,
			BounceEaseIn,
			BounceEaseInOut,
			BounceEaseOutIn
		}

		/// <summary>
		/// The shared signature: time, start value, change and duration, all in the caller's units.
		/// </summary>
		public delegate float EaseFunction(float t, float b, float c, float d);

		/// <summary>
		/// The function for an ease type.
		/// </summary>
		public static EaseFunction GetFunction(EaseType type)
		{
			switch (type)
			{
				case EaseType.QuadEaseOut: return QuadEaseOut;
				case EaseType.QuadEaseIn: return QuadEaseIn;
				case EaseType.QuadEaseInOut: return QuadEaseInOut;
				case EaseType.QuadEaseOutIn: return QuadEaseOutIn;
				case EaseType.CubicEaseOut: return CubicEaseOut;
				case EaseType.CubicEaseIn: return CubicEaseIn;
				case EaseType.CubicEaseInOut: return CubicEaseInOut;
				case EaseType.CubicEaseOutIn: return CubicEaseOutIn;
				case EaseType.QuartEaseOut: return QuartEaseOut;
				case EaseType.QuartEaseIn: return QuartEaseIn;
				case EaseType.QuartEaseInOut: return QuartEaseInOut;
				case EaseType.QuartEaseOutIn: return QuartEaseOutIn;
				case EaseType.QuintEaseOut: return QuintEaseOut;
				case EaseType.QuintEaseIn: return QuintEaseIn;
				case EaseType.QuintEaseInOut: return QuintEaseInOut;
				case EaseType.QuintEaseOutIn: return QuintEaseOutIn;
				case EaseType.SineEaseOut: return SineEaseOut;
				case EaseType.SineEaseIn: return SineEaseIn;
				case EaseType.SineEaseInOut: return SineEaseInOut;
				case EaseType.SineEaseOutIn: return SineEaseOutIn;
				case EaseType.ExpoEaseOut: return ExpoEaseOut;
				case EaseType.ExpoEaseIn: return ExpoEaseIn;
				case EaseType.ExpoEaseInOut: return ExpoEaseInOut;
				case EaseType.ExpoEaseOutIn: return ExpoEaseOutIn;
				case EaseType.CircEaseOut: return CircEaseOut;
				case EaseType.CircEaseIn: return CircEaseIn;
				case EaseType.CircEaseInOut: return CircEaseInOut;
				case EaseType.CircEaseOutIn: return CircEaseOutIn;
				case EaseType.ElasticEaseOut: return ElasticEaseOut;
				case EaseType.ElasticEaseIn: return ElasticEaseIn;
				case EaseType.ElasticEaseInOut: return ElasticEaseInOut;
				case EaseType.ElasticEaseOutIn: return ElasticEaseOutIn;
				case EaseType.BackEaseOut: return BackEaseOut;
				case EaseType.BackEaseIn: return BackEaseIn;
				case EaseType.BackEaseInOut: return BackEaseInOut;
				case EaseType.BackEaseOutIn: return BackEaseOutIn;
				case EaseType.BounceEaseOut: return BounceEaseOut;
				case EaseType.BounceEaseIn: return BounceEaseIn;
				case EaseType.BounceEaseInOut: return BounceEaseInOut;
				case EaseType.BounceEaseOutIn: return BounceEaseOutIn;
				// Linear and any value outside the enum land here.
				default: return Linear;
			}
		}

		/// <summary>
		/// System.Math.Pow works in double, so the result is cast back to float.
		/// </summary>
		private static float Pow(float x, float y)
		{
			return (float)System.Math.Pow(x, y);
		}

		public static float Linear(float t, float b, float c, float d)
		{
			return c * t / d + b;
		}

		// QUADRATIC.

		public static float QuadEaseOut(float t, float b, float c, float d)
		{
			// Example with b 0, c 1, d 1 at t 0.5: -(0.5)(0.5 - 2) = 0.75, already three quarters
			// of the way.
			return -c * (t /= d) * (t - 2) + b;
		}

		public static float QuadEaseIn(float t, float b, float c, float d)
		{
			// C# evaluates left to right, so the second t already holds t / d: at t 0.5 and d 1
			// this gives 0.25c.
			return c * (t /= d) * t + b;
		}

		public static float QuadEaseInOut(float t, float b, float c, float d)
		{
			// t is rescaled to half-durations, so t < 1 means the first half; t 0.25 of d 1
			// becomes 0.5 and gives c / 2 × 0.25 = 0.125c.
			if ((t /= d / 2) < 1)
			{
				return c / 2 * t * t + b;
			}
			return -c / 2 * ((--t) * (t - 2) - 1) + b;
		}

		public static float QuadEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return QuadEaseOut(t * 2, b, c / 2, d);
			}
			// The second half starts from the midpoint: at t 0.75 of d 1 this is QuadEaseIn(0.5, b
			// + c / 2, c / 2, 1) = b + 0.625c.
			return QuadEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// CUBIC.

		public static float CubicEaseOut(float t, float b, float c, float d)
		{
			// t becomes t / d - 1, running from -1 to 0: at half time (-0.5)³ + 1 = 0.875.
			return c * ((t = t / d - 1) * t * t + 1) + b;
		}

		public static float CubicEaseIn(float t, float b, float c, float d)
		{
			return c * (t /= d) * t * t + b;
		}

		public static float CubicEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) < 1)
			{
				return c / 2 * t * t * t + b;
			}
			return c / 2 * ((t -= 2) * t * t + 2) + b;
		}

		public static float CubicEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return CubicEaseOut(t * 2, b, c / 2, d);
			}
			return CubicEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// QUARTIC.

		public static float QuartEaseOut(float t, float b, float c, float d)
		{
			return -c * ((t = t / d - 1) * t * t * t - 1) + b;
		}

		public static float QuartEaseIn(float t, float b, float c, float d)
		{
			return c * (t /= d) * t * t * t + b;
		}

		public static float QuartEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) < 1)
			{
				return c / 2 * t * t * t * t + b;
			}
			// Past the middle, t is shifted by 2 into [-1, 0], mirroring the first half about the
			// midpoint.
			return -c / 2 * ((t -= 2) * t * t * t - 2) + b;
		}

		public static float QuartEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return QuartEaseOut(t * 2, b, c / 2, d);
			}
			return QuartEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// QUINTIC.

		public static float QuintEaseOut(float t, float b, float c, float d)
		{
			return c * ((t = t / d - 1) * t * t * t * t + 1) + b;
		}

		public static float QuintEaseIn(float t, float b, float c, float d)
		{
			return c * (t /= d) * t * t * t * t + b;
		}

		public static float QuintEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) < 1)
			{
				return c / 2 * t * t * t * t * t + b;
			}
			return c / 2 * ((t -= 2) * t * t * t * t + 2) + b;
		}

		public static float QuintEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return QuintEaseOut(t * 2, b, c / 2, d);
			}
			return QuintEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// SINUSOIDAL.

		public static float SineEaseOut(float t, float b, float c, float d)
		{
			// A quarter sine wave: at t = d the angle is π / 2 and the value reaches b + c.
			return c * Mathf.Sin(t / d * (Mathf.PI / 2)) + b;
		}

		public static float SineEaseIn(float t, float b, float c, float d)
		{
			return -c * Mathf.Cos(t / d * (Mathf.PI / 2)) + c + b;
		}

		public static float SineEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) < 1)
			{
				return c / 2 * (Mathf.Sin(Mathf.PI * t / 2)) + b;
			}
			return -c / 2 * (Mathf.Cos(Mathf.PI * --t / 2) - 2) + b;
		}

		public static float SineEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return SineEaseOut(t * 2, b, c / 2, d);
			}
			return SineEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// EXPONENTIAL.

		public static float ExpoEaseOut(float t, float b, float c, float d)
		{
			// 1 - 2^-10 falls just short of 1, so the end value is returned exactly when t equals
			// d.
			return (t == d) ? b + c : c * (-Pow(2, -10 * t / d) + 1) + b;
		}

		public static float ExpoEaseIn(float t, float b, float c, float d)
		{
			// Likewise 2^-10 is not 0, so the start value is returned exactly at t 0.
			return (t == 0) ? b : c * Pow(2, 10 * (t / d - 1)) + b;
		}

		public static float ExpoEaseInOut(float t, float b, float c, float d)
		{
			if (t == 0)
			{
				return b;
			}
			if (t == d)
			{
				return b + c;
			}
			if ((t /= d / 2) < 1)
			{
				return c / 2 * Pow(2, 10 * (t - 1)) + b;
			}
			return c / 2 * (-Pow(2, -10 * --t) + 2) + b;
		}

		public static float ExpoEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return ExpoEaseOut(t * 2, b, c / 2, d);
			}
			return ExpoEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// CIRCULAR.

		public static float CircEaseOut(float t, float b, float c, float d)
		{
			// t must stay within [0, d]; beyond it the square root's argument turns negative.
			return c * Mathf.Sqrt(1 - (t = t / d - 1) * t) + b;
		}

		public static float CircEaseIn(float t, float b, float c, float d)
		{
			return -c * (Mathf.Sqrt(1 - (t /= d) * t) - 1) + b;
		}

		public static float CircEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) < 1)
			{
				return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
			}
			return c / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1) + b;
		}

		public static float CircEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return CircEaseOut(t * 2, b, c / 2, d);
			}
			return CircEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// ELASTIC.

		public static float ElasticEaseOut(float t, float b, float c, float d)
		{
			// The exact comparison returns the end value when t reaches d, where the decaying
			// oscillation would not land on it.
			if ((t /= d) == 1)
			{
				return b + c;
			}
			// The period is 0.3 of the duration and s is a quarter period, so at t 0 the sine is
			// sin(-π/2) = -1 and the result is exactly b.
			float p = d * 0.3f;
			float s = p / 4;
			return (c * Pow(2, -10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) + c + b);
		}

		public static float ElasticEaseIn(float t, float b, float c, float d)
		{
			if ((t /= d) == 1)
			{
				return b + c;
			}
			float p = d * 0.3f;
			float s = p / 4;
			return -(c * Pow(2, 10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
		}

		public static float ElasticEaseInOut(float t, float b, float c, float d)
		{
			if ((t /= d / 2) == 2)
			{
				return b + c;
			}
			// The in-out form widens the period by 1.5, to 0.45 of the duration.
			float p = d * (0.3f * 1.5f);
			float s = p / 4;
			if (t < 1)
			{
				return -0.5f * (c * Pow(2, 10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
			}
			return c * Pow(2, -10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) * 0.5f + c + b;
		}

		public static float ElasticEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return ElasticEaseOut(t * 2, b, c / 2, d);
			}
			return ElasticEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// BACK.

		public static float BackEaseOut(float t, float b, float c, float d)
		{
			return c * ((t = t / d - 1) * t * ((1.70158f + 1) * t + 1.70158f) + 1) + b;
		}

		public static float BackEaseIn(float t, float b, float c, float d)
		{
			// The cubic term dips below the start before rising: at half time 0.25 × (2.70158 ×
			// 0.5 - 1.70158) ≈ -0.088, so the value briefly falls past b.
			return c * (t /= d) * t * ((1.70158f + 1) * t - 1.70158f) + b;
		}

		public static float BackEaseInOut(float t, float b, float c, float d)
		{
			float s = 1.70158f;
			if ((t /= d / 2) < 1)
			{
				// s is scaled by 1.525 inside the expression; each call takes only one branch, so
				// it is scaled once.
				return c / 2 * (t * t * (((s *= (1.525f)) + 1) * t - s)) + b;
			}
			return c / 2 * ((t -= 2) * t * (((s *= (1.525f)) + 1) * t + s) + 2) + b;
		}

		public static float BackEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return BackEaseOut(t * 2, b, c / 2, d);
			}
			return BackEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}

		// BOUNCE.

		public static float BounceEaseOut(float t, float b, float c, float d)
		{
			// Four parabolic arcs split at 1/2.75, 2/2.75 and 2.5/2.75 of the time; each touches
			// the full change at its edges and dips to 0.75, 0.9375 and 0.984375 of it between.
			// Example at t 0.5: second arc, 7.5625 × (0.5 - 0.5455)² + 0.75 ≈ 0.7656.
			if ((t /= d) < (1 / 2.75f))
			{
				return c * (7.5625f * t * t) + b;
			}
			if (t < (2 / 2.75f))
			{
				return c * (7.5625f * (t -= (1.5f / 2.75f)) * t + 0.75f) + b;
			}
			if (t < (2.5f / 2.75f))
			{
				return c * (7.5625f * (t -= (2.25f / 2.75f)) * t + 0.9375f) + b;
			}
			return c * (7.5625f * (t -= (2.625f / 2.75f)) * t + 0.984375f) + b;
		}

		public static float BounceEaseIn(float t, float b, float c, float d)
		{
			// Runs BounceEaseOut backwards in time and flips it, so the bounces come at the start.
			return c - BounceEaseOut(d - t, 0, c, d) + b;
		}

		public static float BounceEaseInOut(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				// Each half uses the full bounce from 0, scaled by 0.5; the second half then adds
				// c / 2, so the halves meet at b + c / 2.
				return BounceEaseIn(t * 2, 0, c, d) * 0.5f + b;
			}
			return BounceEaseOut(t * 2 - d, 0, c, d) * 0.5f + c * 0.5f + b;
		}

		public static float BounceEaseOutIn(float t, float b, float c, float d)
		{
			if (t < d / 2)
			{
				return BounceEaseOut(t * 2, b, c / 2, d);
			}
			return BounceEaseIn((t * 2) - d, b + c / 2, c / 2, d);
		}
	}
}
