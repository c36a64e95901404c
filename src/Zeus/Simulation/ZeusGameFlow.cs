/*
 * Tracks one match's lifecycle: whether it has started or finished, and which factions have
 * finished preloading, in an array sized to the Faction enum and indexed by each faction's numeric
 * value. NotifyPreloadComplete returns true once both Player1 and Player2 are marked.
 * NotifyGameOver clears started and sets finished. Reset clears both flags but leaves the preload
 * marks set.
 */
using System;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class ZeusGameFlow : IReportGameResult
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusGameFlow));
        protected string MatchID;
        protected string EndpointURL;
        protected readonly bool isLocal;
        protected readonly bool[] preloadComplete;

        public ZeusGameFlow(bool isLocal)
        {
            MatchID = string.Empty;
            // Defaults that stay until Init supplies the match id and endpoint.
            EndpointURL = "localhost";
            this.isLocal = isLocal;
            preloadComplete = new bool[Enum.GetValues(typeof(Faction)).Length];
        }

        #region IReportGameResult

        public bool IsGameStarted { get; protected set; }
        public bool IsGameFinished { get; protected set; }
        public bool HasDataToReport { get; protected set; }
        public bool IsGameAlreadyReported { get; protected set; }


        public void Init(string matchid, string endpointurl)
        {
            MatchID = matchid;
            EndpointURL = endpointurl;
        }

        public virtual void NotifyGameStarted()
        {
            IsGameStarted = true;
        }

        public bool NotifyPreloadComplete(Faction faction)
        {
            preloadComplete[(sbyte) faction] = true;
            return preloadComplete[(sbyte) Faction.Player1] && preloadComplete[(sbyte) Faction.Player2];
        }


        public virtual void NotifyGameOver(int player1Towers, int player2Towers, string fatal = null)
        {
            IsGameStarted = false;
            IsGameFinished = true;
        }

        public void Reset()
        {
            IsGameStarted = false;
            IsGameFinished = false;
        }
        #endregion
    }
}
