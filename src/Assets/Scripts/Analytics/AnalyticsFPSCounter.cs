/*
 * Measures frame times for analytics. Init must run first, because it stamps the start time and
 * creates the arrays. Each NotifyFrame adds the milliseconds since the last call and counts the
 * frame into one bucket. The getters turn these totals into an average rate and per-bucket
 * percentages.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    public class AnalyticsFPSCounter
    {
        private DateTime lastFrame;
        private long frameTimes;
        private long frames;

        private long[] frameClasses;
        private long[] frameClassCounter;

        public AnalyticsFPSCounter()
        {
        }

        public void Init()
        {
            lastFrame = DateTime.UtcNow;
            frameTimes = 0;
            frames = 0;
            frameClasses = new long[7];
            frameClassCounter = new long[7];
            // Fills six of the seven thresholds in ms (200, 66, 40, 28, 22, 18), and the last
            // stays 0. A 50 ms frame lands in the 40 bucket, the first one it exceeds.
            for (int i = 0; i < frameClasses.Length - 1; i++)
                frameClasses[i] = (long)((1f / (i + 0.5f)) * 100f);
        }

        public void NotifyFrame()
        {
            frames += 1;

            DateTime now = DateTime.UtcNow;
            long sinceLast = (now - lastFrame).Ticks / TimeSpan.TicksPerMillisecond;
            lastFrame = now;
            frameTimes += sinceLast;

            for (int i = 0; i < frameClasses.Length; i++)
            {
                if (sinceLast > frameClasses[i])
                {
                    frameClassCounter[i]++;
                    break;
                }
            }
        }

        public float getFPS()
        {
            // 1000 ms over 50 frames is a 20 ms average, which gives 50 fps.
            return 1000 / ((float)frameTimes / frames);
        }

        public float[] getFPSClasses()
        {
            float[] retval = new float[frameClasses.Length];
            for (int i = 0; i < frameClasses.Length; i++)
                retval[i] = ((float)frameClassCounter[i] / frames) * 100f;

            return retval;
        }
    }
}
