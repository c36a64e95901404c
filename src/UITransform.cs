/*
 * Serializable set of 2D transform settings (angle, rotation, pivot, scale, offset, skew), with
 * neutral defaults and a centred pivot.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class UITransform
{
    public float angle;
    public Vector3 rotation = Vector3.zero;
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 scale = Vector2.one;
    public Vector2 offset = Vector2.zero;
    public Vector2 skew = Vector2.zero;
}
