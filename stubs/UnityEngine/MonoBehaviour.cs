// Stand-in for UnityEngine.MonoBehaviour: a script component. The engine stand-in finds its lifecycle methods
// (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy...) by name through reflection, at
// any access level, and runs them as Unity does; coroutines and Invoke run on the PlayerLoop's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool notifiedEnabled;
        internal bool started;
        internal bool startQueued;
        internal readonly List<Coroutine> runningCoroutines = new List<Coroutine>();

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_gameObject == null || isDestroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (m_gameObject == null || isDestroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            IEnumerator routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return CoroutineRunner.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in runningCoroutines.ToArray())
                if (c.rootRoutine == routine) CoroutineRunner.Stop(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) CoroutineRunner.Stop(routine);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in runningCoroutines.ToArray())
                if (c.methodName == methodName) CoroutineRunner.Stop(c);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in runningCoroutines.ToArray()) CoroutineRunner.Stop(c);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
    }
}
