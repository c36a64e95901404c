using System;
using System.Diagnostics;
using UnityEngine;
using ZALVATIA;
using Debug = UnityEngine.Debug;

/// <summary>
/// A custom Debug class that is stripped when not needed.
/// Unity still adds overhead processing its own commenting out of its own Debug.Log() method, which is detrimental to profiler statistics. 
/// </summary> 
public sealed class DebugLog
{
    /// <summary>
    /// True in debug builds and in the editor.
    /// </summary>
    static bool isActive = UnityEngine.Debug.isDebugBuild;

    /// <summary>
    /// When true, Debug and Error logs are only output while isActive is set.
    /// </summary>
    static bool finalBuild = false;

	[Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Debug(object message)
    {
        if (isActive || !finalBuild)
        {
            EPSLogManager.Debug(message);
            UnityEngine.Debug.Log(message);
        }
    }

    /// <summary>
    /// Outputs a formatted message, using the same rules as String.Format.
    /// </summary>
    /// <param name="message">string to format</param>
    /// <param name="args">optional arguments</param>
    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Debug(string message, params object[] args)
    {
        if (isActive || !finalBuild)
        {
            string logString = (args.Length > 0) ? string.Format(message, args) : message;
#if !ETV_RR_DEBUG_LOGGING
            EPSLogManager.Debug(logString);
            UnityEngine.Debug.Log(logString);
#endif
        }
    }

    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Info(object message)
    {
        if (isActive && !ProfilerHelper.DeepProfiling)
        {
            EPSLogManager.Info(message);
            UnityEngine.Debug.Log(message);
        }
    }

    /// <summary>
    /// Outputs a formatted message, using the same rules as String.Format.
    /// </summary>
    /// <param name="message">string to format</param>
    /// <param name="args">optional arguments</param>
    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Info(string message, params object[] args)
    {
        if (isActive && !ProfilerHelper.DeepProfiling)
        {
            string logString = (args.Length > 0) ? string.Format(message, args) : message;
            EPSLogManager.Info(logString);
            UnityEngine.Debug.Log(logString);
        }
    }

    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Warning(object message)
    {
        if (isActive && !ProfilerHelper.DeepProfiling)
        {
            EPSLogManager.Warning(message);
#if !ETV_RR_DEBUG_LOGGING
            UnityEngine.Debug.LogWarning(message);
#endif
        }
    }

    /// <summary>
    /// Outputs a formatted message, using the same rules as String.Format.
    /// </summary>
    /// <param name="message">string to format</param>
    /// <param name="args">optional arguments</param>
    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Warning(string message, params object[] args)
    {
        if (isActive && !ProfilerHelper.DeepProfiling)
        {
            string logString = (args.Length > 0) ? string.Format(message, args) : message;
            EPSLogManager.Warning(logString);
#if !ETV_RR_DEBUG_LOGGING
            UnityEngine.Debug.LogWarning(logString);
#endif
        }
    }


    /// <summary>
    /// Outputs an error unless deep profiling is running.
    /// </summary>
    /// <param name="message">message.</param>
    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Error(object message)
    {
        if (isActive || !finalBuild)
        {
            if (!ProfilerHelper.DeepProfiling)
            {
                EPSLogManager.Error(message);
#if !ETV_RR_DEBUG_LOGGING
                UnityEngine.Debug.LogError(message);
#endif
            }
        }
    }

    /// <summary>
    /// Outputs a formatted message, using the same rules as String.Format.
    /// </summary>
    /// <param name="message">string to format</param>
    /// <param name="args">optional arguments</param>
    [Conditional("UNITY_EDITOR"), Conditional("NOT_RETAIL_BUILD")]
    public static void Error(string message, params object[] args)
    {
        if (isActive || !finalBuild)
        {
            if (!ProfilerHelper.DeepProfiling)
            {
                string logString = (args.Length > 0) ? string.Format(message, args) : message;
                EPSLogManager.Error(logString);
#if !ETV_RR_DEBUG_LOGGING
                UnityEngine.Debug.LogError(logString);
#endif
            }
        }
    }
}
