/*
 * Waits for the startup screen, points at its battle button, then waits for the screen named by
 * screenName. Once that screen is up, it hides the pointer and, if an ArenaSelectUI exists, adds
 * an input guard. PresentFrontendText later removes that guard with RemoveInputGuard.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStep_WaitForScreen : FrontendTutorialStep
{

    #region fields
	public string screenName;
	/// <summary>
	/// Only set by its initialiser, so the pointer is shown on every run.
	/// </summary>
	private bool pointAtBattleButton = true;
    #endregion

    #region properties

    public override string StepName
	{
		get { return "PresentFrontendText"; }
	}


    #endregion

    #region methods
    public override IEnumerator Execute(Action earlyComplete)
	{
        yield return base.Execute(earlyComplete);

        if (uiManager.currentScreen != "NewStartupUI")
        {
            yield return WaitForScreen("NewStartupUI");
		}

		if (pointAtBattleButton)
		{
			var battleButton = GameObject.FindObjectOfType<UI.Screens.StartupUI>().BattleButton;
			PointAt(battleButton, TutorialPointer.States.UpRight, NavBarOffset);
		}

		yield return WaitForScreen(screenName);

		pointerInstance.State = TutorialPointer.States.None;

		ArenaSelectUI arenaSelectScreen = GameObject.FindObjectOfType<ArenaSelectUI>();
		if (arenaSelectScreen != null)
		{
			arenaSelectScreen.AddInputGuard();
		}
	}
    #endregion
}
