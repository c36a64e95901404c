/*
 * Supplies the heat rules for NavigationMap.FloodFill on an 8-neighbour grid. A horizontal step
 * costs 1000, a vertical step 800 and a diagonal step 1281. HeatToSet gives a cell the cheapest
 * cost reachable from any filled neighbour. PositionsToAdd picks neighbours that are unvisited or
 * would get cheaper through the current cell, so a fill keeps relaxing cells until nothing
 * improves. Filled means inside the grid and neither Empty nor Blocked, and Blocked cells are
 * never given heat or queued.
 */
using System;
using System.Collections.Generic;
using Zeus.Simulation;
using Zeus.Simulation.Navigation;


namespace ZeusServer.ZeusSimulation.Navigation
{
    public class DiagonalMapDefiner : INavMapDefiner
    {
        private const int horizontalHeatIncrease = 1000;
        private const int diagonalHeatIncrease = 1281;
        private const int verticalHeatIncrease = 800;
        

        /// <summary>
        /// Returns the lowest heat among the filled cells directly above and below, or Empty when
        /// neither is filled. Contains is tested first because the map's per-cell tests do not
        /// reject every out-of-grid coordinate.
        /// </summary>
        private int GetLowestVerticalHeat(GridVector cell, NavigationMap map)
        {
            int lowestHeat = NavigationMap.Empty;
            GridVector downCell = new GridVector(cell.x, cell.y - 1);
            if (map.Contains((int)downCell.x, (int)downCell.y) && !map.IsEmpty((int)downCell.x, (int)downCell.y) && !map.IsBlocked((int)downCell.x, (int)downCell.y))
            {
                int downHeat = map.GetCellHeat(downCell);
                if (lowestHeat == NavigationMap.Empty || downHeat < lowestHeat) 
                    lowestHeat = downHeat;
            }
            GridVector upCell = new GridVector(cell.x, cell.y + 1);
            if (map.Contains((int)upCell.x, (int)upCell.y) && !map.IsEmpty((int)upCell.x, (int)upCell.y) && !map.IsBlocked((int)upCell.x, (int)upCell.y))
            {
                int upHeat = map.GetCellHeat(upCell);
                if (lowestHeat == NavigationMap.Empty || upHeat < lowestHeat) 
                    lowestHeat = upHeat;
            }
            return  lowestHeat;
        }

        /// <summary>
        /// Same rule, applied to the left and right neighbours.
        /// </summary>
        private int GetLowestHorizontalHeat(GridVector cell, NavigationMap map)
        {
            int lowestHeat = NavigationMap.Empty;
            GridVector leftCell = new GridVector(cell.x - 1, cell.y);
            if (map.Contains((int)leftCell.x, (int)leftCell.y) && !map.IsEmpty((int)leftCell.x, (int)leftCell.y) && !map.IsBlocked((int)leftCell.x, (int)leftCell.y))
            {
                int leftHeat = map.GetCellHeat(leftCell);
                if (lowestHeat == NavigationMap.Empty || leftHeat < lowestHeat) 
                    lowestHeat = leftHeat;
            }

            GridVector rightCell = new GridVector(cell.x + 1, cell.y);
            if (map.Contains((int)rightCell.x, (int)rightCell.y) && !map.IsEmpty((int)rightCell.x, (int)rightCell.y) && !map.IsBlocked((int)rightCell.x, (int)rightCell.y))
            {
                int rightHeat = map.GetCellHeat(rightCell);
                if (lowestHeat == NavigationMap.Empty || rightHeat < lowestHeat) 
                    lowestHeat = rightHeat;
            }
            return lowestHeat;
        }

        /// <summary>
        /// Same rule, applied to the four diagonal neighbours.
        /// </summary>
        private int GetLowestDiagonalHeat(GridVector cell, NavigationMap map)
        {
            int lowestHeat = NavigationMap.Empty;
            GridVector bottomLeftCell = new GridVector(cell.x - 1, cell.y - 1);
            if (map.Contains((int)bottomLeftCell.x, (int)bottomLeftCell.y) && !map.IsEmpty((int)bottomLeftCell.x, (int)bottomLeftCell.y) && !map.IsBlocked((int)bottomLeftCell.x, (int)bottomLeftCell.y))
            {
                int bottomLeftHeat = map.GetCellHeat(bottomLeftCell);
                if (lowestHeat == NavigationMap.Empty || bottomLeftHeat < lowestHeat) 
                    lowestHeat = bottomLeftHeat;
            }

            GridVector bottomRightCell = new GridVector(cell.x + 1, cell.y - 1);
            if (map.Contains((int)bottomRightCell.x, (int)bottomRightCell.y) && !map.IsEmpty((int)bottomRightCell.x, (int)bottomRightCell.y) && !map.IsBlocked((int)bottomRightCell.x, (int)bottomRightCell.y))
            {
                int bottomRightHeat = map.GetCellHeat(bottomRightCell);
                if (lowestHeat == NavigationMap.Empty || bottomRightHeat < lowestHeat) 
                    lowestHeat = bottomRightHeat;
            }

            GridVector topLeftCell = new GridVector(cell.x - 1, cell.y + 1);
            if (map.Contains((int)topLeftCell.x, (int)topLeftCell.y) && !map.IsEmpty((int)topLeftCell.x, (int)topLeftCell.y) && !map.IsBlocked((int)topLeftCell.x, (int)topLeftCell.y))
            {
                int topLeftHeat = map.GetCellHeat(topLeftCell);
                if (lowestHeat == NavigationMap.Empty || topLeftHeat < lowestHeat) 
                    lowestHeat = topLeftHeat;
            }

            GridVector topRightCell = new GridVector(cell.x + 1, cell.y + 1);
            if (map.Contains((int)topRightCell.x, (int)topRightCell.y) && !map.IsEmpty((int)topRightCell.x, (int)topRightCell.y) && !map.IsBlocked((int)topRightCell.x, (int)topRightCell.y))
            {
                int topRightHeat = map.GetCellHeat(topRightCell);
                if (lowestHeat == NavigationMap.Empty || topRightHeat < lowestHeat) 
                    lowestHeat = topRightHeat;
            }
            
            return lowestHeat;
        }


        /// <summary>
        /// Adds each direction's step cost to that direction's lowest filled neighbour and returns
        /// the smallest sum, skipping directions with no filled neighbour. The nested branches
        /// spell out that minimum case by case. Example: below at 0, left at 1000 and no filled
        /// diagonal give min(0 + 800, 1000 + 1000) = 800.
        /// </summary>
        public int HeatToSet(GridVector cell, NavigationMap map)
        {
            int lowestVerticalHeat = GetLowestVerticalHeat(cell, map);
            int lowestDiagonalHeat = GetLowestDiagonalHeat(cell, map);
            int lowestHorizontalHeat = GetLowestHorizontalHeat(cell, map);

            if (lowestDiagonalHeat == NavigationMap.Empty)
            {
                if (lowestVerticalHeat == NavigationMap.Empty)
                {
                    if (lowestHorizontalHeat == NavigationMap.Empty)
                    {
                        // Reached only when the cell has no filled neighbour at all, so it gets
                        // the same 0 as an objective.
                        return 0;
                    }
                    else
                    {
                        return lowestHorizontalHeat + horizontalHeatIncrease;
                    }
                }
                else
                {
                    if (lowestHorizontalHeat == NavigationMap.Empty)
                    {
                        return lowestVerticalHeat + verticalHeatIncrease;
                    }
                    else
                    {
                        return Math.Min(lowestVerticalHeat + verticalHeatIncrease, lowestHorizontalHeat + horizontalHeatIncrease);
                    }
                }
            }
            else
            {
                if (lowestVerticalHeat == NavigationMap.Empty)
                {
                    if (lowestHorizontalHeat == NavigationMap.Empty)
                    {
                        return lowestDiagonalHeat + diagonalHeatIncrease;
                    }
                    else
                    {
                        return Math.Min(lowestHorizontalHeat + horizontalHeatIncrease, lowestDiagonalHeat + diagonalHeatIncrease);
                    }
                }
                else
                {
                    if (lowestHorizontalHeat == NavigationMap.Empty)
                    {
                        return Math.Min(lowestVerticalHeat + verticalHeatIncrease, lowestDiagonalHeat + diagonalHeatIncrease);
                    }
                    else
                    {
                        return Math.Min(Math.Min(lowestDiagonalHeat + diagonalHeatIncrease, lowestVerticalHeat + verticalHeatIncrease),lowestHorizontalHeat + horizontalHeatIncrease);
                    }
                }
            }
        }

        /// <summary>
        /// Tests all eight neighbours against the current heat plus the matching step cost. Returns
        /// null rather than an empty array when nothing qualifies, and FloodFill skips a null
        /// result.
        /// </summary>
        public GridVector[] PositionsToAdd(GridVector cell, NavigationMap map)
        {
            // FloodFill has already written this cell, so this is its new heat, which is 0 for the
            // goal.
            int currentHeat = map.GetCellHeat(cell);
            List<GridVector> cellsToAdd = new List<GridVector>();
            
            GridVector cellLeft = new GridVector(cell.x - 1, cell.y);
            if (CanAddCell(map, cellLeft, currentHeat, horizontalHeatIncrease))
                cellsToAdd.Add(cellLeft);
            
            GridVector cellRight = new GridVector(cell.x + 1, cell.y);
            if (CanAddCell(map, cellRight, currentHeat, horizontalHeatIncrease))
                cellsToAdd.Add(cellRight);
            
            GridVector cellDown = new GridVector(cell.x, cell.y - 1);
            if (CanAddCell(map, cellDown, currentHeat, verticalHeatIncrease))
                cellsToAdd.Add(cellDown);
            
            GridVector cellUp = new GridVector(cell.x, cell.y + 1);
            if (CanAddCell(map, cellUp, currentHeat, verticalHeatIncrease))
                cellsToAdd.Add(cellUp);
            
            GridVector cellBottomLeft = new GridVector(cell.x - 1, cell.y - 1);
            if (CanAddCell(map, cellBottomLeft, currentHeat, diagonalHeatIncrease))
                cellsToAdd.Add(cellBottomLeft);

            GridVector cellBottomRight = new GridVector(cell.x + 1, cell.y - 1);
            if (CanAddCell(map, cellBottomRight, currentHeat, diagonalHeatIncrease))
                cellsToAdd.Add(cellBottomRight);
            
            GridVector cellTopLeft = new GridVector(cell.x - 1, cell.y + 1);
            if (CanAddCell(map, cellTopLeft, currentHeat, diagonalHeatIncrease))
                cellsToAdd.Add(cellTopLeft);

            GridVector cellTopRight = new GridVector(cell.x + 1, cell.y + 1);
            if (CanAddCell(map, cellTopRight, currentHeat, diagonalHeatIncrease))
                cellsToAdd.Add(cellTopRight);
            
            return cellsToAdd.Count > 0 ? cellsToAdd.ToArray() : null;
        }
        
        /// <summary>
        /// A neighbour qualifies if it is inside the grid, not Blocked, and either Empty or dearer
        /// than the route through this cell. Empty is -1, never greater than a heat plus a cost, so
        /// it needs its own test. Example: current 800 and a left neighbour at 2500 give 2500 &gt;
        /// 1800, so that neighbour is queued again. The strict &gt; keeps equal costs from
        /// requeuing a cell.
        /// </summary>
        static bool CanAddCell(NavigationMap map, GridVector cell, int neighbourHeat, int increase)
        {
            if (!map.Contains((int)cell.x, (int)cell.y))
                return false;
            int cellHeat =map.GetCellHeat(cell);

            return cellHeat != NavigationMap.Blocked && (cellHeat > neighbourHeat + increase || cellHeat == NavigationMap.Empty);
        }
    }
}
