/*
 * Defines the byte codes that name simulation events, and turns a numeric code back into the name
 * of its constant by reflection. The constants are plain values and follow no rule beyond their
 * numbers. Some numbers in the range have no constant, for example 4, 30 and 34. GetName scans the
 * class's public static const fields on every call and returns the first name whose value equals
 * the code, or "Unknown" when none does.
 */
using System.Reflection;
using UnityEngine;

namespace Zeus.Simulation
{
public class EventCode
{
    public const byte AssignPlayer = 1;
    public const byte SpawnTroop = 2;
    public const byte PreloadData = 3;
    public const byte SpawnTower = 5;
    public const byte CastTargetedSpell = 6;
    public const byte ReturnCardToDeck = 7;
    public const byte CombatantsMoved = 8;
    public const byte HealthChanged = 9;
    public const byte TroopDeath = 10;
    public const byte UpdatePlayerHealth = 11;
    public const byte PauseGameplay = 12;
    public const byte ResumeGameplay = 13;
    public const byte UpdateTicksPassed = 14;
    public const byte TargetedSpellApplied = 15;
    public const byte TroopAttackStarted = 16;
    public const byte CardCurrencyChanged = 17;
    public const byte TutorialSetupGame3DeckOrder = 18;
    public const byte DrawCard = 19;
    public const byte TutorialSetupGame4DeckOrder = 19;
    public const byte TowerDeath = 21;
    public const byte SpellProjectilesMoved = 22;
    public const byte TutorialSetupGame5DeckOrder = 23;
    public const byte ShowGroundFollowEffect = 24;
    public const byte SyncAndStart = 25;
    public const byte SpawnPlot = 26;
    public const byte SpawnBaseItem = 27;
    public const byte TutorialKillOwnTroops = 28;
    public const byte ObstacleDestroyed = 29;
    public const byte TutorialSpawnGoblins = 20;
    public const byte SpawnHeroPower = 31;
    public const byte TroopAttackEnded = 32;
    public const byte FreezeSpellMessage = 33;
    public const byte BeginChargeBeam = 35;
    public const byte EndChargeBeam = 36;
    public const byte MissilePrelaunch = 37;
    public const byte UpdateTargetCombatant = 38;
    public const byte HealSpellMessage = 39;
    public const byte UpdatePlayerDeck = 40;
    public const byte UpdateCombatantAttack = 41;
    public const byte TutorialSpawnGoblins2 = 42;
    public const byte RequestHeroPower = 43;
    public const byte LeaveZeusGame = 44;
    public const byte PlayCard = 45;
    public const byte PreLoadComplete = 46;
    public const byte BoostTower = 47;
    public const byte FreezeSpellCast = 48;
    public const byte ShowCountdownClock = 49;
    public const byte BeginDrainBeam = 50;
    public const byte EndDrainBeam = 51;
    public const byte BonusUpdate = 52;
    public const byte UpdatePlayerScores = 53;
    public const byte UpdateDestroyedTowers = 54;
    public const byte ConnectionQualityRequest = 55;
    public const byte ConnectionQualityResponse = 56;
    public const byte TowerSpawnedTroops = 57;
    public const byte RejoiningGame = 58;
    public const byte ShowHeroAnimation = 59;
    public const byte SummonSpellCast = 60;
    public const byte OvertimeStarted = 61;
    public const byte TutorialFullyChargeHeroPower = 62;
    public const byte TutorialStartTimer = 63;
    public const byte InvalidHeroPowerRequest = 64;
    public const byte TutorialBotUsesHeroPower = 65;
    public const byte HeroAbilityUsed = 66;
    public const byte TutorialShowTauntGoblins = 67;
    public const byte TauntRequest = 68;
    public const byte TauntResponse = 69;
    public const byte ActivateTower = 70;
    public const byte ActivateCastle = 71;
    public const byte Blast = 72;
    public const byte TowerUpgradeRequest = 73;
    public const byte TowerUpgrade = 74;
    public const byte UpdateHeroPowerCharge_v2 = 75;
    public const byte MissileLaunched_v2 = 76;
    public const byte ClientAnalyticsData = 77;
    public const byte ShowGroundEffect_v2 = 78;
    public const byte TargetedSpellCast_v2 = 79;
    public const byte GameFinished = 80;
    public const byte GameOver_v2 = 81;
    public const byte TutorialElixirMultipler = 82;
    public const byte TutorialKillRemainingTaunters = 83;
    public const byte TutorialShowTauntGoblins2 = 84;
    public const byte PounceStarted = 85;
    public const byte UpdatePounceTarget = 86;
    public const byte BeginLightningBeam = 87;
    public const byte EndLightningBeam = 88;
    public const byte GamePaused = 89;
    public const byte GameResumed = 90;
    /// <summary>
    /// Takes an int, so a code widened from any integer type can be passed. A value below 0 or
    /// above 255 can never equal a byte constant and falls through to "Unknown". Each call repeats
    /// the reflection scan, so its cost grows with the number of constants.
    /// </summary>
    public static string GetName(int code)
    {
        // FlattenHierarchy would also pull in public static fields of base types. EventCode
        // derives only from object, so the array holds just this class's own fields.
        FieldInfo[] fields = typeof(EventCode).GetFields(
            BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        
        foreach (FieldInfo field in fields) 
        {
            // Const fields are literal and not init-only. A static readonly field is init-only and
            // has no raw constant value, and GetRawConstantValue would throw on it, so it is
            // skipped.
            if (!field.IsLiteral || field.IsInitOnly) 
            {
                continue;
            }
            // The raw value comes back boxed as a byte because every constant here is declared
            // byte. A const of another integer type added to this class would make this unboxing
            // cast throw.
            byte value = (byte)field.GetRawConstantValue ();
            if (value == code) 
            {
                // When two constants share a value, the name returned is whichever field comes
                // first in the reflection array.
                return field.Name;
            }
        }
        return "Unknown";
    }
}

}
