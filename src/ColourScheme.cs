using UnityEngine;
using UnityEngine.UI;
public class ColourScheme : MonoBehaviour
{
	[SerializeField] private Graphic graphic; // Graphic associated with the gameObject, such as Image, RawImage, Text etc

	[SerializeField] private Color primaryColour = Color.white; // Primary colour to the gameObject
	[SerializeField] private Color secondaryColour = Color.black; // Secondary colour to the gameObject, this can be used for alternative colours on the same gameObject

	/// <summary>
	/// Runs in the editor only. It fills an unassigned graphic from this object or its children,
	/// and if none is found both apply methods do nothing.
	/// </summary>
	private void OnValidate ()
	{
		if (graphic == null)
		{
			graphic = GetComponentInChildren<Graphic> ();
		}
	}

	public void applyPrimaryColour ()
	{
		if (graphic != null)
		{
			graphic.color = primaryColour;
		}
	}

	public void applySecondaryColour ()
	{
		if (graphic != null)
		{
			graphic.color = secondaryColour;
		}
	}
}
