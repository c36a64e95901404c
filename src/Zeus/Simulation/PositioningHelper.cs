/*
 * Builds fixed troop-formation layouts: for each supported group size it adds a hard-coded list of
 * grid offsets to a centre point, negating every x offset when the group is flipped while y stays
 * the same. The extended overload can then pass each generated point through the spawn rules,
 * overwriting it in place with a valid position for the faction and placement type. Larger layouts
 * reuse the offsets of smaller ones as a prefix or subset, so troops keep similar spots as group
 * size grows.
 */
using System;

namespace Zeus.Simulation
{
    public static class PositioningHelper
    {
        /// <summary>
        /// Only quantities 1–7, 10, 12, 14 and 16 have layouts; any other count, including 0,
        /// negatives, 8, 9, 11, 13, 15 or more than 16, falls through to the throw below. Each
        /// supported case returns a new array whose length equals quantity, so index i can be given
        /// to troop i.
        /// </summary>
        public static GridVector[] GenerateStandardPositions(GridVector centre, int quantity, bool isFlipped)
        {
            switch (quantity)
            {
                case 1: return        GenerateStandard1(centre);
                case 2: return        GenerateStandard2(centre, isFlipped);
                case 3: return        GenerateStandard3(centre, isFlipped);
                case 4: return        GenerateStandard4(centre, isFlipped);
                case 5: return        GenerateStandard5(centre, isFlipped);
                case 6: return        GenerateStandard6(centre, isFlipped);
                case 7: return        GenerateStandard7(centre, isFlipped);
                case 10: return        GenerateStandard10(centre, isFlipped);
                case 12: return        GenerateStandard12(centre, isFlipped);
                case 14: return        GenerateStandard14(centre, isFlipped);
                case 16: return        GenerateStandard16(centre, isFlipped);
                default: break;
            }

            throw new Exception(string.Format("Pattern for {0} troops in a group hasn't been defined.", quantity));
        }

        /// <summary>
        /// Builds the same layout as the basic overload; spawnRules is only used when fixInvalid is
        /// true. An unsupported quantity throws before any fixing is done.
        /// </summary>
        public static GridVector[] GenerateStandardPositions(
            GridVector             centre,
            int                    quantity,
            bool                   isFlipped,
            Messaging.Faction      troopFaction,
            bool                   fixInvalid,
            SpawnRules             spawnRules,
            SpawnRulesData.PlacementType placementType)
        {
            var result = GenerateStandardPositions(centre, quantity, isFlipped);

            if (fixInvalid)
            {
                // Works on the array that was just built, so the caller gets the adjusted
                // positions in the same order as the raw layout.
                FixInvalidPositions(result, troopFaction, spawnRules, placementType);
            }

            return result;
        }

        /// <summary>
        /// A single troop sits exactly on the centre, so there is no x offset to mirror and
        /// isFlipped is not needed.
        /// </summary>
        private static GridVector[] GenerateStandard1(GridVector centre)
        {
            var result = new[]{centre};

            return result;
        }

        /// <summary>
        /// Two troops placed diagonally about the centre. Example: centre (100, 50) unflipped gives
        /// (110, 70) and (90, 30); flipped negates only the x offsets, giving (90, 70) and (110,
        /// 30).
        /// </summary>
        private static GridVector[] GenerateStandard2(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ? -10 :  10,  20),
                centre + new GridVector(isFlipped ?  10 : -10, -20)
            };

            return result;
        }

        /// <summary>
        /// Triangle with one point 20 along x and two points at x -10, y +18 and -18; flipping
        /// moves the single point to the other side.
        /// </summary>
        private static GridVector[] GenerateStandard3(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ? -20 :  20,  0),
                centre + new GridVector(isFlipped ?  10 : -10,  18),
                centre + new GridVector(isFlipped ?  10 : -10, -18)
            };

            return result;
        }

        /// <summary>
        /// Points at x ±25: the +25 side uses y 30 and -20 and the -25 side uses y 20 and -30, so
        /// the two columns are staggered rather than level.
        /// </summary>
        private static GridVector[] GenerateStandard4(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ? -25 :  25,  30),
                centre + new GridVector(isFlipped ?  25 : -25,  20),
                centre + new GridVector(isFlipped ?  25 : -25, -30),
                centre + new GridVector(isFlipped ? -25 :  25, -20)
            };

            return result;
        }

        /// <summary>
        /// Subset of the seven-troop offsets: the same points without (-32, 0) and (30, 10), given
        /// unflipped.
        /// </summary>
        private static GridVector[] GenerateStandard5(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -18 :  18,  26)
            };

            return result;
        }

        /// <summary>
        /// The last three entries are the three-troop triangle in a different order; the first
        /// three add the centre and two points at x 10, y ±18.
        /// </summary>
        private static GridVector[] GenerateStandard6(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ? -10 :  10,  18),
                centre,
                centre + new GridVector(isFlipped ? -10 :  10, -18),
                centre + new GridVector(isFlipped ?  10 : -10,  18),
                centre + new GridVector(isFlipped ? -20 :  20,   0),
                centre + new GridVector(isFlipped ?  10 : -10, -18)
            };

            return result;
        }

        /// <summary>
        /// The five-troop offsets with (-32, 0) and (30, 10), given unflipped, inserted at indices
        /// 2 and 5 rather than appended, so the index order differs from the five-troop array.
        /// </summary>
        private static GridVector[] GenerateStandard7(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  32 : -32,   0),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -30 :  30,  10),
                centre + new GridVector(isFlipped ? -18 :  18,  26),
            };

            return result;
        }

        /// <summary>
        /// The seven-troop offsets except (18, 26), mixed with (-24, -42), (12, -36), (-38, -26)
        /// and (32, 22), given unflipped.
        /// </summary>
        private static GridVector[] GenerateStandard10(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 :  12, -36),
                centre + new GridVector(isFlipped ?  38 : -38, -26),
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 :  32,  22),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  32 : -32,   0),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -30 :  30,  10)
            };

            return result;
        }

        /// <summary>
        /// The ten-troop list with (18, 26) and (-8, 34) appended, so the first ten positions match
        /// exactly.
        /// </summary>
        private static GridVector[] GenerateStandard12(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 :  12, -36),
                centre + new GridVector(isFlipped ?  38 : -38, -26),
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 :  32,  22),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  32 : -32,   0),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -30 :  30,  10),
                centre + new GridVector(isFlipped ? -18 :  18,  26),
                centre + new GridVector(isFlipped ?   8 :  -8,  34)
            };

            return result;
        }

        /// <summary>
        /// The twelve-troop list with (-38, 24) and (34, -42) appended, given unflipped.
        /// </summary>
        private static GridVector[] GenerateStandard14(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 :  12, -36),
                centre + new GridVector(isFlipped ?  38 : -38, -26),
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 :  32,  22),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  32 : -32,   0),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -30 :  30,  10),
                centre + new GridVector(isFlipped ? -18 :  18,  26),
                centre + new GridVector(isFlipped ?   8 :  -8,  34),
                centre + new GridVector(isFlipped ?  38 : -38,  24),
                centre + new GridVector(isFlipped ? -34 :  34, -42)
            };

            return result;
        }

        /// <summary>
        /// The fourteen-troop list with (34, 38) and (-44, -44) appended, given unflipped; this
        /// gives the widest x spread of any layout, at 44.
        /// </summary>
        private static GridVector[] GenerateStandard16(GridVector centre, bool isFlipped)
        {
            var result = new[]
            {
                centre + new GridVector(isFlipped ?  24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 :  12, -36),
                centre + new GridVector(isFlipped ?  38 : -38, -26),
                centre + new GridVector(isFlipped ?  14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 :  32,  22),
                centre + new GridVector(isFlipped ? -16 :  16, -10),
                centre + new GridVector(isFlipped ?  32 : -32,   0),
                centre + new GridVector(isFlipped ?  -4 :   4,   4),
                centre + new GridVector(isFlipped ?  16 : -16,  12),
                centre + new GridVector(isFlipped ? -30 :  30,  10),
                centre + new GridVector(isFlipped ? -18 :  18,  26),
                centre + new GridVector(isFlipped ?   8 :  -8,  34),
                centre + new GridVector(isFlipped ?  38 : -38,  24),
                centre + new GridVector(isFlipped ? -34 :  34, -42),
                centre + new GridVector(isFlipped ? -34 :  34,  38),
                centre + new GridVector(isFlipped ?  44 : -44, -44)
            };

            return result;
        }

        /// <summary>
        /// Changes the array passed in rather than returning a new one, so the caller's array holds
        /// the adjusted values afterwards.
        /// </summary>
        private static void FixInvalidPositions(
            GridVector[]           positions,
            Messaging.Faction      troopFaction,
            SpawnRules             spawnRules,
            SpawnRulesData.PlacementType placementType)
        {
            int count = positions.Length;
            for(int i=0;i<count;++i)
            {
                var gridPos = positions[i];

                // Every point is checked with the same placement type and faction, so the whole
                // group is placed under one rule set.
                positions[i] = spawnRules.GetValidPosition(gridPos, placementType, troopFaction);
            }
        }
    }
}
