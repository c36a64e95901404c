/*
 * Associates a platform name string with an array of key strings.
 */
using UnityEngine;

internal struct IdMap
{
    public string Platform;

    public string[] Keys;
}
