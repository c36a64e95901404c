
/*
 * Taunt kinds: negative values are error results, and values from zero up are actual taunts.
 */
namespace ZeusServer.ZeusSimulation.Rules.Taunts
{
    public enum TauntType
    {
        ErrorInternal = -3,
        ErrorLimit = -2,
        ErrorThrottled = -1,
        Angry = 0,
        BringIt,
        Cry,
        Laugh,
    }

}
