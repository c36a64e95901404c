using System;
using UnityEngine;

namespace ZALVATIA
{
   // Holds the data for a series of UI elements
   public class UIElementData
   {
      // --------------------------------------------------------------------------------------------------------------
      // definitions

      // Holds all the phases of this element's transition
      public enum PhaseType
      {
         Invalid = -1,
         Initialise,
         Active,
         Complete
      } 

      // --------------------------------------------------------------------------------------------------------------
      // private data
      
      // the current phase
      private PhaseType phase;

      // the array of elements to be requested
      private UIElement[] elements = null;
      
      // Iterator for transition processing
      private int iterator;
      
      // Holds the iteration time (all the elements are iterated out in the specified time)
      private float iteratorTime;
      
      // the delay between enabling each element
      private float delay;
      
      // true when this element is processed
      private bool processed;

      // the last requested element
      private UIElement[] previousRequestedElements;
      
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      // private constructor
      private UIElementData() { }

      public UIElementData(UIElement[] elements, float delay = 0.0f)
      {
         // Starting in Invalid makes the first RequestElements return the whole array with phase
         // Initialise.
         this.phase = PhaseType.Invalid;
         this.elements = elements;
         this.delay = delay;

         // -1 means no element has been handed out yet, so the pre-increment below gives index 0
         // first.
         this.iterator = -1;
         this.processed = false;
         this.previousRequestedElements = null;
      }

      // --------------------------------------------------------------------------------------------------------------
      // public_methods
      
      // returns a single string of all the element names
      public override string ToString()
      {
         System.Text.StringBuilder builder = new System.Text.StringBuilder();
         builder.AppendLine(String.Format("Phase :{0}", phase
            .ToString()));
         // Once complete, only the phase line is written.
         if (phase != PhaseType.Complete)
         {
            if (elements != null)
            {
               for(int i=0;i < elements.Length;++i)
               {
                  builder.AppendLine(String.Format("Element:{0}", elements[i].name));
               }
            }
            builder.Append(String.Format("Delay:{0}", delay.ToString()));
         }

         return builder.ToString();
      }

      // Accessor for processed
      public bool Processed
      {
         get => processed;
          set => processed = value;
      }
      
      // A new request iteration sets the appropriate elements
      public PhaseType RequestElements(float timeStep, out UIElement[] requestedElements)
      {
         requestedElements = null;

         switch (phase)
         {
               case PhaseType.Invalid:
                  // The iterator is rewound here, so the staggered pass always starts at element
                  // 0.
                  this.iterator = -1;
                  phase = PhaseType.Initialise;
                  requestedElements = this.elements;
                  break;

               case PhaseType.Initialise:
               case PhaseType.Active:
               {
                  phase = PhaseType.Active;

                  // This completes after the last index has been handed out, or at once for a null
                  // or empty array (-1 >= -1). That call returns the previous call's elements
                  // again.
                  if (this.elements == null || this.iterator >= this.elements.Length - 1)
                  {
                     phase = PhaseType.Complete;
                     requestedElements = previousRequestedElements;
                  }
                  else if (this.delay == 0.0f)
                  {
                     // A zero delay hands out every element in one call. Moving the iterator past
                     // the end makes the next call complete.
                     requestedElements = this.elements;
                     this.iterator = this.elements.Length;
                  }
                  else
                  {
                     iteratorTime += timeStep;
                     // The first element is released at once, without waiting a full delay.
                     if (iteratorTime >= delay || iterator == -1)
                     {
                        // At most one element is released per call, even if several delays have
                        // passed.
                        requestedElements = new UIElement[ 1] { this.elements[++this.iterator] };
                        // The remainder carries over. With a delay of 0.1 and 0.13 accumulated,
                        // 0.03 is kept.
                        iteratorTime = Mathf.Max(0.0f, iteratorTime - delay);
                     }
                     else
                     {
                        requestedElements = null;
                     }
                  }
               }
               break;

               case PhaseType.Complete:
                  requestedElements = null;
                  break;
               
         }

         // This is kept so that the call which reaches Complete can return the last batch again.
         previousRequestedElements = requestedElements;
         return phase;

      }

   }
}
