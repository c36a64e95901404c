// Stand-in for Unity Ads (UnityEngine.Advertisements) as UnityAdvertProvider calls it: there is never an ad.
// IsReady is false, placements are NotAvailable, and Show reports Failed to the caller's resultCallback at once.
// The placements asked for are kept for a test to read; each ask and show is logged.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public enum PlacementState
    {
        Ready,
        NotAvailable
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static readonly object Gate = new object();
        private static readonly List<string> shown = new List<string>();

        /// <summary>The placement of every Show call, in order (null for the default placement).</summary>
        public static List<string> ShowRequests
        {
            get { lock (Gate) { return new List<string>(shown); } }
        }

        public static bool IsReady()
        {
            return IsReady(null);
        }

        public static bool IsReady(string placementId)
        {
            Console.WriteLine("[Ads] " + (placementId ?? "default placement") + ": no ad ready");
            return false;
        }

        public static PlacementState GetPlacementState(string placementId)
        {
            return PlacementState.NotAvailable;
        }

        public static void Show(ShowOptions showOptions)
        {
            Show(null, showOptions);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("[Ads] show " + (placementId ?? "default placement") + ": no ad, Failed");
            lock (Gate)
            {
                shown.Add(placementId);
            }
            if (showOptions != null && showOptions.resultCallback != null)
            {
                // The callback runs before Show returns. Unity Ads calls it later, once the ad has
                // closed.
                showOptions.resultCallback(ShowResult.Failed);
            }
        }
    }
}
