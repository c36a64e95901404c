/*
 * Easing nodes that move a value from Start toward End over Duration, driven by an external Time
 * input. GraphNodeMathEaseBase owns the ease-type, duration and time inputs and one EaseValue
 * helper per node. GraphNodeMathEase<T> adds the start and end inputs and the output, and its
 * Process sets the ease type on the helper before calling the type-specific Calculate. The vector
 * and color nodes run each component through that same helper with the same clamped time, so all
 * components follow one curve.
 */
using UnityEngine;

namespace ZALVATIA
{
    public abstract class GraphNodeMathEaseBase : GraphNode
    {
        protected GraphNodeInputConnector<EasingFunctions.EaseType> inputConnectorEaseType;
        protected GraphNodeInputConnector<float> inputConnectorDuration;
        protected GraphNodeInputConnector<float> inputConnectorTime;
        /// <summary>
        /// One helper per node, reused by every component calculation. Its ease type is set from
        /// the input at the start of each Process.
        /// </summary>
        protected EaseValue easeValue;

        public GraphNodeMathEaseBase()
            : base()
        {
            easeValue = new EaseValue();
            inputConnectorEaseType = AddInputConnector<EasingFunctions.EaseType>("ET", "Ease Type", "Ease Type");
            inputConnectorDuration = AddInputConnector<float>("D", "Duration", "Duration of ease");
            inputConnectorTime = AddInputConnector<float>("T", "Time", "Current time");
        }
    }

    public abstract class GraphNodeMathEase<T> : GraphNodeMathEaseBase
    {
        protected GraphNodeInputConnector<T> inputConnectorStart;
        protected GraphNodeInputConnector<T> inputConnectorEnd;
        protected GraphNodeOutputConnector<T> outputConnectorValue;

        public GraphNodeMathEase()
            : base()
        {
            inputConnectorStart = AddInputConnector<T>("S", "Start Value", "Start value (at T=0)");
            inputConnectorEnd = AddInputConnector<T>("E", "End Value", "End value (at T=Duration)");
            outputConnectorValue = AddOutputConnector<T>("OUTA", GraphHelper.FriendlyName(typeof(T)), "Output");
        }

        /// <summary>
        /// Implemented for each value type. It runs after the ease type has been set and returns
        /// the eased value for the current inputs.
        /// </summary>
        public abstract T Calculate();

        public override void Process()
        {
            // Must come before Calculate. The helper is reconfigured on every call, so a change to
            // the Ease Type input takes effect on the next Process.
            easeValue.SetType(inputConnectorEaseType.Value);
            outputConnectorValue.Value = Calculate();
        }
    }

    [GraphNode("Math/Misc/Ease <float>")]
    public class GraphNodeMathEaseFloat : GraphNodeMathEase<float>
    {
        public GraphNodeMathEaseFloat()
            : base()
        {
            // Default End is 1 and Duration is 2; Start keeps whatever default its connector has.
            inputConnectorEnd.DefaultValue = 1.0f;
            inputConnectorDuration.DefaultValue = 2.0f;
        }

        public override float Calculate()
        {
            float duration = inputConnectorDuration.Value;
            // A non-positive duration leaves no range to ease over, so the node jumps straight to
            // End; Duration 0 with End 1 returns 1.
            if (duration <= 0.0f)
            {
                return inputConnectorEnd.Value;
            }

            float start = inputConnectorStart.Value;
            // The helper takes the total change rather than the end value, so Start 2 and End 5
            // give a change of 3.
            float change = inputConnectorEnd.Value - start;
            // Time is held inside [0, Duration], so the output stops changing before 0 and after
            // Duration; a Time of 3 with Duration 2 is treated as 2.
            float time = Mathf.Clamp(inputConnectorTime.Value, 0.0f, duration);

            return easeValue.Calculate(time, start, change, duration);
        }
    }

    [GraphNode("Math/Misc/Ease <Vector2>")]
    public class GraphNodeMathEaseVector2 : GraphNodeMathEase<Vector2>
    {
        public GraphNodeMathEaseVector2()
            : base()
        {
            inputConnectorEnd.DefaultValue = Vector2.one;
            inputConnectorDuration.DefaultValue = 2.0f;
        }

        public override Vector2 Calculate()
        {
            float duration = inputConnectorDuration.Value;
            if (duration <= 0.0f)
            {
                // Same early exit as the float node: a non-positive Duration returns End as a
                // whole vector.
                return inputConnectorEnd.Value;
            }

            Vector2 start = inputConnectorStart.Value;
            Vector2 end = inputConnectorEnd.Value;
            Vector2 change = end - start;
            float time = Mathf.Clamp(inputConnectorTime.Value, 0.0f, duration);

            // Each axis is eased separately with the same time, so both move along one curve. With
            // Start (0,0) and End (2,4), each axis covers the same fraction of its own change at
            // any moment.
            return new Vector2(
                    easeValue.Calculate(time, start.x, change.x, duration),
                    easeValue.Calculate(time, start.y, change.y, duration));
        }
    }

    [GraphNode("Math/Misc/Ease <Vector3>")]
    public class GraphNodeMathEaseVector3 : GraphNodeMathEase<Vector3>
    {
        public GraphNodeMathEaseVector3()
            : base()
        {
            inputConnectorEnd.DefaultValue = Vector3.one;
            inputConnectorDuration.DefaultValue = 2.0f;
        }

        public override Vector3 Calculate()
        {
            float duration = inputConnectorDuration.Value;
            if (duration <= 0.0f)
            {
                return inputConnectorEnd.Value;
            }

            Vector3 start = inputConnectorStart.Value;
            Vector3 end = inputConnectorEnd.Value;
            Vector3 change = end - start;
            float time = Mathf.Clamp(inputConnectorTime.Value, 0.0f, duration);

            return new Vector3(
                    easeValue.Calculate(time, start.x, change.x, duration),
                    easeValue.Calculate(time, start.y, change.y, duration),
                    easeValue.Calculate(time, start.z, change.z, duration));
        }
    }

    [GraphNode("Math/Misc/Ease <Vector4>")]
    public class GraphNodeMathEaseVector4 : GraphNodeMathEase<Vector4>
    {
        public GraphNodeMathEaseVector4()
            : base()
        {
            inputConnectorEnd.DefaultValue = Vector3.one;
            inputConnectorDuration.DefaultValue = 2.0f;
        }

        public override Vector4 Calculate()
        {
            float duration = inputConnectorDuration.Value;
            if (duration <= 0.0f)
            {
                return inputConnectorEnd.Value;
            }

            Vector4 start = inputConnectorStart.Value;
            Vector4 end = inputConnectorEnd.Value;
            Vector4 change = end - start;
            float time = Mathf.Clamp(inputConnectorTime.Value, 0.0f, duration);

            // All four components, including w, are eased with the same clamped time.
            return new Vector4(
                    easeValue.Calculate(time, start.x, change.x, duration),
                    easeValue.Calculate(time, start.y, change.y, duration),
                    easeValue.Calculate(time, start.z, change.z, duration),
                    easeValue.Calculate(time, start.w, change.w, duration));
        }
    }

    [GraphNode("Math/Misc/Ease <Colour>")]
    public class GraphNodeMathEaseColour : GraphNodeMathEase<Color>
    {
        public GraphNodeMathEaseColour()
            : base()
        {
            // The defaults fade white from full alpha to zero alpha over 2 units and keep RGB
            // fixed, because the change in r, g and b is 0.
            inputConnectorStart.DefaultValue = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            inputConnectorEnd.DefaultValue = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            inputConnectorDuration.DefaultValue = 2.0f;
        }

        public override Color Calculate()
        {
            float duration = inputConnectorDuration.Value;
            if (duration <= 0.0f)
            {
                return inputConnectorEnd.Value;
            }

            Color start = inputConnectorStart.Value;
            Color end = inputConnectorEnd.Value;
            // Color subtraction works per channel and is not clamped, so a change can be negative;
            // with the default colors the change is (0,0,0,-1).
            Color change = end - start;
            float time = Mathf.Clamp(inputConnectorTime.Value, 0.0f, duration);

            // Channels are eased independently, so alpha can fade while RGB stays where it is.
            return new Color(
                    easeValue.Calculate(time, start.r, change.r, duration),
                    easeValue.Calculate(time, start.g, change.g, duration),
                    easeValue.Calculate(time, start.b, change.b, duration),
                    easeValue.Calculate(time, start.a, change.a, duration));
        }
    }
}
