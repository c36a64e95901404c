/*
 * Holds one public Transform reference, assigned in the Unity inspector.
 */
using UnityEngine;

public class FiringLocator : MonoBehaviour
{
    public Transform firingLocator;
}
