/*
 * Declares one named event that a class can raise, with the type of its single argument, or null
 * when the event takes no argument. A class may carry several of these attributes.
 */
using UnityEngine;
using System;


[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class TriggerEventAttribute : Attribute
{
	public TriggerEventAttribute(string eventName, Type parameterType)
	{
		this.eventName = eventName;
		this.parameterType = parameterType;
	}

	public virtual string EventName
	{
		get { return this.eventName; }
	}

	public virtual Type ParameterType
	{
		get { return this.parameterType; }
	}

	private string eventName;

	private Type parameterType;
}
