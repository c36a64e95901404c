/*
 * Holds one group of combatants that lie near each other, along with a centroid and a squared
 * distance cutoff. BotSpatialIndex offers each candidate through Offer, which scores the fit and
 * also moves the stored centroid to the mean that would include the candidate; the chosen cluster
 * then takes it through Insert. GatherRejects later drops members beyond the cutoff from the
 * centroid, and UpdateCentroid recomputes the mean from the members that remain. The other methods
 * read the group: where it is heading, how many members are active, which zone it is in, and
 * hitpoint-weighted tag scores for judging matchups.
 */
using System.Collections.Generic;
using System.Text;
using Zeus.Simulation;

namespace ZeusServer.GameServer.Bot
{
    public class BotSpatialCluster
    {
        /// <summary>
        /// Stored squared so distance checks can use SquareDistance without a square root; a cutoff
        /// of 70 becomes 4900.
        /// </summary>
        private float cutoffSquared;
        public readonly List<SimCombatant> Cluster = new List<SimCombatant>();

        private GridVector centroid = new GridVector();

        public BotSpatialCluster(float cutoff)
        {
            this.cutoffSquared = cutoff * cutoff;
            this.centroid = new GridVector();
        }

        public GridVector GetCentroid()
        {
            return centroid;
        }

        /// <summary>
        /// Offers an entry into the cluster. A positive report means aptitude in this cluster. Zero means neutral. 
        /// A negative report means this troop does not fit neatly into this cluster.
        /// </summary>
        /// <param name="candidate"></param>
        /// <returns></returns>
        public int Offer(SimCombatant candidate)
        {
            // The candidate is counted in the mean. Members at x 10 and 30 with a candidate at x
            // 50 give a new centroid x of 90 / 3 = 30.
            GridVector newCentroid = candidate.position;

            foreach (SimCombatant other in this.Cluster)
            {
                newCentroid.x += other.position.x;
                newCentroid.y += other.position.y;
            }

            newCentroid.x /= (this.Cluster.Count + 1);
            newCentroid.y /= (this.Cluster.Count + 1);

            int score = 0;

            // Each member within the cutoff of the candidate adds 1, and each beyond it subtracts
            // 1; a member exactly at the cutoff counts as within. Members at distances 10, 50 and
            // 90 with cutoff 70 score 1. An empty cluster scores 0.
            foreach (SimCombatant who in this.Cluster)
            {
                float dist2 = who.position.SquareDistance(candidate.position);
                score += (dist2 > cutoffSquared) ? -1 : 1;
            }

            // The stored centroid changes even if the candidate is never inserted.
            // BotSpatialIndex.Update ends with UpdateCentroid, which recomputes the mean from the
            // actual members.
            this.centroid.x = newCentroid.x;
            this.centroid.y = newCentroid.y;

            return score;
        }

        public void Insert(SimCombatant combatant)
        {
            this.Cluster.Add(combatant);
        }


        /// <summary>
        /// Examines the current population for entries that no longer meet the requirements for being
        /// in this cluster and moves them into the given list.
        /// </summary>
        /// <param name="rejects"></param>
        public void GatherRejects(List<SimCombatant> rejects)
        {
            // Distance is measured against the centroid as currently stored, which may still be
            // the last mean from Offer. Removed members are appended to rejects inside the
            // predicate, so removing and collecting take a single pass.
            Cluster.RemoveAll(combatant =>
            {
                float dist2 = combatant.position.SquareDistance(this.centroid);
                if (dist2 > this.cutoffSquared)
                {
                    rejects.Add(combatant);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Plain mean of member positions; it overwrites whatever Offer left in centroid.
        /// </summary>
        public void UpdateCentroid()
        {
            centroid.x = 0f;
            centroid.y = 0f;

            foreach (SimCombatant other in this.Cluster)
            {
                centroid.x += other.position.x;
                centroid.y += other.position.y;
            }

            centroid.x /= this.Cluster.Count;
            centroid.y /= this.Cluster.Count;
        }

        /// <summary>
        /// Averages the displacement of members that have Movement, scales it by ticks and adds the
        /// centroid. Example: displacements (2,0) and (4,0) average to (3,0); with ticks 10 and
        /// centroid (100,50) the result is (130,50). With no moving members the centroid itself is
        /// returned.
        /// </summary>
        public GridVector PredictFuturePosition(float ticks)
        {
            GridVector averagedDisplacement = new GridVector();
            int sampleSize = 0;

            foreach (SimCombatant other in this.Cluster)
            {
                if (other.Movement == null)
                {
                    continue;
                }

                sampleSize++;
                GridVector delta = other.Movement.GetDisplacement();

                averagedDisplacement.x += delta.x;
                averagedDisplacement.y += delta.y;
            }

            if (sampleSize > 0)
            {
                averagedDisplacement.x /= sampleSize;
                averagedDisplacement.y /= sampleSize;
            }

            averagedDisplacement.x = (ticks * averagedDisplacement.x) + centroid.x;
            averagedDisplacement.y = (ticks * averagedDisplacement.y) + centroid.y;

            return averagedDisplacement;
        }

        /// <summary>
        /// Members still being spawned are left out of the count.
        /// </summary>
        public int CountActiveTroops()
        {
            int count = 0;
            foreach (SimCombatant other in this.Cluster)
            {
                if (other.IsStillBeingSpawned)
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        public Zeus.Simulation.ZeusSimulation.Zone GetZone()
        {
            return Zeus.Simulation.ZeusSimulation.GetZone(centroid);
        }

        /// <summary>
        /// Returns the share of the cluster's base hitpoints held by members whose AiTags match
        /// tagSet. Hitpoints come from the level data for each member's level, not from current
        /// health. Members with 300 and 100 hitpoints, where only the first matches, give 0.75.
        /// </summary>
        public float MatchTagFactor(TagSet tagSet)
        {
            float overallScore = 0;
            float totalExposure = 0;

            foreach (SimCombatant other in this.Cluster)
            {
                CombatantData otherData = other.GetCombatantData();
                CombatantLevelData otherLevelData = otherData.LevelData[other.level];

                totalExposure += otherLevelData.HitpointsData.Hitpoints;
                {
                    if (otherData.AiTags.Match(tagSet))
                    {
                        overallScore += otherLevelData.HitpointsData.Hitpoints;
                    }
                }
            }

            return overallScore / totalExposure;
        }

        /// <summary>
        /// Scores how well a unit carrying tagSet counters this cluster across four categories:
        /// flyer, area, swarm and tank. Each rule that fires adds the member's base hitpoints when
        /// we counter it and subtracts them when it counters us. The sum is divided by the hitpoint
        /// totals of members carrying each tag.
        /// </summary>
        public float MatchCounterTagFactor(TagSet tagSet)
        {
            // The totals start at 1, so the denominator is at least 4 and never zero, even for an
            // empty cluster. Example: if only the first flyer rule fires, for a single
            // 200-hitpoint member tagged only flyer, the result is 200 / (201 + 1 + 1 + 1) ≈ 0.98.
            float flyers = 0f;
            float flyersTotal = 1f;
            float areas = 0f;
            float areasTotal = 1f;
            float swarm = 0f;
            float swarmTotal = 1f;
            float tanks = 0f;
            float tanksTotal = 1f;

            bool found = false;
            foreach (SimCombatant other in this.Cluster)
            {
                CombatantData otherData = other.GetCombatantData();
                CombatantLevelData otherLevelData = otherData.LevelData[other.level];

                
                if (otherData.AiTags.Match(new TagSet("flyer")))
                {
                    flyersTotal += otherLevelData.HitpointsData.Hitpoints;
                }
                if (otherData.AiTags.Match(new TagSet("area")))
                {
                    areasTotal += otherLevelData.HitpointsData.Hitpoints;
                }
                if (otherData.AiTags.Match(new TagSet("swarm")))
                {
                    swarmTotal += otherLevelData.HitpointsData.Hitpoints;
                }
                if (otherData.AiTags.Match(new TagSet("tank")))
                {
                    tanksTotal += otherLevelData.HitpointsData.Hitpoints;
                }

                if (tagSet.Match(new TagSet("ground"), new TagSet("range"))
                    && otherData.AiTags.Match(new TagSet("flyer")))
                {
                    //we are ground or range against flyers
                    found = true;
                    flyers += otherLevelData.HitpointsData.Hitpoints;
                }
                else if (tagSet.Match(new TagSet("flyer"))
                    && otherData.AiTags.Match(new TagSet("flyer")))
                {
                    //we are flyers against flyers
                    found = true;
                    flyers -= otherLevelData.HitpointsData.Hitpoints;
                }

                if (tagSet.Match(new TagSet("swarm"))
                    && otherData.AiTags.Match(new TagSet("area")))
                {
                    //we are swarms against area
                    found = true;
                    areas += otherLevelData.HitpointsData.Hitpoints;
                }
                else if (tagSet.Match(new TagSet("tank"))
                    && otherData.AiTags.Match(new TagSet("area")))
                {
                    //we are tanks against area
                    found = true;
                    areas -= otherLevelData.HitpointsData.Hitpoints;
                }

                if (tagSet.Match(new TagSet("tank"))
                    && !tagSet.Match(new TagSet("area"))
                    && otherData.AiTags.Match(new TagSet("swarm")))
                {
                    //tank counter swarm that is not in area
                    found = true;
                    swarm += otherLevelData.HitpointsData.Hitpoints;
                }
                else if (tagSet.Match(new TagSet("area"))
                    && otherData.AiTags.Match(new TagSet("swarm")))
                {
                    //area counter swarm
                    found = true;
                    swarm -= otherLevelData.HitpointsData.Hitpoints;
                }

                if (tagSet.Match(new TagSet("tank"))
                    && !tagSet.Match(new TagSet("area"))
                    && otherData.AiTags.Match(new TagSet("tank")))
                {
                    //tank counter tank that is not in area
                    found = true;
                    tanks += otherLevelData.HitpointsData.Hitpoints;
                }
                else if (tagSet.Match(new TagSet("swarm"))
                    && otherData.AiTags.Match(new TagSet("tank")))
                {
                    //swarm counter tank
                    found = true;
                    tanks -= otherLevelData.HitpointsData.Hitpoints;
                }
            }

            float counterValue = (flyers + areas + swarm + tanks) / (flyersTotal + areasTotal + swarmTotal + tanksTotal);

            // When no rule fired at all, a fixed 0.3 is returned instead of the computed ratio.
            if (!found)
            {
                return 0.3f;
            }
            return counterValue;
        }
        /// <summary>
        /// Lists each distinct name with its count, so two members named N give "Nx2 ". TryGetValue
        /// sets count to 0 for a new name, so the first occurrence stores 1.
        /// </summary>
        public override string ToString()
        {
            Dictionary<string, int> labelMap = new Dictionary<string, int>(); 
            foreach (SimCombatant candidate in this.Cluster)
            {
                string name = candidate.GetCombatantData().Name;
                int count = 1;
                labelMap.TryGetValue(name, out count);
                labelMap[name] = count + 1;
            }

            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, int> pair in labelMap)
            {
                sb.Append(pair.Key);
                sb.Append("x");
                sb.Append(pair.Value);
                sb.Append(" ");
            }

            return sb.ToString();
        }

    }
}
