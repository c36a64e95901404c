/*
 * Fallback ITimeModifier used when no root TimeModifier exists: it forwards TimeManager's global
 * time and delta, and its setters discard their input.
 */
using ZALVATIA;
using UnityEngine;


public class TimeModifierRoot : ITimeModifier
{

	public float LocalTime { get { return TimeManager.Time; } }
	public float DeltaTime { get { return TimeManager.DeltaTime; } }
	public float Time { get { return TimeManager.Time; } }
	public TimeModifier.UpdateMethods UpdateMethod { get{return TimeModifier.UpdateMethods.Update;} set{}}
	public TimeModifier.InheritMethods InheritMethod { get{return TimeModifier.InheritMethods.Local;} set{}}
}
