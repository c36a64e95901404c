/*
 * Tutorial step contract exposing one read-only 2D position for units to snap to.
 */
using UnityEngine;

public interface IUnitSnappingTutorialStep
{
    Vector2 SnapPosition { get; }
}
