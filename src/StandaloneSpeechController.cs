/*
 * Holds references to a speech bubble's texts, transforms and animator, and sets its width or
 * fires its animation triggers.
 */
using UnityEngine;
using TMPro;

public class StandaloneSpeechController : MonoBehaviour
{
	public TextMeshProUGUI BodyText;
	public TextMeshProUGUI TitleText;
	public RectTransform ObjectTransform;
	public RectTransform NameTag;
	public Animator Anim;

	/// <summary>
	/// Sets the x-width of this speech bubble
	/// </summary>
	public void SetWidth(float newWidth)
	{
		// Only the x of offsetMin is replaced and y is kept, and the name tag's local x is then
		// reset to 0.
		var currentWidth = ObjectTransform.offsetMin;
		ObjectTransform.offsetMin = new Vector3(newWidth, currentWidth.y);
		NameTag.localPosition = new Vector3(0, NameTag.localPosition.y);
	}

	public void SetAnimTrigger(string anim)
	{
		Anim.SetTrigger(anim);
	}
}
