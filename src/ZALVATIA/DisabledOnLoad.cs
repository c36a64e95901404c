using UnityEngine;

/// <summary>
/// Disables the game object when loading the editor scene.
/// </summary>
namespace ZALVATIA
{
	/// <summary>
	/// Has no members, so nothing here runs in edit mode.
	/// </summary>
	[ExecuteInEditMode]
	public sealed class DisabledOnLoad : MonoBehaviour
	{
	}
}
