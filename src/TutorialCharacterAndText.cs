/*
 * TutorialDialogueDesc holds one serialized dialogue line. TutorialCharacterAndText shows a
 * character and text panel through CanvasGroup alpha and Animator triggers. OutroEnded and
 * TextSwap are public entry points that raise the matching events. Text is set at once when the
 * panel is hidden or an intro is requested. Otherwise a Refresh trigger stores it in pendingText,
 * and SetPendingText applies it when TextSwap is raised.
 */
using System;
using UnityEngine;
using TMPro;

[Serializable]
public class TutorialDialogueDesc {
	public string dialogueText = string.Empty;
	/// <summary>
	/// Defaults to None, which GameplayTutorialUI refuses to show.
	/// </summary>
	public DialogueContainer.DialogueType dialogueType = DialogueContainer.DialogueType.None;
	public bool lowSpeech;
}

public class TutorialCharacterAndText : MonoBehaviour
{
	
	public event Action<TutorialCharacterAndText> OnOutroEnded;
	public event Action OnTextSwap;

	public void OutroEnded() {
		if(OnOutroEnded != null) {
			OnOutroEnded(this);
		}
	}

	public void TextSwap() {
		if(OnTextSwap != null) {
			OnTextSwap();
		}
	}

	[SerializeField]
	private string introSfx = "ui_tut_panel_appear";
	
	[SerializeField]
	private string tapSfx = "ui_tut_panel_dialogue";
	
	[SerializeField]
	private string outroSfx = "ui_tut_panel_close";

	public void PlayIntroSound() {
        Fabric.EventManager.Instance.PostEvent(introSfx);
    }
    public void PlayTapSound() {
        Fabric.EventManager.Instance.PostEvent(tapSfx);
    }

    public void PlayOutroSound() {
        Fabric.EventManager.Instance.PostEvent(outroSfx);
    }

	string pendingText;
	/// <summary>
	/// Ensures SetPendingText is subscribed to OnTextSwap only once.
	/// </summary>
	bool controlsText = false;

	void SetPendingText () {
		if(CharacterText != null) {
			CharacterText.text = pendingText;
			var anim = GetComponent<Animator>();
			if(anim != null) {
				// Clears Refresh so a leftover trigger cannot replay the swap.
				anim.ResetTrigger("Refresh");
			}
		}
	}

	[SerializeField]
	private TextMeshProUGUI CharacterText = null;

	[SerializeField]
	private TextMeshProUGUI characterName = null;

	[SerializeField]
	private CanvasGroup group = null;

	[SerializeField]
	private GameObject character = null;

	[SerializeField]
	private ChangeMeshRenderLayer rendererController = null;

	public void HideCharacterAndText() {
		group.alpha = 0;
		if(character != null) {
			character.SetActive(false);
		}
	}

	public void ShowCharacterText(string text, string name, bool playIntro, bool low = false) {
		if(!controlsText) {
			OnTextSwap += SetPendingText;
			controlsText = true;
		}
		var anim = GetComponent<Animator>();
		// Alpha near zero means hidden. A full show sets the text directly and clears Exit, so a
		// queued outro does not cancel it.
		if(group.alpha <= float.Epsilon) {
			group.alpha = 1;
			if(character != null) {
				character.SetActive(true);
			}
			if(CharacterText != null) {
				CharacterText.text = text;
			}
			if(characterName != null) {
				characterName.text = name;
			}
			if(anim != null) {
				// Animator layer 1 weight picks the low variant: 1 when low, otherwise 0.
				anim.SetLayerWeight(1, low ? 1.0f : 0.0f);
				anim.ResetTrigger("Exit");
				anim.SetTrigger("Start");
			}
		} else if(anim != null){
			anim.SetLayerWeight(1, low ? 1.0f : 0.0f);
			if(playIntro) {
				anim.SetTrigger("Start");
				if(CharacterText != null) {
					CharacterText.text = text;
				}
				if(characterName != null) {
					characterName.text = name;
				}
			}else {
				// Only the body text is deferred, and the name is not updated on refresh.
				anim.SetTrigger("Refresh");
				pendingText = text;
			}
		}
	}


	/// <summary>
	/// Assumes CharacterText is assigned. It moves both the mesh renderers and the text canvas onto
	/// the given sorting layer.
	/// </summary>
	public void SetRedererLayer(string layerName) {
		if(rendererController != null) {
			rendererController.UpdateSortingLayers(layerName);
		}

		var canvas = CharacterText.transform.parent.gameObject.GetComponent<Canvas>();
		if(canvas == null) {
			canvas = (CharacterText.transform.parent.gameObject.AddComponent(typeof(Canvas)) as Canvas);
		}
		canvas.overrideSorting = true;
		canvas.sortingLayerName = layerName;
	}

	public void ResetRenderLayer() {
		var parent = CharacterText.transform.parent.gameObject.GetComponent<Canvas>();
		if(parent != null)
		{
			// Removed at once rather than at frame end, so the default sorting returns
			// immediately.
			DestroyImmediate(parent);
		}
	}

	public void TriggerCharacterAndTextOutro() {
		var anim = GetComponent<Animator>();
		if(anim != null) {
			// Clears Start so a queued intro does not play after the exit.
			anim.ResetTrigger("Start");
			anim.SetTrigger("Exit");
		}
	}
}
