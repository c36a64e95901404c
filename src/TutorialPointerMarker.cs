/*
 * Scene marker whose position and facing SetToMarker copies to the pointer.
 */
using UnityEngine;

public class TutorialPointerMarker : MonoBehaviour 
{
    public TutorialPointer.States PointerState;
}
