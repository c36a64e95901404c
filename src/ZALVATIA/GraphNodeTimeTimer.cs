/*
 * Advances a time value between the Start and End inputs by graph.DeltaTime on each Process call,
 * in one of three modes: Once stops at a bound, Loop wraps around, and PingPong bounces back, with
 * the Loops input capping the repeats. Reset copies Start and Loops into the running state. The
 * constructor sets the reset flag so the first Initialise performs that reset, and nothing here
 * sets the flag again. While complete is true, Process skips all work, so both outputs keep their
 * last values.
 */
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to implement a timer node.
   [GraphNode("Time/Timer")]
   public class GraphNodeTimeTimer : GraphNode
   {
      // --------------------------------------------------------------------------------------------------------------
      // definitions

      // the different types of timer
      public enum TimerType
      {
         Once,
         Loop,
         PingPong
      };

      // the different directions of timer
      public enum DirectionType
      {
         Forwards,
         Backwards
      };

      // --------------------------------------------------------------------------------------------------------------
      // private data
       
      // the timer type 
      protected GraphNodeInputConnector<TimerType> inputConnectorTimerType;
      
      // The number of loops the timer has left 
      protected GraphNodeInputConnector<int> inputConnectorLoops;

      // The initial Start time 
      protected GraphNodeInputConnector<float> inputConnectorStart;
      
      // The initial End time 
      protected GraphNodeInputConnector<float> inputConnectorEnd;

      // the current time Output
      protected GraphNodeOutputConnector<float> outputConnectorTime;
    
      // the complete bool Output 
      protected GraphNodeOutputConnector<bool> outputConnectorComplete;

      // the current time
      protected float time;
      
      // current number of loops
      protected int loops;

      // true if the timer needs resetting
      protected bool reset;

      // true if the timer is complete
      protected bool complete;

      // the current direction
      protected DirectionType direction;
      
      // constructors_destructors
      public GraphNodeTimeTimer()
      {
         inputConnectorTimerType = AddInputConnector<TimerType>("TT", "Type", "Timer Type");
         inputConnectorStart = AddInputConnector<float>("TS", "Start", "Start Time");
         inputConnectorEnd = AddInputConnector<float>("TE", "End", "End Time");
         inputConnectorLoops = AddInputConnector<int>("LP", "Loops", "Number of times to loop");
         outputConnectorTime = AddOutputConnector<float>("T", "Time", "Time");
         outputConnectorComplete = AddOutputConnector<bool>("C", "Complete", "Completed?");

         // With Start and End left unconnected, these defaults make the timer run from 0 to 1.
         inputConnectorStart.SetDefaultValue(0.0f);
         inputConnectorEnd.SetDefaultValue(1.0f);

         reset = true;
      }

      // --------------------------------------------------------------------------------------------------------------
      // protected_methods
       
      // reset function 
      protected void Reset()
      {
         time = inputConnectorStart.Value;
         // Loops is read only here. A value of 0 or less never passes the count-down test below,
         // so Loop and PingPong then repeat forever.
         loops = inputConnectorLoops.Value;
         direction = DirectionType.Forwards;
         complete = false;
         reset = false;        

      }

      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode

      // Setup function. We are required to call the base class setup function. 
      public override void Initialise()
      {
         base.Initialise();
         if(reset)
         {
            Reset();
         }
      }

      // Process this Node. We are required to call the base class process function. 
      public override void Process()
      {
         base.Process();

         if(!complete)
         {
            // If Start is greater than End, time runs downward; for example, Start 2 and End 0
            // counts down from 2. The min and max values let the range checks work either way, and
            // the Backwards direction, set only by PingPong, inverts the step.
            bool addTimeForward = inputConnectorEnd.Value >= inputConnectorStart.Value;
            float minTime = Mathf.Min(inputConnectorStart.Value, inputConnectorEnd.Value);
            float maxTime = Mathf.Max(inputConnectorStart.Value, inputConnectorEnd.Value);
            if (direction == DirectionType.Backwards)
            {
               addTimeForward = !addTimeForward;
            }

            if (addTimeForward) { time += graph.DeltaTime; }
            else { time -= graph.DeltaTime; }

            switch (inputConnectorTimerType.Value)
            {
                  case TimerType.Once:
                     // Once clamps to the range and completes on touching either bound. If
                     // DeltaTime is zero on the first step, time stays at Start, which is itself a
                     // bound, so the timer completes at once.
                     time = Mathf.Clamp(time, minTime, maxTime);
                     if (time == minTime || time == maxTime)
                     {
                        complete = true;
                     }
                     break;

                  case TimerType.Loop:
                     if (time > maxTime)
                     {
                        // Example with Start 0, End 1, Loops 2 and a step of 0.3: time goes 0.3,
                        // 0.6, 0.9, 1.2, then loops drops to 1 and time wraps to 0.2. It continues
                        // 0.5, 0.8, 1.1, then loops reaches 0, time is set to 1, and the timer
                        // completes.
                        if (loops > 0 && --loops == 0)
                        {
                           time = maxTime;
                           complete = true;
                        }
                        else
                        {
                           time -= maxTime - minTime;
                        }
                     }
                     else if (time < minTime)
                     {
                        if (loops > 0 && --loops == 0)
                        {
                           time = minTime;
                           complete = true;
                        }
                        else
                        {
                           time += maxTime - minTime;
                        }
                     }
                     break;

                  case TimerType.PingPong:
                     bool flipDirection = false;
                     if (time > maxTime)
                     {
                        flipDirection = true;
                        // The overshoot is reflected back into range: with max 1 and time 1.2,
                        // time becomes 0.8.
                        time = maxTime - (time - maxTime);
                     }
                     else if (time < minTime)
                     {
                        flipDirection = true;
                        time = minTime + (minTime - time);
                     }
                     if (flipDirection)
                     {
                        // One bounce is out and back, so loops counts down only on the flip back
                        // to Forwards. On completion, time snaps to the Start value.
                        if (direction == DirectionType.Forwards)
                        {
                           direction = DirectionType.Backwards;
                        }
                        else
                        {
                           direction = DirectionType.Forwards;
                           if (loops > 0 && --loops == 0)
                           {
                              time = inputConnectorStart.Value;
                              complete = true;
                           }
                        }
                     }
                     break;
            }

            
            // These outputs are written inside the not-complete block, so the step that finishes
            // still publishes Complete as true along with its final time.
            outputConnectorComplete.Value = complete;
            outputConnectorTime.Value = time;
         }
      }
   }
}
