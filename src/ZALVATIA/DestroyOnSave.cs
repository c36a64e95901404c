/*
 * Adds no behaviour of its own; it only marks a game object.
 */
using UnityEngine;

namespace ZALVATIA
{
	public sealed class DestroyOnSave : MonoBehaviour
	{
	}
}
