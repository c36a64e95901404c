/*
 * Static helpers for reading and writing an integer dirty value on Unity objects, plus a
 * three-level TTY setting enum.
 */
using System;
using UnityEngine;

public static class EPSUnityPlugin
{
    private const string DLLImportName = "EPSUnityPlugin";

    private const int MemOffset_NativeMemptr = 2;
    private const int MemOffset_InstanceID = 2;
    private const int MemOffset_IsPersistent = 3;
    private const int MemOffset_DirtyValue = 10;


    public enum TTYLevel
    {
        Default,
        TextOnly,
        Disabled
    }
    
    /// <summary>
    /// Yields -1 for every input, a null object included.
    /// </summary>
    public static int Editor_GetDirtyValue(UnityEngine.Object obj)
    {
        int col = -1;
        return col;
    }

    public static void Editor_SetDirtyValue(UnityEngine.Object obj, int dirtyValue)
    {
    }
}
