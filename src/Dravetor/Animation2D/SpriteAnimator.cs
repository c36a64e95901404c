using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dravetor.Animation2D
{
    /// <summary>
    /// Plays flip-book sprite animations on the SpriteRenderer of its object: Play(name) picks a clip, each frame moves
    /// the tick on by the clip's frame rate; at the end of a clip that does not loop OnEndCallback runs once.
    /// </summary>
    public class SpriteAnimator : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimationClip[] animations = new SpriteAnimationClip[0];

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        private Dictionary<string, SpriteAnimationClip> clipsByName;

        public SpriteAnimationClip CurrentClip { get; private set; }
        public int CurrentTick { get; private set; }
        public float CurrentAccumTime { get; private set; }
        public bool IsPaused { get; set; }

        /// <summary>Runs once when the current clip ends (a looping clip: at the end of each loop, then cleared).</summary>
        public Action OnEndCallback { get; set; }

        private void Awake()
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
            BuildLookup();
        }

        private void BuildLookup()
        {
            clipsByName = new Dictionary<string, SpriteAnimationClip>();
            if (animations == null)
            {
                return;
            }
            for (int i = 0; i < animations.Length; i++)
            {
                if (animations[i] != null && !string.IsNullOrEmpty(animations[i].name))
                {
                    clipsByName[animations[i].name] = animations[i];
                }
            }
        }

        public bool HasClip(string clipName)
        {
            if (clipsByName == null)
            {
                BuildLookup();
            }
            return clipName != null && clipsByName.ContainsKey(clipName);
        }

        /// <summary>Plays the named clip; restart starts it from its first frame even when it is already playing.</summary>
        public void Play(string clipName, bool restart)
        {
            if (clipsByName == null)
            {
                BuildLookup();
            }

            SpriteAnimationClip clip;
            if (clipName == null || !clipsByName.TryGetValue(clipName, out clip))
            {
                return;
            }

            if (clip == CurrentClip && !restart)
            {
                return;
            }

            CurrentClip = clip;
            IsPaused = false;
            SetTimeData(0f, 0);
        }

        /// <summary>Sets where the current clip is: the time within the frame and the frame.</summary>
        public void SetTimeData(float accumTime, int tick)
        {
            CurrentAccumTime = accumTime;
            CurrentTick = tick;
            ShowFrame();
        }

        private void ShowFrame()
        {
            if (CurrentClip == null || CurrentClip.clips == null || CurrentClip.clips.Length == 0)
            {
                return;
            }
            CurrentTick = Mathf.Clamp(CurrentTick, 0, CurrentClip.clips.Length - 1);
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = CurrentClip.clips[CurrentTick];
            }
        }

        private void Update()
        {
            if (IsPaused || CurrentClip == null || CurrentClip.clips == null || CurrentClip.clips.Length == 0)
            {
                return;
            }

            float frameTime = CurrentClip.framesPerSecond > 0f ? 1f / CurrentClip.framesPerSecond : 0f;
            CurrentAccumTime += Time.deltaTime;
            if (frameTime <= 0f)
            {
                return;
            }

            while (CurrentAccumTime >= frameTime)
            {
                CurrentAccumTime -= frameTime;
                CurrentTick++;
                if (CurrentTick >= CurrentClip.clips.Length)
                {
                    if (CurrentClip.loop)
                    {
                        CurrentTick = 0;
                    }
                    else
                    {
                        CurrentTick = CurrentClip.clips.Length - 1;
                        IsPaused = true;
                    }
                    RunEndCallback();
                    if (IsPaused)
                    {
                        break;
                    }
                }
            }
            ShowFrame();
        }

        private void RunEndCallback()
        {
            Action callback = OnEndCallback;
            OnEndCallback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
