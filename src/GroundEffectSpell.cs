using Fabric;
using UnityEngine;

/// <summary>
/// On a ground effect's prefab (an area spell's mark on the ground): its size factor and its sounds.
/// </summary>
public class GroundEffectSpell : MonoBehaviour
{
    [SerializeField]
    private float scaleFactor = 1f;

    [SerializeField]
    private string executedAudioKey;

    [SerializeField]
    private string hitAudioKey;

    public float ScaleFactor { get { return scaleFactor; } }

    public void triggerExecutedSFX()
    {
        PostEvent(executedAudioKey);
    }

    public void triggerHitSFX()
    {
        PostEvent(hitAudioKey);
    }

    private static void PostEvent(string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            Fabric.EventManager.Instance.PostEvent(key);
        }
    }
}
