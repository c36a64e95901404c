// Stand-in only (no Unity counterpart as such): the frame runner the Player calls, standing in for the engine's
// player loop. Step advances Time, loads the scenes asked for, completes finished async operations, runs Start,
// FixedUpdate, Update, Invoke timers, coroutines, LateUpdate, end-of-frame coroutines and then the Destroys that
// are due. An exception in a component's method is logged (Debug.LogException) and the frame goes on.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static bool stepping;
        private static float fixedAccumulator;

        /// <summary>True once Application.Quit has been called: the Player should stop running frames.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame; deltaTime is the real time in seconds since the previous frame.</summary>
        public static void Step(float deltaTime)
        {
            if (stepping) throw new InvalidOperationException("PlayerLoop.Step called from inside a frame");
            stepping = true;
            try
            {
                Time.BeginFrame(deltaTime);
                SceneManagement.SceneManager.ProcessPending();
                Engine.PollOperations();
                Engine.RunStarts();

                fixedAccumulator += Time.deltaTime;
                float step = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
                for (int i = 0; fixedAccumulator >= step && i < 8; i++)
                {
                    fixedAccumulator -= step;
                    Time.fixedTime += step;
                    Engine.RunUpdates("FixedUpdate");
                }
                if (fixedAccumulator > step) fixedAccumulator = 0f;

                Engine.RunUpdates("Update");
                Engine.ProcessInvokes();
                CoroutineRunner.Pump();
                Engine.RunUpdates("LateUpdate");
                CoroutineRunner.PumpEndOfFrame();
                Engine.ProcessDestroys();
                Engine.Sweep();
            }
            finally
            {
                stepping = false;
            }
        }
    }
}
