/*
 * Builds the freeze spell's visuals during Init. It places an aura prefab at DestinationPosition,
 * scatters small ice shards inside an ellipse whose half-axes are ImpactRadius.x and
 * ImpactRadius.y, and sets a ring of small shards on that ellipse's edge. Spawned objects are
 * parented to this view and keep their world positions. Each shard position is mapped to the grid
 * from the caster faction's side and dropped if spawnRules mark it as a gap region, so fewer
 * shards than requested may appear.
 */
using Zeus;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using UnityEngine;
using System;
using GridVector = Zeus.Simulation.GridVector;

public class FreezeSpellView : TargetedSpellView
{
    /// <summary>
    /// Shared by all instances, so each cast gets a different layout.
    /// </summary>
    private static readonly System.Random random = new System.Random();

    [Header("VFX")]
    [SerializeField]
    private GameObject iceShardSmall;
    [SerializeField]
    private GameObject iceShardBig;
    [SerializeField]
    private GameObject freezeAura;

    [Header("Ice Generation")]
    [SerializeField]
    private int randomShardInside;
    [SerializeField]
    private int thetaStep;

    private SpawnRules spawnRules;
    private Faction faction;

    public override void Init(ScaleWithCamera gameplayCamera, Faction faction, SpawnRules spawnRules)
    {
        this.faction = faction;
        this.spawnRules = spawnRules;
        ShowFreezeAura();
        GenerateRandomIceShards();
        GenerateBorderEvenIceShards();
        base.Init(gameplayCamera, faction, spawnRules);
    }

    public override void TriggerEffect()
    {
        base.TriggerEffect();          
    }

    private void ShowFreezeAura()
    {
        var aura = Instantiate(freezeAura);
        aura.transform.position = DestinationPosition;
        aura.transform.SetParent(transform, true);
    }

    private void GenerateRandomIceShards()
    {
        for (int i = 0; i < randomShardInside; i++)
        {
            double angle = 2 * Math.PI * random.NextDouble();
            // Folding the sum of two uniform draws gives r in [0,1] with density 2r, which spreads
            // shards evenly over the area instead of bunching them at the centre; e.g. a sum of
            // 1.4 folds to 0.6.
            double mod = random.NextDouble() + random.NextDouble();
            double r = mod > 1 ? 2 - mod : mod;
            var coordinates = DestinationPosition + new Vector3((float)(r * Math.Cos(angle) * ImpactRadius.x), (float)(r * Math.Sin(angle) * ImpactRadius.y)); ;

            if (!CoordinatesAllowed(coordinates))
            {
                continue;
            }

            var iceShard = Instantiate(iceShardSmall);
            iceShard.transform.position = coordinates;
            iceShard.transform.SetParent(transform, true);
        }
    }

    private void GenerateBorderEvenIceShards()
    {
        // thetaStep is in degrees and must be positive for the loop to end; a step of 30 gives 12
        // shards, at 0, 30 and so on up to 330 degrees.
        for (float theta = 0; theta < 360; theta += thetaStep)
        {
            var coordinates = new Vector3(DestinationPosition.x + ImpactRadius.x * Mathf.Cos(theta * Mathf.Deg2Rad),
                                                        DestinationPosition.y + ImpactRadius.y * Mathf.Sin(theta * Mathf.Deg2Rad));
            if (!CoordinatesAllowed(coordinates))
            {
                continue;
            }

            var iceShard = Instantiate(iceShardSmall);
            iceShard.transform.position = coordinates;
            iceShard.transform.SetParent(transform, true);
        }
    }

    private bool CoordinatesAllowed(Vector3 worldPositionTarget)
    {
        // Player2 positions are converted with the flag set, then passed through
        // spawnRules.CalculateGridPosition before the gap check.
        GridVector gridPosition = MapHelper.WorldToGridPosition(worldPositionTarget, Faction.Player2 == faction);
        gridPosition = spawnRules.CalculateGridPosition(gridPosition);
        return !spawnRules.IsInGapRegion(gridPosition);
    }
}
