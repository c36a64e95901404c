/*
 * Callback notified when a rejoin happens and when preloading completes.
 */
using UnityEngine;

namespace ZeusServer.ZeusSimulation.Game
{
    public interface IRejoinCallback
    {
        void NotifyRejoin();
        void NotifyPreloadComplete();
    }
}
