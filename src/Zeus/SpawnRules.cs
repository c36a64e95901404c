/*
 * Keeps, for each of two factions, which tower plots currently hold a live tower, and uses that to
 * move a requested spawn position onto a legal cell. Positions come in as simulation coordinates,
 * are mapped to a grid of 25-by-20 cells, and are shifted by whole cells so the offset inside a
 * cell is kept. The territory path applies its corrections in a fixed order: playing field, gap
 * regions, faction side or gained territory, both castles, then the four forward tower areas. The
 * tower flags must be kept up to date through the two Notify methods, because every
 * tower-dependent rule reads them.
 */
using System;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus
{
    public class SpawnRules : SpawnRulesData
    {
        /// <summary>
        /// One flag per ObstacleData.Type, indexed by the enum cast to int; true means that
        /// faction's tower of that type is alive.
        /// </summary>
        private readonly bool[] player1TowerState;
        private readonly bool[] player2TowerState;

        public SpawnRules()
        {

            // Both arrays are sized to the number of names in the enum and start all false, so
            // until NotifyTowerSpawned is called every tower counts as dead and every enemy lane
            // counts as available.
            var numObstacleTypes = Enum.GetNames(typeof(ObstacleData.Type)).Length;
            player1TowerState = new bool[numObstacleTypes];
            player2TowerState = new bool[numObstacleTypes];
        }

        /// <summary>
        /// Factions other than Player1 and Player2 are ignored here and in NotifyTowerSpawned.
        /// </summary>
        public void NotifyTowerDied(Faction towerFaction, ObstacleData.Type type)
        {
            if (towerFaction == Faction.Player1)
            {
                player1TowerState[(int) type] = false;
            }
            else if(towerFaction == Faction.Player2)
            {
                player2TowerState[(int) type] = false;
            }
        }

        public void NotifyTowerSpawned(Faction towerFaction, ObstacleData.Type type)
        {
            if (towerFaction == Faction.Player1)
            {
                player1TowerState[(int) type] = true;
            }
            else if (towerFaction == Faction.Player2)
            {
                player2TowerState[(int) type] = true;
            }
        }

        /// <summary>
        /// A lane is open to a faction when the opponent's front-bottom tower flag is false. Any
        /// faction other than the two players gets false.
        /// </summary>
        public bool IsEnemyBottomLaneAvailable(Faction faction)
        {
            if (faction == Faction.Player1)
            {
                return !player2TowerState[(int) ObstacleData.Type.TowerPlotFrontBottom];
            }
            if (faction == Faction.Player2)
            {
                return !player1TowerState[(int) ObstacleData.Type.TowerPlotFrontBottom];
            }
            return false;
        }

        public bool IsEnemyTopLaneAvailable(Faction faction)
        {
            if (faction == Faction.Player1)
            {
                return !player2TowerState[(int) ObstacleData.Type.TowerPlotFrontTop];
            }
            if (faction == Faction.Player2)
            {
                return !player1TowerState[(int)ObstacleData.Type.TowerPlotFrontTop];
            }
            return false;
        }

        /// <summary>
        /// The forward checks return false for any faction other than the two players, while the
        /// back checks below return false only for Unassigned and throw for any other value.
        /// </summary>
        public bool IsForwardTopTowerAlive(Faction faction)
        {
            if (faction == Faction.Player1)
            {
                return player1TowerState[(int) ObstacleData.Type.TowerPlotFrontTop];
            }
            if (faction == Faction.Player2)
            {
                return player2TowerState[(int) ObstacleData.Type.TowerPlotFrontTop];
            }
            return false;
        }

        public bool IsForwardBottomTowerAlive(Faction faction)
        {
            if (faction == Faction.Player1)
            {
                return player1TowerState[(int) ObstacleData.Type.TowerPlotFrontBottom];
            }
            if (faction == Faction.Player2)
            {
                return player2TowerState[(int) ObstacleData.Type.TowerPlotFrontBottom];
            }
            return false;
        }

        /// <summary>
        /// Unassigned falls through to false; any value not handled by the switch raises
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsBackTopTowerAlive(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return player1TowerState[(int) ObstacleData.Type.TowerPlotBackTop];
                case Faction.Player2:
                    return player2TowerState[(int) ObstacleData.Type.TowerPlotBackTop];
                case Faction.Unassigned:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("faction", faction, null);
            }
            return false;
        }

        public bool IsBackBottomTowerAlive(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return player1TowerState[(int) ObstacleData.Type.TowerPlotBackBottom];
                case Faction.Player2:
                    return player2TowerState[(int) ObstacleData.Type.TowerPlotBackBottom];
                case Faction.Unassigned:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("faction", faction, null);
            }
            return false;
        }


        /// <summary>
        /// Linear scan that stops at the first gap region whose bounds hold the cell; with no
        /// regions it returns false.
        /// </summary>
        public bool IsInGapRegion(GridVector gridPosition)
        {
            for (var i = 0; i < GapRegions.Length; i++) 
            {
                if (GapRegions[i].Bounds.Contains(gridPosition))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Floor rather than truncation keeps negative coordinates in the right cell: x = 60 gives
        /// 2.4 and cell 2, while x = -1 gives -0.04 and cell -1; y = 45 gives 2.25 and row 2.
        /// </summary>
        public GridVector CalculateGridPosition(GridVector simPosition)
        {
            return new GridVector((int)Math.Floor((simPosition.x / 25f)),
                                  (int)Math.Floor((simPosition.y / 20f)));
        }
        /// <summary>
        /// Entry point for placement: picks the correction chain for the placement type.
        /// </summary>
        public GridVector GetValidPosition(GridVector simulationPosition, PlacementType placementType, Faction associatedPlayer)
        {
            switch (placementType)
            {
                case PlacementType.Anywhere:
                    return GetValidAnywherePosition(simulationPosition);

                case PlacementType.SpawnAnywhere:
                    return GetValidSpawnAnywherePosition(simulationPosition);

                case PlacementType.SpawnInTerritory:
                    return GetValidSpawnInTerritoryPosition(simulationPosition, associatedPlayer);
            }

            // Placement types not listed above return the input position unchanged.
            return simulationPosition;
        }

        /// <summary>
        /// Each step works on the simulation position and then recomputes the grid cell from it,
        /// because the next step tests regions against that cell; reordering or skipping a
        /// recompute would test a stale cell.
        /// </summary>
        private GridVector GetValidSpawnInTerritoryPosition(GridVector simPosition, Faction associatedPlayer)
        {
            var gridPosition = CalculateGridPosition(simPosition);

            if (!PlayingField.Contains(gridPosition))
            {
                // A position off the field is first pulled onto its edge so every later region
                // test starts from a cell on the field.
                simPosition = MovePositionInBounds(gridPosition, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            simPosition = CorrectForGapRegion(gridPosition, simPosition);
            gridPosition = CalculateGridPosition(simPosition);

             //First correct position based on associated faction
             if (!IsEnemyTopLaneAvailable(associatedPlayer) && !IsEnemyBottomLaneAvailable(associatedPlayer))
                {
                    // Both enemy front towers are alive, so the spawn is confined to the faction's
                    // own side of the first gap region.
                    simPosition = CorrectToPlayerSide(gridPosition, simPosition, associatedPlayer);
                    gridPosition = CalculateGridPosition(simPosition);
                }
                else
                {
                    if (associatedPlayer == Faction.Player1 && Player2EndZone.Contains(gridPosition))
                    {
                        // Player1 may not spawn inside Player2's end zone, so x moves to the
                        // column just left of it. With Left = 30 and cell 33, the border is 29 and
                        // x changes by 25 * (29 - 33) = -100.
                        var endXBorder = Player2EndZone.Left - 1;
                        simPosition.x += 25f * (endXBorder - gridPosition.x);
                        gridPosition = CalculateGridPosition(simPosition);
                    }

                    if (associatedPlayer == Faction.Player2 && Player1EndZone.Contains(gridPosition))
                    {
                        var endXBorder = Player1EndZone.Right + 1;
                        simPosition.x += 25f * (endXBorder - gridPosition.x);
                        gridPosition = CalculateGridPosition(simPosition);
                    }

                    // Only one gained-territory area is checked: the upper one if the top lane is
                    // closed, otherwise the lower one if the bottom lane is closed.
                    if (!IsEnemyTopLaneAvailable(associatedPlayer))
                    {
                        var gainedTerritoryUpper = associatedPlayer == Faction.Player1
                                                       ? Player1GainedTerritoryUpper
                                                       : Player2GainedTerritoryUpper;

                        if (gainedTerritoryUpper.Bounds.Contains(gridPosition))
                        {
                            simPosition = CorrectedPositionFromBounds(gridPosition, gainedTerritoryUpper, simPosition);
                            gridPosition = CalculateGridPosition(simPosition);
                        }
                    }

                    else if (!IsEnemyBottomLaneAvailable(associatedPlayer))
                    {
                        var gainedTerritoryLower = associatedPlayer == Faction.Player1
                                                       ? Player1GainedTerritoryLower
                                                       : Player2GainedTerritoryLower;

                        if (gainedTerritoryLower.Bounds.Contains(gridPosition))
                        {
                            simPosition = CorrectedPositionFromBounds(gridPosition, gainedTerritoryLower, simPosition);
                            gridPosition = CalculateGridPosition(simPosition);
                        }
                    }
            }

             //Now for the backlane towers
            simPosition = CorrectForCastle(Castle1CorrectionArea, Castle1TopCorrectionArea, Castle1BottomCorrectionArea, simPosition, gridPosition, Faction.Player1);
            gridPosition = CalculateGridPosition(simPosition);
            simPosition = CorrectForCastle(Castle2CorrectionArea, Castle2TopCorrectionArea, Castle2BottomCorrectionArea, simPosition, gridPosition, Faction.Player2);
            gridPosition = CalculateGridPosition(simPosition);

            //And Finally, for the forward towers
            if (IsForwardTopTowerAlive(Faction.Player1))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player1UpperTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardBottomTowerAlive(Faction.Player1))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player1LowerTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardTopTowerAlive(Faction.Player2))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player2UpperTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardBottomTowerAlive(Faction.Player2))
            {
                // No recompute follows this last correction because the grid cell is not used
                // again.
                simPosition = CorrectedPositionFromBounds(gridPosition, Player2LowerTowerArea, simPosition);
            }


            return simPosition;
        }

        /// <summary>
        /// Needs at least one entry in GapRegions and only looks at the first. Player1 is capped
        /// one column left of it, Player2 one column right of it. With the gap's Left = 20 and
        /// Player1 in cell 24, maxX is 19 and x changes by 25 * (19 - 24) = -125.
        /// </summary>
        private static GridVector CorrectToPlayerSide(GridVector gridPosition, GridVector simPosition, Faction associatedPlayer)
        {
            
            var maxX = associatedPlayer == Faction.Player1 ? GapRegions[0].Bounds.Left - 1
                           : GapRegions[0].Bounds.Right + 1;

            if ((associatedPlayer == Faction.Player1 && gridPosition.x > maxX) || (associatedPlayer == Faction.Player2 && gridPosition.x < maxX))
            {
                simPosition.x += 25f * ((maxX - gridPosition.x));
            }
            return simPosition;
        }

        /// <summary>
        /// The main area is resolved first and the cell recomputed, so the top and bottom tests see
        /// the corrected cell. At most one of top or bottom is applied, because of the else-if.
        /// </summary>
        private GridVector CorrectForCastle(CorrectionArea mainArea, CorrectionArea topArea, CorrectionArea bottomArea, GridVector simPosition, GridVector gridPosition, Faction castleFaction)
        {
            if (mainArea.Bounds.Contains(gridPosition))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, mainArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

             if (IsBackTopTowerAlive(castleFaction) && topArea.Bounds.Contains(gridPosition))
             {
                simPosition = CorrectedPositionFromBounds(gridPosition, topArea, simPosition);
            } 
            else if (IsBackBottomTowerAlive(castleFaction) && bottomArea.Bounds.Contains(gridPosition))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, bottomArea, simPosition);
            }
            return simPosition;
        }

        /// <summary>
        /// Walks cell by cell in whatever direction the area reports at the current cell until it
        /// reports None, then converts the cell change back to simulation units. From cell (10,5)
        /// with Right, Right, None the cell becomes (12,5) and the position moves by (2,0) *
        /// (25,20) = (50,0). A cell where the area gives None leaves the position unchanged.
        /// </summary>
        private static GridVector CorrectedPositionFromBounds(GridVector gridPosition,
                                                              CorrectionArea correctionArea, GridVector simPosition)
        {
            var gridPositionOld = gridPosition;
            var dir = correctionArea.GetDirectionAt(gridPosition);
            while (dir != CorrectionArea.CorrectionDirection.None)
            {
                switch (dir)
                {
                    case CorrectionArea.CorrectionDirection.Right:
                        gridPosition.x++;
                        break;
                    case CorrectionArea.CorrectionDirection.Left:
                        gridPosition.x--;
                        break;
                    case CorrectionArea.CorrectionDirection.Up:
                        // Up increases y, consistent with the field's Top being the larger row
                        // bound.
                        gridPosition.y++;
                        break;
                    case CorrectionArea.CorrectionDirection.Down:
                        gridPosition.y--;
                        break;
                }
                dir = correctionArea.GetDirectionAt(gridPosition);
            }

            //convert change in gridPos to a change in simPos
            var delta = (gridPosition - gridPositionOld)*
                        new GridVector(25f, 20f);
            simPosition += delta;

            return simPosition;
        }

        /// <summary>
        /// Every region is queried with the same starting cell, so the shifts from all regions are
        /// added together.
        /// </summary>
        private static GridVector CorrectForGapRegion(GridVector gridPosition, GridVector simPosition)
        {
            foreach (var gapRegion in GapRegions)
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, gapRegion, simPosition);
            }
            return simPosition;
        }

        /// <summary>
        /// Unlike the territory path, this applies no faction-side or gained-territory rules.
        /// </summary>
        private GridVector GetValidSpawnAnywherePosition(GridVector simPosition)
        {
            var gridPosition = CalculateGridPosition(simPosition);

             if (!PlayingField.Contains(gridPosition))
             {
                simPosition = MovePositionInBounds(gridPosition, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsInGapRegion(gridPosition))
            {
                // A position in a gap region returns right after the gap correction, skipping the
                // castle and tower corrections below.
                return CorrectForGapRegion(gridPosition, simPosition);
            }

            simPosition = CorrectForCastle(Castle1CorrectionArea, Castle1TopCorrectionArea, Castle1BottomCorrectionArea, simPosition, gridPosition, Faction.Player1);
            gridPosition = CalculateGridPosition(simPosition);
            simPosition = CorrectForCastle(Castle2CorrectionArea, Castle2TopCorrectionArea, Castle2BottomCorrectionArea, simPosition, gridPosition, Faction.Player2);
            gridPosition = CalculateGridPosition(simPosition);

            if (IsForwardTopTowerAlive(Faction.Player1))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player1UpperTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardBottomTowerAlive(Faction.Player1))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player1LowerTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardTopTowerAlive(Faction.Player2))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player2UpperTowerArea, simPosition);
                gridPosition = CalculateGridPosition(simPosition);
            }

            if (IsForwardBottomTowerAlive(Faction.Player2))
            {
                simPosition = CorrectedPositionFromBounds(gridPosition, Player2LowerTowerArea, simPosition);
            }
            return simPosition;
        }

        /// <summary>
        /// Only clamps onto the playing field; no region or tower rules apply. The cell is computed
        /// inline with the same 25 and 20 divisors as CalculateGridPosition.
        /// </summary>
        private static GridVector GetValidAnywherePosition(GridVector simulationPosition)
        {
            var fineGridPosition = new GridVector((int) Math.Floor((simulationPosition.x/25f)),
                                 (int) Math.Floor((simulationPosition.y/20f)));

            if (!PlayingField.Contains(fineGridPosition))
            {
                simulationPosition = MovePositionInBounds(fineGridPosition, simulationPosition);
            }
            return simulationPosition;
        }

        /// <summary>
        /// Shifts each axis independently by whole cells to the nearest edge row or column, leaving
        /// axes already inside untouched. With Left = 1 and cell x = -2, x changes by 25 * 3 = 75;
        /// with Right = 35 and cell x = 40, by 25 * -5 = -125.
        /// </summary>
        private static GridVector MovePositionInBounds(GridVector fineGridPosition, GridVector simulationPosition)
        {
            if (fineGridPosition.x < PlayingField.Left)
            {
                simulationPosition.x += 25f * (PlayingField.Left - (fineGridPosition.x));
            }

            if (PlayingField.Right < fineGridPosition.x)
            {
                simulationPosition.x += 25f * (PlayingField.Right - (fineGridPosition.x));
            }

            // Rows use the 20-unit cell height, so a cell 2 rows below Bottom moves up by 40.
            if (fineGridPosition.y < PlayingField.Bottom)
            {
                simulationPosition.y += 20f * ((PlayingField.Bottom) - fineGridPosition.y);
            }

            if (PlayingField.Top < fineGridPosition.y)
            {
                simulationPosition.y += 20f * (PlayingField.Top - fineGridPosition.y);
            }
            return simulationPosition;
        }

        /// <summary>
        /// Checks only one edge per faction: Player1 must be at or right of the field's Left
        /// column, Player2 at or left of its Right column. Rows are not checked, and any other
        /// faction gets false.
        /// </summary>
        public bool IsPositionOnField(GridVector simPosition, Faction associatedFaction)
        {
            var gridPosition = CalculateGridPosition(simPosition);

            if (associatedFaction == Faction.Player1)
            {
                return gridPosition.x >= PlayingField.Left;
            }

            if (associatedFaction == Faction.Player2)
            {
                return gridPosition.x <= PlayingField.Right;
            }

            return false;
        }
    }
}
