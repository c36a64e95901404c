// Stand-in for the Fabric audio middleware (Fabric.EventManager, Fabric.EventAction): there is no audio, so posting
// an event does nothing (it is accepted and reported as handled) but for a volume set, which it keeps and logs.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public enum EventAction
    {
        PlaySound = 0,
        StopSound = 1,
        PlayScheduled = 2,
        StopScheduled = 3,
        SetVolume = 4,
        SetPitch = 5,
        SetSwitch = 6,
        SetParameter = 7,
        SetDSPParameter = 8,
        PauseSound = 9,
        UnpauseSound = 10,
        StopAll = 11,
        SetFadeIn = 12,
        SetFadeOut = 13,
        AddPreset = 14,
        RemovePreset = 15,
        ResetDynamicMixer = 16,
        SetTime = 17,
        SetModularSynthProperty = 18,
        LoadAudio = 19,
        UnloadAudio = 20,
        SetMarker = 21,
        KeyOffMarker = 22,
        StopSoundImmediately = 23
    }

    public class EventManager
    {
        public static EventManager Instance { get; } = new EventManager();

        public bool PostEvent(string eventName) { return true; }
        public bool PostEvent(string eventName, GameObject parentGameObject) { return true; }
        public bool PostEvent(string eventName, EventAction eventAction) { return true; }
        public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject) { return true; }
        /// <summary>The volume last set on each event (SetVolume).</summary>
        public Dictionary<string, float> Volumes { get; } = new Dictionary<string, float>();

        public bool PostEvent(string eventName, EventAction eventAction, object parameter)
        {
            if (eventAction == EventAction.SetVolume && parameter is float volume)
            {
                Volumes[eventName] = volume;
                Debug.Log("[Fabric] " + eventName + " volume " + volume);
            }
            return true;
        }
        /// <summary>
        /// A SetVolume posted with a parent object is not kept in Volumes, unlike the overload
        /// without one.
        /// </summary>
        public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject) { return true; }
    }
}
