/*
 * Groups the enemy's troops into BotSpatialCluster instances for the bot and records a hitpoint
 * total. Update first adds every enemy troop that has finished spawning to its best-scoring
 * cluster, or to a new one. It then strips members that drifted beyond the cutoff from their
 * centroid, places those rejects again, sorts clusters largest first and recomputes every
 * centroid. Clusters persist between Update calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using Zeus.Messaging;
using Zeus.Simulation;

namespace ZeusServer.GameServer.Bot
{
    public class BotSpatialIndex
    {
        /// <summary>
        /// Distance cutoff passed to every cluster created here.
        /// </summary>
        public const float clusterDistanceCutoff = 70;
        private readonly AZeusGame game;
        private readonly Zeus.Messaging.Faction faction;
        public List<BotSpatialCluster> clusters;
        public int healthOnField { get; private set; }

        public BotSpatialIndex(AZeusGame game, Zeus.Messaging.Faction faction)
        {
            this.game = game;
            this.faction = faction;
            this.clusters = new List<BotSpatialCluster>();
        }

        public void Update()
        {
            GatherClusters();

            List<SimCombatant> rejectPool = new List<SimCombatant>();
            foreach (BotSpatialCluster cluster in this.clusters)
            {
                cluster.GatherRejects(rejectPool);
                cluster.UpdateCentroid();
            }

            ReassignRejects(rejectPool);

            // Sorts by member count, descending, so index 0 holds the cluster with the most
            // members.
            this.clusters.Sort((x, y) => y.Cluster.Count - x.Cluster.Count);

            foreach (BotSpatialCluster cluster in this.clusters)
            {
                // Offer moved centroids toward each candidate it scored, and rejects may have been
                // inserted since, so every centroid is recomputed from its final members.
                cluster.UpdateCentroid();
            }
        }

        private void GatherClusters()
        {
            healthOnField = 0;
            // The faction chosen is the opposite of faction.Enemy(), which is the bot's own side
            // when Enemy swaps Player1 and Player2. So healthOnField sums the current health of
            // the bot's own troops, skipping null entries and troops without Hitpoints.
            FactionData faction = game.GetGameState().GetFaction(this.faction.Enemy() == Zeus.Messaging.Faction.Player1
                ? Zeus.Messaging.Faction.Player2
                : Zeus.Messaging.Faction.Player1);
            foreach (SimTroop troop in faction.Troops)
            {
                if (troop == null || troop.Hitpoints == null)
                {
                    continue;
                }
                healthOnField += troop.Hitpoints.GetCurrentHealth();
            }

            foreach (SimTroop newTroop in game.GetGameState().GetFaction(this.faction.Enemy()).Troops)
            {
                if (newTroop.IsStillBeingSpawned)
                {
                    continue;
                }

                BotSpatialCluster candidateCluster = null;
                int clusterScore = 0;

                foreach (BotSpatialCluster cluster in clusters)
                {
                    int score = cluster.Offer(newTroop);
                    // clusterScore starts at 0, so only a strictly positive score can win, and
                    // ties keep the earlier cluster. A troop must therefore be within the cutoff
                    // of more members than not, and the first troop seen opens a new cluster.
                    if (score > -1 && score > clusterScore)
                    {
                        clusterScore = score;
                        candidateCluster = cluster;
                    }
                }

                if (candidateCluster == null)
                {
                    candidateCluster = new BotSpatialCluster(clusterDistanceCutoff);
                    clusters.Add(candidateCluster);
                }

                candidateCluster.Insert(newTroop);
            }
        }

        /// <summary>
        /// Assigns each rejected entry to the cluster it fits best, or to a new cluster.
        /// </summary>
        /// <param name="rejects"></param>
        public void ReassignRejects(List<SimCombatant> rejects)
        {
            foreach (SimCombatant troop in rejects)
            {
                BotSpatialCluster candidateCluster = null;
                int clusterScore = 0;

                foreach (BotSpatialCluster cluster in clusters)
                {
                    int score = cluster.Offer(troop);
                    // Same effective rule as GatherClusters: a reject joins a cluster only where
                    // its score is above 0; otherwise it starts its own cluster.
                    if (score >= 0 && score > clusterScore)
                    {
                        clusterScore = score;
                        candidateCluster = cluster;
                    }
                }

                if (candidateCluster == null)
                {
                    candidateCluster = new BotSpatialCluster(clusterDistanceCutoff);
                    clusters.Add(candidateCluster);
                }

                candidateCluster.Insert(troop);
            }
        }

        public void Reset()
        {
            this.clusters.Clear();
        }

    }
}
