/*
 * Tracks the player's quests in two parts: an array of server quests, filled and updated from
 * fetch responses, and a local shield chest quest built from profile and card data. loadQuests
 * waits for the tutorial to finish, then requests a fetch. updateQuests receives the parsed
 * response and notifies listeners through onQuestUpdated. Update polls the refresh countdown and
 * reloads when it runs out, and the loadingQuests flag stops it from sending a new fetch every
 * frame. In the count and search helpers, the server quest in slot 0 is always left out, and the
 * shield quest takes its place.
 */
using System.Collections.Generic;
using LitJson;
using Tutorial;
using UnityEngine;

public class QuestManager : MonoSingletonAuto<QuestManager>
{
    public enum QuestType
    {
        CHEST_SHIELD = 0,
        DEPLOY_RANDOM = 1,
        DEPLOY_RARITY = 2,
        DEPLOY_LOW = 3,
    }
    /// <summary>
    /// Allocated once, on the first updateQuests call, with the length of that response; each entry
    /// keeps the slot index it was created at.
    /// </summary>
    Quest[] quests;

    public delegate void QuestUpdateDelegate(Quest quest);
    public event QuestUpdateDelegate onQuestClaimed;
    public event QuestUpdateDelegate onQuestUpdated;
    public event QuestUpdateDelegate onQuestClaimedStart;

    private int swapQuestCost = 20;
    private Quest shieldChestQuest;
    private bool sendingMessage;
    private bool loadingQuests;
    private bool claimedShieldQuest = false;
    /// <summary>
    /// If the tutorial is not finished, subscribes itself to the completion event and returns, so
    /// it runs again once the tutorial completes. On that run it unsubscribes first, so it is never
    /// registered twice. On success loadingQuests stays true until updateQuests clears it; on error
    /// it is cleared at once so Update can retry.
    /// </summary>
    public void loadQuests()
    {
        if (TutorialController.Instance == null)
        {
            return;
        }

        if (!TutorialController.Instance.isTutorialFinished())
        {

            TutorialController.Instance.OnTutorialCompleteEvent += loadQuests;
            return;
        }
        TutorialController.Instance.OnTutorialCompleteEvent -= loadQuests;
        loadingQuests = true;
        sendMessage("fetchQuests", new CardMessageMulti(), delegate (bool Error)
        {
            if (!Error)
            {
                Debug.Log("loadQuests success!!!");
            }
            else
            {
                loadingQuests = false;
                Debug.LogError("loadQuests Error!!!");
            }
        }, null);

        updateShieldQuestData();

    }

    public Quest getShieldQuest()
    {
        return shieldChestQuest;
    }

    /// <summary>
    /// Rebuilds the shield quest from profile state and keeps the same Quest instance across calls.
    /// The target is 10 unless the first level-up cost entry gives a number after its first colon:
    /// for example "x:15" gives 15. If the key card has a LevelUpTime still in the future, the
    /// quest is marked claimed, with progress 0, and that time is used as its refresh time.
    /// Otherwise progress is the current "commodityKey" count.
    /// </summary>
    public Quest updateShieldQuestData()
    {
        bool claimed = false;
        int progress = 0;
        ServerTime LevelUpTime = 0;

        MetaCard keyCard = ProfileManager.Instance.CardByFriendlyID("misc", "miscKeyedGacha_0");

        int maxShields = 10;
        string[] cost = CardDefinitionManager.Instance.CardDefinition("miscKeyedGacha_0").levelUpCost;
        if (cost.Length >= 1)
            maxShields = int.Parse(cost[0].Split(':')[1]);

        if (keyCard == null || keyCard.LevelUpTime == null || keyCard.LevelUpTime.Time() <= ProfileManager.Instance.GetServerTime())
        {
            long shields = ProfileManager.Instance.Commodity("commodityKey");
            progress = (int)shields;
        }
        else
        {
            LevelUpTime = keyCard.LevelUpTime;
            claimed = true;

        }

        QuestData questData = new QuestData()
        {
            UID = "shield",
            Claimed = claimed,
            Progress = progress,
            SubTitle = "quest.win.shields.subtitle",
            SubTitleParamters = maxShields.ToString(),
            TargetAmount = maxShields,
            RefreshTime = LevelUpTime
        };

        // The shield quest uses slot index -1, which keeps it apart from the server slots 0 and
        // up.
        if (shieldChestQuest == null)
        {
            shieldChestQuest = new Quest(questData, -1);
        }
        else
        {
            shieldChestQuest.update(questData);
        }

        return shieldChestQuest;
    }

    /// <summary>
    /// Wraps ServerDataManager.AddMessage so that sendingMessage is true while a request is
    /// pending. The wrapper clears the flag before calling the caller's callback. It returns true
    /// on every call.
    /// </summary>
    private bool sendMessage(string message, CardMessageRequest cm, ServerDataManager.ServerResponseDel del, ServerDataManager.ProfileResponseDel del2 = null)
    {
        sendingMessage = true;
        ServerDataManager.Instance.AddMessage(message, cm, delegate (bool Error)
        {
            sendingMessage = false;
            del(Error);
        }, del2);
        return true;
    }

    /// <summary>
    /// The loop runs over the stored array's length, so each later response must hold at least as
    /// many quests as the first one did. Creating a quest fires no event. Only an existing quest
    /// whose update reports a change fires onQuestUpdated and marks the batch as updated.
    /// </summary>
    public void updateQuests(JsonData dataLine)
    {
        loadingQuests = false;
        CardMessageResponseFetchQuests CMRGA = JsonMapper.ToObject<CardMessageResponseFetchQuests>(dataLine.ToJson());

        swapQuestCost = CMRGA.SwapQuestCost;

        if (quests == null)
        {
            quests = new Quest[CMRGA.Quests.Length];
        }

        bool updated = false;
        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i] == null)
            {
                quests[i] = new Quest(CMRGA.Quests[i], i);
            }
            else if (quests[i].update(CMRGA.Quests[i]))
            {
                updated = true;
                if (onQuestUpdated != null)
                {
                    onQuestUpdated(quests[i]);
                }
            }
        }


        // The shield quest is announced after every response, whether or not it changed, so
        // listeners can refresh it together with the server quests.
        if (shieldChestQuest != null && onQuestUpdated != null)
        {
            onQuestUpdated(shieldChestQuest);
        }

        // we force an update notification check here
        if (updated)
        {
            IngameNotificationsManager.Instance.forceCheckNotification();
        }
    }

    /// <summary>
    /// Reads the refresh time from the quest in slot 0 only. If no quests are loaded yet, it falls
    /// back to the server's current time of day.
    /// </summary>
    public System.TimeSpan getRefreshTimer()
    {
        if (quests == null)
        {
            return ProfileManager.Instance.GetServerTime().TimeOfDay;
        }
        return quests[0].getRefreshTime().TimeOfDay;
    }

    /// <summary>
    /// Negative remaining time is clamped to zero. Before any quests load, it returns the server's
    /// time of day instead, which is only zero exactly at midnight.
    /// </summary>
    public System.TimeSpan getRemaningRefreshTime()
    {
        if (quests == null)
        {
            return ProfileManager.Instance.GetServerTime().TimeOfDay;
        }
        System.TimeSpan refreshTimer = quests[0].getRemaningRefreshTime();
        return refreshTimer.TotalSeconds <= 0 ? new System.TimeSpan(0) : refreshTimer;
    }

    void Update()
    {
        if (getRemaningRefreshTime().TotalSeconds <= 0 && !loadingQuests)
        {
            loadQuests();
        }
    }
    public Quest[] getQuests()
    {
        return quests;
    }

    /// <summary>
    /// The shield quest counts as one, and the server quests count from slot 1 on. For example, a
    /// shield quest plus 4 server quests gives 1 + 3 = 4.
    /// </summary>
    public int getTotalNumOfQuests()
    {
        int count = shieldChestQuest == null ? 0 : 1;
        if (quests != null)
        {
            count += (quests.Length - 1);
        }
        return count;
    }
    public int getNumOfIncompleteQuests()
    {
        int count = shieldChestQuest != null && shieldChestQuest.Progress < shieldChestQuest.TargetAmount ? 1 : 0;

        if (quests != null)
        {
            for (int i = 1; i < quests.Length; i++)
            {
                count += quests[i].Progress < quests[i].TargetAmount ? 1 : 0;
            }
        }

        return count;
    }

    public int getNumOfUnclaimedQuests()
    {
        int count = shieldChestQuest != null && !shieldChestQuest.Claimed ? 1 : 0;

        if (quests != null)
        {
            for (int i = 1; i < quests.Length; i++)
            {
                count += quests[i].Claimed ? 0 : 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts quests that have reached their target but have not been claimed yet, meaning they are
    /// ready to collect.
    /// </summary>
    public int getNumOfCompletedQuests()
    {
        int count = shieldChestQuest != null && !shieldChestQuest.Claimed && shieldChestQuest.Progress >= shieldChestQuest.TargetAmount ? 1 : 0;

        if (quests != null)
        {
            for (int i = 1; i < quests.Length; i++)
            {
                count += quests[i].Progress >= quests[i].TargetAmount && !quests[i].Claimed ? 1 : 0;
            }
        }

        return count;
    }
    public Quest getQuest(int index)
    {
        if (quests == null)
        {
            return null;
        }
        return quests[index];
    }

    /// <summary>
    /// Checks the shield quest first, then does a linear search by UID over the server quests.
    /// Returns null if nothing matches.
    /// </summary>
    public Quest findQuest(string id)
    {
        if (shieldChestQuest != null && id == shieldChestQuest.UID)
        {
            return shieldChestQuest;
        }

        if (quests == null)
        {
            return null;
        }

        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].UID == id)
            {
                return quests[i];
            }
        }

        return null;
    }

    public int getQuestSwapCost()
    {
        return swapQuestCost;
    }

    /// <summary>
    /// Picks the unclaimed quest in slot 1 or later with the highest progress ratio. It stops early
    /// at the first quest whose progress exactly equals its target. For example, 2/5 (0.4) and 3/4
    /// (0.75) give the second quest. If no unclaimed quest has progress above 0, it returns the
    /// slot 0 quest with completed set to false.
    /// </summary>
    public Quest findClosestCompletedQuest(out bool completed)
    {
        float progressPerc = 0;
        int questIndex = 0;

        completed = false;

        if (quests == null)
        {
            return null;
        }

        for (int i = 1; i < quests.Length; i++)
        {
            float percentComplete = ((float)quests[i].Progress / (float)quests[i].TargetAmount);
            if ((!quests[i].Claimed) && percentComplete > progressPerc)
            {
                progressPerc = percentComplete;
                questIndex = i;
                completed = quests[i].Progress == quests[i].TargetAmount;
                if (completed)
                {
                    break;
                }
            }
        }

        return quests[questIndex];
    }

    /// <summary>
    /// Does nothing unless onQuestClaimed has a subscriber. UI movement is blocked until the free
    /// gacha pull answers. claimedShieldQuest stays true while the pull is pending. On error,
    /// listeners receive null instead of the quest.
    /// </summary>
    public void claimShieldChest(Quest quest)
    {
        if (onQuestClaimed != null)
        {
            Zeus.UI.UIManager uiManager = GameObject.FindObjectOfType<Zeus.UI.UIManager>();
            uiManager.PreventMove();
            claimedShieldQuest = true;

            if (onQuestClaimedStart != null)
            {
                onQuestClaimedStart(quest);
            }

            ProfileManager.Instance.RequestPullFreeGacha("miscKeyedGacha_0", delegate (bool errorOccurred)
            {
                claimedShieldQuest = false;
                uiManager.RestoreMove();
                onQuestClaimed(errorOccurred ? null : quest);
                if (MonoSingleton<GlobalMenuController>.Instance != null)
                    MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
            });
        }
    }


    /// <summary>
    /// onQuestClaimedStart fires before the request is sent. onQuestClaimed only fires when the
    /// server reports success; on error the failure is only logged.
    /// </summary>
    public void claimQuest(Quest quest)
    {
        if (onQuestClaimedStart != null)
        {
            onQuestClaimedStart(quest);
        }
        if (sendMessage("claimQuests2", new CardMessageMulti(new string[] { quest.UID }, quest.getSlotIndex()), delegate (bool Error)
         {
             if (!Error)
             {
                 if (onQuestClaimed != null)
                 {
                     onQuestClaimed(quest);
                 }

                 Debug.Log("claim quest success!!!");
             }
             else
             {
                 Debug.LogError("failed to claim quest Error!!!");
             }
         }))
        {
        }
        else if (onQuestClaimed != null)
        {
            onQuestClaimed(null);
        }
    }

    public void refreshQuest(Quest quest)
    {
        refreshQuest(quest.UID, null);
    }

    /// <summary>
    /// The onSuccess callback is cleared before it is invoked, so one request can run it at most
    /// once.
    /// </summary>
    public void refreshQuest(string questUID, System.Action onSuccess = null)
    {
        sendMessage("refreshQuest", new CardMessageMulti(new string[] { questUID }), delegate (bool Error)
        {
            if (!Error)
            {
                if (onSuccess != null)
                {
                    var func = onSuccess;
                    onSuccess = null;
                    func();
                }
                Debug.Log("claim quest success!!!");
            }
            else
            {
                Debug.LogError("failed to claim quest Error!!!");
            }
        });
    }

    /// <summary>
    /// Sends hour, minute and seconds as one int array, in that order.
    /// </summary>
    public void fakeRefreshTime(int hour, int minute, int seconds)
    {
        sendMessage("debugFakeRefreshTime", new CardMessageMulti(new int[] { hour, minute, seconds }), delegate (bool error)
        {
            if (!error)
            {
                Debug.Log("fakeRefreshTime success!!!");
            }
            else
            {
                Debug.LogError("fakeRefreshTime Error!!!");
            }
        });
    }

    /// <summary>
    /// Chains two requests: once the delete request answers, whatever its error flag, a fetch is
    /// sent. The complete callback runs after the fetch answers, whether or not it failed. The
    /// return value comes from sendMessage, which is always true.
    /// </summary>
    public bool refreshQuests(System.Action complete = null)
    {
        bool sendMessageResult = sendMessage("debugDeleteQuests", new CardMessageMulti(), delegate (bool error)
        {
            sendMessage("fetchQuests", new CardMessageMulti(), delegate (bool Error)
            {
                if (complete != null)
                {
                    var func = complete;
                    complete = null;
                    func();
                }

                if (!Error)
                {
                    Debug.Log("loadQuests success!!!");
                }
                else
                {
                    Debug.LogError("loadQuests Error!!!");
                }
            }, null);
        });
        return sendMessageResult;
    }

    public void forceUpdateQuest(Quest quest)
    {
        if (onQuestUpdated != null)
        {
            onQuestUpdated(quest);
        }
    }

    /// <summary>
    /// Packs the values into one int array in the order progress, claimed, shieldQuest, slot, with
    /// each bool sent as 1 or 0.
    /// </summary>
    public void forceUpdateQuest(string questUID, int progress, bool claimed, bool shieldQuest, int slot)
    {
        sendMessage("debugUpdateQuests", new CardMessageMulti(new string[] { questUID }, new int[] { progress, claimed ? 1 : 0, shieldQuest ? 1 : 0, slot }), delegate (bool Error)
        {
            if (!Error)
            {
                Debug.Log("debugUpdateQuests success!!!");
            }
            else
            {
                Debug.LogError("debugUpdateQuests Error!!!");
            }
        });
    }

    /// <summary>
    /// Maps a rarity name to its localisation key. The key numbers run Common 1, Rare 2, Epic 3,
    /// Mythic 4, which is not the order of the entries here.
    /// </summary>
    public static Dictionary<string, string> SubParamsLocKeys = new Dictionary<string, string>()
    {
        {"Common", "deck.popup.rarity1"},
        {"Epic", "deck.popup.rarity3"},
        {"Rare", "deck.popup.rarity2"},
        {"Mythic", "deck.popup.rarity4"}
    };

}
