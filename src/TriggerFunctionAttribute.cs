/*
 * Marks a method as a target that trigger links may call.
 */
using UnityEngine;
using System;


[AttributeUsage(AttributeTargets.Method)] public sealed class TriggerFunctionAttribute : Attribute
{
}
