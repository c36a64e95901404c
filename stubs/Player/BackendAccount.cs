// Stand-in for the game's backend, not this project's: its settings for the account (the oldest client it answers,
// the terms a player must confirm), each from data/Backend.json unless the state folder's settings.json sets it.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace Player
{
    public sealed partial class Backend
    {
        private JsonNode Setting(string name)
        {
            string file = Path.Combine(stateDir, "settings.json");
            JsonNode overridden = File.Exists(file) ? ReadJson(file)[name] : null;
            return overridden ?? starting[name];
        }

        // a client older than MinClientVersion is told to update (a version it cannot read is not)
        private bool TooOld(string clientVersion)
        {
            Version client, least;
            return Version.TryParse(clientVersion, out client) && Version.TryParse((string)Setting("MinClientVersion"), out least) && client < least;
        }

        // the player has not confirmed the terms of TermsVersion (0: no terms to confirm)
        private bool TermsDue(Account player)
        {
            return Int(Setting("TermsVersion")) > Int(player.State["TermsConfirmed"]);
        }
    }
}
