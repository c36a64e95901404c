/*
 * Base type for tutorial steps stored as ScriptableObject assets. Subclasses give a StepName and
 * an Execute coroutine. Result and ResultMessage default to Completed and empty. The two helpers
 * wait for a mouse release, with or without a timeout, for subclasses to yield on.
 */
using System;
using System.Collections;
using Tutorial;
using UnityEngine;

public abstract class TutorialStep : ScriptableObject
{
    #region fields

    public bool                                   CountedStep;
    /// <summary>
    /// Drawn as a bitmask, so several StateFlags can be combined on one asset.
    /// </summary>
    [BitMask(typeof(TutorialController.StateFlags))]
    public TutorialController.StateFlags StateFlags;
    public TutorialPointer pointerPrefab;
    #endregion
    #region properties
    public abstract string StepName { get; }
    public TutorialController.StepResult Result { get; protected set; }
    public string ResultMessage { get; protected set; }
    #endregion

    #region Constructor
    protected TutorialStep()
    {
        Result        = TutorialController.StepResult.Completed;
        ResultMessage = string.Empty;
    }
    #endregion
    #region Public API
    #region Execute
    public abstract IEnumerator Execute(Action EarlyComplete);
    #endregion
    #region events
    /// <summary>
    /// All tutorial steps should listen for this, (they don't have to deal with it). 
    /// Typical message strings might include "kill character {id}", "move camera to (int)x,(int)y", "ShowTutorialCursor (type)" etc.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="parameters"></param>
    public virtual void RecieveMessage(string message, params object[] parameters)
    {
    }
    #endregion
    #endregion

    protected IEnumerator WaitForTap()
    {
        // GetMouseButtonUp is true only in the frame of release, so the loop checks every frame.
        while(!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1) )
        {
            yield return null;
        }
        // One more frame passes after the release, so a following WaitForTap does not see the same
        // release.
        yield return null ;
    }

    protected IEnumerator WaitForTapOrTimeout(float timeout)
    {
        var done = false ;

        while( !done )
        {
            // Yields before checking, so a release in the starting frame does not count. For
            // example, a timeout of 2 at 60 fps ends after about 120 frames.
            yield return null ;

            timeout-=Time.deltaTime;

            bool buttonPressed = ( Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) );

            if (timeout <= 0f || buttonPressed )
            {
                done = true ;
            }
        }
    }
}
