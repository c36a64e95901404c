/*
 * Destroys its object FallOffTimeoutSec seconds after DestroyDelayed is called.
 */
using UnityEngine;

public class LightningBeam : MonoBehaviour
{
    [SerializeField]
    private float FallOffTimeoutSec;

    public GameObject BeamTailEffect;
    public void DestroyDelayed()
    {
        Destroy(gameObject, FallOffTimeoutSec);
    }
}
