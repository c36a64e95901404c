/*
 * Runs the events unlock tutorial as a coroutine. It waits for the startup screen, restricts the
 * navbar to the events tab and points at the Event object until the events screen opens. It then
 * walks through dialogue entries 0 to 3 and highlights the quest, season, league, info and more
 * elements, one tap each. Finally it stores HasUnlockedEvents, unqueues the season unlock ceremony
 * and saves PlayerPrefs. Init must supply the container, masks, pointer prefab, at least four
 * dialogue descriptions and the events UI first.
 */
using System;
using System.Collections;
using Tutorial;
using UnityEngine;

public class TutorialStage2Events : FrontendTutorialStep
{
    #region fields
    private DialogueContainer dialogueContainer;
    private GameObject UIMasks;
    /// <summary>
    /// Indexed 0 to 3 by Execute, so it needs at least four entries. Each entry supplies a dialogue
    /// type and a key looked up in LocalisationManager.
    /// </summary>
    private TutorialDialogueDesc[] dialogueDesc;
    private EventsUnlockTutorialUI uiElement;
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
        UIMasks.SetActive(false);
        if (uiManager.currentScreen != "NewStartupUI")
        {
            yield return WaitForScreen("NewStartupUI");
        }
        // Masks come back on only once the startup screen is shown.
        UIMasks.SetActive(true);
        navbar = FindObjectOfType<Zeus.UI.NavbarController>();
        navbar.DisableAllBut((int)FrontEndUIType.EVENTS);

        dialogueContainer.showDialogue(dialogueDesc[0].dialogueType, LocalisationManager.Instance.LookupString(dialogueDesc[0].dialogueText),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), true, false);

        GameObject tab = GameObject.Find("Event");
        if (tab != null)
        {
            CreatePointer();
            pointerInstance.transform.SetParent(tab.transform, true);
            pointerInstance.StartTapAnimation(tab.transform, TutorialPointer.States.UpRight, new Vector3(-150f, -300f));
        }

        if (uiManager.currentScreen != "EventsUI")
        {
            yield return WaitForScreen("SocialTabs/EventsUI");
        }

        uiElement.ShowPeristantText(LocalisationManager.Instance.LookupString("tutorial.ingame.help.3"));
        // The pointer only guides the player to the tab and is destroyed once the events screen is
        // reached.
        Destroy(pointerInstance.gameObject);

        dialogueContainer.showDialogue(dialogueDesc[1].dialogueType, LocalisationManager.Instance.LookupString(dialogueDesc[1].dialogueText),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), true, false);
        GameObject particles = GameObject.Find("QuestChestFX");
        // QuestChestFX is hidden if found and is not turned back on in this step.
        if (particles != null) particles.SetActive(false);

        yield return WaitForTap();
        uiElement.HidePeristantText();
        dialogueContainer.hideAll();
        yield return new WaitForSeconds(1f);

        // Each highlight is switched on, held until a tap, and switched off before the next one,
        // so only one shows at a time.
        uiElement.ToggleQuestHighlight(true);
        yield return WaitForTap();
        uiElement.ToggleQuestHighlight(false);
        uiElement.ToggleSeasonHighlight(true);
        yield return WaitForTap();
        uiElement.ToggleSeasonHighlight(false);
        uiElement.ToggleLeagueHighlight(true);
        yield return WaitForTap();
        uiElement.ToggleLeagueHighlight(false);

        dialogueContainer.showDialogue(dialogueDesc[2].dialogueType, LocalisationManager.Instance.LookupString(dialogueDesc[2].dialogueText),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), true, false);

        uiElement.ShowPeristantText(LocalisationManager.Instance.LookupString("tutorial.ingame.help.3"));
        uiElement.HidePeristantText();

        uiElement.HighlightInfoButton(true);
        yield return WaitForTap();
        uiElement.HighlightInfoButton(false);

        dialogueContainer.showDialogue(dialogueDesc[3].dialogueType, LocalisationManager.Instance.LookupString(dialogueDesc[3].dialogueText),
                                       LocalisationManager.Instance.LookupString("new.tutorial.highcrest"), true, false);
        uiElement.HighlightMoreButton(true);
        yield return WaitForTap();
        uiElement.HighlightMoreButton(false);

        dialogueContainer.hideAll();
        // Until here only the events tab was enabled on the navbar.
        navbar.EnableAll();
        yield return new WaitForSeconds(.5f);

        PlayerPrefsHelper.WriteBool("HasUnlockedEvents", true);
        SeasonsManager.Instance.UnqueueUnlockCeremony();

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Must run before Execute, and dialogue needs at least four entries.
    /// </summary>
    public void Init(DialogueContainer container, GameObject uiMasks, TutorialPointer pointerPrefab, TutorialDialogueDesc[] dialogue, EventsUnlockTutorialUI ui)
    {
        dialogueContainer = container;
        UIMasks = uiMasks;
        this.pointerPrefab = pointerPrefab;
        dialogueDesc = dialogue;
        uiElement = ui;
    }
    #endregion

}
