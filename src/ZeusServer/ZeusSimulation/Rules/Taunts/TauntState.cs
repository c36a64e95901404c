/*
 * Enforces per-faction taunt limits during a match. The constructor reads the cooldown and the
 * maximum count from game data, makes one slot per Faction value, and sets each last-taunt time to
 * construction time, so even the first taunt waits a full cooldown. TryTaunt checks the cooldown,
 * the remaining count and the id in that order, and returns the first failing error. Only a
 * successful taunt uses up a count, restarts the cooldown and is reported to the match properties.
 */
using System;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;

namespace ZeusServer.ZeusSimulation.Rules.Taunts
{
    public class TauntState
    {
        private readonly int tauntCooldown;
        private readonly int[] tauntsLeft;
        private readonly DateTime[] lastTaunt;
        private ZeusMatchProperties matchProps;

        public TauntState(IDesignDataLite designData, int gameDataID, ZeusMatchProperties matchProps)
        {
            Zeus.Simulation.GameData gameData = designData.GetDatabaseEntry<Zeus.Simulation.GameData>(gameDataID);
            tauntCooldown = gameData.TauntCooldown;
            this.matchProps = matchProps;

            // Faction values are cast to sbyte to index these arrays, so they have to fall within
            // 0 to count - 1.
            int numFactions = Enum.GetValues(typeof(Zeus.Messaging.Faction)).Length;

            this.tauntsLeft = new int[numFactions];
            this.lastTaunt = new DateTime[numFactions];
            for (int index = 0; index < numFactions; index++)
            {
                this.tauntsLeft[index] = gameData.MaxTaunts;
                this.lastTaunt[index] = DateTime.UtcNow;
            }
        }

        public TauntType TryTaunt(int id, Zeus.Messaging.Faction faction)
        {
            // tauntCooldown is compared in milliseconds against UTC time.
            if (DateTime.UtcNow.Subtract(this.lastTaunt[(sbyte)faction]).TotalMilliseconds < this.tauntCooldown)
            {
                return TauntType.ErrorThrottled;
            }

            if (this.tauntsLeft[(sbyte)faction] <= 0)
            {
                return TauntType.ErrorLimit;
            }

            if (id < 0 || !Enum.IsDefined(typeof(TauntType), id))
            {
                return TauntType.ErrorInternal;
            }

            // State changes only after all three checks have passed.
            this.tauntsLeft[(sbyte)faction]--;
            this.lastTaunt[(sbyte)faction] = DateTime.UtcNow;
            this.matchProps.UsedTaunt(faction);

            return (TauntType)id;
        }
    }
}
