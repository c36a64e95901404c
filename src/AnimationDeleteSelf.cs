/*
 * Gives callers a public method that destroys this component's own GameObject.
 */
using JetBrains.Annotations;
using UnityEngine;

public class AnimationDeleteSelf : MonoBehaviour
{
    [PublicAPI]
    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
