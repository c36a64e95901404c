using System;
using UnityEngine;

namespace Dravetor.Animation2D
{
    /// <summary>A named flip-book animation: its frames (clips) played at framesPerSecond, looping or not.</summary>
    [Serializable]
    public class SpriteAnimationClip
    {
        public string name;
        public Sprite[] clips = new Sprite[0];
        public float framesPerSecond = 30f;
        public bool loop = true;
    }
}
