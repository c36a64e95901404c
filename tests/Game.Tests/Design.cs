using System;
using System.IO;
using WyrmTale;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The shipped design data (data/design.json), optionally edited by a test before it is read.
    /// </summary>
    public static class Design
    {
        public static string Path(string file)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(System.IO.Path.Combine(dir.FullName, "data", file)))
            {
                dir = dir.Parent;
            }
            return System.IO.Path.Combine(dir.FullName, "data", file);
        }

        public static JSON Json()
        {
            return new JSON { serialized = File.ReadAllText(Path("design.json")) };
        }

        public static DesignDataLite Load(Action<JSON> edit = null)
        {
            var json = Json();
            // The edit is applied before SetDesignData, so the design reads the edited values.
            edit?.Invoke(json);
            var design = new DesignDataLite();
            design.SetDesignData(json);
            return design;
        }

        /// <summary>The entry with the given id of one of the design data's tables.</summary>
        public static JSON Entry(JSON json, string table, int id)
        {
            foreach (var entry in json.ToArray<JSON>(table))
            {
                // Convert.ToInt32 reads the id whatever numeric form the JSON gave it. With no
                // match, Entry returns null.
                if (Convert.ToInt32(entry["id"]) == id)
                {
                    return entry;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A match as the game server hosts one: both decks set from the design data's cards (or the given ones), game mode 0.
    /// </summary>
    public class Match : AZeusGame
    {
        public static readonly int[] Deck = { 1, 2, 3, 4, 5, 6 };

        public Match(IDesignDataLite design) : this(design, Deck)
        {
        }

        public Match(IDesignDataLite design, int[] deck) : base(design, 0, new ZeusGameFlow(true), new ZeusMatchProperties())
        {
            foreach (var faction in new[] { Faction.Player1, Faction.Player2 })
            {
                SetPlayerDeck(faction, deck, new int[deck.Length], 30, 0, 10, 0, 11, 0);
            }
        }

        public ZeusSimulation Simulation => simulation;

        public void Start()
        {
            // Both factions report their preload done, and Started calls this before any tick. The
            // taunt tests build their matches without calling it.
            NotifyPreLoadComplete(Faction.Player1, null);
            NotifyPreLoadComplete(Faction.Player2, null);
        }
    }
}
