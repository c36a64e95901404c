using UnityEngine;

/// <summary>
/// How content (an image) is scaled into the space it is given, as WPF's Viewbox does it.
/// </summary>
public static class UIContent
{
	public enum Stretch
	{
		/// <summary>Keep the content's own size.</summary>
		None,
		/// <summary>Fill the space, not keeping the aspect ratio.</summary>
		Fill,
		/// <summary>Fit inside the space, keeping the aspect ratio.</summary>
		Uniform,
		/// <summary>Cover the space, keeping the aspect ratio (cut off where it overflows).</summary>
		UniformToFill
	}

	public enum StretchDirection
	{
		/// <summary>Only scale up.</summary>
		UpOnly,
		/// <summary>Only scale down.</summary>
		DownOnly,
		/// <summary>Scale either way.</summary>
		Both
	}

	/// <summary>
	/// The x and y scale that fits content of the given size into the available size.
	/// An infinite available dimension does not constrain the scale.
	/// </summary>
	public static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection)
	{
		float scaleX = 1.0f;
		float scaleY = 1.0f;

		bool isConstrainedWidth = !float.IsPositiveInfinity(availableSize.width);
		bool isConstrainedHeight = !float.IsPositiveInfinity(availableSize.height);

		if ((stretch == Stretch.Uniform || stretch == Stretch.UniformToFill || stretch == Stretch.Fill) && (isConstrainedWidth || isConstrainedHeight))
		{
			scaleX = (contentSize.width == 0.0f) ? 0.0f : availableSize.width / contentSize.width;
			scaleY = (contentSize.height == 0.0f) ? 0.0f : availableSize.height / contentSize.height;

			if (!isConstrainedWidth)
			{
				scaleX = scaleY;
			}
			else if (!isConstrainedHeight)
			{
				scaleY = scaleX;
			}
			else
			{
				switch (stretch)
				{
					case Stretch.Uniform:
						scaleX = scaleY = Mathf.Min(scaleX, scaleY);
						break;
					case Stretch.UniformToFill:
						scaleX = scaleY = Mathf.Max(scaleX, scaleY);
						break;
				}
			}

			switch (stretchDirection)
			{
				case StretchDirection.UpOnly:
					if (scaleX < 1.0f) scaleX = 1.0f;
					if (scaleY < 1.0f) scaleY = 1.0f;
					break;
				case StretchDirection.DownOnly:
					if (scaleX > 1.0f) scaleX = 1.0f;
					if (scaleY > 1.0f) scaleY = 1.0f;
					break;
			}
		}

		return new Size(scaleX, scaleY);
	}
}
