namespace ZALVATIA
{
	/// <summary>
	/// An easing function chosen by type, evaluated over time.
	/// </summary>
	public sealed class EaseValue
	{
		private EasingFunctions.EaseType type = EasingFunctions.EaseType.Linear;
		private EasingFunctions.EaseFunction function = EasingFunctions.Linear;

		public EasingFunctions.EaseType Type
		{
			get { return type; }
		}

		public void SetType(EasingFunctions.EaseType easeType)
		{
			if (type != easeType || function == null)
			{
				type = easeType;
				function = EasingFunctions.GetFunction(easeType);
			}
		}

		/// <summary>
		/// The eased value at time t (clamped to [0, duration]) from start over change.
		/// </summary>
		public float Calculate(float t, float start, float change, float duration)
		{
			if (duration <= 0.0f)
			{
				return start + change;
			}
			if (t <= 0.0f)
			{
				return start;
			}
			if (t >= duration)
			{
				return start + change;
			}
			return function(t, start, change, duration);
		}

		/// <summary>
		/// The eased fraction (0 to 1) at time t of duration.
		/// </summary>
		public float Calculate(float t, float duration)
		{
			return Calculate(t, 0.0f, 1.0f, duration);
		}
	}
}
