/*
 * Holds the execution flow while a named range plays on a TimelineController. Initialise registers
 * this node's range and event callbacks on the controller and clears the playing and complete
 * flags. Execute is then called repeatedly: it calls PlayRange until that succeeds and finishes
 * once complete is set. Complete is set by the OnComplete range callback, or because the
 * controller is missing or not active and enabled. Timeline events are forwarded by name as
 * broadcasts on the event output.
 */
using System;
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Play an Animation Range on a Timeline Controller
   [GraphNode("Timeline/Play Range")]
   public class GraphNodeTimelinePlayRange : GraphNodeTimelineController, IGraphNodeExecution, IGraphNodeTrackDependencies
   {
      
      // --------------------------------------------------------------------------------------------------------------
      // private data
      
      // The Input Timeline Range
      protected GraphNodeInputConnector<string> inputConnectorTimelineRange;
      
      // The Timeline Event output connector
      protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorTimelineEventFlow;

      // true if the timeline is currently playing
      protected bool playing;
      
      // true when complete
      protected bool complete;
      
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      public GraphNodeTimelinePlayRange()
      {
         inputConnectorTimelineRange = AddInputConnector<string>("TR", "Range", "Timeline Range");
         outputConnectorTimelineEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVF", "Event ▶", "Timeline Event");
      }
      
      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode
      
      // Setup function. We are required to call the base class setup function. 
      public override void Initialise()
      {
         base.Initialise();

         TimelineController timelineController = inputConnectorTimelineController.Value;
         if (timelineController)
         {
            timelineController.RangeCallback = TimelineRangeCallback;
            timelineController.EventCallback = TimelineEventCallback;
         }

         // Clearing both flags here makes a node that is initialised again play its range from
         // scratch.
         playing = false;
         complete = false;
      }


      private TimelineEventCallbackData.ReturnType TimelineEventCallback(TimelineEventCallbackData eventData)
      {
         // Each timeline event's name becomes the broadcast key, and every event returns Continue.
         outputConnectorTimelineEventFlow.RawValue.BroadcastEvent(eventData.TimelineEvent.name);
         return TimelineEventCallbackData.ReturnType.Continue;
      }

      public void TimelineRangeCallback(TimelineRangeCallbackData cbData)
      {
         if (cbData != null)
         {
            // Only OnComplete changes state; a null argument and all other callback types are
            // ignored.
            if (cbData.CallbackType == TimelineRangeCallbackData.CallbackTypes.OnComplete)
            {
               complete = true;
            }
         }
      }

      public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
      {
         TimelineController timelineController = this.inputConnectorTimelineController.Value;
         if (timelineController)
         {
            if (!playing)
            {
               // If PlayRange returns false, playing stays false, so the next Execute call tries
               // to start the range again.
               bool success = timelineController.PlayRange(this.inputConnectorTimelineRange.Value, false);
               if (success)
               {
                  playing = true;
               }
            }
            // A controller that is not active and enabled ends the wait here instead of leaving it
            // to the range callback.
            if (timelineController.isActiveAndEnabled == false)
            {
               complete = true;
            }
         }
         else
         {
            // With no controller connected, the node completes at once and passes the flow
            // straight through.
            complete = true;
         }

         if (complete)
         {
            // Returning true with the connected target hands control onward; returning false with
            // a null target means this node has not finished.
            nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
            return true;
         }
         nextNode = null;
         return false;
      }
   }
}
