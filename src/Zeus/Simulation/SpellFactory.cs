/*
 * Builds simulator spell objects from baked per-level spell data. It picks the concrete spell
 * class by comparing the data's Type against each known spell type. Each spell gets a fresh object
 * id from the game state and the caster's faction. Some spells also get a start point: either a
 * point on the faction's base line at a fixed height, or the faction castle's position. Three
 * entry points handle spells aimed at a grid position, spells cast from one combatant at another,
 * and spells that follow a combatant. Each logs a warning and returns null for types it does not
 * handle, so callers must check the result for null.
 */
using Zeus.Messaging;
using System;

namespace Zeus.Simulation
{

    /// <summary>
    /// Creates spells for the simulator
    /// </summary>
    public static class SpellFactory
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SpellFactory));

        /// <summary>
        /// Fixed height paired with the faction's BaseLineX to form the origin of base-line spells;
        /// for example, BaseLineX 40 gives an origin of (40, 250).
        /// </summary>
        private static readonly float spellOriginY = 250; 
        
        /// <summary>
        /// The hero's launch point is the faction castle's position, used as the origin of payload,
        /// fire arrow and boomerang spells.
        /// </summary>
        private static GridVector GetHeroPosition(Zeus.Messaging.Faction faction, ZeusGameState state)
        {
            return state.GetFactionCastle(faction).position;
        }

        /// <summary>
        /// Dispatch uses exact Type equality, so a subclass of a listed spell type falls through to
        /// the warning branch. Projectile, freeze and chain lightning spells start from the base
        /// line, while heal, poison, buff and dragon flame spells use only the target position.
        /// </summary>
        public static ISpell CreateSpell(SpellData.SpellLevelData levelData, Faction faction, GridVector targetPosition, ZeusGameState state, int spellId, int cost)
        {
            if (levelData.Type == typeof(TargetedProjectileSpell))
            {
                // The origin's X comes from the faction's own base line, so the same target gives
                // a different travel path for each faction.
                GridVector baseLine = new GridVector(state.GetFaction(faction).BaseLineX, spellOriginY);
                // The projectile gets both the comet data and the SimpleBlast data from the same
                // level entry.
                return new TargetedProjectileSpell(state.IssueID(), levelData.CometSpellData, faction, baseLine, targetPosition, levelData.SimpleBlast, spellId, cost);
            }
            else if (levelData.Type == typeof(HealSpell))
            {
                return new HealSpell(state.IssueID(), levelData.HealSpellData, faction, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(FreezeSpell))
            {
                GridVector baseLine = new GridVector(state.GetFaction(faction).BaseLineX, spellOriginY);
                return new FreezeSpell(state.IssueID(), levelData.FreezeSpellData, faction, baseLine, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(SummonSpell))
            {
                // Unlike the other branches, the summon spell is built without spellId or cost.
                return new SummonSpell(state.IssueID(), levelData.SummonSpellData, faction, targetPosition);
            }
            else if (levelData.Type == typeof(PayloadSpell))
            {
                GridVector heroPosition = GetHeroPosition(faction, state);
                return new PayloadSpell(state.IssueID(), levelData.PayloadSpellData, faction, heroPosition, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(FireArrowSpell))
            {
                GridVector heroPosition = GetHeroPosition(faction, state);
                return new FireArrowSpell(state.IssueID(), levelData.FireArrowsSpellData, faction, heroPosition, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(PoisonAreaSpell))
            {
                return new PoisonAreaSpell(state.IssueID(), levelData.PoisonAreaSpellData, faction, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(BuffSpell))
            {
                return new BuffSpell(state.IssueID(), levelData.BuffSpellData, faction, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(BoomerangSpell))
            {
                GridVector heroPosition = GetHeroPosition(faction, state);
                return new BoomerangSpell(state.IssueID(), levelData.BoomerangSpellData, faction, heroPosition, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(DragonFlameSpell))
            {
                return new DragonFlameSpell(state.IssueID(), levelData.DragonSpellData, faction, targetPosition, spellId, cost);
            }
            else if (levelData.Type == typeof(ChainLightningSpell))
            {
                GridVector baseLine = new GridVector(state.GetFaction(faction).BaseLineX, spellOriginY);
                return new ChainLightningSpell(state.IssueID(), levelData.ChainLightningData, faction, baseLine, targetPosition, spellId, cost);
            }
            else
            {
                // Unknown types produce null rather than an exception.
                logger.WarnFormat("Spell {0} has unknown spell type: {1}", spellId, levelData.Type);
                return null;
            }
        }
        /// <summary>
        /// Only chain lightning supports casting from one unit to another. It gets the source and
        /// target combatants themselves rather than grid positions.
        /// </summary>
        public static ISpell CreateCombatantSpell(SpellData.SpellLevelData levelData, Faction faction, SimCombatant srcUnit, SimCombatant targetUnit, ZeusGameState state, int spellId, int cost)
        {
            if (levelData.Type == typeof(ChainLightningSpell))
            {
                return new ChainLightningSpell(state.IssueID(), levelData.ChainLightningData, faction, srcUnit, targetUnit, spellId, cost);
            }
            else
            {
                logger.WarnFormat("Spell {0} has unknown spell type: {1}", spellId, levelData.Type);
                return null;
            }
        }

        /// <summary>
        /// Create a spell that follows the target combatant
        /// </summary>
        /// <param name="spellData">Baked spell data</param>
        /// <param name="faction">Faction that owns this simulation object</param>
        /// <param name="combatantId">Combatant to follow</param>
        /// <param name="state">Game State</param>
        /// <param name="spellId">Custom content ID for this spell</param>
        /// <returns></returns>
        public static ISpell CreateFollowingSpell(SpellData.SpellLevelData spellData, Zeus.Messaging.Faction faction, int combatantId, ZeusGameState state, int spellId) {
            // Logged at info level on every call, including calls that end up returning null.
            logger.InfoFormat("CreateFollowingSpell({0}, {1}, {2}, {3}, {4})", spellData, faction, combatantId, state, spellId);
            if (spellData.Type == typeof(BuffSpell)) {
                // This buff overload receives the state and the combatant id to follow, but no
                // cost.
                return new BuffSpell(state.IssueID(), spellData.BuffSpellData, faction, state, combatantId, spellId);
            } else if (spellData.Type == typeof(GolemPushSpell)) {
                // The push spell is given the enemy of the passed faction rather than the faction
                // itself, along with the level's SimpleBlast data.
                return new GolemPushSpell(state.IssueID(), spellData.GolemPushSpellData, spellData.SimpleBlast, faction.Enemy(), state, combatantId, spellId);
            } else {
                logger.WarnFormat("Spell type {0} does not supported combatant following", spellData.Type);
                return null;
            }
        }
    }

} // NS Zeus.Simulation
