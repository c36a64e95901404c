/*
 * Keeps the whole state of a two-faction match: id-keyed dictionaries of troops, towers, castles,
 * plots, spells and missiles, one FactionData per side holding its nav maps and its tower, troop
 * and base lists, and the collision lists split into movable and immovable bodies. The Add methods
 * put an entity in its dictionary and, when it has a solid body, in the matching collision list.
 * Spatial queries scan one faction's towers, troops and bases, treating each as an ellipse with a
 * per-axis radius. Tick hands this state to the GameTimer, which drives the simulation step.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Collision;
using ZeusServer.ZeusSimulation.Rules;
using UnityEngine;

namespace Zeus.Simulation
{
    public class ZeusGameState : ICollisionObjectState
    {
        /// <summary>
        /// Grid size of the nav maps; both FactionData objects are built with these dimensions.
        /// </summary>
        public const int NAV_MAP_WIDTH = 40;
        public const int NAV_MAP_HEIGHT = 24;

        /// <summary>
        /// Counter behind IssueID; it starts at 0, so the first id issued is 1.
        /// </summary>
        private int lastTroopId;

        /// <summary>
        /// Per-side data returned by GetFaction and scanned by the range and closest-object
        /// queries.
        /// </summary>
        FactionData faction1Data;
        FactionData faction2Data;

        protected readonly GameTimer gameTimer;

        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(typeof(ZeusGameState));

        //global entity arrays
        public Dictionary<int, SimTroop> AllTroops { get; private set; }
        public Dictionary<int, SimTower> AllTowers { get; private set; }
        public Dictionary<int, ISpell> AllTargetedSpells { get; private set; }
        public Dictionary<int, SimObstacle> AllCastles { get; private set; }
        public Dictionary<int, SimPlot> AllPlots { get; private set; }
        public Dictionary<int, AMissile> AllMissiles { get; private set; }
        public Dictionary<int, SimObstacle> NavObjectives { get; private set; }
        public GameData GameSetup { get; private set; }

        //other public data

        public List<SimTower> AllDestroyedTowers { get; private set; }
        /// <summary>
        /// Spawn requests held in arrival order; this class only creates the queue.
        /// </summary>
        public Queue<SpawnTroopInfo> DeferredTroopSpawns { get; private set; }
        public List<ICollisionEntity> MovableCollisionCombatants { get; private set; }
        public List<ICollisionEntity> ImmovableCollisionCombatants { get; private set; }
        /// <summary>
        /// Holds entries that were also appended to MovableCollisionCombatants, so
        /// RemoveSingleTickCombatants can take exactly those back out.
        /// </summary>
        private List<ICollisionEntity> SingleTickCombatants {  get; set; }

        private readonly SpawnRules spawnRules = new SpawnRules();

        /// <summary>
        /// gameSetup must be non-null, because it is read straight away for the faction data and
        /// the timer.
        /// </summary>
        public ZeusGameState(GameData gameSetup)
        {
            faction1Data = new FactionData(Faction.Player1, NAV_MAP_WIDTH, NAV_MAP_HEIGHT, gameSetup.heroAbilityChargeWhilstDeployed);
            faction2Data = new FactionData(Faction.Player2, NAV_MAP_WIDTH, NAV_MAP_HEIGHT, gameSetup.heroAbilityChargeWhilstDeployed);

            //initalise entity arrays
            AllTroops = new Dictionary<int, SimTroop>();
            AllTowers = new Dictionary<int, SimTower>();
            AllTargetedSpells = new Dictionary<int, ISpell>();
            AllCastles = new Dictionary<int, SimObstacle>();
            AllPlots = new Dictionary<int, SimPlot>();
            AllMissiles = new Dictionary<int, AMissile>();
            NavObjectives = new Dictionary<int, SimObstacle>();

            AllDestroyedTowers = new List<SimTower>();
            DeferredTroopSpawns = new Queue<SpawnTroopInfo>();

            GameSetup = gameSetup;

            MovableCollisionCombatants = new List<ICollisionEntity>();
            ImmovableCollisionCombatants = new List<ICollisionEntity>();
            SingleTickCombatants = new List<ICollisionEntity>();

            gameTimer = new GameTimer(gameSetup);
        }

        /// <summary>
        /// Write-only; it only forwards the flag to the timer.
        /// </summary>
        public bool IsTimedGame { set { gameTimer.IsTimedGame = value; } }

        public int TicksElapsed
        {
            get
            {
                return gameTimer.TicksElapsed;
            }
        }

        public GameTimer GetGameTimer()
        {
            return gameTimer;
        }

        /// <summary>
        /// Flyers get the faction's flight map and others its ground map; any faction other than
        /// Player1 or Player2 yields null.
        /// </summary>
        public Navigation.NavigationMap GetNavMap(Faction faction, bool isFlyer)
        {
            FactionData factionData = GetFaction(faction);
            if (factionData == null)
                return null;

            return isFlyer ? factionData.FlightNavMap : factionData.NavMap;
        }

        /// <summary>
        /// Pre-increments, so successive calls return 1, 2, 3 and so on; the counter is never
        /// reset.
        /// </summary>
        public int IssueID()
        {
            lastTroopId++;
            return lastTroopId;
        }

        /// <summary>
        /// Only Player1 and Player2 have data; callers that skip the null check will fail on any
        /// other faction.
        /// </summary>
        public FactionData GetFaction(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return faction1Data;

                case Faction.Player2:
                    return faction2Data;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the origin's position and radius from its combatant data; an unrecognised faction
        /// returns null.
        /// </summary>
        public SimCombatant GetClosestObject(ZeusGameState state, Faction faction, SimCombatant origin, GridVector minimumDistance, Func<SimCombatant, ZeusGameState, bool> filter = null)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return GetClosestObject(faction1Data, state, origin.position, origin.GetCombatantData().Radius, minimumDistance, filter);
                case Faction.Player2:
                    return GetClosestObject(faction2Data, state, origin.position, origin.GetCombatantData().Radius, minimumDistance, filter);
                default:
                    return null;
            }
        }

        public SimCombatant GetClosestObject(ZeusGameState state, Faction faction, GridVector originPos, GridVector originRadius, GridVector minimumDistance, Func<SimCombatant, ZeusGameState, bool> filter = null)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return GetClosestObject(faction1Data, state, originPos, originRadius, minimumDistance, filter);
                case Faction.Player2:
                    return GetClosestObject(faction2Data, state, originPos, originRadius, minimumDistance, filter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Scans towers, then troops, then bases of the given faction. A candidate counts only if
        /// RadiusDistanceSquared says it lies within minimumDistance. Its gap must also be no
        /// larger than the best so far, and the filter runs last, so it is called only for close
        /// candidates. Because the test rejects only larger gaps, an equal gap found later replaces
        /// the earlier one, and bases win ties over troops and troops over towers. Returns null
        /// when nothing qualifies.
        /// </summary>
        public SimCombatant GetClosestObject(FactionData factionData, ZeusGameState state, GridVector originPos, GridVector originRadius, GridVector minimumDistance, Func<SimCombatant, ZeusGameState, bool> filter = null)
        {
            // Starting value larger than any expected gap, so the first candidate in range is
            // accepted.
            float closestFoundDistance = 100000000;
            SimCombatant closestCombatant = null;
            List<SimTower> towers = factionData.Towers;
            foreach (SimTower t in towers)
            {
                float testDistance = 0;
                bool intersects = RadiusDistanceSquared(originPos, originRadius, t.position, t.towerData.Radius, minimumDistance, out testDistance);
                if (!intersects)
                    continue;
                if (testDistance > closestFoundDistance)
                    continue;
                if (filter != null && !filter((SimCombatant)t, state))
                    continue;
                closestFoundDistance = testDistance;
                closestCombatant = t;
            }
            List<SimTroop> troops = factionData.Troops;
            foreach (SimTroop x in troops)
            {
                float testDistance = 0;
                bool intersects = RadiusDistanceSquared(originPos, originRadius, x.position, x.GetCombatantData().Radius, minimumDistance, out testDistance);
                if (!intersects)
                    continue;
                if (testDistance > closestFoundDistance)
                    continue;
                if (filter != null && !filter((SimCombatant)x, state))
                    continue;
                closestFoundDistance = testDistance;
                closestCombatant = x;
            }
            List<SimObstacle> bases = factionData.Bases;
            foreach (SimObstacle b in bases)
            {
                float testDistance = 0;
                bool intersects = RadiusDistanceSquared(originPos, originRadius, b.position, b.GetCombatantData().Radius, minimumDistance, out testDistance);
                if (!intersects)
                    continue;
                if (testDistance > closestFoundDistance)
                    continue;
                if (filter != null && !filter((SimCombatant)b, state))
                    continue;
                closestFoundDistance = testDistance;
                closestCombatant = b;
            }


            return closestCombatant;
        }

        /// <summary>
        /// An unrecognised faction returns targetList unchanged, which is null if the caller passed
        /// none.
        /// </summary>
        public List<SimCombatant> GetObjectsInRange(GridVector position, Faction faction, GridVector ellipseRange, Predicate<SimCombatant> filter = null, List<SimCombatant> targetList = null)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return GetObjectsInRange(position, faction1Data, ellipseRange, filter, targetList);
                case Faction.Player2:
                    return GetObjectsInRange(position, faction2Data, ellipseRange, filter, targetList);
                default:
                    return targetList;
            }
        }

        /// <summary>
        /// When a list is supplied, results are appended to it and nothing is cleared. Calling this
        /// for both factions with one list gathers both sides, and an entity already in the list
        /// can be added twice. The filter runs before the geometry test.
        /// </summary>
        private List<SimCombatant> GetObjectsInRange(GridVector position, FactionData factionData, GridVector ellipseRange, Predicate<SimCombatant> filter = null, List<SimCombatant> targetList = null)
        {
            if (targetList == null)
                targetList = new List<SimCombatant>();
            List<SimTower> towers = factionData.Towers;
            foreach (SimTower t in towers)
            {
                if (filter != null && !filter((SimCombatant)t))
                    continue;
                bool touchOverlap = RadiusTouchOrOverlap(position, ellipseRange, t.position, t.towerData.Radius);
                if (!touchOverlap)
                    continue;
                targetList.Add((SimCombatant)t);
            }
            List<SimTroop> troops = factionData.Troops;
            foreach (SimTroop x in troops)
            {
                if (filter != null && !filter((SimCombatant)x))
                    continue;
                bool touchOverlap = RadiusTouchOrOverlap(position, ellipseRange, x.position, x.GetCombatantData().Radius);
                if (!touchOverlap)
                    continue;
                targetList.Add((SimCombatant)x);
            }
            List<SimObstacle> bases = factionData.Bases;
            foreach (SimObstacle b in bases)
            {
                if (filter != null && !filter((SimCombatant)b))
                    continue;
                bool touchOverlap = RadiusTouchOrOverlap(position, ellipseRange, b.position, b.GetCombatantData().Radius);
                if (!touchOverlap)
                    continue;
                targetList.Add((SimCombatant)b);
            }
            return targetList;
        }

        //non mutating radius-distance computer
        public static bool RadiusDistanceSquared(GridVector pointA, GridVector radiusA, GridVector pointB, GridVector radiusB, GridVector radiusMax, out float distance)
        {
            // The unit direction from A to B fixes where both edges are measured.
            GridVector dirVec = pointB - pointA;
            dirVec = dirVec.Normalised();

            // Projects the per-axis limit onto the direction. For limit (4,4) and direction (1,0)
            // this gives (4,0).
            float maxX = radiusMax.x * dirVec.x;
            float maxY = radiusMax.y * dirVec.y;

            // Moves from each centre to its ellipse edge along the line between them. For A at
            // (0,0) and B at (5,0), both with radius (1,1), the edges are (1,0) and (4,0).
            GridVector onAEdge = pointA + RadiusOfEllipseAtNormal(dirVec, radiusA) * dirVec;
            GridVector onBEdge = pointB - RadiusOfEllipseAtNormal(dirVec, radiusB) * dirVec;

            float sqrBCDistance = (onBEdge - onAEdge).SquareMagnitude();
            // Despite the method name, the out value is the plain gap, not its square: 3 in the
            // example above.
            distance = (float)Math.Sqrt(sqrBCDistance); // this is the distance between the ellipses

            float sqrCRadiusMax = maxX * maxX + maxY * maxY;

            // Compares squares, so no second root is needed. In the example 16 > 9 gives true; a
            // gap exactly equal to the limit gives false.
            return sqrCRadiusMax > sqrBCDistance;
        }

        private static float RadiusOfEllipseAtNormal(GridVector normal, GridVector ellipseRadius)
        {
            // Polar radius of an ellipse along a unit direction, rx·ry divided by the length of
            // (ry·nx, rx·ny). For radius (2,1) and direction (1,0) it gives 2·1/1 = 2, and a
            // circle of radius r gives r in any direction.
            return ellipseRadius.x * ellipseRadius.y / (ellipseRadius.Swapped() * normal).Magnitude();
        }

        private static float SquaredRadiusOfEllipsesAtNormal(GridVector normal, GridVector ellipseA, GridVector ellipseB)
        {
            // a and b are the radius products used in RadiusOfEllipseAtNormal. p and q are the
            // squared denominators, so each single radius is a/√p or b/√q.
            float a = ellipseA.x * ellipseA.y;
            float b = ellipseB.x * ellipseB.y;

            float p = (ellipseA.Swapped() * normal).SquareMagnitude();
            float q = (ellipseB.Swapped() * normal).SquareMagnitude();
            float positiveSqrt = p * q;
            // Expands (a/√p + b/√q)² over the common denominator pq. That is the squared sum of
            // both radii along the direction, and it needs one square root instead of two.
            return (a * a * q + 2 * a * b * (float)Math.Sqrt(positiveSqrt) + b * b * p) / positiveSqrt;
        }

        public static bool RadiusTouchOrOverlap(GridVector pointA, GridVector radiusA, GridVector pointB, GridVector radiusB)
        {
            GridVector dirVec = pointB - pointA;
            dirVec = dirVec.Normalised();

            float squaredDistance = pointA.SquareDistance(pointB);
            float squaredAB = SquaredRadiusOfEllipsesAtNormal(dirVec, radiusA, radiusB);

            // Overlap holds when the centre distance is shorter than the two radii added along the
            // line. The comparison is strict, so centres exactly that far apart return false. With
            // both radii (1,1) the sum is 2, so centres 1.9 apart overlap and centres 2 apart do
            // not.
            return squaredAB > squaredDistance;
        }

        /// <summary>
        /// Looks in towers, then troops, then castles, so an id present in more than one dictionary
        /// resolves to the first match. Plots, spells and missiles are not searched.
        /// </summary>
        public SimCombatant getCombatantByID(int id)
        {
            SimTower tmpTower = null;
            SimTroop tmpTroop = null;
            SimObstacle tmpObstacle = null;

            if (AllTowers.TryGetValue(id, out tmpTower))
            {
                return tmpTower;
            }
            else if (AllTroops.TryGetValue(id, out tmpTroop))
            {
                return tmpTroop;
            }
            else if (AllCastles.TryGetValue(id, out tmpObstacle))
            {
                return tmpObstacle;
            }
            return null;
        }

        /// <summary>
        /// Removals are gathered and applied after the loop, because removing from a Dictionary
        /// while enumerating it makes the enumerator throw. A missile's Tick returning true marks
        /// it for removal.
        /// </summary>
        public void TickAllMissiles(ICombatEventListener combatEventListener)
        {
            List<int> removeMissiles = new List<int>();

            foreach (KeyValuePair<int, AMissile> entry in AllMissiles)
            {
                bool doRemove = entry.Value.Tick(this, combatEventListener);
                if (doRemove)
                    removeMissiles.Add(entry.Key);
            }

            for (int i = 0; i < removeMissiles.Count; i++)
            {
                AllMissiles.Remove(removeMissiles[i]);
            }
        }

        public void AddFactionCurrency(Faction faction, int amount)
        {
            // A faction without data makes GetFaction return null, so only Player1 or Player2 may
            // be passed here.
            FactionData factionData = GetFaction(faction);
            factionData.CardCurrency += amount;
            // Clamps only the upper end. With a maximum of 10, a balance of 8 plus 5 becomes 10,
            // while a negative amount is applied without a floor.
            if (factionData.CardCurrency > GameSetup.MaxCardCurrency)
            {
                factionData.CardCurrency = GameSetup.MaxCardCurrency;
            }
        }

        /// <summary>
        /// Same lookup order and result as getCombatantByID, using ContainsKey and the indexer
        /// instead of TryGetValue.
        /// </summary>
        public SimCombatant GetCombatant(int id)
        {
            if (AllTowers.ContainsKey(id))
                return AllTowers[id];
            if (AllTroops.ContainsKey(id))
                return AllTroops[id];
            if (AllCastles.ContainsKey(id))
                return AllCastles[id];
            return null;
        }

        public SimObstacle GetFactionCastle(Faction ownerFaction)
        {
            // Returns the first castle of that faction in dictionary enumeration order, or null if
            // it has none.
            foreach (SimObstacle castle in AllCastles.Values)
            {
                if (castle.faction == ownerFaction)
                    return castle;
            }
            return null;
        }

        /// <summary>
        /// Groups the parameters of one troop spawn so it can wait in DeferredTroopSpawns.
        /// </summary>
        public struct SpawnTroopInfo
        {
            public Faction Faction;
            public int Id;
            public GridVector Position;
            public int Count;
            public int Level;
            public int SourceId;
            public int ElixerCost;
        };

        private void AddSolidBodyCombatant(ICollisionEntity combatant)
        {
            // Entities whose SolidBodyId is 0 go into neither collision list, but they stay in
            // their id dictionary.
            if (combatant.Collision.SolidBodyId == 0)
                return;

            if (combatant.Collision.IsImmovable)
                ImmovableCollisionCombatants.Add(combatant);
            else
                MovableCollisionCombatants.Add(combatant);
        }

        public void RemoveSolidBodyCombatant(SimCombatant combatant)
        {
            // Picks the list from IsImmovable without checking SolidBodyId. List.Remove returns
            // false when the entity is absent, so removing one that was never added does nothing.
            if (combatant.Collision.IsImmovable)
                ImmovableCollisionCombatants.Remove((ICollisionEntity)combatant);
            else
                MovableCollisionCombatants.Remove((ICollisionEntity)combatant);
        }

        public void AddTroop(SimTroop troop)
        {
            // The indexer replaces an existing entry with the same id. The collision step below
            // still appends again, so adding the same troop twice leaves it in a collision list
            // twice. The same holds for AddTower and AddCastle.
            AllTroops[troop.id] = troop;

            AddSolidBodyCombatant(troop);
        }

        public void AddTower(SimTower tower)
        {
            AllTowers[tower.id] = tower;

            AddSolidBodyCombatant(tower);
        }

        public void AddCastle(SimObstacle obstacle)
        {
            AllCastles[obstacle.id] = obstacle;

            AddSolidBodyCombatant(obstacle);
        }

        public void NotifyGameStarted(){
			// Only forwards to the timer, which tracks when play began.
			gameTimer.NotifyGameStarted();
		}

        public bool Tick(ICombatEventListener listener)
        {
            // Passes this state to the timer, and the timer's return value is handed straight back
            // to the caller.
            return gameTimer.Tick(this, listener);
        }

        public SpawnRules GetSpawnRules()
        {
            return spawnRules;
        }

        public void AddSingleTickCombatant(ICollisionEntity singleTicker)
        {
            SingleTickCombatants.Add(singleTicker);
            // Goes into the movable list too, so it takes part in collision like any movable body
            // until it is removed.
            MovableCollisionCombatants.Add(singleTicker);
        }

        public void RemoveSingleTickCombatants()
        {
            // Walks backward so RemoveAt never shifts entries that have not been visited yet. Each
            // entity is also removed once from the movable list, which removes only its first
            // occurrence there.
            for(int i = SingleTickCombatants.Count - 1; i>=0; --i)
            {
                ICollisionEntity combatant = SingleTickCombatants[i];
                SingleTickCombatants.RemoveAt(i);
                MovableCollisionCombatants.Remove(combatant);
            }
        }
    }
}
