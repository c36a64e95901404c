/*
 * Builds one dialogue panel for each entry side from two inspector prefabs during Awake, parents
 * both under this object and starts them hidden. Show, hide and disable requests are then routed
 * to a panel by DialogueType. Panels live in an array indexed by the enum value, so None never
 * maps to a panel. When a panel raises OnOutroEnded, the container hides it again, so an outro
 * leaves the panel fully hidden.
 */
using log4net;
using UnityEngine;
using Fabric;

public class DialogueContainer : MonoBehaviour
{
	private static readonly ILog logger = LogManager.GetLogger(typeof( DialogueContainer ) );

	public enum DialogueType {
		EnterFromLeft = 0,
		EnterFromRight,
		None
	}

	[SerializeField]
	private GameObject enterFromRightPrefab;

	[SerializeField]
	private GameObject enterFromLeftPrefab;

	/// <summary>
	/// Indexed by the enum cast to int (EnterFromLeft 0, EnterFromRight 1). A slot stays null when
	/// its prefab is unset or setup fails.
	/// </summary>
	TutorialCharacterAndText[] dialogueControllers = new TutorialCharacterAndText[2];

	void Awake() {
		if(enterFromLeftPrefab == null) {
			DialogueContainer.logger.ErrorFormat("Enter From Left prefab isn't set in the inspector of {0}", name);
		}else {
			dialogueControllers[(int)DialogueType.EnterFromLeft] = setupDialogue(enterFromLeftPrefab);
			dialogueControllers[(int)DialogueType.EnterFromLeft].HideCharacterAndText();
		}

		if(enterFromRightPrefab == null) {
			DialogueContainer.logger.ErrorFormat("Enter From Right prefab isn't set in the inspector of {0}", name);
		}else {
			dialogueControllers[(int)DialogueType.EnterFromRight] = setupDialogue(enterFromRightPrefab);
			dialogueControllers[(int)DialogueType.EnterFromRight].HideCharacterAndText();
		}

	}

	/// <summary>
	/// Returns null if instantiation fails or the instance lacks a TutorialCharacterAndText.
	/// Otherwise the instance is parented with worldPositionStays false, which keeps the prefab's
	/// local layout under this transform.
	/// </summary>
	TutorialCharacterAndText setupDialogue(GameObject enterFromPrefab) {
		var instance = GameObject.Instantiate(enterFromPrefab) as GameObject;
		if(instance == null) {
			DialogueContainer.logger.ErrorFormat("failed to instantiate TutorialCharacterAndText prefab");
			return null;
		}
		var controller = instance.GetComponent<TutorialCharacterAndText>();
		if(controller == null) {
			DialogueContainer.logger.ErrorFormat("TutorialCharacterAndText does not exist in the game object");
			return null;
		}

		controller.transform.SetParent(transform, false);
		// Subscribing here lets every finished outro hide its panel through onDiaglogueEnd.
		controller.OnOutroEnded += onDiaglogueEnd;
		controller.HideCharacterAndText();
		return controller;
	}

	public void showDialogue(DialogueType type, string text, string name, bool playIntro, bool low) {
		var dialogue = getDialogue(type);
		if(dialogue != null) {
			dialogue.ShowCharacterText(text, name, playIntro, low);
		}
	}

	/// <summary>
	/// Returns null for None or any other unmapped value, so every caller null-checks the result.
	/// </summary>
	public TutorialCharacterAndText getDialogue(DialogueType type) {
		switch(type) {
		case DialogueType.EnterFromLeft:
			return dialogueControllers[(int)DialogueType.EnterFromLeft];
		case DialogueType.EnterFromRight:
			return dialogueControllers[(int)DialogueType.EnterFromRight];
		default:
			return null;
		}
	}

	public void hideDialogue(DialogueType type) {
		var dialogue = getDialogue(type);
		if(dialogue != null) {
			dialogue.TriggerCharacterAndTextOutro();
		}
	}

	public void hideAll() {
		// Steps the enum from 0 up to, but not including, None. This covers EnterFromLeft and then
		// EnterFromRight, and only values declared before None are reached.
		for(var i = DialogueType.EnterFromLeft; i != DialogueType.None; ++i) {
			hideDialogue(i);
		}
	}

	/// <summary>
	/// Hides the panel at once, with no outro animation, unlike hideDialogue.
	/// </summary>
	public void disable(DialogueType type) {
		var dialogue = getDialogue(type);
		if(dialogue != null) {
			dialogue.HideCharacterAndText();
		}
	}

	public void setOverlayActive(bool active) {
		foreach(TutorialCharacterAndText dialogue in dialogueControllers) {
			// Toggles the child named "tut_character_gradient" on each panel, if that child
			// exists.
			var panel = Helper.FindInChildren(dialogue.gameObject, "tut_character_gradient");
			if(panel != null)
			{
				panel.SetActive(active);
			}
		}
	}

	private void onDiaglogueEnd(TutorialCharacterAndText diaglogue) {
		diaglogue.HideCharacterAndText();
	}
}
