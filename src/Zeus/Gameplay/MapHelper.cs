/*
 * Converts between the simulation's integer grid, running 0 to playingFieldSize - 1 on each axis,
 * and world space over x -10.4 to 10.4 and y -5.2 to 16.4, with X mirrored for the second player.
 * It also derives sprite sorting order from height, scales grid deltas to world deltas, and snaps
 * positions to the middle of coarse cells. RunTest2D checks that grid-to-world-to-grid conversions
 * return the starting cell.
 */
using UnityEngine;

using Zeus.Simulation;

namespace Zeus.Gameplay
{
	public class MapHelper {
		public const float friendlyX = -10.4f;
		public const float enemyX = 10.4f;

		public const float bottomY = -5.2f;
		public const float topY = 16.4f;

		/// <summary>
		/// These fixed layers lie below -32068, the lowest order GetSortOrderForHeight gives inside
		/// the field, and health bars at 1000 sit above its highest order, 700.
		/// </summary>
		public const int BACKGROUND_LAYER_SORTING_ORDER = -32002 - 100;
		public const int PLOT_LAYER_SORTING_ORDER = -32001 - 100;
		public const int SHADOW_LAYER_SORTING_ORDER = -32000 - 100;
		public const int GROUND_FX_SORTING_ORDER = -31999 - 100;
		public const int HEALTH_BAR_LAYER_SORTING_ORDER = 1000;

		const float SORT_ORDER_RANGE_MIN = -32068f;
		const float SORT_ORDER_RANGE = 32768;

		/// <summary>
		/// Lower positions get higher orders and so draw in front. Example: topY gives -32068,
		/// bottomY gives -32068 + 32768 = 700, and the midpoint 5.6 gives -15684. Heights outside
		/// the field extrapolate past these values.
		/// </summary>
		public static int GetSortOrderForHeight( float yHeight )
		{
			float percent = 1.0f - ( yHeight - bottomY ) / ( topY - bottomY );
			return (int)( SORT_ORDER_RANGE_MIN + percent * SORT_ORDER_RANGE );
		}

		/// <summary>
		/// Linear mapping: grid x 0 goes to -10.4 and x playingFieldSize - 1 goes to 10.4, reversed
		/// for the second player. Y always runs from bottomY up to topY.
		/// </summary>
		public static Vector3 GridToWorldPosition( GridVector gridPosition, bool isSecondPlayer = false )
		{
			float fractionToRight = (float)gridPosition.x / ( ZeusSimulation.playingFieldSize - 1 );

			if ( isSecondPlayer )
			{
				fractionToRight = 1f - fractionToRight;
			}

			float fractionToTop = (float)gridPosition.y / ( ZeusSimulation.playingFieldSize - 1 );

			float X = MapHelper.friendlyX + ( ( MapHelper.enemyX - MapHelper.friendlyX ) * fractionToRight);
			float Y = MapHelper.bottomY + ( ( MapHelper.topY - MapHelper.bottomY ) * fractionToTop);
			var worldPosition = new Vector3( X, Y, 0 );

			return worldPosition;
		}

		/// <summary>
		/// Inverse of GridToWorldPosition, rounded to the nearest cell; world points outside the
		/// field give coordinates outside the grid.
		/// </summary>
		public static GridVector WorldToGridPosition( Vector3 worldPosition, bool isSecondPlayer = false )
		{
			float fractionToRight = ( worldPosition.x - MapHelper.friendlyX ) / ( MapHelper.enemyX - MapHelper.friendlyX );

			if ( isSecondPlayer )
			{
				fractionToRight = 1f - fractionToRight;
			}

			float fractionToTop = ( worldPosition.y - MapHelper.bottomY ) / ( MapHelper.topY - MapHelper.bottomY );

			int X = Mathf.RoundToInt( fractionToRight * ( ZeusSimulation.playingFieldSize - 1 ) );
			int Y = Mathf.RoundToInt( fractionToTop * ( ZeusSimulation.playingFieldSize - 1 ) );

			var gridPosition = new GridVector( X, Y);

			return gridPosition;
		}

		/// <summary>
		/// 20.8 and 21.6 are the field's world width and height. With no origin shift, this
		/// converts a grid offset into a world offset.
		/// </summary>
		public static Vector3 GridToWorld( Vector3 input )
		{
			// co-ordinates for top-right of map
			float maxPossibleWorldX = 20.8f;
			float maxPossibleWorldY = 21.6f;

			float scaledX = input.x * maxPossibleWorldX / ( ZeusSimulation.playingFieldSize - 1 );
			float scaledY = input.y * maxPossibleWorldY / ( ZeusSimulation.playingFieldSize - 1 );

			return new Vector3( scaledX, scaledY, 0 );
		}

		public static Vector3 GridToWorld(GridVector input)
		{
			// co-ordinates for top-right of map
			float maxPossibleWorldX = 20.8f;
			float maxPossibleWorldY = 21.6f;

			float scaledX = input.x * maxPossibleWorldX / (ZeusSimulation.playingFieldSize - 1);
			float scaledY = input.y * maxPossibleWorldY / (ZeusSimulation.playingFieldSize - 1);

			return new Vector3(scaledX, scaledY, 0);
		}

		/// <summary>
		/// Tests coordinates beyond the playing field as well; it stops at the first mismatch for
		/// either player.
		/// </summary>
		public static void RunTest2D()
		{
			for ( int y = 0; y < HEALTH_BAR_LAYER_SORTING_ORDER; y++ )	/* Just pick some arbitrary tile height */
			{
				for ( int x = 0; x < HEALTH_BAR_LAYER_SORTING_ORDER; x++ )	/* Just pick some arbitrary tile width */
				{
					GridVector ogGrid = new GridVector(x, y );

					Vector3 world = MapHelper.GridToWorldPosition(ogGrid, false);

					GridVector convertedGrid = MapHelper.WorldToGridPosition(world, false );

					if (convertedGrid != ogGrid)
					{
						Debug.Log("(first player)" + convertedGrid.ToString() + ": failed. Initial: " + ogGrid);
						return;
					}

					world = MapHelper.GridToWorldPosition(ogGrid, true );

					convertedGrid = MapHelper.WorldToGridPosition(world, true );

					if (convertedGrid != ogGrid)
					{
						Debug.Log("(second player)" + convertedGrid.ToString() + ": failed. Initial: " + ogGrid);
						return;
					}
				}
			}

			Debug.Log("RunTest2D::Passed");
		}

		/// <summary>
		/// Snaps to cells 25 by 20 grid units and returns the cell centre. Example: grid (60, 47)
		/// gives cell (2, 2), base (50, 40), centre (62, 50). The int cast truncates toward zero,
		/// so grid x -5 also lands in cell 0.
		/// </summary>
		public static Vector3 SnapWorldPositionToFineGrid( Vector3 worldPosition, bool isSecondPlayer )
		{
			var gridPosition = WorldToGridPosition( worldPosition, isSecondPlayer );
			GridVector cellPosition = new GridVector( (int)( gridPosition.x / 25f ), (int)( gridPosition.y / 20f ) );
			GridVector snappedGridPosition = new GridVector( (int)( cellPosition.x * 25f ), (int)( cellPosition.y * 20f ) );
			GridVector snappedToMiddleGridPosition = snappedGridPosition + new GridVector( 12f, 10f );

			return GridToWorldPosition( snappedToMiddleGridPosition, isSecondPlayer );
		}

	}
}
