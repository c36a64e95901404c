/*
 * Serializable data for one lightning effect: endpoints, effect type, shape and timing values,
 * movement speed, and a scale that defaults to 0.5.
 */
using Zeus.Gameplay;
using Zeus.Messaging;
using log4net;
using UnityEngine;

namespace Zeus
{
    [System.Serializable]
    public class LightningEffectConfiguration
    {
        public Vector3 origin;
        public Vector3 destination;
        public LightningEffectType type;
        public float volatility;
        public float noise;
        public float partsLength;
        public float duration;
        public float freezeTime;

        public float moveSpeed;
        public float scale = 0.5f;
    }
}
