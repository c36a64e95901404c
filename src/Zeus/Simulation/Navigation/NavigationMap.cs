/*
 * Keeps a grid of integer heat values, one per cell, from which direction vectors are read. Cells
 * are first marked Blocked or Empty from blocker rectangles. The grid is then flooded outward from
 * objective cells, so objectives sit at 0 and heat grows with path cost. World positions become
 * cells by scaling with width/mappingScaleX and height/mappingScaleY, and the grid is stored
 * row-major in one array. An INavMapDefiner decides each cell's heat and which neighbours the
 * flood visits next. Callers read the local heat slope, test cells, or search for the nearest
 * unblocked cell.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Zeus.Simulation.Navigation
{
    public class NavigationMap
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ZeusSimulation));

        /// <summary>
        /// Both sentinels are negative so they cannot collide with flood heats, which start at 0 at
        /// each objective.
        /// </summary>
        public static readonly int Empty = -1;
        public static readonly int Blocked = -2;

        private readonly int mapSize;

        private readonly int width;
        private readonly int height;

        /// <summary>
        /// Row-major storage: cell (x, y) lives at index y * width + x. The HeatMap property hands
        /// out this same array, so writes through it change the map.
        /// </summary>
        private readonly int[] heatMap;

        private readonly int mappingScaleX;
        private readonly int mappingScaleY;

        /// <summary>
        /// Work queues for FloodFill, kept as fields and reused between fills. floodQueue collects
        /// the next wave while frontier holds the wave being processed, and both are empty when a
        /// fill returns.
        /// </summary>
        private readonly Queue<GridVector> floodQueue = new Queue<GridVector>();
        private readonly Queue<GridVector> frontier = new Queue<GridVector>();

        public NavigationMap(int width, int height, int mappingScaleX, int mappingScaleY, ClearType clearType)
        {
            this.width = width;
            this.height = height;
            mapSize = width * height;

            heatMap = new int[mapSize];

            this.mappingScaleX = mappingScaleX;
            this.mappingScaleY = mappingScaleY;

            ClearMap(clearType);
        }

        public int[] HeatMap
        {
            get { return heatMap; }
        }
        
        /// <summary>
        /// Scales without flooring, so the result can be fractional, and later index lookups
        /// truncate it toward zero. Example: width 20, mappingScaleX 1000 and x 475 give 9.5, which
        /// is read as column 9.
        /// </summary>
        public GridVector GetMapCell(GridVector position)
        {
            return new GridVector
            {
                x = (width * position.x) / mappingScaleX,
                y = (height * position.y) / mappingScaleY
            };
        }

        /// <summary>
        /// Returns a step toward the nearest non-blocked cell found by the 4-neighbour search,
        /// scaled by 1000 per cell. The start cell is never returned, even when it is open.
        /// Example: start (4, 7) with (4, 6) open gives (0, -1) * 1000 = (0, -1000).
        /// </summary>
        public GridVector GetDirectionToNearestNonBlockedPosition(GridVector position)
        {
            GridVector mapCell = GetMapCell(position);
            GridVector nonBlockedCell = GetNearestNonBlockedCell(mapCell);
            GridVector difference = (nonBlockedCell - mapCell) * 1000;
            return difference;
        }

        public void Reset(ClearType clearType)
        {
            ClearMap(clearType);
        }

        /// <summary>
        /// The reset must run before the flood, because the definer treats Empty cells as unvisited
        /// and Blocked cells as walls. With several objectives, each flood starts at 0 on its own
        /// cell and revisits only the cells the definer re-adds.
        /// </summary>
        public void GenerateHeatMap(IEnumerable<GridVector> objectives, GridRect[] blockers, INavMapDefiner definer)
        {
            ResetMap(blockers);
            CreateMapFromObjectives(objectives, definer);
        }

        private void ResetMap(GridRect[] blockers)
        {
            // A null blocker array clears every cell to Empty, leaving no walls.
            if (blockers == null)
            {
                ClearMap(ClearType.Empty);
            }
            else
            {
                ClearMap(blockers);
            }
        }

        private void CreateMapFromObjectives(IEnumerable<GridVector> objectives, INavMapDefiner definer)
        {
            // Uses the same unfloored scaling as GetMapCell. Objectives must map inside the grid,
            // because nothing here checks the resulting cell before FloodFill indexes it.
            foreach (GridVector objective in objectives)
            {
                GridVector cell = new GridVector
                {
                    x = (width * objective.x) / mappingScaleX,
                    y = (height * objective.y) / mappingScaleY
                };
                
                FloodFill(cell, definer);
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            for (int i = 0; i < mapSize; i++)
            {
                builder.Append(heatMap[i]);
                // Ends the line after every width-th value, so the output prints one grid row per
                // line.
                builder.Append(
                    ((i + 1) % width) == 0
                    ? "\n"
                    : ", ");
            }
            return builder.ToString();
        }

        public int GetCellHeat(GridVector cell)
        {
            return heatMap[GridVectorToMapIndex(cell)];
        }

        /// <summary>
        /// Any position whose cell falls outside the grid counts as blocked. Column is tested
        /// explicitly because an x past the row edge still gives a valid index into a neighbouring
        /// row. A row outside the grid instead overruns the array and is caught below.
        /// </summary>
        public bool IsBlocked(GridVector position)
        {
            try
            {
                GridVector testPosition = new GridVector
                {
                    x = (width * position.x) / mappingScaleX,
                    y = (height * position.y) / mappingScaleY
                };
                if (testPosition.x < 0 || testPosition.x >= width)
                    return true;
                return heatMap[GridVectorToMapIndex(testPosition)] == Blocked;                
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find blockmap entry at positin {0}", position);
                return true;
            }       
        }
        
        /// <summary>
        /// Coordinates are not checked per axis: an x outside 0..width-1 reads a cell in a
        /// neighbouring row. Only indexes beyond the whole array throw, and those count as blocked.
        /// DiagonalMapDefiner calls Contains before this.
        /// </summary>
        public bool IsBlocked(int x, int y)
        {
            try
            {
                return heatMap[CoordsToMapIndex(x, y)] == Blocked;
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find blockmap entry at cell ({0}, {1})", x, y);
                return true;
            }
        }

        /// <summary>
        /// A cell outside the array counts as not empty, the opposite default from IsBlocked. The
        /// same row-wrap rule for x applies.
        /// </summary>
        public bool IsEmpty(int x, int y)
        {
            try
            {
                int mapIndex = CoordsToMapIndex(x, y);
                return heatMap[mapIndex] == Empty;
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find empty map entry at cell ({0}, {1})", x, y);
                return false;
            }
        }

        /// <summary>
        /// Unlike CalculateVector, this gives up on an axis instead of working around walls: if
        /// either neighbour along that axis is Blocked, that component is 0. The cell itself is not
        /// tested for Blocked.
        /// </summary>
        public GridVector GetSafeVector(GridVector position)
        {            
            GridVector cell = new GridVector
            {
                x = (float)Math.Floor((width * position.x) / mappingScaleX),
                y = (float)Math.Floor((height * position.y) / mappingScaleY)
            };

            int heatMapIndex = GridVectorToMapIndex(cell);
            // Each component is the heat before minus the heat after along the axis, so it points
            // toward lower heat. Example: left 5000 and right 3000 give xd = 2000, pointing right.
            // At a grid edge the missing neighbour is replaced by the cell itself.
            int xd = EstimateSafeDerivative((int)cell.x, heatMapIndex, 1, width);
            int yd = EstimateSafeDerivative((int)cell.y, heatMapIndex, width, height);

            GridVector vector = new GridVector(xd, yd);
            return vector;
        }

        /// <summary>
        /// Returns the heat slope at the position's floored cell, pointing downhill toward
        /// objectives. A blocked cell gives zero. A blocked neighbour is read as the cell's own
        /// heat, so a wall on one side still leaves a half-slope. Example: cell 3000, left blocked
        /// and right 2000 give xd = 3000 - 2000 = 1000.
        /// </summary>
        public GridVector CalculateVector(GridVector position)
        {
            GridVector cell = new GridVector
            {
                x = (float)Math.Floor((width * position.x) / mappingScaleX),
                y = (float)Math.Floor((height * position.y) / mappingScaleY)
            };

            int heatMapIndex = GridVectorToMapIndex(cell);

            if (heatMap[heatMapIndex] == Blocked)
                return GridVector.zero;

            // The bounds passed here are width - 1 and height - 1, the last valid column and row,
            // whereas EstimateSafeDerivative takes the count and subtracts 1 itself.
            int xd = EstimateDerivative((int)cell.x, width - 1, heatMapIndex, 1);
            int yd = EstimateDerivative((int)cell.y, height - 1, heatMapIndex, width);

            GridVector vector = new GridVector(xd, yd);
            return vector;
        }

        
        /// <summary>
        /// Floors before comparing, so a position whose cell is -0.5 counts as outside, unlike the
        /// truncating index math elsewhere.
        /// </summary>
        public bool Contains(GridVector position)
        {
            var cell = PositionToCell(position);
            if (cell.x < 0) return false;
            if (cell.x >= width) return false;
            if (cell.y < 0) return false;
            if (cell.y >= height) return false;
            return true;
        }

        GridVector PositionToCell(GridVector position)
        {
            return new GridVector
            {
                x = (float)Math.Floor((width * position.x) / mappingScaleX),
                y = (float)Math.Floor((height * position.y) / mappingScaleY)
            };
        } 

        public bool Contains(int x, int y)
        {
            if (x < 0) return false;
            if (x >= width) return false;
            if (y < 0) return false;
            if (y >= height) return false;
            return true;


        }

        /// <summary>
        /// Reads the neighbour at index + delta, or the cell itself when value sits on the edge
        /// bound. A Blocked neighbour is replaced by the cell's own heat.
        /// </summary>
        int GetElementValue(int value, int bound, int index, int delta)
        {
            int nextIndex = value == bound ? index : index + delta;
            int nextValue = heatMap[nextIndex];
            int returnValue = nextValue == Blocked ? heatMap[index] : nextValue;
            return returnValue;
        }
        int EstimateDerivative(int value, int upperBound, int index, int indexDelta)
        {
            int valueLow = GetElementValue(value,0, index, -indexDelta);
            int valueHigh = GetElementValue(value,upperBound, index, indexDelta);
            return valueLow - valueHigh;
        }

        /// <summary>
        /// Same neighbour read as GetElementValue, but reports Blocked through the out flag instead
        /// of substituting a value.
        /// </summary>
        int GetSafeElementValue(int value, int bound, int index, int delta, out bool isBlocked)
        {
            int nextIndex = value == bound ? index : index + delta;
            int nextValue = heatMap[nextIndex];
            isBlocked = nextValue == Blocked;
            return nextValue;
        }
        
        int EstimateSafeDerivative(int value, int index, int indexDelta, int upperBound)
        {
            int valueLow = GetSafeElementValue(value,0, index, -indexDelta, out var lowBlocked);
            if(lowBlocked) return 0;
            int valueHigh = GetSafeElementValue(value, upperBound - 1, index, indexDelta, out var upBlocked);
            if (upBlocked) return 0;
            return valueLow - valueHigh;
        }

        /// <summary>
        /// Tests each cell, in cell coordinates, against every blocker, so the cost is cells times
        /// blockers. A cell inside any rectangle becomes Blocked and all others become Empty.
        /// </summary>
        void ClearMap(GridRect[] blockers)
        {
            for (int index = 0; index < mapSize; ++index)
            {
                GridVector mapCell = MapIndexToGridVector(index);

                heatMap[index] = blockers.Any(blocker => blocker.Contains(mapCell)) 
                    ? Blocked
                    : Empty;
            }
        }

        /// <summary>
        /// Fills in waves: the goal gets 0, then each cell in a wave gets its heat from the definer
        /// and asks it which neighbours to queue. A cell is visited again whenever the definer
        /// re-adds it, so the loop ends only when a wave adds nothing. Duplicates are filtered, by
        /// a linear Contains, only against the wave being built.
        /// </summary>
        void FloodFill(GridVector goal, INavMapDefiner definer)
        {
            // Setting the goal first lets the definer compare the goal's neighbours against heat
            // 0.
            heatMap[GridVectorToMapIndex(goal)] = 0;
            var toAdd = definer.PositionsToAdd(goal, this);
            if (toAdd != null)
            {
                foreach (GridVector position in toAdd)
                    floodQueue.Enqueue(position);
            }

            while (floodQueue.Count > 0)
            {
                // Draining the whole wave into frontier first sends cells queued during processing
                // into the following wave, not the current one.
                while (floodQueue.Count > 0)
                    frontier.Enqueue(floodQueue.Dequeue());
                while (frontier.Count > 0)
                {
                    GridVector testCell = frontier.Dequeue();
                    
                    int index = GridVectorToMapIndex(testCell);
                    heatMap[index] = definer.HeatToSet(testCell, this);
                    var addPositions = definer.PositionsToAdd(testCell, this);
                    if (addPositions == null)
                        continue;
                    foreach (GridVector position in addPositions)
                    {
                        if (floodQueue.Contains(position))
                        {
                            continue;
                        }

                        floodQueue.Enqueue(position);
                    }
                }
            }
        }

        GridVector MapIndexToGridVector(int index)
        {
            return new GridVector(index % width, index / width);
        }
        int GridVectorToMapIndex(GridVector cell)
        { // Get y * width + x to have the unique index inside cells
            return (int)cell.y * width + (int)cell.x;
        }

        private int CoordsToMapIndex(int x, int y)
        {
            return (y * width) + x;
        }

        /// <summary>
        /// Fills every cell with one value: Zero sets all heat to 0, and Empty sets all to -1.
        /// </summary>
        private void ClearMap(ClearType clearType)
        {
            int clearValue = GetClearValue(clearType);
            for (int index = 0; index < mapSize; ++index)
            {
                heatMap[index] = clearValue;
            }
        }

        private int GetClearValue(ClearType clearType)
        {
            switch (clearType)
            {
                case ClearType.Empty: return Empty;
                case ClearType.Zero: return 0;
                // Any ClearType other than Zero maps to Empty.
                default: return Empty;
            }
        }

        public enum ClearType
        {
            Empty,
            Zero
        }
        
        /// <summary>
        /// Blocked cells are closed and expanded, and the first non-blocked cell dequeued is
        /// returned. If every reachable cell is blocked, the fallback cell (0, -1) is returned.
        /// </summary>
        private GridVector GetNearestNonBlockedCell(GridVector cell)
        {
            // Breadth First search
            var searchFrontier = new Queue<GridVector>();
            var closedList = new List<GridVector>();
            // The start cell's neighbours are queued before the start is closed, and the start's
            // own heat is never tested.
            AddNeighbors(cell, searchFrontier, closedList);
            closedList.Add(cell);
            while (searchFrontier.Count > 0)
            {
                GridVector testCell = searchFrontier.Dequeue();
                int cellHeat = GetCellHeat(testCell);
                if (cellHeat == Blocked)
                {
                    closedList.Add(testCell);
                    AddNeighbors(testCell, searchFrontier, closedList);
                    continue;
                }
                return testCell;
            }
            logger.Warn("Searched the whole map, could not find anything. But wasted A LOT of performace");
            return new GridVector(0, -1); // -1 Hax. There are issues with pathing when units have 0 movement. This makes them move into a blocked square. Bad but all we got
        }

        private void AddNeighbors(GridVector testCell, Queue<GridVector> searchFrontier, List<GridVector> closedList)
        {

            GridVector downCell = new GridVector(testCell.x, testCell.y - 1);
            if (IsValidFrontierCell(downCell, closedList))
                searchFrontier.Enqueue(downCell);

            GridVector upCell = new GridVector(testCell.x, testCell.y + 1);
            if (IsValidFrontierCell(upCell, closedList))
                searchFrontier.Enqueue(upCell);

            GridVector leftCell = new GridVector(testCell.x - 1, testCell.y);
            if (IsValidFrontierCell(leftCell, closedList))
                searchFrontier.Enqueue(leftCell);

            GridVector rightCell = new GridVector(testCell.x + 1, testCell.y);
            if (IsValidFrontierCell(rightCell, closedList))
                searchFrontier.Enqueue(rightCell);
        }

        /// <summary>
        /// Rejects cells outside the grid and cells already closed. closedList holds only the start
        /// and the blocked cells, and its lookup is linear.
        /// </summary>
        private bool IsValidFrontierCell(GridVector testCell, List<GridVector> closedList)
        {
            if (testCell.x < 0)
                return false;

            if (testCell.x >= width)
                return false;

            if (testCell.y < 0)
                return false;

            if (testCell.y >= height)
                return false;

            if (closedList.Contains(testCell))
                return false;

            return true;
        }

    }

}
