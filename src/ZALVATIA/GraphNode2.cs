/*
 * Computes eased UI transition values for float, vector, colour and angle types and writes them
 * onto UI elements. Each abstract Type class takes the inherited current time and its start, end,
 * duration, lead-in and mirror inputs, and produces a value of its type by calling easeValue once
 * per component. The concrete nodes at the bottom only choose which UIElement property receives
 * that value, through Apply. Before the lead-in ends the start value is returned. After the run
 * the end value is returned, or the start value again when mirrored.
 */
using System;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Eases a single float, with the end default set to 1 and the duration default set to 2.
	/// </summary>
	public abstract class GraphNodeUIEaseTypeFloat : GraphNodeUIEase<float>
	{
		public GraphNodeUIEaseTypeFloat()
			: base()
		{
			inputConnectorEnd.DefaultValue = 1.0f;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		/// <summary>
		/// Negative lead-in and duration inputs are raised to zero. With mirror on, the duration is
		/// doubled so the value rises to the end over the first half and falls back over the
		/// second. For example, lead-in 1, duration 2 and mirror on give a 4-unit run that ends at
		/// time 5.
		/// </summary>
		public override float Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			// A zero duration sends every time past the lead-in to the second branch, so the ease
			// call never receives a zero duration, mirrored or not.
			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			float start = inputConnectorStart.Value;
			// change is end minus start, the delta form that easeValue.Calculate takes alongside
			// the start value.
			float change = inputConnectorEnd.Value - start;

			if (mirrorOn)
			{
				// Folds the second half onto the first. With a mirrored duration of 4 and a
				// lead-in of 1, time 4 becomes 3 after the lead-in; 3 is past the half, so it maps
				// to 4 - 3 = 1 and is eased over 2, giving the same value as time 2 on the way up.
				time -= leadIn;
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				return easeValue.Calculate(Mathf.Clamp(time, 0.0f, duration), start, change, (duration / 2.0f));
			}

			// Unmirrored, lead-in 1, duration 2 and time 2 give an elapsed 1 of 2, which is the
			// easing's midpoint.
			return easeValue.Calculate(Mathf.Clamp(time - leadIn, 0.0f, duration), start, change, duration);
		}
	}

	/// <summary>
	/// Same timeline as the float version, but x and y are eased separately; the end default is
	/// (1,1).
	/// </summary>
	public abstract class GraphNodeUIEaseTypeVector2 : GraphNodeUIEase<Vector2>
	{
		public GraphNodeUIEaseTypeVector2()
			: base()
		{
			inputConnectorEnd.DefaultValue = Vector2.one;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override Vector2 Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			Vector2 start = inputConnectorStart.Value;
			Vector2 change = inputConnectorEnd.Value - start;
			// Clamping happens before the mirror check here, so the folded time comes from an
			// elapsed time already kept within 0..duration.
			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				// After folding, the easing runs over the half duration, which undoes the doubling
				// applied above.
				duration /= 2.0f;
			}

			// Both components use the same time and duration, so they progress in step and finish
			// together.
			return new Vector2(easeValue.Calculate(time, start.x, change.x, duration), easeValue.Calculate(time, start.y, change.y, duration));
		}
	}

	/// <summary>
	/// Three-component version that adds z to the Vector2 logic; the end default is (1,1,1).
	/// </summary>
	public abstract class GraphNodeUIEaseTypeVector3 : GraphNodeUIEase<Vector3>
	{
		public GraphNodeUIEaseTypeVector3()
			: base()
		{
			inputConnectorEnd.DefaultValue = Vector3.one;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override Vector3 Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			Vector3 start = inputConnectorStart.Value;
			Vector3 change = inputConnectorEnd.Value - start;
			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				duration /= 2.0f;
			}

			return new Vector3(easeValue.Calculate(time, start.x, change.x, duration), easeValue.Calculate(time, start.y, change.y, duration), easeValue.Calculate(time, start.z, change.z, duration));
		}
	}

	/// <summary>
	/// Four-component version that eases x, y, z and w independently; the end default is
	/// Vector4.one.
	/// </summary>
	public abstract class GraphNodeUIEaseTypeVector4 : GraphNodeUIEase<Vector4>
	{
		public GraphNodeUIEaseTypeVector4()
			: base()
		{
			inputConnectorEnd.DefaultValue = Vector4.one;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override Vector4 Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			Vector4 start = inputConnectorStart.Value;
			Vector4 change = inputConnectorEnd.Value - start;
			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				duration /= 2.0f;
			}

			return new Vector4(easeValue.Calculate(time, start.x, change.x, duration), easeValue.Calculate(time, start.y, change.y, duration), easeValue.Calculate(time, start.z, change.z, duration), easeValue.Calculate(time, start.w, change.w, duration));
		}
	}

	/// <summary>
	/// Both start and end default to white, so change is zero and the eased value stays white until
	/// one of them is set.
	/// </summary>
	public abstract class GraphNodeUIEaseTypeColour : GraphNodeUIEase<Color>
	{
		public GraphNodeUIEaseTypeColour()
			: base()
		{
			inputConnectorStart.DefaultValue = Color.white;
			inputConnectorEnd.DefaultValue = Color.white;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override Color Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			Color start = inputConnectorStart.Value;
			Color change = inputConnectorEnd.Value - start;
			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				duration /= 2.0f;
			}

			// Each channel is eased on its own, and the result is not clamped to 0..1 here.
			return new Color(easeValue.Calculate(time, start.r, change.r, duration), easeValue.Calculate(time, start.g, change.g, duration), easeValue.Calculate(time, start.b, change.b, duration), easeValue.Calculate(time, start.a, change.a, duration));
		}
	}

	/// <summary>
	/// Float easing whose result is passed through Math.MakeAngleBiPolar; the end default is 180.
	/// </summary>
	public abstract class GraphNodeUIEaseTypeAngle : GraphNodeUIEase<float>
	{
		public GraphNodeUIEaseTypeAngle()
			: base()
		{
			inputConnectorEnd.DefaultValue = 180.0f;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override float Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			float start = inputConnectorStart.Value;
			// change is the plain difference end minus start, so start 0 and end 180 ease across
			// 180 units; only the final result goes through MakeAngleBiPolar.
			float change = inputConnectorEnd.Value - start;

			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				duration /= 2.0f;
			}

			return Math.MakeAngleBiPolar(easeValue.Calculate(time, start, change, duration));
		}
	}

	/// <summary>
	/// Eases three angles as a Vector3, passing each component through Math.MakeAngleBiPolar; the
	/// end default is (1,1,1).
	/// </summary>
	public abstract class GraphNodeUIEaseTypeRotation : GraphNodeUIEase<Vector3>
	{
		public GraphNodeUIEaseTypeRotation()
			: base()
		{
			inputConnectorEnd.DefaultValue = Vector3.one;
			inputConnectorDuration.DefaultValue = 2.0f;
		}

		public override Vector3 Calculate()
		{
			float time = currentTime;
			float leadIn = Mathf.Max(inputConnectorLeadIn.Value, 0.0f);
			float leadOut = Mathf.Max(inputConnectorLeadOut.Value, 0.0f);
			bool mirrorOn = inputConnectorMirror.Value;
			float duration = Mathf.Max(inputConnectorDuration.Value, 0.0f) * (mirrorOn ? 2.0f : 1.0f);

			if (time <= leadIn)
			{
				return inputConnectorStart.Value;
			}
			else if (time >= leadIn + duration)
			{
				return mirrorOn ? inputConnectorStart.Value : inputConnectorEnd.Value;
			}

			Vector3 start = inputConnectorStart.Value;
			Vector3 change = inputConnectorEnd.Value - start;
			time = Mathf.Clamp(time - leadIn, 0.0f, duration);

			if (mirrorOn)
			{
				if (time >= (duration / 2.0f))
				{
					time = duration - time;
				}

				duration /= 2.0f;
			}

			// Each axis is eased and converted independently of the others.
			return new Vector3(Math.MakeAngleBiPolar(easeValue.Calculate(time, start.x, change.x, duration)),
							   Math.MakeAngleBiPolar(easeValue.Calculate(time, start.y, change.y, duration)),
							   Math.MakeAngleBiPolar(easeValue.Calculate(time, start.z, change.z, duration)));
		}
	}

	/// <summary>
	/// Writes the eased float to the element's Angle. Because it derives from the float easing, its
	/// result is not passed through MakeAngleBiPolar.
	/// </summary>
	[GraphNode("UI/Transition/Ease/Angle")]
	public class GraphNodeUIEaseAngle : GraphNodeUIEaseTypeFloat
	{
		public GraphNodeUIEaseAngle()
			: base()
		{
		}

		public override void Apply(UIElement element, float value)
		{
			element.Angle = value;
		}
	}

	[GraphNodeAttribute("UI/Transition/Ease/Colour")]
	public class GraphNodeUIEaseColour : GraphNodeUIEaseTypeColour
	{
		public GraphNodeUIEaseColour()
			: base()
		{
		}

		/// <summary>
		/// Tries UIBorder, then UIImage, then UITextBlock, and sets Colour, TintColour or
		/// FontColour on the first match. Any other element type is left unchanged.
		/// </summary>
		public override void Apply(UIElement element, Color value)
		{
			UIBorder border = element as UIBorder;

			if (border != null)
			{
				border.Colour = value;
				return;
			}

			UIImage image = element as UIImage;

			if (image != null)
			{
				image.TintColour = value;
				return;
			}

			UITextBlock textBlock = element as UITextBlock;

			if (textBlock != null)
			{
				textBlock.FontColour = value;
				return;
			}
		}
	}

	/// <summary>
	/// Eases a 2D offset whose units are chosen by the Relative To input.
	/// </summary>
	[GraphNodeAttribute("UI/Transition/Ease/Offset")]
	public class GraphNodeUIEaseOffset : GraphNodeUIEaseTypeVector2
	{
		public enum RelativeCoordinateType
		{
			Screen,
			SizeSelf,
			SizeParent,
			Pixels,
		}

		/// <summary>
		/// Selects how Apply scales the eased value before it is assigned to Offset.
		/// </summary>
		protected GraphNodeInputConnector<RelativeCoordinateType> inputConnectorRelativeCoordinate;

		public GraphNodeUIEaseOffset()
			: base()
		{
			inputConnectorRelativeCoordinate = AddInputConnector<RelativeCoordinateType>("RCT", "Relative To", "What offset is relative to");
		}

		/// <summary>
		/// Scales the eased value by a size chosen by the enum. For example, (0.5, 0.25) with
		/// SizeParent and a parent render size of 400×200 becomes (200, 50). Pixels passes the
		/// value through unchanged.
		/// </summary>
		public override void Apply(UIElement element, Vector2 value)
		{
			// alter in relation to 
			switch (inputConnectorRelativeCoordinate.Value)
			{
				case GraphNodeUIEaseOffset.RelativeCoordinateType.Screen:

					UIElement root = element.Root;

					// Screen uses the root's Width and Height, while the size options use
					// RenderSize. With no root here, or no parent under SizeParent, the value is
					// used unscaled.
					if (root != null)
					{
						value.x *= root.Width;
						value.y *= root.Height;
					}

					break;

				case GraphNodeUIEaseOffset.RelativeCoordinateType.SizeSelf:

					value.x *= element.RenderSize.width;
					value.y *= element.RenderSize.height;

					break;

				case GraphNodeUIEaseOffset.RelativeCoordinateType.SizeParent:

					UIElement parent = element.Parent;

					if (parent != null)
					{
						value.x *= parent.RenderSize.width;
						value.y *= parent.RenderSize.height;
					}

					break;

				case GraphNodeUIEaseOffset.RelativeCoordinateType.Pixels:

					break;
			}

			element.Offset = value;
		}
	}

	[GraphNodeAttribute("UI/Transition/Ease/Rotation")]
	public class GraphNodeUIEaseRotation : GraphNodeUIEaseTypeRotation
	{
		public GraphNodeUIEaseRotation()
			: base()
		{
		}

		/// <summary>
		/// Writes the per-axis angles, already converted by the rotation base, to Rotation.
		/// </summary>
		public override void Apply(UIElement element, Vector3 value)
		{
			element.Rotation = value;
		}
	}

	[GraphNodeAttribute("UI/Transition/Ease/Scale")]
	public class GraphNodeUIEaseScale : GraphNodeUIEaseTypeVector3
	{
		public GraphNodeUIEaseScale()
			: base()
		{
		}

		public override void Apply(UIElement element, Vector3 value)
		{
			// The cast to Vector2 keeps x and y, so the eased z component is dropped.
			element.Scale = (Vector2)value;
		}
	}

	[GraphNodeAttribute("UI/Transition/Ease/Fill Amount")]
	public class GraphNodeUIEaseFillAmount : GraphNodeUIEaseTypeFloat
	{
		public GraphNodeUIEaseFillAmount()
			: base()
		{
		}

		/// <summary>
		/// Only UIImage elements receive the value, as FillAmount; other elements are ignored.
		/// </summary>
		public override void Apply(UIElement element, float value)
		{
			UIImage image = element as UIImage;

			if (image != null)
			{
				image.FillAmount = value;
				return;
			}
		}
	}
}
