/*
 * Plays a timed burst of fireworks over a UI rect and then destroys its own GameObject.
 * LaunchFireworks starts a coroutine that waits an initial delay and then runs a fixed number of
 * rounds. Each round asks the ParticleManager singleton to spawn several firework prefabs under
 * this transform, with random delays, one of two scales and random positions inside rectTransform.
 * StopFireworks ends the loop through the same enabled flag the coroutine checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Zeus.Particles;

public class FireworksController : MonoBehaviour {

    [SerializeField]
    private GameObject fireworkPrefab;
    [SerializeField]
    private Vector3 fireworkSmallScale = new Vector3(100, 100, 100);
    [SerializeField]
    private Vector3 fireworkBigScale = new Vector3(200, 200, 200);
    [SerializeField]
    private float fireworkGenerationPeriodSec = 1.2f;
    [SerializeField]
    private int particleSystemsCountPerRound = 4;
    [SerializeField]
    private float randomDelayMin = 0.0f;
    [SerializeField]
    private float randomDelayMax = 1.2f;
    [SerializeField]
    private int fireworksTotalRounds = 3;    
    [SerializeField]
    private RectTransform rectTransform;

    private bool fireworksEnabled = false;
    private int fireworksCurrentRound = 0;

    /// <summary>
    /// Reparents without keeping world position, then sets full-stretch anchors with zero offsets
    /// so the rect exactly fills parent.
    /// </summary>
    public void SetAndStretchToParentSize(RectTransform parent)
    {
        this.transform.SetParent(parent, false);
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition3D = Vector3.zero;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
    }

    public void LaunchFireworks(float delay)
    {
        if(fireworkPrefab != null && rectTransform != null)
        {
            StartCoroutine(FireworksCoroutine(delay, rectTransform));
        }
    }

    public void StopFireworks()
    {
        // The coroutine sets this flag to true only once its delay ends, so a stop during the
        // delay has no effect. Otherwise the loop exits after its current wait and the object is
        // destroyed.
        fireworksEnabled = false;
    }

    private IEnumerator FireworksCoroutine(float delay, RectTransform rt)
    {
        // wait for delay
        yield return new WaitForSeconds(delay);

        fireworksEnabled = true;
        Vector3[] particleScaling = { fireworkSmallScale, fireworkBigScale };
        while (fireworksEnabled == true)
        {
            // generate firework particle to position from preset each waitTime
            for (int i = 0; i < particleSystemsCountPerRound; i++)
            {
                var currentFireworkScale = particleScaling[Random.Range(0, particleScaling.Length)];
                var randomDelayVariant = Random.Range(randomDelayMin, randomDelayMax);
                UnitySingleton<ParticleManager>.Instance.InstantiateAfterDelay(randomDelayVariant,
                    fireworkPrefab, this.gameObject.transform, GetRandomFireworkPosition(rt), currentFireworkScale, true, true, 1, false);
            }
            fireworksCurrentRound++;
            // With the defaults of 3 rounds and a 1.2 second period, rounds start at delay+0, +1.2
            // and +2.4, and the object is destroyed at delay+3.6.
            if (fireworksCurrentRound >= fireworksTotalRounds)
                fireworksEnabled = false;

            yield return new WaitForSeconds(fireworkGenerationPeriodSec);
        }

        // finish and self-destroy
        Destroy(this.gameObject);
    }


    private Vector3 GetRandomFireworkPosition(RectTransform rt)
    {
        
        // A coin flip picks the side of the rect's pivot, then a point inside that side. Each side
        // therefore gets half the fireworks whatever its width.
        float x = Random.value > 0.5f ? Random.Range(rt.rect.xMin, 0): Random.Range(0, rt.rect.xMax);
        float y = Random.value > 0.5f ? Random.Range(rt.rect.yMin, 0): Random.Range(0, rt.rect.yMax);
        return new Vector3(x, y);
    }
}
