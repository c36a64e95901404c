/*
 * Popup that asks the player to confirm replacing a quest, showing a free label or the gem cost
 * from QuestManager. Create builds one instance from a prefab and stores it statically. The result
 * goes to the caller as (accepted, paid), where paid means the swap cost more than zero. If the
 * player lacks the gems, the popup stays open and offers a route to the gems section of the store
 * instead.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Zeus.UI;

public class QuestRefreshPopup : AbstractPopupController
{

	[SerializeField]
	private Button cancelButton;
	[SerializeField]
	private Button acceptButton;
	[SerializeField]
	private TextMeshProUGUI replaceCostText;

    [SerializeField]
    private string keyFreeReplace = string.Empty;
    [SerializeField]
    private string keyCostReplace = string.Empty;

	private const string prefabPath = "UIScreensTemp/Popup/QuestRefreshPopup";

	private Action<bool, bool> callback;

	private static QuestRefreshPopup instance = null;
	
	/// <summary>
	/// Only the first call builds and initialises a popup. While the stored instance exists, later
	/// calls return it without replacing its callback.
	/// </summary>
	public static QuestRefreshPopup Create(Action<bool, bool> resultCallback)
	{
		if (instance == null)
		{
			instance = Instantiate(Resources.Load<QuestRefreshPopup>(prefabPath));
			instance.initialise(resultCallback);
		}

		return instance;
	}

	private void initialise(Action<bool, bool> resultCallback)
	{
		callback = resultCallback;

        cancelButton.onClick.AddListener(onCancel);
        acceptButton.onClick.AddListener(onAccept);

        replaceCostText.gameObject.SetActive(true);
        if (QuestManager.Instance.getQuestSwapCost() <= 0)
        {
            replaceCostText.text = LocalisationManager.Instance.LookupString(keyFreeReplace);
        }
        else
        {
            replaceCostText.text = LocalisationManager.Instance.LookupString(keyCostReplace, QuestManager.Instance.getQuestSwapCost());
        }
	}

	/// <summary>
	/// Clears the stored callback before invoking it, so the popup no longer holds the caller's
	/// delegate after handing back the result.
	/// </summary>
	private void safeCallback(bool accept, bool paid)
	{
		Action<bool, bool> tempCall = callback;
		callback = null;

		tempCall(accept, paid);
	}

	private void onCancel()
	{
		safeCallback(false, false);
		cleanUp();
		CloseButtonPressed();
	}

	/// <summary>
	/// A cost of 0 always passes the gem check, and it reports paid as false. When the player lacks
	/// the gems, no result is sent and the popup is not closed.
	/// </summary>
	private void onAccept()
	{
        int queueCost = QuestManager.Instance.getQuestSwapCost();

        if (queueCost <= ProfileManager.Instance.Gems())
        {
            safeCallback(true, queueCost > 0);
		    cleanUp();
		    CloseButtonPressed();
        }
        else
        {
            PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title"), LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc"), LocalisationManager.Instance.LookupString("store.popup.notEnough.button"), "Cancel").SetPrimaryButtonAction(() =>
            {
                var uiManager = GameObject.FindObjectOfType<UIManager>();
                StoreUI.interaction_context = "open_chest_popup.notenoughgems";
                uiManager.ShowNewScreen("Store UI", (ScreenBase sceenBase) =>
                {
                    GameObject.FindObjectOfType<StoreUI>().ScrollToCategory("Gems");
                });
            }), false);
        }
	}

	/// <summary>
	/// Removes the button listeners added in initialise before the popup closes, so no further
	/// clicks reach this instance.
	/// </summary>
	private void cleanUp()
	{
		cancelButton.onClick.RemoveAllListeners();
        acceptButton.onClick.RemoveAllListeners();
	}
}
