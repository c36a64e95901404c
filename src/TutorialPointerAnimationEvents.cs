/*
 * Receives Animator animation events on this object and forwards each one to the assigned
 * TutorialPointer, which sets its flags.
 */
using UnityEngine;

public class TutorialPointerAnimationEvents : MonoBehaviour
{
    public TutorialPointer pointer;


    public void onTap()
    {
        pointer.onTap();
    }

    public void FinishedPress()
    {
        pointer.FinishedPress();
    }

    public void FinishedRelease()
    {
        pointer.FinishedRelease();
    }

    public void FinishedIdle()
    {
        pointer.FinishedIdle();
    }

    public void FinishedFadeOut()
    {
        pointer.FinishedFadeOut();
    }
}
