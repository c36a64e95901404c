/*
 * Runs the clans unlock tutorial as a coroutine. It waits for the startup screen, restricts the
 * navbar to the clans tab and points at the Social object until ClansUI opens. After a tap-through
 * dialogue it stores the HasUnlockedClans preference and unqueues the clans unlock ceremony. Init
 * must supply the dialogue container, masks and pointer prefab before Execute runs.
 */
using System;
using System.Collections;
using Tutorial;
using UnityEngine;

public class TutorialStage2Clans : FrontendTutorialStep
{
    #region fields
    private DialogueContainer dialogueContainer;
    private GameObject UIMasks;
    private Zeus.UI.NavbarController navbar;
    #endregion

    #region properties
    public override string StepName { get { return "UnlockClans"; } }
    #endregion

    #region methods
    public override IEnumerator Execute(Action earlyComplete)
    {
        yield return base.Execute(earlyComplete);

        dialogueContainer.disable(DialogueContainer.DialogueType.EnterFromRight);
        // Masks stay off while waiting for the startup screen and come back on only once it is
        // shown.
        UIMasks.SetActive(false);
        if (uiManager.currentScreen != "NewStartupUI")
        {
            yield return WaitForScreen("NewStartupUI");
        }
        UIMasks.SetActive(true);
        navbar = FindObjectOfType<Zeus.UI.NavbarController>();
        navbar.DisableAllBut((int)FrontEndUIType.CLANS);

        dialogueContainer.showDialogue(DialogueContainer.DialogueType.EnterFromLeft, LocalisationManager.Instance.LookupString("tutorial.menu.clans.1"),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), true, false);

        GameObject tab = GameObject.Find("Social");
        if (tab != null)
        {
            CreatePointer();
            // Reparented with its world position kept, so the pointer stays over the tab.
            pointerInstance.transform.SetParent(tab.transform, true);
            pointerInstance.StartTapAnimation(tab.transform, TutorialPointer.States.UpRight, new Vector3(-150f, -300f));
        }

        if (uiManager.currentScreen != "ClansUI")
        {
            yield return WaitForScreen("ClansUI");
        }

        //remove pointer
        Destroy(pointerInstance.gameObject);
        UIMasks.SetActive(false);
        navbar.EnableAll();

        dialogueContainer.showDialogue(DialogueContainer.DialogueType.EnterFromLeft, LocalisationManager.Instance.LookupString("tutorial.menu.clans.2"),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), false, false);
        // A left or right mouse release moves on.
        yield return WaitForTap();

        dialogueContainer.hideAll();
        yield return new WaitForSeconds(.5f);

        // The unlock flag is written before the ceremony is unqueued, and PlayerPrefs.Save then
        // persists it.
        PlayerPrefsHelper.WriteBool("HasUnlockedClans", true);
        ClansManager.Instance.UnqueueUnlockCeremony();

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Must run before Execute, which uses all three values.
    /// </summary>
    public void Init(DialogueContainer container, GameObject uiMasks, TutorialPointer pointerPrefab)
    {
        this.pointerPrefab = pointerPrefab;
        dialogueContainer = container;
        UIMasks = uiMasks;
    }
    #endregion
}
