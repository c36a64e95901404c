/*
 * Holds the fixed grid layout of a two-player playing field as static data. It has plain GridRect
 * rectangles for the field, each player's half, two bridges and two end zones, and CorrectionArea
 * tables that pair a rectangle with one CorrectionDirection per cell. The class has no methods.
 * Every Map holds exactly (Right − Left + 1) × (Top − Bottom + 1) entries, so Bounds edges count
 * inclusively, and any edit to a rectangle needs a matching edit to its Map. The layout is
 * mirror-symmetric: columns pair as x and 39 − x between the players, and rows pair as y and 23 −
 * y; mirrored maps swap Left with Right or Up with Down.
 */
using Zeus.Simulation;

namespace Zeus
{
	/// <summary>
	/// The class is neither static nor sealed, and most tables are protected, so they are reached
	/// from derived classes; only the width constant, PlayingField and GapRegions are public.
	/// </summary>
	public class SpawnRulesData
	{
		/// <summary>
		/// Public, while its height partner below is protected, so only the width is visible
		/// outside the class and its subclasses.
		/// </summary>
		public const int PlayingFieldFineGridCellWidth = 25;
		protected const int PlayingFieldFineGridCellHeight = 20;

		/// <summary>
		/// Four placement modes. None comes first, so it is the value 0 that an unassigned
		/// PlacementType field holds by default.
		/// </summary>
		public enum PlacementType
		{
			None,
			Anywhere,
			SpawnInTerritory,
			SpawnAnywhere
		}

		/// <summary>
		/// Covers columns 4–6 and rows 9–14, which is 3 × 6 = 18 cells, so the map is read in rows
		/// of three even though the source wraps it in pairs. Read that way, the rows are R N N, R
		/// R N, R R R, R R R, R R N, R N N. Only None and Right appear, the leftmost column is
		/// Right in every row, and the row list reads the same from either end, matching the
		/// bounds' symmetry around row 11.5.
		/// </summary>
		protected static readonly CorrectionArea Castle1CorrectionArea = new CorrectionArea()
		{
			Map = new[]
			{
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None
			},
			Bounds = new GridRect
			{
				Left = 4,
				Bottom = 9,
				Right = 6,
				Top = 14
			}
		};

		/// <summary>
		/// Columns 4–7 by rows 13–17 gives 4 × 5 = 20 entries, read in rows of four. It overlaps
		/// Castle1CorrectionArea in rows 13–14 and columns 4–6, so those cells appear in both
		/// tables. It adds Up to the Right/None mix, and Castle1BottomCorrectionArea is its
		/// vertical mirror, with rows y and 23 − y and Up swapped for Down.
		/// </summary>
		protected static readonly CorrectionArea Castle1TopCorrectionArea = new CorrectionArea()
		{

			Map = new[]
			{
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.None,CorrectionArea.CorrectionDirection.None, 
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right
			},
			Bounds = new GridRect
			{
				Left = 4,
				Bottom = 13,
				Right = 7,
				Top = 17
			}
		};

		/// <summary>
		/// Columns 4–7, rows 6–10, 20 entries in rows of four; it overlaps Castle1CorrectionArea in
		/// rows 9–10. Check of the mirror with the top table: its first row N N D R matches the top
		/// table's last row N N U R, with Up turned to Down.
		/// </summary>
		protected static readonly CorrectionArea Castle1BottomCorrectionArea = new CorrectionArea()
		{
			Map = new[]
			{
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None
			},
			Bounds = new GridRect()
			{
				Left = 4,
				Bottom = 6,
				Right = 7,
				Top = 10
			}
		};

		/// <summary>
		/// Mirror of Castle1CorrectionArea across the field: columns 33–35 pair with 6–4 (33 + 6 =
		/// 39). Each row of three is reversed with Right turned to Left, so the first row R N N
		/// becomes N N L and R R N becomes N L L.
		/// </summary>
		protected static readonly CorrectionArea Castle2CorrectionArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.None,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.None,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left
				},
			Bounds = new GridRect
			{
				Left = 33,
				Bottom = 9,
				Right = 35,
				Top = 14
			}
		};

		/// <summary>
		/// Columns 32–35 mirror Castle1TopCorrectionArea's columns 7–4. For example, that table's
		/// row U R R N becomes N L L U here. Keep the two in step when either is edited, or the
		/// symmetry between the players is lost.
		/// </summary>
		protected static readonly CorrectionArea Castle2TopCorrectionArea = new CorrectionArea()
		{

			Map = new[]
			{
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None
			},
			Bounds = new GridRect
			{
				Left = 32,
				Bottom = 13,
				Right = 35,
				Top = 17
			}
		};

		/// <summary>
		/// Mirror of Castle1BottomCorrectionArea, so D D R R there becomes L L D D here. It is also
		/// the vertical mirror of Castle2TopCorrectionArea, with rows 6–10 pairing with 17–13.
		/// </summary>
		protected static readonly CorrectionArea Castle2BottomCorrectionArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.None,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None
				},
			Bounds = new GridRect
			{
				Left = 32,
				Bottom = 6,
				Right = 35,
				Top = 10
			}
		};


		/// <summary>
		/// Spans columns 4–35 and rows 0–23, which is 32 × 24 cells counting both edges. Every
		/// other rectangle in the class lies inside it, and its column range gives the mirror rule
		/// x ↔ 39 − x (4 + 35) that the other tables follow.
		/// </summary>
		public static readonly GridRect PlayingField = new GridRect()
		{
			Left = 4,
			Bottom = 0,
			Right = 35,
			Top = 23
		};

		/// <summary>
		/// The 14 columns 4–17, full height. Columns 18–21 between the two players' areas belong to
		/// neither area, and both bridge rectangles span exactly that band.
		/// </summary>
		protected static readonly GridRect Player1Area = new GridRect()
		{
			Left = 4,
			Bottom = 0,
			Right = 17,
			Top = 23
		};

		/// <summary>
		/// Mirror of Player1Area, since 22 + 17 = 39 and 35 + 4 = 39; it is also 14 columns wide.
		/// </summary>
		protected static readonly GridRect Player2Area = new GridRect()
		{
			Left = 22,
			Bottom = 0,
			Right = 35,
			Top = 23
		};

		/// <summary>
		/// Crosses the whole 18–21 band between the player areas and is two rows tall (18–19).
		/// BottomBridge is its vertical mirror (4 + 19 = 23, 5 + 18 = 23).
		/// </summary>
		protected static readonly GridRect TopBridge = new GridRect()
		{
			Left = 18,
			Bottom = 18,
			Right = 21,
			Top = 19
		};

		/// <summary>
		/// Rows 4–5 match the rows of the lower tower areas, as rows 18–19 of the top bridge match
		/// the upper ones.
		/// </summary>
		protected static readonly GridRect BottomBridge = new GridRect()
		{
			Left = 18,
			Bottom = 4,
			Right = 21,
			Top = 5
		};

		/// <summary>
		/// A 2 × 2 block at columns 12–13 and rows 18–19, on the same rows as TopBridge. Read as
		/// rows of two, its map is D R then U R. The right column is Right in both rows, and the
		/// left column is Down in one row and Up in the other.
		/// </summary>
		protected static readonly CorrectionArea Player1UpperTowerArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right
				},
			Bounds = new GridRect
			{
				Left = 12,
				Bottom = 18,
				Right = 13,
				Top = 19
			}
		};

		/// <summary>
		/// Same map as the upper tower though it sits at rows 4–5. Flipping D R / U R vertically
		/// and swapping Up with Down gives D R / U R again, so the identical array still keeps the
		/// y ↔ 23 − y symmetry.
		/// </summary>
		protected static readonly CorrectionArea Player1LowerTowerArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right
				},
			Bounds = new GridRect
			{
				Left = 12,
				Bottom = 4,
				Right = 13,
				Top = 5
			}
		};

		/// <summary>
		/// Columns 26–27 mirror 13–12. Reversing each row of Player1UpperTowerArea and turning
		/// Right into Left gives this map: D R becomes L D, and U R becomes L U.
		/// </summary>
		protected static readonly CorrectionArea Player2UpperTowerArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up
				},
			Bounds = new GridRect
			{
				Left = 26,
				Bottom = 18,
				Right = 27,
				Top = 19
			}
		};

		/// <summary>
		/// Identical to Player2UpperTowerArea, for the same reason the two Player 1 tower maps
		/// match.
		/// </summary>
		protected static readonly CorrectionArea Player2LowerTowerArea = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up
				},
			Bounds = new GridRect
			{
				Left = 26,
				Bottom = 4,
				Right = 27,
				Top = 5
			}
		};
		/// <summary>
		/// Seven columns (19–25) by twelve rows (12–23) gives 84 entries, and the source wraps each
		/// row as four then three. Counting Left cells per row in map order gives 0, 1, 2, 3, 4, 5,
		/// 6, then 7 for the last five rows, with Down in the rest, so the split between Down and
		/// Left is a diagonal growing from the left edge. The columns reach past Player1Area into
		/// the 19–21 band and into Player2Area's columns 22–25.
		/// </summary>
		protected static readonly CorrectionArea Player1GainedTerritoryUpper = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left
				},
			Bounds = new GridRect
			{
				Left = 19,
				Bottom = 12,
				Right = 25,
				Top = 23
			}
		};

		/// <summary>
		/// Covers rows 0–11, so with the upper table it spans the full 0–23 height at columns 19–25
		/// without overlap. It is the vertical mirror of Player1GainedTerritoryUpper. The first
		/// five rows are all Left, the Up cells per row then grow from 1 to 7 from the right edge,
		/// and it ends on an all-Up row to match the upper table's all-Down first row.
		/// </summary>
		protected static readonly CorrectionArea Player1GainedTerritoryLower = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up
				},
			Bounds = new GridRect
			{
				Left = 19,
				Bottom = 0,
				Right = 25,
				Top = 11
			}
		};

		/// <summary>
		/// Columns 14–20 mirror columns 25–19 of Player1GainedTerritoryUpper. Each row is reversed
		/// with Left turned to Right, so the second row L D D D D D D becomes D D D D D D R. The
		/// columns overlap Player1Area at 14–17, and columns 19–20 also lie in Player 1's gained
		/// tables, so those cells appear in both players' tables.
		/// </summary>
		protected static readonly CorrectionArea Player2GainedTerritoryUpper = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right
				},
			Bounds = new GridRect
			{
				Left = 14,
				Bottom = 12,
				Right = 20,
				Top = 23
			}
		};

		/// <summary>
		/// Rows 0–11 below Player2GainedTerritoryUpper. Right fills the first five rows, then Up
		/// grows from the left edge one cell more per row until the last row is all Up, mirroring
		/// Player1GainedTerritoryLower.
		/// </summary>
		protected static readonly CorrectionArea Player2GainedTerritoryLower = new CorrectionArea()
		{
			Map = new[]
				{
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up
				},
			Bounds = new GridRect
			{
				Left = 14,
				Bottom = 0,
				Right = 20,
				Top = 11
			}
		};

		/// <summary>
		/// Ten columns (4–13), full height, lying inside Player1Area. Its right edge is column 13,
		/// the right edge of both Player 1 tower areas.
		/// </summary>
		protected static readonly GridRect Player1EndZone = new GridRect()
		{
			Left = 4,
			Bottom = 0,
			Right = 13,
			Top = 23
		};

		/// <summary>
		/// Mirror of Player1EndZone (26 + 13 = 39). It starts at column 26, where the Player 2
		/// tower areas start.
		/// </summary>
		protected static readonly GridRect Player2EndZone = new GridRect()
		{
			Left = 26,
			Bottom = 0,
			Right = 35,
			Top = 23
		};

		/// <summary>
		/// Three strips on columns 19–20, the middle two columns of the 18–21 band, at rows 0–3,
		/// 6–17 and 20–23. Together with the bridge rows 4–5 and 18–19, they cover all 24 rows of
		/// those two columns without overlap.
		/// </summary>
		public static readonly CorrectionArea[] GapRegions = new[]
		{
			new CorrectionArea()
			{
				// Each map is two wide, giving 2 × 4 = 8, 2 × 12 = 24 and 2 × 4 = 8 entries. Every
				// inner row is a Left/Right pair, which is its own mirror under x ↔ 39 − x. The
				// end rows hold Up Up or Down Down: the lowest strip ends with Up, the middle one
				// starts with Down and ends with Up, and the top one starts with Down.
				Map = new[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up
				},
				Bounds = new GridRect
				{
					Left = 19,
					Bottom = 0,
					Right = 20,
					Top = 3
				}
			},
			new CorrectionArea()
			{
				Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up
				},
				Bounds = new GridRect
				{
					Left = 19,
					Bottom = 6,
					Right = 20,
					Top = 17
				}
			},
			new CorrectionArea()
			{
				Map = new[]
				{
					CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Right
				},
				Bounds = new GridRect
				{
					Left = 19,
					Bottom = 20,
					Right = 20,
					Top = 23
				}
			}
		};
	}
}
