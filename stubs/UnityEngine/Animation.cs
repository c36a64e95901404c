// Stand-in for UnityEngine animation (Animator, its state and parameter types, RuntimeAnimatorController,
// AnimationClip, AnimationCurve, Keyframe). There is no controller asset: an Animator
// holds the parameter values it is given; Play(name) or SetTrigger(name) puts it in the state of that name, whose
// clip has no length, so the state shows for the frame it starts in and ends at the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            stateName = name ?? "";
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }
        public float length => 0f;
        public float speed => 1f;
        public bool loop => false;
        public int fullPathHash => Animator.StringToHash("Base Layer." + stateName);
        public int nameHash => fullPathHash;

        public bool IsName(string name) { return name == stateName || name == "Base Layer." + stateName; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private string state = "";
        private int stateFrame = -1;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => true;
        public int parameterCount => 0;

        // The controller's parameters: there is no controller asset, so none.
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        private string CurrentState => stateFrame >= 0 && Time.frameCount <= stateFrame ? state : "";

        private void Enter(string name) { state = name ?? ""; stateFrame = Time.frameCount; }

        /// <summary>
        /// Unlike Unity, where a trigger only fires the transitions its controller defines, the
        /// string form also enters a state named after the trigger, while the int form only stores
        /// the flag.
        /// </summary>
        public void SetTrigger(string name) { values[StringToHash(name)] = true; Enter(name); }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { values[id] = false; }
        public void SetBool(string name, bool value) { values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return values.TryGetValue(id, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return values.TryGetValue(id, out object v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        /// <summary>
        /// Damping is ignored: the value is set at once instead of moving toward it over dampTime
        /// as in Unity.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return values.TryGetValue(id, out object v) && v is float f ? f : 0f; }

        public void Play(string stateName) { Enter(StripLayer(stateName)); }
        public void Play(string stateName, int layer) { Enter(StripLayer(stateName)); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(StripLayer(stateName)); }
        /// <summary>
        /// The hash forms are empty and leave the state unchanged, while Unity plays the state with
        /// that hash.
        /// </summary>
        public void Play(int stateNameHash) { }
        public void Play(int stateNameHash, int layer) { }
        public void Play(int stateNameHash, int layer, float normalizedTime) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Enter(StripLayer(stateName)); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Enter(StripLayer(stateName)); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Enter(StripLayer(stateName)); }

        private static string StripLayer(string s)
        {
            if (s == null) return "";
            int i = s.LastIndexOf('.');
            return i >= 0 ? s.Substring(i + 1) : s;
        }

        /// <summary>
        /// The layer is ignored and normalizedTime is always 1 with length 0, while Unity reports
        /// the playing state's real progress on that layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(CurrentState, 1f); }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
        public void Rebind() { values.Clear(); state = ""; stateFrame = -1; }
        /// <summary>
        /// Empty: nothing is evaluated, unlike Unity, which advances the Animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0; m_OutTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    // Evaluate is linear between keys and clamps outside them. Serialized as Unity does: m_Curve, the keys, each with
    // m_Time, m_Value and its tangents.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Curve.ToArray(); }
            set { m_Curve = new List<Keyframe>(value ?? new Keyframe[0]); m_Curve.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => m_Curve.Count;
        public Keyframe this[int index] => m_Curve[index];

        public float Evaluate(float time)
        {
            if (m_Curve.Count == 0) return 0f;
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            Keyframe last = m_Curve[m_Curve.Count - 1];
            if (time >= last.time) return last.value;
            for (int i = 1; i < m_Curve.Count; i++)
            {
                Keyframe a = m_Curve[i - 1], b = m_Curve[i];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    // Tangents are ignored, so values differ from Unity's curve, which
                    // interpolates with the keys' tangents instead of along a straight line.
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * ((time - a.time) / span);
                }
            }
            return last.value;
        }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Curve.Count; i++)
            {
                if (m_Curve[i].time == key.time) return -1;
                if (m_Curve[i].time > key.time) { m_Curve.Insert(i, key); return i; }
            }
            m_Curve.Add(key);
            return m_Curve.Count - 1;
        }


        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }
    }
}
