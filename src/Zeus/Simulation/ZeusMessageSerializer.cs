/*
 * Turns simulation objects and plain values into FlatBuffers messages, with one static method per
 * message type, each returning the finished buffer as a byte array. Each method either calls a
 * table's Create helper or spells the steps out: create any strings or vectors first, open the
 * table with Start, add the fields, and close it with End. Every method then finishes through the
 * table's Finish...Buffer call and returns SizedByteArray. Each call uses its own local builder,
 * so the methods share no state. Values are read from the passed objects at call time, so a
 * message captures health, position and ids as they stand when it is built.
 */
using System.Collections.Generic;
using FlatBuffers;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public static class ZeusMessageSerializer
    {

        public static byte[] GetSpawnPlotMessage(SimPlot plot)
        {
            // A capacity of 1 is only the starting size; the builder grows its buffer as data is
            // added.
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            PlotSpawned.StartPlotSpawned(builder);

            // The position is converted between Start and End and passed straight to AddPosition,
            // as FlatBuffers requires for a struct stored inline. Creating a string or vector at
            // this point would be rejected as nested serialization.
            PlotSpawned.AddPosition(builder, MessageConversion.Convert(builder, plot.position));
            PlotSpawned.AddPlotId(builder, plot.id);
            PlotSpawned.AddObstacleDataId(builder, plot.ObstacleDefinition.Id);

            var spawnPlotMessage = PlotSpawned.EndPlotSpawned(builder);
            PlotSpawned.FinishPlotSpawnedBuffer(builder, spawnPlotMessage);

            // SizedByteArray copies only the bytes from the buffer's current position to its end,
            // so the array holds exactly the finished message and not the builder's whole backing
            // store.
            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnTowerMessage(SimTower tower)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            // The skin string is created before StartTowerSpawned because no other object may be
            // created while a table is open. Its offset is added later as the Skin field.
            var skinName = builder.CreateString(tower.Skin);

            TowerSpawned.StartTowerSpawned(builder);

            TowerSpawned.AddFaction(builder, tower.faction);
            TowerSpawned.AddPosition(builder, MessageConversion.Convert(builder, tower.position));
            TowerSpawned.AddId(builder, tower.id);
            TowerSpawned.AddPlotId(builder, tower.IdOfPlot);
            TowerSpawned.AddDataId(builder, tower.towerData.Id);
            TowerSpawned.AddLevel(builder, tower.level);
            TowerSpawned.AddSkin(builder, skinName);
            // Health is the tower's current value at the moment of serialization.
            TowerSpawned.AddHealth(builder, tower.Hitpoints.GetCurrentHealth());

            var spawnMessage = TowerSpawned.EndTowerSpawned(builder);
            TowerSpawned.FinishTowerSpawnedBuffer(builder, spawnMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnBaseItemMessage(SimObstacle baseItem)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);


            BaseItemSpawned.StartBaseItemSpawned(builder);

            BaseItemSpawned.AddId(builder, baseItem.id);
            BaseItemSpawned.AddPosition(builder, MessageConversion.Convert(builder, baseItem.position));
            BaseItemSpawned.AddLevel(builder, baseItem.level);
            BaseItemSpawned.AddDataId(builder, baseItem.ObstacleDefinition.Id);
            // A base item without Hitpoints is sent with health 0 rather than failing on the null.
            BaseItemSpawned.AddHealth(builder, baseItem.Hitpoints == null ? 0 : baseItem.Hitpoints.GetCurrentHealth());

            var spawnMessage = BaseItemSpawned.EndBaseItemSpawned(builder);
            BaseItemSpawned.FinishBaseItemSpawnedBuffer(builder, spawnMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnTroopMessage(SimTroop troop, int sourceId)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);


            TroopSpawned.StartTroopSpawned(builder);

            TroopSpawned.AddDataId(builder, troop.unitData.Id);
            TroopSpawned.AddFaction(builder, troop.faction);
            TroopSpawned.AddId(builder, troop.id);
            TroopSpawned.AddPosition(builder, MessageConversion.Convert(builder, troop.position));
            TroopSpawned.AddLevel(builder, troop.level);
            TroopSpawned.AddHealth(builder, troop.Hitpoints == null ? 0 : troop.Hitpoints.GetCurrentHealth());
            // sourceId comes unchanged from the caller; the troop object itself does not supply
            // it.
            TroopSpawned.AddSourceId(builder, sourceId);

            var spawnMessage = TroopSpawned.EndTroopSpawned(builder);
            TroopSpawned.FinishTroopSpawnedBuffer(builder, spawnMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetMissileLaunchedMessage_v2(AMissile missile, SimCombatant combatant)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            // A null or empty prefab name skips CreateString and passes a default StringOffset, so
            // no string bytes are written. When a name is present, its string is created before
            // the table is opened.
            var viewPrefab = string.IsNullOrEmpty(missile.Data.ViewPrefab) ? new StringOffset() : builder.CreateString(missile.Data.ViewPrefab);
            MissileLaunched_v2.StartMissileLaunched_v2(builder);

            MissileLaunched_v2.AddViewPrefab(builder, viewPrefab);
            MissileLaunched_v2.AddCombatantId(builder, combatant.id);
            MissileLaunched_v2.AddFaction(builder, missile.Faction);
            // ImpactMillis, TargetId and LaunchMillis are calls on the missile, evaluated while
            // the message is built.
            MissileLaunched_v2.AddImpactMillis(builder, missile.ImpactMillis());
            MissileLaunched_v2.AddTargetId(builder, missile.TargetId());
            MissileLaunched_v2.AddLaunchMillis(builder, missile.LaunchMillis());

            MissileLaunched_v2.AddTargetPosition(builder, MessageConversion.Convert(builder, missile.TargetPosition));

            var launchMessage = MissileLaunched_v2.EndMissileLaunched_v2(builder);
            MissileLaunched_v2.FinishMissileLaunched_v2Buffer(builder, launchMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetTargetedSpellCastMessage(ISpellProjectile spell)
        {
            // Remaining ticks are turned into milliseconds by multiplying by the per-tick
            // duration. For example, 12 ticks left at 50 ms per tick gives 600, which is stored as
            // TimeToImpact.
            int millisLeft = spell.TicksLeft * Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis;

            var builder = new FlatBuffers.FlatBufferBuilder(1);


            TargetedSpellCast_v2.StartTargetedSpellCast_v2(builder);

            TargetedSpellCast_v2.AddId(builder, spell.ID);
            TargetedSpellCast_v2.AddFaction(builder, spell.Faction);
            TargetedSpellCast_v2.AddOriginPosition(builder, MessageConversion.Convert(builder, spell.OriginPosition));
            TargetedSpellCast_v2.AddTargetPosition(builder, MessageConversion.Convert(builder, spell.TargetPosition));
            // The effect area goes through the same MessageConversion.Convert call as the
            // positions before it is stored as EffectRadius.
            TargetedSpellCast_v2.AddEffectRadius(builder, MessageConversion.Convert(builder, spell.EffectArea));
            TargetedSpellCast_v2.AddChargeDuration(builder, spell.ChargeDuration);
            TargetedSpellCast_v2.AddProjectileType(builder, spell.ProjectileType);
            TargetedSpellCast_v2.AddTimeToImpact(builder, millisLeft);
            TargetedSpellCast_v2.AddSpellId(builder, spell.SpellId);
            TargetedSpellCast_v2.AddCost(builder, spell.Cost);

            var launchMessage = TargetedSpellCast.EndTargetedSpellCast(builder);
            TargetedSpellCast.FinishTargetedSpellCastBuffer(builder, launchMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateHeroPowerChargeMessage(int spellChargeAccumlated, int maxSpellCharge, Faction faction)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            // The Create helper starts, fills and ends the table in one call, so no fields are
            // added by hand here.
            var message = HeroPowerChargeUpdate.CreateHeroPowerChargeUpdate(builder, spellChargeAccumlated, maxSpellCharge, faction);
            HeroPowerChargeUpdate.FinishHeroPowerChargeUpdateBuffer(builder, message);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateHeroPowerChargeMessage_v2(int spellChargeAccumlated, int maxSpellCharge,Faction faction, HeroPowerState state)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);
            // Unlike the first charge message, this one also carries the power state, passed as
            // its int value.
            var message = HeroPowerChargeUpdate_v2.CreateHeroPowerChargeUpdate_v2(builder, spellChargeAccumlated, maxSpellCharge, faction, (int)state);
            HeroPowerChargeUpdate_v2.FinishHeroPowerChargeUpdate_v2Buffer(builder, message);
            return builder.SizedByteArray();
        }


        /// <summary>
        /// Only the faction, card data id and level are sent; the message carries no combatant id.
        /// </summary>
        public static byte[] GetSpawnHeroPowerMessage(Faction combatantFaction, int targetedSpellCardDataId, int level)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            HeroPowerSpawned.StartHeroPowerSpawned(builder);

            HeroPowerSpawned.AddFaction(builder, combatantFaction);
            HeroPowerSpawned.AddTargetedSpellCardDataId(builder, targetedSpellCardDataId);
            HeroPowerSpawned.AddLevel(builder, level);

            var spawnMessage = HeroPowerSpawned.EndHeroPowerSpawned(builder);
            HeroPowerSpawned.FinishHeroPowerSpawnedBuffer(builder, spawnMessage);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdatePlayerScoresMessage(int player1Score, int player2Score)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);
            // Scores pass through unchanged. A score of 0 is omitted from the buffer but still
            // reads back as 0 on the receiving side.
            var message = UpdatePlayerScores.CreateUpdatePlayerScores(builder, player1Score, player2Score);
            UpdatePlayerScores.FinishUpdatePlayerScoresBuffer(builder, message);
            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateDestroyedTowerMessage(List<SimTower> destroyedTowers)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            // The skin names have to be created before the start of the individual tower objects
            var skinNames = new StringOffset[destroyedTowers.Count];
            for (int i = 0; i < destroyedTowers.Count; i++)
            {
                skinNames[i] = builder.CreateString(destroyedTowers[i].Skin);
            }

            // Holds one table offset per tower. Each tower table is started and ended in turn,
            // never nested inside another, and the offsets are gathered into a vector afterwards.
            var towers = new Offset<TowerDestroyed>[destroyedTowers.Count];

            for (int i = 0; i < destroyedTowers.Count; i++) {
                var tower = destroyedTowers[i];

                TowerDestroyed.StartTowerDestroyed(builder);

                TowerDestroyed.AddFaction(builder, tower.faction);
                TowerDestroyed.AddPosition(builder, MessageConversion.Convert(builder, tower.position));
                TowerDestroyed.AddId(builder, tower.id);
                TowerDestroyed.AddPlotId(builder, tower.IdOfPlot);
                TowerDestroyed.AddDataId(builder, tower.towerData.Id);
                TowerDestroyed.AddLevel(builder, tower.level);
                // skinNames[i] belongs to towers[i] because both loops walk destroyedTowers in the
                // same order.
                TowerDestroyed.AddSkin(builder, skinNames[i]);
                TowerDestroyed.AddHealth(builder, tower.Hitpoints.GetCurrentHealth());

                towers[i] = TowerDestroyed.EndTowerDestroyed(builder);
            }

            // The vector has to be built after every tower table has ended and before the outer
            // table is created. With an empty list, both loops run zero times and the message
            // carries an empty vector.
            var towersOffset = UpdateDestroyedTowers.CreateTowersVector(builder, towers);

            var message = UpdateDestroyedTowers.CreateUpdateDestroyedTowers(builder, towersOffset);
            UpdateDestroyedTowers.FinishUpdateDestroyedTowersBuffer(builder, message);

            return builder.SizedByteArray();
        }

        /// <summary>
        /// The elapsed tick count is sent as given, with no conversion to milliseconds.
        /// </summary>
        public static byte[] GetUpdateTicksPassedMessage(int ticksElapsed)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);
            var message = UpdateTicksPassed.CreateUpdateTicksPassed(builder, ticksElapsed);
            UpdateTicksPassed.FinishUpdateTicksPassedBuffer(builder, message);
            return builder.SizedByteArray();
        }

        /// <summary>
        /// Sends only the tower id. The castle message below has the same shape and differs only in
        /// table type and field name.
        /// </summary>
        public static byte[] GetActivateTowerMessage(int towerId)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            ActivateTower.StartActivateTower(builder);

            ActivateTower.AddTowerId(builder, towerId);

            var activate = ActivateTower.EndActivateTower(builder);
            ActivateTower.FinishActivateTowerBuffer(builder, activate);

            return builder.SizedByteArray();
        }

        public static byte[] GetActivateCastleMessage(int castleId)
        {
            var builder = new FlatBuffers.FlatBufferBuilder(1);

            ActivateCastle.StartActivateCastle(builder);

            ActivateCastle.AddCastleId(builder, castleId);

            var activate = ActivateCastle.EndActivateCastle(builder);
            ActivateCastle.FinishActivateCastleBuffer(builder, activate);

            return builder.SizedByteArray();
        }
    }
}
