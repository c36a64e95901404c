/*
 * Computes a per-object clock: each TimeModifier turns either a parent's delta (the nearest
 * TimeModifier up the hierarchy, or the TimeManager root) or the global delta into scaled local
 * time, then maps it into a start/end window by clamping, looping or ping-ponging. Values are
 * computed at most once per frame, keyed on TimeManager.FrameCount, and a child recomputes its
 * parent first. TimeModifierRef caches a lookup across calls, while the static lookup walks the
 * hierarchy every time.
 */
using ZALVATIA;
using UnityEngine;
using System;


/// <summary>
/// Caches the TimeModifier found for one caller so repeated lookups skip the hierarchy walk; Reset
/// clears it so the next call searches again.
/// </summary>
public sealed class TimeModifierRef
{
	public TimeModifierRef(bool forceMaxTimeStamp = false)
	{
	}

	public void Reset()
	{
		timeModifier = null;
	}
	public ITimeModifier GetTimeModifier(MonoBehaviour monoBehaviour)
	{
		return GetTimeModifier(monoBehaviour.gameObject);
	}
	public ITimeModifier GetTimeModifier(GameObject gameObject)
	{
		var tm = timeModifier;
		// Unity's bool conversion is false for a destroyed component, so a cached modifier that
		// was destroyed triggers a fresh search.
		var found = tm == true;

		if(!found)
		{
			if(gameObject)
			{
				for(var t = gameObject.transform; t; t = t.parent)
				{
					tm = t.GetComponent<TimeModifier>();
					if(tm)
					{
						found = true;
						timeModifier = tm;
						break;
					}
				}
			}
		}
	
		if(!found)
		{
			// When no root can be created, a new TimeModifierRoot is returned on each call and the
			// cache stays empty.
			tm = TimeManager.RootTimeModifier();
			timeModifier = tm;
			if(tm == false)
			{
				return new TimeModifierRoot();
			}
		}

		tm.CalculateValues();
		return tm;
	}

	public ITimeModifier GetTimeModifierInterface(MonoBehaviour monoBehaviour)
	{
		return GetTimeModifierInterface(monoBehaviour.gameObject);
	}

	/// <summary>
	/// Same search as GetTimeModifier but returns the modifier without calling CalculateValues, so
	/// its values may still be from the previous frame.
	/// </summary>
	public ITimeModifier GetTimeModifierInterface(GameObject gameObject)
	{
		var tm = timeModifier;
		var found = tm != null;

		if(!found)
		{
			if(gameObject)
			{
				for(Transform t = gameObject.transform; t; t = t.parent)
				{
					tm = t.GetComponent<TimeModifier>();
					if(tm)
					{
						timeModifier = tm;
						found = true;
						break;
					}
				}
			}
		}
		if(!found)
		{
			tm = TimeManager.RootTimeModifier();
			timeModifier = tm;
			if(tm == null)
			{
				return new TimeModifierRoot();
			}
		}
		return tm;
	}

	TimeModifier timeModifier = null;
}


namespace ZALVATIA
{
	/// <summary>
	/// The overloads without a TimeModifierRef walk the hierarchy on every call; those taking one
	/// reuse its cached result.
	/// </summary>
	public static class TimeModifierExtensions
	{
		public static ITimeModifier TimeModifier(this MonoBehaviour monoBehaviour)
		{
			return global::TimeModifier.GetTimeModifier(monoBehaviour.gameObject);
		}

		public static ITimeModifier TimeModifier(this GameObject gameObject)
		{
			return global::TimeModifier.GetTimeModifier(gameObject);
		}

		public static ITimeModifier TimeModifier(this MonoBehaviour monoBehaviour, TimeModifierRef timeModifierRef)
		{
			return timeModifierRef.GetTimeModifier(monoBehaviour.gameObject);
		}

		public static ITimeModifier TimeModifier(this GameObject gameObject, TimeModifierRef timeModifierRef)
		{
			return timeModifierRef.GetTimeModifier(gameObject);
		}
	}
}


public class TimeModifier : MonoBehaviour, ITimeModifier, IPoolRecycleable
{
	void IPoolRecycleable.PoolObject_Warmup()
	{
	}
	
	/// <summary>
	/// Returns a reused instance to zero time and reruns Awake, which re-rolls the random time
	/// scale.
	/// </summary>
	void IPoolRecycleable.PoolObject_Start()
	{
		Reset();
		Awake();
	}

	void IPoolRecycleable.PoolObject_OnDestroy()
	{
		OnDestroy();
	}

	public enum ClampModes
	{
		Linear,
		Clamp,
		Loop,
		PingPong
	}

	public enum InheritMethods
	{
		CombineParent,
		FromParent,
		Local,
		Managed
	}

	public enum UpdateMethods
	{
		Update,
		SetLocal
	}
	
	public enum DeltaTimeModes
	{
		Default,
		Realtime,
		Clamp,
	}

	float localTime;
	public float LocalTime { get { return localTime; } }
	
	float time;
	float deltaTime;
	public float DeltaTime { get { return deltaTime; } }

	int increments;
	
	[SerializeField] private float timeScale = 1.0f;
	float internalTimeScale = 1.0f;
	[SerializeField] private float timeScaleRandom = 0.0f;

	[SerializeField] public float startDelay = 0;
	/// <summary>
	/// -1 marks the mode as unset; IsDefaultClampMode detects it and Awake replaces it with Linear.
	/// </summary>
	[SerializeField] internal ClampModes clampMode = (ClampModes)(-1);
	public float clampStartTime = 0.0f;
	public float clampEndTime = 1.0f;
	[SerializeField] internal DeltaTimeModes deltaTimeMode = DeltaTimeModes.Default;

	[SerializeField] public InheritMethods inheritMethod = InheritMethods.CombineParent;
	[NonSerialized] public TimeModifier parentTimeModifier = null;
	[NonSerialized] public UpdateMethods updateMethod = UpdateMethods.Update;

	[NonSerialized] public Transform thisTransform = null;
	
	int cacheTimeStamp = -1;
	/// <summary>
	/// While true, the next parentless calculation skips advancing localTime, so a fresh or
	/// just-set clock does not jump by a stale delta.
	/// </summary>
	bool ignoreDeltaTime = true;

	
	public float InternalTimeScale { get { return internalTimeScale; } }
	public float Time { get { return time; } }
	public int Increments { get { return increments; } }
	
	
	public float TimeScale
	{
		get { return timeScale; }
		set
		{
			if(value != timeScale)
			{
				// Keeps the random offset: with timeScale 1 and internalTimeScale 1.3, setting 2
				// gives 2 + 0.3 = 2.3.
				internalTimeScale = value + (internalTimeScale - timeScale);
				timeScale = value;
				
				InvalidateCacheTimeStamp();
			}
		}
	}
	public float TimeScaleRandom
	{
		get{ return timeScaleRandom;}
		set
		{
			if(value != timeScaleRandom)
			{
				timeScaleRandom = value;
				internalTimeScale = timeScale + ((float)UnityEngine.Random.value * timeScaleRandom);

				InvalidateCacheTimeStamp();
			}
		}
	}

	/// <summary>
	/// Reading maps -1 to Linear: -1 &gt;&gt; 31 is -1, plus 1 is 0, negated 0, so the mask clears
	/// every bit; for 2, 2 &gt;&gt; 31 is 0, plus 1 is 1, negated -1, so the mask keeps 2.
	/// </summary>
	public ClampModes ClampMode
	{
		    // Cast mode to int. If mode is -1 set to 0, othwerise as is.
		get{ return ((ClampModes)((int)clampMode & (-(((int)clampMode >> 31) + 1)))); }
		set
		{
			if(value != clampMode)
			{
				clampMode = value;
				InvalidateCacheTimeStamp();
			}
		}
	}
	
	public InheritMethods InheritMethod
	{
		get
		{
			return inheritMethod;
		}
		set
		{
			inheritMethod = value;
			InvalidateCacheTimeStamp();
		}
	}

	public UpdateMethods UpdateMethod
	{
		get
		{
			return updateMethod;
		}
		set
		{
			updateMethod = value;
		}
	}
	
	/// <summary>
	/// Decrementing makes the stored stamp differ from the frame it was set on, so the next
	/// CalculateValues in the same frame recomputes.
	/// </summary>
	void InvalidateCacheTimeStamp()
	{
		--cacheTimeStamp;
	}

	public bool IsDefaultClampMode
	{
		get{ return (int)clampMode < 0; }
	}

	/// <summary>
	/// Real-time deltas only take effect on the parentless path, so enabling them also makes the
	/// clock Local and drops any parent.
	/// </summary>
	public bool EnableRealtimeUpdate
	{
		set
		{
			if(value)
			{
				InheritMethod = TimeModifier.InheritMethods.Local;
				parentTimeModifier = null;
				deltaTimeMode = DeltaTimeModes.Realtime;
			}
			else
			{
				deltaTimeMode = DeltaTimeModes.Default;
			}
		}
	}

	
	public void Copy(TimeModifier mod)
	{
		localTime = mod.localTime;
		timeScale = mod.timeScale;
		timeScaleRandom = mod.timeScaleRandom;
		internalTimeScale = mod.internalTimeScale;
		startDelay = mod.startDelay;
		clampMode = mod.ClampMode;
		clampStartTime = mod.clampStartTime;
		clampEndTime = mod.clampEndTime;

		parentTimeModifier = mod.parentTimeModifier;
		updateMethod = mod.updateMethod;
		inheritMethod = mod.inheritMethod;

		// Forces the CalculateValues below to run even if this frame was already computed; on the
		// parentless path the copied localTime is not advanced.
		cacheTimeStamp = -1;
		ignoreDeltaTime = true;
		CalculateValues();
	}


	// Called by pool reallocator.
	//
	internal void Reset()
	{
		localTime = 0;
		time = 0;
		deltaTime = 0;
		increments = 0;

		parentTimeModifier = null;
	}
	

	public virtual void Awake()
	{
		cacheTimeStamp = -1;
		internalTimeScale = timeScale + ((float)UnityEngine.Random.value * timeScaleRandom);
		thisTransform = transform;
		ignoreDeltaTime = true;

		if(startDelay < 0)
		{
			// A negative delay means a random one: -2 becomes a value between 0 and 2.
			startDelay = -(float)UnityEngine.Random.value * startDelay;
		}
		if(IsDefaultClampMode)
		{
			clampMode = ClampModes.Linear;
		}

		if(deltaTimeMode == DeltaTimeModes.Realtime)
		{
			inheritMethod = InheritMethods.Local;
			parentTimeModifier = null;
		}
	}
	

	protected virtual void OnDestroy()
	{
		thisTransform = null;
		parentTimeModifier = null;
	}


	void Update()
	{
		if( startDelay > 0 )
		{
			// The delay counts down with the unscaled delta for deltaTimeMode; CalculateValues
			// does nothing until it reaches 0.
			startDelay -= DecodeDeltaTime(deltaTimeMode);
			startDelay = ZALVATIA.Math.Max(startDelay, 0);
		}
		else
		{
			if(updateMethod == UpdateMethods.Update)
			{
				CalculateValues();
			}
			else
			{
				updateMethod = UpdateMethods.Update;
			}
		}
	}

	
	public void SetLocalTime(float localtime)
	{
		localTime = localtime;

		deltaTime = 0;
		ignoreDeltaTime = true;
		
		//Needs additional flag or set time function only gets called on frame change.
		updateMethod = UpdateMethods.SetLocal;
		InvalidateCacheTimeStamp();

		CalculateValues();
	}

	
	internal void CalculateValues(bool forceCalculate = false)
	{
		if( startDelay > 0 )
			return;

		int timeStamp = TimeManager.FrameCount;
		if( !forceCalculate && cacheTimeStamp == timeStamp )
			return;

		cacheTimeStamp = timeStamp;

		// Managed clocks zero their delta on every calculation, so elapsed time never advances
		// their localTime.
		if( inheritMethod == InheritMethods.Managed )
		{
			deltaTime = 0;
			ignoreDeltaTime = true;
		}


		bool parentValid = false;
		if( inheritMethod != InheritMethods.Local )
		{
			var timeModifierParent = parentTimeModifier;
			parentValid = timeModifierParent != null;

			if( !parentValid )
			{
				if( object.ReferenceEquals(thisTransform, null) )
				{
					// Never count on Awake being called, cache the transform on first use.
					//
					thisTransform = transform;
				}

				// The search starts at the parent transform and climbs until it finds a
				// TimeModifier or runs out of ancestors, caching the result in parentTimeModifier.
				var parentTf = thisTransform.parent;
				if( parentTf )
				{
					timeModifierParent = parentTf.GetComponent<TimeModifier>();
					while(timeModifierParent == null)
					{
						parentTf = parentTf.parent;
						if(parentTf == null)
							break;

						timeModifierParent = parentTf.GetComponent<TimeModifier>();
						if(timeModifierParent)
						{
							parentTimeModifier = timeModifierParent;
							parentValid = true;
							break;
						}
					}
					if(timeModifierParent)
					{
						parentTimeModifier = timeModifierParent;
						parentValid = true;
					}
				}
			}

			if( parentValid )
			{
				if( forceCalculate || timeModifierParent.cacheTimeStamp != timeStamp )
				{
					timeModifierParent.CalculateValues(forceCalculate);
				}

				if( inheritMethod == InheritMethods.FromParent )
				{
					localTime = timeModifierParent.time;
					time = DecodeTime( clampStartTime, clampEndTime, clampMode, localTime, ref increments );
					deltaTime = DecodeDeltaTime( timeModifierParent.deltaTime, deltaTimeMode );
				}
				else
				{
					// CombineParent first adds the delta from the previous calculation, then
					// derives the new delta as internalTimeScale times the parent's; scale 0.5 and
					// parent delta 0.02 give 0.01, added on the next call.
					localTime = localTime + deltaTime;
					time = DecodeTime( clampStartTime, clampEndTime, clampMode, localTime, ref increments );
					var deltaTimeLocal = internalTimeScale * timeModifierParent.deltaTime;
					deltaTime = DecodeDeltaTime( deltaTimeLocal, deltaTimeMode );
				}
			}
		}

		if( !parentValid )
		{
			if( !ignoreDeltaTime )
			{
				// Without a parent the global delta, in this clock's delta mode, is scaled and
				// added straight away.
				deltaTime = internalTimeScale  * DecodeDeltaTime(deltaTimeMode);
				localTime = localTime + deltaTime;
			}
			else
			{
				ignoreDeltaTime = false;
			}

			time = DecodeTime(clampStartTime, clampEndTime, clampMode, localTime, ref increments);
			if( inheritMethod != InheritMethods.Local )
			{
				parentTimeModifier = TimeManager.RootTimeModifier();
			}
		}

		if(clampMode == ClampModes.Clamp)
		{
			// Stops localTime running past the window length; a window from 1 to 3 limits it to
			// 0..2.
			localTime = ZALVATIA.Math.Limit(localTime, 0, clampEndTime - clampStartTime);
		}
	}
	
	public static float DecodeTime(float startTime, float endTime, ClampModes clampType, float localTime, ref int increments)
	{
		float time = startTime + localTime;
		increments = 0;
		if( clampType > 0 )
		{
			var range = endTime - startTime;
			if( range > 0 )
			{
				if( localTime < 0 || localTime >= range )
				{
					if( clampType == ClampModes.Clamp )
					{
						time = ZALVATIA.Math.Limit(time, startTime, endTime);
					}
					else
					{
						// With start 0, end 2 and localTime 5, Loop gives increments 2 and time 1;
						// at localTime 3, PingPong gives increments 1, odd, so time is 2 - 1 = 1.
						increments = (int)(localTime / range);
						float timeLocal = localTime - ((float)increments * range);

						if( clampType == ClampModes.Loop )
						{
							time = startTime + timeLocal;
						}
						else if( clampType == ClampModes.PingPong )
						{
							if( ( increments & 1 ) == 0 )
							{
								time = startTime + timeLocal;
							}
							else
							{
								time = endTime - timeLocal;
							}
						}
					}
				}
			}
			else
			{
				time = startTime;
			}
		}
		return time;
	}
	
	public static float DecodeDeltaTime(DeltaTimeModes deltaClampMode)
	{
		switch( deltaClampMode )
		{
			case DeltaTimeModes.Default:	return TimeManager.DeltaTime;
			case DeltaTimeModes.Clamp:		return UnityEngine.Mathf.Min(TimeManager.DeltaTime, TimeManager.MaximumDeltaTime);
			case DeltaTimeModes.Realtime:	return TimeManager.RealtimeDeltaTime;
		}
		return 0;
	}
	
	/// <summary>
	/// Only Clamp changes the given delta, capping it at MaximumDeltaTime so 0.1 becomes 1/15;
	/// Default and Realtime pass it through.
	/// </summary>
	public static float DecodeDeltaTime(float deltaTime, DeltaTimeModes deltaClampMode)
	{
		switch( deltaClampMode )
		{
			case DeltaTimeModes.Clamp:		return UnityEngine.Mathf.Min(deltaTime, TimeManager.MaximumDeltaTime);
		}
		return deltaTime;
	}
	
	/// <summary>
	/// Searches the object and its ancestors on every call, falls back to the root or to a new
	/// TimeModifierRoot when even that is missing, and brings the found modifier up to date for
	/// this frame.
	/// </summary>
	public static ITimeModifier GetTimeModifier( GameObject gameObject )
	{
		TimeModifier tm = null;
		var found = false;

		if( gameObject != null )
		{
			for(Transform t = gameObject.transform; t && !tm; t = t.parent)
			{
				tm = t.GetComponent<TimeModifier>();
				if(tm)
				{
					found = true;
					break;
				}
			}
		}

		if(!found)
		{
			tm = TimeManager.RootTimeModifier();
			if(tm == null)
			{
				return new TimeModifierRoot();
			}
		}

		tm.CalculateValues();
		return tm;
	}
}
