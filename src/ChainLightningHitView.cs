/*
 * Plays a two-stage lightning strike at the spell's destination. Init spawns the hit particle
 * effect at once, then a coroutine waits hitEffectDurationSec and spawns the burst effect at the
 * same point. Both instances are parented to this view but keep their world position, so they are
 * destroyed along with it.
 */
using System.Collections;
using UnityEngine;
using Zeus.Messaging;

internal class ChainLightningHitView : Zeus.TargetedSpellView
{
    [Header("VFX")]
    [SerializeField]
    private ParticleSystem lightningHitVFX;

    [SerializeField]
    private ParticleSystem lightningBurstVFX;

    [SerializeField]
    private float hitEffectDurationSec;

    private Zeus.SpawnRules spawnRules;
    private Faction faction;

    public override void Init(ScaleWithCamera gameplayCamera, Faction faction, Zeus.SpawnRules spawnRules)
    {
        this.faction = faction;
        this.spawnRules = spawnRules;

        base.Init(gameplayCamera, faction, spawnRules);

        ShowHitVFX();

        // The delay counts from Init. Even a zero duration yields at least once before the burst
        // appears.
        StartCoroutine(ShowLightningHitVFX());
    }

    public override bool IsGroundEffectEnabled { get { return false; } }
    private void ShowHitVFX()
    {
        var spawnedPS = Instantiate<ParticleSystem>(lightningHitVFX);
        spawnedPS.transform.position = DestinationPosition;
        spawnedPS.transform.SetParent(transform, true);
        spawnedPS.Play();
    }

    private IEnumerator ShowLightningHitVFX()
    {
        yield return new WaitForSeconds(hitEffectDurationSec);

        var spawnedPS = Instantiate<ParticleSystem>(lightningBurstVFX);
        spawnedPS.transform.position = DestinationPosition;
        spawnedPS.transform.SetParent(transform, true);
        spawnedPS.Play();
    }
}
