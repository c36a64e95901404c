/*
 * Instantiates the tutorial-complete popup prefab from Resources, sets CanExitWithNoResponse to
 * false on the copy and returns it.
 */
using System;
using UnityEngine;

public class TutorialCompletePopup : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/TutorialComplete_Popup_Ceremony";

	public static TutorialCompletePopup Launch()
	{
		TutorialCompletePopup tutorialCompletePopup = UnityEngine.Object.Instantiate<TutorialCompletePopup>(Resources.Load<TutorialCompletePopup>("UIScreensTemp/Popup/TutorialComplete_Popup_Ceremony"));
		tutorialCompletePopup.CanExitWithNoResponse = false;
		return tutorialCompletePopup;
	}
}
