/*
 * Publishes per-frame time values as statics: scaled time and delta are copied from Unity's Time
 * each Update, and a real-time delta is measured from realtimeSinceStartup but stops advancing
 * while the application is paused. It also owns the root TimeModifier, which TimeModifier lookups
 * fall back to.
 */
using ZALVATIA;
using UnityEngine;


[ExecuteInEditMode]
public sealed class TimeManager : MonoSingletonAuto<TimeManager>
{
	static TimeModifier rootTimeModifer;

	static float baseTime;
	static float baseDeltaTime;
	static float realTimePreviousTime;
	static float realtimeDeltaTime;
	static float maximumDeltaTime = 1.0f / 15.0f; // 15fps at minimum

	static int frameCount;
	static bool pausedState;

	
	public static float Time { get { return baseTime; }}
	public static float DeltaTime { get { return baseDeltaTime; }}
	public static float RealtimeDeltaTime { get { return realtimeDeltaTime; }}
	public static float MaximumDeltaTime { get { return maximumDeltaTime; } set { maximumDeltaTime=value; } }
	public static int FrameCount { get { return frameCount; }}

	
	/// <summary>
	/// Returns null when no valid singleton exists; the root is set to Local so it never searches
	/// for a parent.
	/// </summary>
	public static TimeModifier RootTimeModifier()
	{
		if(rootTimeModifer == null && MonoSingletonAuto<TimeManager>.ValidInstance())
		{
			rootTimeModifer = Helper.GetOrAddComponent<TimeModifier>(MonoSingletonAuto<TimeManager>.Instance);
			rootTimeModifer.InheritMethod = TimeModifier.InheritMethods.Local;
		}
		return rootTimeModifer;
	}


	public override void OnCreate()
	{
		RootTimeModifier();
	}
	
	
	public void Start()
	{
		RootTimeModifier();

		baseDeltaTime = UnityEngine.Time.deltaTime;
		baseTime = UnityEngine.Time.time;

		//realtime must be -1 frame from base time
		realtimeDeltaTime = baseDeltaTime;
		// Backdating the baseline by one frame makes the first Update's real-time delta about one
		// frame long instead of the whole startup time.
		realTimePreviousTime = baseTime - realtimeDeltaTime;
	}
	
	
	void Update()
	{
		baseDeltaTime = UnityEngine.Time.deltaTime;
		baseTime = UnityEngine.Time.time;

		if(!pausedState)
		{
			var time = UnityEngine.Time.realtimeSinceStartup;

			realtimeDeltaTime = time - realTimePreviousTime;	
			realTimePreviousTime = time;
		}

		frameCount = UnityEngine.Time.frameCount;
	}


	void OnApplicationPause(bool paused)
	{		
		// Resetting the baseline on each pause change keeps the paused span out of the next
		// real-time delta.
		if(paused != pausedState)
		{
			realtimeDeltaTime = UnityEngine.Time.deltaTime;
			realTimePreviousTime = UnityEngine.Time.realtimeSinceStartup - realtimeDeltaTime;

			pausedState = paused;
		}
	}
}
