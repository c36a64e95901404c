/*
 * Maps a taunt type and a hero id to client asset data: a resource path, an animator string for
 * the two error types, and an index into a sprite sheet. Each hero id and each of the four
 * displayable taunt types resolves independently, with a fallback for unknown hero ids.
 */
using System.Text;

namespace ZeusServer.ZeusSimulation.Rules.Taunts
{
    public static class TauntTypeExtensions
    {
        /// <summary>
        /// ErrorInternal and every other value count as not errors here.
        /// </summary>
        public static bool IsError(this TauntType tauntType)
        {
            switch (tauntType)
            {
                case TauntType.ErrorLimit:
                case TauntType.ErrorThrottled:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds "Taunts/&lt;hero&gt;_Taunt_&lt;type&gt;". For example, hero 1 with Laugh gives
        /// "Taunts/CryptLord_Taunt_Laugh".
        /// </summary>
        public static string GetPath(this TauntType tauntType, int heroID)
        {
            StringBuilder path = new StringBuilder("Taunts/");

            switch (heroID)
            {
                case 0:
                    path.Append("Mason");
                    break;
                case 1:
                    path.Append("CryptLord");
                    break;
                case 2:
                    path.Append("Ember");
                    break;
                case 3:
                    path.Append("Kusk");
                    break;
                // An unknown hero id falls back to the same name as hero 3.
                default:
                    path.Append("Kusk");
                    break;
            }

            path.Append("_Taunt_");

            switch (tauntType)
            {
                case TauntType.Angry:
                    path.Append("Angry");
                    break;
                case TauntType.BringIt:
                    path.Append("BringIt");
                    break;
                case TauntType.Cry:
                    path.Append("Cry");
                    break;
                case TauntType.Laugh:
                    path.Append("Laugh");
                    break;
                // A type other than the four displayable ones throws away the prefix built so far
                // and returns an empty path.
                default:
                    return string.Empty;
            }

            return path.ToString();
        }

        /// <summary>
        /// Returns null for every type except the two listed errors.
        /// </summary>
        public static string GetErrorAnimatorString(this TauntType tauntType)
        {
            switch (tauntType)
            {
                case TauntType.ErrorThrottled:
                    return "trottled";
                case TauntType.ErrorLimit:
                    return "limit";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sprite index is the hero offset plus the taunt offset. Each hero has a block of four
        /// sprites, one per taunt. For example, hero 2 with Cry gives 4 + 2 = 6.
        /// </summary>
        public static int GetUnitySpriteImageIndex(this TauntType tauntType, int heroID)
        {
            int heroOffset = 0;
            switch (heroID)
            {
                case 0:
                    heroOffset = 12;
                    break;
                case 1:
                    heroOffset = 0;
                    break;
                case 2:
                    heroOffset = 4;
                    break;
                case 3:
                    heroOffset = 8;
                    break;
            }

            // An unknown hero id keeps offset 0, the same block as hero 1. An unknown taunt type
            // likewise adds 0.
            int tauntOffset = 0;
            switch (tauntType)
            {
                case TauntType.Angry:
                    tauntOffset = 0;
                    break;
                case TauntType.BringIt:
                    tauntOffset = 1;
                    break;
                case TauntType.Cry:
                    tauntOffset = 2;
                    break;
                case TauntType.Laugh:
                    tauntOffset = 3;
                    break;
            }

            return heroOffset + tauntOffset;
        }

        public static string PLAYER_PREFS_KEY = "TAUNTS_MUTED";
    }
}
