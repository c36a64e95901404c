/*
 * Each frame, sets the x and y angles of this object's UIElement rotation to sine waves of elapsed
 * time, scaled by the amplitude fields, and keeps z.
 */
using System;
using UnityEngine;

public sealed class UIRotate3D : MonoBehaviour
{
    UIElement element;

    public float ampX = 20;
    public float ampY = 20;
    public float speedX;
    public float speedY;

    float time;

    private void Start()
    {
        element = transform.GetComponent<UIElement>();
    }

    private void Update()
    {
        var eulerAngles = element.Rotation;
        time += Time.deltaTime;

        // With speed zero, the sine stays zero, so that axis stays at zero.
        eulerAngles.x = ampX * (float)Math.Sin(speedX * time);
        eulerAngles.y = ampY * (float)Math.Sin(speedY * time);

        element.Rotation = eulerAngles;
    }
}
