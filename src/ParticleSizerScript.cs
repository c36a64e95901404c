/*
 * Draws an ellipse of 100 black debug line segments around the world origin every frame, in edit
 * mode too. Its radii are the Width and Height grid values converted to world units by
 * MapHelper.GridToWorld.
 */
using UnityEngine;
using Zeus.Gameplay;

[ExecuteInEditMode]
public class ParticleSizerScript : MonoBehaviour
{
    public float Width = 100;
    public float Height = 80;

    // Update is called once per frame
    public void Update()
    {
        DrawDebugCircle();
    }

    private void DrawDebugCircle()
    {
        Vector3 center = Vector3.zero;
        Vector3 worldSize = MapHelper.GridToWorld(new Vector3(Width, Height, 0));
        // A full turn is split into 100 steps of 3.6 degrees each.
        const float increment = 360.0f / 100.0f;
        float deg = 0.0f;

        // The first point is at angle zero, that is (worldSize.x, 0).
        float x2 = worldSize.x * Mathf.Cos(deg);
        float y2 = worldSize.y * Mathf.Sin(deg);

        // One more than the number of steps in a full turn, so the loop runs once per step and the
        // last point meets the first.
        const int cp1 = 1 + (int)((360.0f) / increment);
        for (int i = 1; i < cp1; i++)
        {
            deg += increment * Mathf.Deg2Rad;

            float x1 = worldSize.x * Mathf.Cos(deg);
            float y1 = worldSize.y * Mathf.Sin(deg);

            var start = new Vector3(x1 + center.x, y1 + center.y, 0);
            var end = new Vector3(x2 + center.x, y2 + center.y, 0);
            Debug.DrawLine(start, end, Color.black);

            // Each new point becomes the start of the next segment.
            x2 = x1;
            y2 = y1;
        }
    }
}
