using UnityEngine;

namespace Zeus.Simulation.Navigation
{
	/// <summary>
	/// NavMapDefiners are responsible for describing how to maintain a NavMap given a GridVector as a cell
	/// in the map, and some additional information about the map.
	/// </summary>
	public interface INavMapDefiner
    {
        /// <summary>
        /// Given a cell in the navigation map and information about the map, return
        /// the positions of the cell's that need to be updated as a result of 
        /// the map being updated.
        /// </summary>
        GridVector[] PositionsToAdd(GridVector cell, NavigationMap map);

        /// <summary>
        /// Given a cell in the navigation path and information about the map 
        /// as the navigation path is being generated, this returns 
        /// the heat of the cell within the navigation map.
        /// </summary>
        int HeatToSet(GridVector cell, NavigationMap map);
    }
}
