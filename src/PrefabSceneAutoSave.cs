/*
 * Declares an empty sealed MonoBehaviour that has no fields or behaviour.
 */
using UnityEngine;

public sealed class PrefabSceneAutoSave : MonoBehaviour
{
}
