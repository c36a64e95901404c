/*
 * Maps the two-player Faction and GameOverResult enums onto each other: opponent lookup, faction
 * name, and win, loss or draw queries for a given side. Each switch treats only Player1 and
 * Player2 (or Faction1Wins and Faction2Wins) as real sides. Any other value, Draw included, falls
 * through to Unassigned or false, so a draw and an unrecognised result look the same to callers.
 * GetOutcomeString is built on WinningFaction.
 */
using System;
using Zeus.Messaging;

namespace Zeus.Simulation
{
	using Zeus.Gameplay;

	/// <summary>
    /// Extra functions for the Enums we've defined in this project.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Swaps Player1 and Player2. Unassigned, or any other value, yields Unassigned.
        /// </summary>
        public static Faction Enemy(this Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return Faction.Player2;
                case Faction.Player2:
                    return Faction.Player1;
                default:
                    return Faction.Unassigned;
            }
        }

		/// <summary>
		/// Enum.GetName returns null for a value that is not a defined Faction member.
		/// </summary>
		public static string GetName(this Faction faction) => Enum.GetName(typeof(Faction), faction);
		
        /// <summary>
        /// Return true if state represents/a faction has won.
        /// </summary>
        public static bool DidFactionWin(this GameOverResult state, Faction playerFaction)
        {
            switch (state)
            {
                case GameOverResult.Faction1Wins:
                    return playerFaction == Faction.Player1;
                case GameOverResult.Faction2Wins:
                    return playerFaction == Faction.Player2;
                // A draw, like any unlisted result, counts as neither a win nor a loss for either
                // side. DidFactionLose below mirrors this.
                case GameOverResult.Draw:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Return true if state represents/a faction has lost.
        /// </summary>
        public static bool DidFactionLose(this GameOverResult state, Faction playerFaction)
        {
            switch (state)
            {
                case GameOverResult.Faction1Wins:
                    return playerFaction == Faction.Player2;
                case GameOverResult.Faction2Wins:
                    return playerFaction == Faction.Player1;
                case GameOverResult.Draw:
                default:
                    return false;
            }
        }
		
		/// <summary>
		/// Draw and unrecognised results both give Unassigned, which GetOutcomeString reads as a
		/// draw.
		/// </summary>
		public static Faction WinningFaction(this GameOverResult state)
		{
			switch (state)
			{
				case GameOverResult.Faction1Wins:
					return Faction.Player1;
				case GameOverResult.Faction2Wins:
					return Faction.Player2;
				case GameOverResult.Draw:
				default:
					return Faction.Unassigned;
			}
		}

		public static Faction LosingFaction(this GameOverResult state)
		{
			switch (state)
			{
				case GameOverResult.Faction2Wins:
					return Faction.Player1;
				case GameOverResult.Faction1Wins:
					return Faction.Player2;
				case GameOverResult.Draw:
				default:
					return Faction.Unassigned;
			}
		}
		
		/// <summary>
		/// Worked example: Faction2Wins with playerFaction Player1 gives winner Player2, which
		/// differs from Player1, so the result is "Loss". A decisive result with an Unassigned
		/// playerFaction also returns "Loss".
		/// </summary>
		public static string GetOutcomeString(this GameOverResult state, Faction playerFaction)
		{
			Faction winnerFaction = WinningFaction(state);
			if (winnerFaction == Faction.Unassigned) {
				return "Draw";
			}
			else if (winnerFaction == playerFaction) {
				return "Win";
			}
			return "Loss";
		}
	}
	
	
}
