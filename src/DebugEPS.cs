/*
 * Draws three-axis crosses with Unity's Debug.DrawLine to mark a point in the Scene view while
 * debugging, one even cross and one whose upward arm can be longer.
 */
using UnityEngine;
using ZALVATIA;

public static class DebugEPS
{
    public static void DrawDebugCross(Vector3 vPoint, Color color, float Width = 1f)
    {
        Debug.DrawLine(vPoint + Vector3.up * Width, vPoint - Vector3.up * Width, color);
        Debug.DrawLine(vPoint + Vector3.forward * Width, vPoint - Vector3.forward * Width, color);
        Debug.DrawLine(vPoint + Vector3.right * Width, vPoint - Vector3.right * Width, color);
    }

    public static void DrawDebugCross_Tall(Vector3 vPoint, Color color, float Width = 1f, float Height=1f)
    {
        // The vertical arm reaches Height above the point but only Width below it, so Height=3,
        // Width=1 spans from +3 to -1.
        Debug.DrawLine(vPoint + Vector3.up * Height, vPoint - Vector3.up * Width, color);
        Debug.DrawLine(vPoint + Vector3.forward * Width, vPoint - Vector3.forward * Width, color);
        Debug.DrawLine(vPoint + Vector3.right * Width, vPoint - Vector3.right * Width, color);
    }
}
