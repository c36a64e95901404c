/*
 * Turns engine callbacks into graph execution. Each event node subscribes to its owner graph's
 * controller in Initialise, and the callback only records that an event arrived. The graph later
 * polls Execute, which consumes that record and returns the node on the matching execution output.
 * Several callbacks that arrive before the next Execute therefore produce a single run. The
 * collision node also keeps the latest Collision and copies its data onto any connected data
 * outputs before choosing among its Begin, Update and End outputs.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Event
    /// </summary>
    public class GraphNodeEvent : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;
        /// <summary>
        /// A one-shot latch shared by the subscribed callback and Execute: the callback sets it and
        /// Execute clears it. Repeated events between two polls collapse into one run.
        /// </summary>
        protected bool eventReceived;

        public GraphNodeEvent() : base ()
        {
            outputConnectorExecutionFlow = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EX", "▶", string.Empty, true);
        }

        public override void Initialise()
        {
            base.Initialise ();

            // Cleared on every Initialise so that an event latched in an earlier run cannot fire
            // at startup.
            eventReceived = false;
        }

        /// <summary>
        /// When the latch is set, it is cleared first, so each event runs the flow once. The method
        /// then returns true with the target of the single output. With nothing pending it returns
        /// false and a null next node.
        /// </summary>
        public bool Execute (float timeStep, out IGraphNodeExecution nextNode)
        {
            if (eventReceived)
            {
                eventReceived = false;
                nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
                return true;
            }
            else
            {
                nextNode = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Graph Node OnEnable
    /// </summary>
    [GraphNode ("Event/OnEnable")]
    public class GraphNodeEventOnEnable : GraphNodeEvent
    {
        public GraphNodeEventOnEnable()
        {
        }

        public override void Initialise()
        {
            base.Initialise ();

            // The subscription is added in Initialise rather than the constructor because the
            // callback needs OwnerGraph's controller. It only sets the latch, and the flow itself
            // runs when the graph next calls Execute.
            OwnerGraph.Controller.SubscribeOnEnable (() =>
                {
                    eventReceived = true;
                }
            );
        }
    }

    /// <summary>
    /// Graph Node OnDisable
    /// </summary>
    [GraphNode ("Event/OnDisable")]
    public class GraphNodeEventOnDisable : GraphNodeEvent
    {
        public GraphNodeEventOnDisable()
        {
        }

        public override void Initialise()
        {
            base.Initialise ();

            // Like OnEnable, the disable callback only latches; the flow output runs on the next
            // poll of Execute after the controller raises it.
            OwnerGraph.Controller.SubscribeOnDisable (() =>
                {
                    eventReceived = true;
                }
            );
        }
    }

    /// <summary>
    /// Graph Node Update
    /// </summary>
    [GraphNode ("Event/Update")]
    public class GraphNodeEventUpdate : GraphNodeEvent
    {
        public GraphNodeEventUpdate()
        {
        }

        public override void Initialise()
        {
            base.Initialise ();

            // The latch is set each time the controller raises its update callback, so this node's
            // flow runs at most once per poll no matter how many updates arrived.
            OwnerGraph.Controller.SubscribeUpdate (() =>
                {
                    eventReceived = true;
                }
            );
        }
    }

    /// <summary>
    /// Graph Node On Collision
    /// </summary>
    [GraphNode ("Event/OnCollision")]
    public class GraphNodeEventOnCollision : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        /// <summary>
        /// None (-1) means no event is pending. The other three values choose which execution
        /// output Execute follows.
        /// </summary>
        public enum CollisionEventType
        {
            None = -1,
            Begin,
            Update,
            End
        };

        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowBegin;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowUpdate;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowEnd;

        protected GraphNodeOutputConnector<Collider> outputConnectorCollider;
        protected GraphNodeOutputConnector<ContactPoint[]> outputConnectorContacts;
        protected GraphNodeOutputConnector<GameObject> outputConnectorGameObject;
        protected GraphNodeOutputConnector<Vector3> outputConnectorImpulse;
        protected GraphNodeOutputConnector<Vector3> outputConnectorRelativeVelocity;
        protected GraphNodeOutputConnector<Rigidbody> outputConnectorRigidBody;
        protected GraphNodeOutputConnector<Transform> outputConnectorTransform;

        /// <summary>
        /// The kind of collision event waiting for Execute, written by the three callbacks and
        /// reset to None after each Execute.
        /// </summary>
        protected CollisionEventType eventReceived;
        /// <summary>
        /// The Collision from whichever callback last changed eventReceived; its fields are copied
        /// onto the data outputs.
        /// </summary>
        protected Collision collision;

        public GraphNodeEventOnCollision() : base ()
        {
            outputConnectorExecutionFlowBegin = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXB",
                "Begin ▶", "Called when collision begins", true);
            outputConnectorExecutionFlowUpdate = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXU",
                "Update ▶", "Called whilst collision is active", true);
            outputConnectorExecutionFlowEnd = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXE",
                "End ▶", "Called when collision ends", true);

            outputConnectorCollider = AddOutputConnector<Collider> ("COL", "Collider", "The Collider We Hit", false);
            outputConnectorContacts = AddOutputConnector<ContactPoint[]> ("CON", "Contacts", "Array of Contact Points", true);
            outputConnectorGameObject = AddOutputConnector<GameObject> ("GO", "GameObject", "The GameObject Whose Collider We Hit", false);
            outputConnectorImpulse = AddOutputConnector<Vector3> ("IMP", "Impulse",
                "The Total Impulse Applied to Resolve The Collision", true);
            outputConnectorRelativeVelocity = AddOutputConnector<Vector3> ("REV", "Relative Velocity",
                "The Relative Linear Velocity of the Two Colliding Objects", true);
            outputConnectorRigidBody = AddOutputConnector<Rigidbody> ("RB", "Rigidbody", "The Rigidbody We Hit", false);
            outputConnectorTransform = AddOutputConnector<Transform> ("TF", "Transform", "The Transform of the Object We Hit", false);
        }

        public override void Initialise()
        {
            base.Initialise ();

            // Reset so a collision recorded in a previous run is not handled at startup.
            eventReceived = CollisionEventType.None;

            OwnerGraph.Controller.SubscribeOnCollisionEnter (collision =>
                {
                    this.collision = collision;

                    eventReceived = CollisionEventType.Begin;
                }
            );

            OwnerGraph.Controller.SubscribeOnCollisionStay (collision =>
                {
                    // A Stay callback must not overwrite a Begin or End that Execute has not
                    // handled yet. For example, if Enter and then Stay arrive before the next
                    // Execute, Begin and its Collision are kept.
                    if (eventReceived == CollisionEventType.Begin || eventReceived == CollisionEventType.End)
                    {
                        return;
                    }

                    this.collision = collision;

                    eventReceived = CollisionEventType.Update;
                }
            );

            OwnerGraph.Controller.SubscribeOnCollisionExit (collision =>
                {
                    // Exit overwrites unconditionally, so a pending Begin or Update that has not
                    // been executed is replaced by End.
                    this.collision = collision;

                    eventReceived = CollisionEventType.End;
                }
            );
        }

        /// <summary>
        /// Copies collision data onto the outputs and selects the execution output from the pending
        /// event kind. The event is consumed whether or not a next node is found.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            nextNode = null;

            if (eventReceived != CollisionEventType.None)
            {
                if (collision != null)
                {
                    // Each property is read only when its output has at least one connection, so
                    // unused data such as the contacts array is never fetched.
                    if (outputConnectorCollider.Connections.Count > 0)
                    {
                        outputConnectorCollider.Value = collision.collider;
                    }

                    if (outputConnectorContacts.Connections.Count > 0)
                    {
                        outputConnectorContacts.Value = collision.contacts;
                    }

                    if (outputConnectorGameObject.Connections.Count > 0)
                    {
                        outputConnectorGameObject.Value = collision.gameObject;
                    }

                    if (outputConnectorImpulse.Connections.Count > 0)
                    {
                        outputConnectorImpulse.Value = collision.impulse;
                    }

                    if (outputConnectorRelativeVelocity.Connections.Count > 0)
                    {
                        outputConnectorRelativeVelocity.Value = collision.relativeVelocity;
                    }

                    if (outputConnectorRigidBody.Connections.Count > 0)
                    {
                        outputConnectorRigidBody.Value = collision.rigidbody;
                    }

                    if (outputConnectorTransform.Connections.Count > 0)
                    {
                        outputConnectorTransform.Value = collision.transform;
                    }
                }
            }

            // With None pending, no case matches and nextNode stays null.
            switch (eventReceived)
            {
                case CollisionEventType.Begin:
                    nextNode = outputConnectorExecutionFlowBegin.GetExecutionTarget();
                break;
                case CollisionEventType.Update:
                    nextNode = outputConnectorExecutionFlowUpdate.GetExecutionTarget();
                break;
                case CollisionEventType.End:
                    nextNode = outputConnectorExecutionFlowEnd.GetExecutionTarget();
                break;
            }

            // Cleared after routing, so each received event is handled once.
            eventReceived = CollisionEventType.None;

            // Returns false when no target came back, including the case where an event was
            // consumed but its chosen output produced no target.
            if (nextNode != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
