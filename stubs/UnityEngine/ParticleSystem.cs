// Stand-in for UnityEngine.ParticleSystem: holds its play state and main/emission settings; emits nothing visible.
// A played system plays for main.duration (Time.time) unless it loops; Play/Stop/Clear/Pause reach its child systems
// when withChildren.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Nothing is simulated. Simulate does nothing, time is a plain stored value that never
    /// advances, and the particle count changes only through Emit, Stop and Clear.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public class ParticleSystem : Component
    {
        private bool playing;
        private bool paused;
        private float playStart;
        private int count;

        internal float duration_ = 5f;
        internal bool loop_ = true;
        internal MinMaxCurve startLifetime_ = new MinMaxCurve(5f);
        internal MinMaxCurve startSpeed_ = new MinMaxCurve(5f);
        internal MinMaxCurve startSize_ = new MinMaxCurve(1f);
        internal MinMaxCurve startDelay_ = new MinMaxCurve(0f);
        internal MinMaxGradient startColor_ = new MinMaxGradient(Color.white);
        internal float simulationSpeed_ = 1f;
        internal bool playOnAwake_ = true;
        internal int maxParticles_ = 1000;
        internal bool emissionEnabled_ = true;
        internal MinMaxCurve rateOverTime_ = new MinMaxCurve(10f);

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curveMultiplier = 1f; curve = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = 0; constantMax = multiplier; curveMultiplier = multiplier; this.curve = curve; }

            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }

            public Color color { get { return colorMax; } set { colorMin = value; colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // Writes reach the system, as in the engine.
        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get { return ps.duration_; } set { ps.duration_ = value; } }
            public bool loop { get { return ps.loop_; } set { ps.loop_ = value; } }
            public bool playOnAwake { get { return ps.playOnAwake_; } set { ps.playOnAwake_ = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime_; } set { ps.startLifetime_ = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed_; } set { ps.startSpeed_ = value; } }
            public MinMaxCurve startSize { get { return ps.startSize_; } set { ps.startSize_ = value; } }
            public MinMaxCurve startDelay { get { return ps.startDelay_; } set { ps.startDelay_ = value; } }
            public MinMaxGradient startColor { get { return ps.startColor_; } set { ps.startColor_ = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed_; } set { ps.simulationSpeed_ = value; } }
            public int maxParticles { get { return ps.maxParticles_; } set { ps.maxParticles_ = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get { return ps.emissionEnabled_; } set { ps.emissionEnabled_ = value; } }
            public MinMaxCurve rate { get { return ps.rateOverTime_; } set { ps.rateOverTime_ = value; } }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public float duration => duration_;
        public bool loop { get { return loop_; } set { loop_ = value; } }
        public float startDelay { get { return startDelay_.constantMax; } set { startDelay_ = value; } }
        public float startLifetime { get { return startLifetime_.constantMax; } set { startLifetime_ = value; } }
        public float startSpeed { get { return startSpeed_.constantMax; } set { startSpeed_ = value; } }
        public float startSize { get { return startSize_.constantMax; } set { startSize_ = value; } }
        public Color startColor { get { return startColor_.colorMax; } set { startColor_ = value; } }
        public bool enableEmission { get { return emissionEnabled_; } set { emissionEnabled_ = value; } }
        public float emissionRate { get { return rateOverTime_.constantMax; } set { rateOverTime_ = value; } }
        public int maxParticles { get { return maxParticles_; } set { maxParticles_ = value; } }
        public bool playOnAwake { get { return playOnAwake_; } set { playOnAwake_ = value; } }
        public float time { get; set; }

        public bool isPlaying => playing && !paused && (loop_ || Time.time < playStart + duration_ + startDelay_.constantMax);
        public bool isPaused => paused;

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) { yield return this; yield break; }
            ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>(true);
            if (all == null || Array.IndexOf(all, this) < 0) yield return this;
            if (all != null) foreach (ParticleSystem p in all) if (p != null) yield return p;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { if (!p.paused || !p.playing) p.playStart = Time.time; p.playing = true; p.paused = false; } }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>
        /// stopBehavior is ignored, so every stop clears the count. In Unity, StopEmitting leaves
        /// the existing particles alive until their lifetime ends.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = false; p.paused = false; p.count = 0; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.playing) p.paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.count = 0; }
        public bool IsAlive() { return IsAlive(true); }
        /// <summary>
        /// The particle count is not checked here. In Unity, a stopped system stays alive while its
        /// particles remain.
        /// </summary>
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.isPlaying || p.paused) return true; return false; }
        public void Emit(int count) { this.count = Math.Min(maxParticles_, this.count + count); }
        /// <summary>
        /// The position, velocity, colour, size and lifetime in emitParams are all dropped, and
        /// only the count is added.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { Emit(count); }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { }
    }

}
