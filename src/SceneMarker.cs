/*
 * Marks a place in a scene; the implicit conversion lets a SceneMarker be passed wherever a
 * Transform is expected.
 */
using UnityEngine;
public class SceneMarker : MonoBehaviour {

    public static implicit operator Transform(SceneMarker b) => b.transform;
}
