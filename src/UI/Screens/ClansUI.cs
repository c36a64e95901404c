/*
 * Drives the clan screen: it decides between the locked, no-clan and active-clan panels, loads the
 * clan's details, members and activity, and then keeps a chat feed in sync by polling. LoadData is
 * the entry point: it resets the screen and starts the FetchAndRenderClanInfo coroutine, which
 * waits for three network callbacks, fills the left panel and starts ChatPolling. Each poll ends
 * in OnClanMessagesReceived, which uses messageUIEntries to match server message IDs to feed rows
 * so rows are created, updated or removed. Messages sent locally (chat text, card requests) appear
 * at once as placeholder rows under random keys until the server's copy replaces them. Update runs
 * every frame to drive the card-request cooldown timer and to collect text from the touch
 * keyboard.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Zeus.UI;
using Zeus;

namespace UI.Screens
{
    [RequireComponent(typeof(Animator))]
    public class ClansUI : MonoBehaviour
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ClansUI));

        /// <summary>
        /// Feed message types that mean the member list changed; UpdateClanMembers refetches the
        /// members when a recent one from another player shows up.
        /// </summary>
        private static HashSet<CartelMessageType> MemberChangedMessageTypes = new HashSet<CartelMessageType>
        {
            CartelMessageType.CartelMessagePlayerKicked,
            CartelMessageType.CartelMessagePromotion,
            CartelMessageType.CartelMessageDemotion,
            CartelMessageType.CartelMessageJoined,
            CartelMessageType.CartelMessageLeft,
            CartelMessageType.CartelMessageBanned
        };

        #region UIForm    
        #region NoClan
        [SerializeField] GameObject ClanInactiveRoot;
        #endregion

        #region ScrollContent
        #region ScrollContentInfo
        [SerializeField] GameObject ContentScroll;
        [SerializeField] ScrollRect ContentScrollRect;
        [SerializeField] CanvasGroup ScrollCanvasGroup;
        [SerializeField] GameObject Spinner;
        [SerializeField] GameObject MessageSpinner;
        [SerializeField] ClanBadge ClanBadgePrefab;
        [SerializeField] Animator animator;
        #endregion

        #region ScrollLinks
        [Space(10)]
        [Header("Scroll Content Links")]
        [SerializeField] GenericClanEntry GenericClanEntryTemplate;
        [SerializeField] PlayerStatusChangeClanEntry PlayerStatusChangeTemplate;
        [SerializeField] ChatClanEntry ChatEntryTemplate;
        [SerializeField] ClanPreviewClanEntry ClanPreviewTemplate;
        [SerializeField] CardRequestEntry CardRequestTemplate;
        [SerializeField] ClanApplicationEntry ApplicationTemplate;
        #endregion
        #endregion

        #region LeftPannel
        #region Clan Active
        [Space(10)]
        [Header("Left Pannel Clan Active")]
        [SerializeField] GameObject ClanActiveRoot;
        [SerializeField] RectTransform ClanIconContainer;
        /// <summary>
        /// Badge instance created from ClanBadgePrefab whenever clan info is rendered.
        /// </summary>
        ClanBadge clanIcon;
        [SerializeField] Text ClanName;
        [SerializeField] Text ClanMotto;
        [SerializeField] TextMeshProUGUI ClanRegion;
        [SerializeField] TextMeshProUGUI ClanType;
        [SerializeField] Image ClanLanguage;
        [SerializeField] TextMeshProUGUI OnlineCount;
        [SerializeField] TextMeshProUGUI ClanCapacity;
        #endregion
        #region Donation
        [Space(10)]
        [Header("Card Donation")]
        [SerializeField] TextMeshProUGUI RequestButtonLabel;
        [SerializeField] GameObject RequestTimer;
        [SerializeField] TextMeshProUGUI RequestsUnlockIn;
        [SerializeField] Button RequestCardsButton;
        [SerializeField] Image RequestButtonCardImg;
        [SerializeField] Sprite EnabledButtonSprite;
        [SerializeField] Sprite DisabledButtonSprite;
        [SerializeField] Image RequestButtonImage;
        [SerializeField] Material GreyscaleMaterial;
        [SerializeField] GameObject NewMessagesBadge;
        [SerializeField] GameObject ApplicationsPendingBadge;
        #endregion
        #endregion

        #region RightPannel
        #region No Clan
        [Space(10)]
        [Header("Right Pannel No Clan")]
        [SerializeField] GameObject NoClanActiveRoot;
        [SerializeField] Button ShowClanCreationButton;
        #endregion
        #region Inactive
        [Space(10)]
        [Header("Right Pannel Innactive")]
        [SerializeField] GameObject ClansInnactiveRoot;
        #endregion
        #region Create Clan
        [Space(10)]
        [Header("Create Clan Pannel")]

        #endregion
        #endregion

        [Space(10)]
        [Header("Error messages")]
        [SerializeField] TextMeshProUGUI ErrorLabel;
        [SerializeField] Animator ErrorMsgAnimator;
        [SerializeField] TextMeshProUGUI CentralLabel;

        [Space(10)]
        [Header("Clans Locked")]
        [SerializeField] GameObject ClansLockedMessage;
        [SerializeField] TextMeshProUGUI ClansLockedLabel;
        [SerializeField] TextMeshProUGUI ClansInactiveLabel;

        [Space(10)]
        [Header("ApplicationManagment")]
        [SerializeField] TextMeshProUGUI ApplicationCount;
        [SerializeField] GameObject ApplicationButton;

        [Space(10)]
        [SerializeField] SpriteAtlasMap ClanLanguageSprites;
        #endregion

        ClansRoot screenRoot;

        /// <summary>
        /// Set by ChatButtonPressed and read each frame in Update until the player finishes or
        /// cancels input.
        /// </summary>
        private TouchScreenKeyboard keyboard;

        Action<Transform, string> showMessageCallback;
        /// <summary>
        /// Maps each server message ID to its feed row; a key that is present means the message has
        /// been handled, which is how polls avoid duplicate rows and how vanished messages are
        /// found and removed.
        /// </summary>
        Dictionary<MetaID, ClanFeedEntry> messageUIEntries = new Dictionary<MetaID, ClanFeedEntry>();
        /// <summary>
        /// Source of random keys for placeholder rows added by AddPlaceholderMessage.
        /// </summary>
        System.Random rnd = new System.Random();
        /// <summary>
        /// Server error string that RequestButtonPressed compares against to tell a card-request
        /// cooldown from a successful request.
        /// </summary>
        public const string CARD_REQ_COOLDOWN_ERR = "card_request_cooldown_active";

        /// <summary>
        /// Shared entry stored against details-changed message IDs so they count as handled without
        /// getting a visible row.
        /// </summary>
        GenericClanEntry EMPTY_MESSAGE;

        float previousScrollValue = 1.0f;

        /// <summary>
        /// True until the first chat load has scrolled to the bottom; while set, ChatPolling shows
        /// the message spinner.
        /// </summary>
        bool firstChatLoad = false;

        /// <summary>
        /// Set by ForcePoll to end ChatPolling's wait early; cleared after each wait.
        /// </summary>
        bool forcePoll = false;
        /// <summary>
        /// Set in OnDestroy so the polling loop and late network callbacks stop touching the UI.
        /// </summary>
        bool socialScreenClosed = false;

        private void Awake()
        {
            // Creates the shared entry once, parented under this object, before any feed messages
            // arrive.
            if (EMPTY_MESSAGE == null)
            {
                EMPTY_MESSAGE = Instantiate<GenericClanEntry>(GenericClanEntryTemplate).Disable();
                EMPTY_MESSAGE.transform.SetParent(base.gameObject.transform, false);
            }
        }

        /// <summary>
        /// Resets every panel and template to hidden, then stores the optional root that ShowSearch
        /// needs; without a root, ShowSearch does nothing.
        /// </summary>
        public void Init(ClansRoot root = null)
        {
            ClanActiveRoot.SetActive(false);
            NoClanActiveRoot.SetActive(false);
            ClansInnactiveRoot.SetActive(false);

            GenericClanEntryTemplate.gameObject.SetActive(false);
            PlayerStatusChangeTemplate.gameObject.SetActive(false);
            ChatEntryTemplate.gameObject.SetActive(false);
            ClanPreviewTemplate.gameObject.SetActive(false);
            CardRequestTemplate.gameObject.SetActive(false);
            ApplicationTemplate.gameObject.SetActive(false);

            ClansLockedMessage.SetActive(false);

            NewMessagesBadge.SetActive(false);

            ClanFeedManager.Instance.RefreshMiscCards();

            screenRoot = root;
        }

        /// <summary>
        /// Parents this screen under the given transform and makes it fill the parent: anchors span
        /// 0 to 1 and both offsets are zero, so the rect matches the parent's rect exactly.
        /// </summary>
        public void SetAndStretchToParentSize(RectTransform parent)
        {
            this.transform.SetParent(parent, false);

            var rect = this.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition3D = Vector3.zero;
            rect.offsetMax = Vector2.zero;
            rect.offsetMin = Vector2.zero;
        }

        /// <summary>
        /// Shorter refetch than FetchAndRenderClanInfo, used when another player changes the clan
        /// details; it refreshes only the name and badge and hides the spinner once the member
        /// request answers.
        /// </summary>
        void FetchClanInfo()
        {
            // The callback's error flag is not checked; the panel is filled from whatever
            // ProfileManager.CartelData holds when the callback runs.
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, (error) =>
            {
                ClanActiveRoot.SetActive(true);

                MetaCartel cartelData = MonoSingletonAuto<ProfileManager>.Instance.CartelData;

                ClanName.text = cartelData.Name;

                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember((error2) =>
                {
                    ShowProgressSpinner(false);
                });

                clanIcon = Instantiate(ClanBadgePrefab);
                clanIcon.Init(cartelData.Icon);
                clanIcon.SetAndStretchToParentSize(ClanIconContainer);
            });
        }

        /// <summary>
        /// Entry point that rebuilds the screen: polling stops first so no old coroutine or
        /// application poll writes into the reset UI.
        /// </summary>
        public void LoadData()
        {
            StopApplicationPolling();
            StopChatFeedPolling();

            OnlineCount.text = string.Empty;
            ClanActiveRoot.SetActive(false);
            NoClanActiveRoot.SetActive(false);
            ClansInnactiveRoot.SetActive(false);
            ClansLockedMessage.SetActive(false);
            Clear();

            // Below the required rank the locked message is shown and nothing else loads.
            if (LockClans()) return;

            ShowProgressSpinner(true);

            // A null clan ID means the player has no clan, so only the no-clan panel is shown and
            // no feed is loaded.
            if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID == null)
            {
                ShowProgressSpinner(false);
                NoClanActiveRoot.SetActive(true);
                ContentScroll.SetActive(false);
                ClanActiveRoot.SetActive(false);
            }
            else
            {
                StopCoroutine(FetchAndRenderClanInfo());
                // The coroutine later starts chat polling and, for ranks allowed to accept
                // applications, application polling.
                StartCoroutine(FetchAndRenderClanInfo());
                ContentScroll.SetActive(true);
            }

            // Runs for every player who passes the rank check, whether or not they are in a clan.
            ClansManager.Instance.FetchAndCheckForApplicationUpdate();

            UpdateActivityStatus();
        }

        /// <summary>
        /// Fills the online and capacity labels from cached data. For example, 3 of 20 members
        /// active gives the online string the arguments 3 and 20; capacity shows the clan's
        /// NumMembers against the global CartelMaxMembers.
        /// </summary>
        void UpdateActivityStatus()
        {
            var memberProfileids = MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers(true).Select(m => { return m.ProfileID; }).ToArray();
            MetaCartel cartel = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true);

            int onlineCount = FriendsManager.Instance.CountActivePlayers(memberProfileids);

            OnlineCount.text = LocalisationManager.Instance.LookupString("social.clans.info.online", onlineCount, memberProfileids.Length);

            // The capacity label is left unchanged when no cached clan info exists.
            if (cartel != null)
            {
                ClanCapacity.text = LocalisationManager.Instance.LookupString("social.clans.info.capacity", cartel.NumMembers, MetaConstsManager.metaConsts.CartelMaxMembers);
            }
        }

        /// <summary>
        /// Marks the screen as closed so ChatPolling's loop condition and its callbacks stop using
        /// this object, and closes any open keyboard.
        /// </summary>
        void OnDestroy()
        {
            StopApplicationPolling();

            socialScreenClosed = true;

            if (keyboard != null && keyboard.active)
            {
                keyboard.active = false;
            }
        }

        /// <summary>
        /// Closes the keyboard when the screen is hidden without being destroyed.
        /// </summary>
        void OnDisable()
        {
            if (keyboard != null && keyboard.active)
            {
                keyboard.active = false;
            }
        }

        /// <summary>
        /// Unity's overloaded equality makes a destroyed component compare equal to null, so this
        /// is false after destruction as well as after OnDestroy runs.
        /// </summary>
        private bool ClanScreenExists()
        {
            return this != null && !socialScreenClosed;
        }

        #region Chat
        /// <summary>
        /// Started by name so that StopChatFeedPolling can stop it by the same name.
        /// </summary>
        public void StartChatFeedPolling()
        {
            StartCoroutine("ChatPolling");
        }

        public void StopChatFeedPolling()
        {
            StopCoroutine("ChatPolling");
        }

        #endregion

        #region Applications
        /// <summary>
        /// Assigning the handler replaces any earlier one, so repeated calls leave a single badge
        /// handler; the badge shows while at least one application is pending.
        /// </summary>
        public void StartApplicationPolling()
        {
            MonoSingletonAuto<ClanApplicationsManager>.Instance.OnApplicationsRecieved = () =>
            {
                if (MonoSingletonAuto<ClanApplicationsManager>.Instance.Applications.Applications.Length > 0)
                {
                    ApplicationsPendingBadge.SetActive(true);
                }
                else if(ApplicationsPendingBadge != null)
                {
                    ApplicationsPendingBadge.SetActive(false);
                }
            };

            MonoSingletonAuto<ClanApplicationsManager>.Instance.StartApplicationPolling();
        }
        public void StopApplicationPolling()
        {
            MonoSingletonAuto<ClanApplicationsManager>.Instance.StopApplicationPolling();
        }
        #endregion

        /// <summary>
        /// Shows the locked state and returns true when the player's rank is below rankForClans;
        /// both labels get the same message with the required rank as argument.
        /// </summary>
        public bool LockClans()
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank < MetaConstsManager.metaConsts.rankForClans)
            {
                ClansLockedMessage.SetActive(true);
                ClansInnactiveRoot.SetActive(true);

                ClansLockedLabel.text = LocalisationManager.Instance.LookupString("social.clans.locked.message", MetaConstsManager.metaConsts.rankForClans);
                ClansInactiveLabel.text = LocalisationManager.Instance.LookupString("social.clans.locked.message", MetaConstsManager.metaConsts.rankForClans);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits for three requests (clan data, member list, members' activity) before filling the
        /// panel; each callback decrements the counter, so the loop below ends once all three have
        /// answered.
        /// </summary>
        IEnumerator FetchAndRenderClanInfo()
        {
            int StepsToComplete = 3;
            bool encounteredError = false;

            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, (error) =>
            {
                // Each callback overwrites this flag with its own result.
                encounteredError = error;
                --StepsToComplete;
                if (animator != null)
                {
                    animator.SetTrigger("BringInClanInfo");
                }
            });

            ClansManager.Instance.RequestClanMembers(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, (error) =>
            {
                encounteredError = error;
                --StepsToComplete;

                var memberProfileids = MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers(true).Select(m => { return m.ProfileID; }).ToArray();
                // The activity request can only start once the member list is known, so it is
                // chained inside the member callback and supplies the third decrement.
                MonoSingletonAuto<ProfileManager>.Instance.RequestPlayersActivityStatus(memberProfileids, (err) =>
                {
                    encounteredError = err;
                    --StepsToComplete;
                });
            });

            // Yields one frame at a time until every callback has run.
            while (StepsToComplete > 0)
            {
                yield return null;
            }

            // On error the details panel stays hidden, but chat polling below still starts.
            if (!encounteredError)
            {
                ClanActiveRoot.SetActive(true);

                MetaCartel cartelData = MonoSingletonAuto<ProfileManager>.Instance.CartelData;

                ClanName.text = cartelData.Name;
                ClanMotto.text = cartelData.Motto;
                ClanRegion.text = LocalisationManager.Instance.LookupString("common.region." + cartelData.Region);

                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember((error) =>
                {
                    ShowProgressSpinner(false);
                });

                clanIcon = Instantiate(ClanBadgePrefab);
                clanIcon.Init(cartelData.Icon);
                clanIcon.SetAndStretchToParentSize(ClanIconContainer);

                // The clan's language number is cast to a supported language, turned into a label
                // and used as the sprite name in the atlas.
                ClanLanguage.sprite = ClanLanguageSprites.GetSpriteByName(ClansManager.Instance.GetLanguageLabel((LocalisationManager.SupportedLanguage)cartelData.Language));
            }

            // Makes the first poll show the message spinner and scroll to the bottom.
            firstChatLoad = true;
            StartChatFeedPolling();

            // Only members whose rank allows accepting applications poll for them.
            if (MonoSingletonAuto<ProfileManager>.Instance.CartelMember != null
                && ClansManager.Instance.CheckPermission(MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank, ClanAction.AcceptApplication))
            {
                StartApplicationPolling();
            }

            ShowProgressSpinner(false);
        }

        /// <summary>
        /// Polls the server for chat updates until the screen is gone, sending the hash of the
        /// current message set with each request; the wait between polls is re-read each loop, so a
        /// change in polling period takes effect on the next cycle.
        /// </summary>
        IEnumerator ChatPolling()
        {
            if (firstChatLoad)
            {
                ShowMessageProgressSpinner(true);
            }

            Logger.InfoFormat("[CLAN CHAT] - starting the polling coroutine...");
            while (ClanScreenExists())
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelUpdateChat(ClanFeedManager.Instance.ClanChatMessages().Hash, (err) =>
                {
                    // The callback may arrive after the screen closed, so ClanScreenExists is
                    // checked again before touching the UI.
                    if (err)
                    {
                        Logger.InfoFormat("[CLAN CHAT] - failed to fetch the clan messages: network error.");
                    }
                    else if (ClanScreenExists())
                    { 
                        Logger.InfoFormat("[CLAN CHAT] - received messages - updating the UI...");
                        // received messages, update the UI
                        RefreshFeed();
                    }
                    else
                    {
                        Logger.InfoFormat("[CLAN CHAT] - received an update, but the screen has been destroyed. Ignoring");
                    }
                });

                var pollingPeriod = ClanFeedManager.Instance.GetPollingPeriod();
                Logger.InfoFormat("[CLAN CHAT] - checking for new messages with period {0} seconds.", pollingPeriod);

                // wait until it is time for the next refresh
                var timer = 0f;
                // Adds frame time until the period passes or ForcePoll sets the flag. For example,
                // with a 5 second period and a ForcePoll after 2 seconds, the next request goes
                // out after about 2 seconds.
                yield return new WaitUntil(() =>
                {
                    timer += Time.deltaTime;
                    return forcePoll || timer >= pollingPeriod;
                });

                forcePoll = false;
            }
            Logger.InfoFormat("[CLAN CHAT] - stopping the polling coroutine...");
        }

        /// <summary>
        /// Cuts the current polling wait short; the next request goes out on the following frame.
        /// </summary>
        public void ForcePoll()
        {
            forcePoll = true;
        }

        /// <summary>
        /// Picks the row template for a feed message and initialises it; returns null for types
        /// with no row (shared replays, details changes and types not listed), and for join
        /// requests the player's rank cannot accept.
        /// </summary>
        private ClanFeedEntry ToClanMessage(ResponseMetaChatMsgStruct m)
        {
            ClanFeedEntry instance = null;
            switch (m.CartelMsgType)
            {
                // entry types that map to the player status change UI
                case CartelMessageType.CartelMessagePlayerKicked:
                case CartelMessageType.CartelMessagePromotion:
                case CartelMessageType.CartelMessageDemotion:
                case CartelMessageType.CartelMessageJoined:
                case CartelMessageType.CartelMessageLeft:
                case CartelMessageType.CartelMessageBanned:
                    instance = Instantiate(PlayerStatusChangeTemplate);
                    break;

                // entry types that map to the generic UI
                case CartelMessageType.CartelMessageCreation:
                case CartelMessageType.CartelMessageLevelUp:
                case CartelMessageType.CartelMessageDonationBoostActive:
                case CartelMessageType.CartelMessageDonationBoostInactive:
                case CartelMessageType.CartelMessageArenaReached:
                case CartelMessageType.CartelMessageCardFound:
                    instance = Instantiate(GenericClanEntryTemplate);
                    break;
                case CartelMessageType.CartelMessageCardRequest:
                    instance = Instantiate(CardRequestTemplate);
                    break;

                case CartelMessageType.CartelMessageSharedReplay:
                  break;

                // entry types have their specific UI by design
                case CartelMessageType.CartelMessageJoinRequest:
                    if (!ClansManager.Instance.CanAcceptApplication(MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank))
                    {
                        return null;
                    }
                    instance = Instantiate(ApplicationTemplate);
                    break;
                case CartelMessageType.CartelMessageText:
                    instance = Instantiate(ChatEntryTemplate);
                    break;

                case CartelMessageType.CartelMessageDetailsChanged:
                    instance = null;
                    break;
            }

            if (instance != null)
            {
                try
                {
                    // ShowErrorMessage is passed in so each row can report its own failures in the
                    // shared error label.
                    instance.Init(m, ShowErrorMessage);
                }
                catch(Exception)
                {
                    Destroy(instance);
                    Logger.ErrorFormat("Failed to initialize a chat message: {0}, {1}", m.CartelMsgType, m.InternalID);
                }
            }

            return instance;
        }

        /// <summary>
        /// Refetches clan details when another player changed them recently. For example, with a 5
        /// second polling period only changes stamped within the last 10 seconds of server time
        /// count, so old changes seen on first load cause no refetch.
        /// </summary>
        void UpdateClanDetails(ResponseMetaChatMsgStruct[] messages)
        {
            var unseenMessageDetailsChangeMessages = messages.Where<ResponseMetaChatMsgStruct>(m => m.CartelMsgType == CartelMessageType.CartelMessageDetailsChanged
                        && !messageUIEntries.ContainsKey(m.InternalID)
                        && (MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - m.TimeStamp.Time()).TotalSeconds <= ClanFeedManager.Instance.GetPollingPeriod()*2
                        && !m.ProfileID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())).ToList();

            if (unseenMessageDetailsChangeMessages.Count > 0)
            {
                Logger.InfoFormat("Received a clan update from another player -> refreshing the clan");
                FetchClanInfo();
                foreach(var m in unseenMessageDetailsChangeMessages)
                {
                    // Records the IDs against the shared empty entry so the same change does not
                    // trigger another refetch on later polls.
                    messageUIEntries[m.InternalID] = EMPTY_MESSAGE;
                }
            }
        }

        /// <summary>
        /// Same recency and other-player filter as UpdateClanDetails, for membership changes; it
        /// runs before new rows are added, so a message triggers this only on the poll that first
        /// sees it.
        /// </summary>
        void UpdateClanMembers(ResponseMetaChatMsgStruct[] messages)
        {
            var unseenMemberChangedMessages = messages.Where<ResponseMetaChatMsgStruct>(m => MemberChangedMessageTypes.Contains(m.CartelMsgType)
                                                && !messageUIEntries.ContainsKey(m.InternalID)
                                                && (MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - m.TimeStamp.Time()).TotalSeconds <= ClanFeedManager.Instance.GetPollingPeriod()*2
                                                && !m.ProfileID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())).ToList();
            if (unseenMemberChangedMessages.Count > 0)
            {
                Logger.InfoFormat("Received a clan member update from another player -> refreshing the clan");
                ClansManager.Instance.RequestClanMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, null);
            }
        }

        /// <summary>
        /// Sorts messages oldest first so new rows are appended in time order under the scroll
        /// content.
        /// </summary>
        public void RefreshFeed(bool forceNoScrollDown = false)
        {
            ClanFeedManager.Instance.RefreshMiscCards();
            OnClanMessagesReceived(ClanFeedManager.Instance.ClanChatMessages().Messages.OrderBy(m => m.TimeStamp.Time()).ToArray<ResponseMetaChatMsgStruct>(), forceNoScrollDown);
        }

        /// <summary>
        /// Puts the text in the shared error label and replays its animation when an animator is
        /// set.
        /// </summary>
        public void ShowErrorMessage(string msg)
        {
            ErrorLabel.text = msg;
            if (ErrorMsgAnimator != null)
            {
                ErrorMsgAnimator.SetTrigger("PlayAnimation");
            }
        }

        /// <summary>
        /// Animates only messages from other players that are newer than the slowest chat update
        /// interval. For example, with a 30 second interval a message 12 seconds old animates,
        /// while one 45 seconds old or the player's own message jumps straight to its end state.
        /// </summary>
        private bool ShouldAnimateTheMessage(ClanFeedEntry e)
        {
            TimeSpan t = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - e.Message.TimeStamp.Time();
            TimeSpan slowestUpdateRate = TimeSpan.FromSeconds(FriendsManager.Instance.GetSocialSettings().clanChatUpdateFreqSlowSec);
            
            bool ownMessage = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID().Equals(e.Message.ProfileID);

            return t < slowestUpdateRate && !ownMessage;
        }

        /// <summary>
        /// Syncs feed rows with the server list: new IDs get rows, known IDs are updated, and IDs
        /// no longer sent are removed.
        /// </summary>
        void OnClanMessagesReceived(ResponseMetaChatMsgStruct[] messages, bool forceNoScrollDown)
        {
            // Checked before rows are added, so it is true only when the feed was empty (first
            // load or after Clear) and scrolling was not suppressed.
            bool needToScrollDown = messageUIEntries.Count == 0 && !forceNoScrollDown;

            UpdateClanMembers(messages);

            foreach (ResponseMetaChatMsgStruct m in messages)
            {
                try
                {
                    if (!messageUIEntries.ContainsKey(m.InternalID))
                    {
                        ClanFeedEntry chatEntry = ToClanMessage(m);

                        if (chatEntry == null)
                        {
                            Logger.InfoFormat("No visual representation for the clan feed message: type={0}, id={1}", m.CartelMsgType, m.InternalID);
                            // Messages with no row get no dictionary entry, so they are checked
                            // again on every poll.
                            continue;
                        }

                        // Rows that report themselves invalid are added but kept inactive.
                        chatEntry.gameObject.SetActive(chatEntry.IsValid());
                        chatEntry.transform.SetParent(ContentScroll.gameObject.transform, false);
                        messageUIEntries[m.InternalID] = chatEntry;

                        if (ShouldAnimateTheMessage(chatEntry))
                        {
                            chatEntry.PlayCreationAnimation();
                        }
                        else
                        {
                            chatEntry.GoToExitAnimationState();
                        }
                    }
                    else
                    {
                        // Already shown rows get the latest server copy of the message.
                        messageUIEntries[m.InternalID].UpdateMessage(m);
                    }
                }
                catch (Exception)
                {
                    Logger.WarnFormat("Failed to process one of the messages");
                }
            }

            // check to see if we have messages that no longer exist - delete them
            foreach (var removedMessage in new HashSet<MetaID>(messageUIEntries.Keys.Except(new HashSet<MetaID>(messages.Select(x => x.InternalID)))))
            {
                RemoveMessageFromUI(removedMessage);
            }

            // check whether the scroll content is larger than the scroll view
            bool autoScroll = ContentScrollRect.gameObject.GetComponent<RectTransform>().rect.height < ContentScrollRect.content.gameObject.GetComponent<RectTransform>().rect.height;

            if (needToScrollDown)
            {
                ScrollDown();
                firstChatLoad = false;
                ShowMessageProgressSpinner(false);
            }
            else if (autoScroll)
            {
                // show the new messages badge for recent messages from other players
                if (messages.Any(m => ((MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - m.TimeStamp.Time()).TotalSeconds <= FriendsManager.Instance.GetSocialSettings().clanChatUpdateFreqSlowSec) && !m.ProfileID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())))
                {       
                    NewMessagesBadge.gameObject.SetActive(true);
                }
            }

            ShowProgressSpinner(false);

            // Runs after the removal step, so the IDs it marks stay in the dictionary for as long
            // as the server keeps sending them.
            UpdateClanDetails(messages);
        }

        /// <summary>
        /// A normalized vertical position of 0 is the bottom of the feed, so reaching it clears the
        /// new-messages badge.
        /// </summary>
        public void OnScrollValueChanged(Vector2 pos)
        {
            if (ContentScrollRect.verticalNormalizedPosition <= 0.0f)
            {
                NewMessagesBadge.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stops scroll inertia so it does not fight the tween, then tweens the normalized position
        /// to 0 (the bottom) over the given time.
        /// </summary>
        public void ScrollDown(float timeToComplete = 0.2f)
        {
            ContentScrollRect.StopMovement();
            
            DOTween.To(() => { return ContentScrollRect.verticalNormalizedPosition; }, x => { ContentScrollRect.verticalNormalizedPosition = x; }, 0, timeToComplete);

            NewMessagesBadge.gameObject.SetActive(false);
        }
        /// <summary>
        /// Unparents before Destroy because Destroy takes effect only at the end of the frame;
        /// removing it from the layout now means it stops taking space at once.
        /// </summary>
        private void RemoveMessageFromUI(MetaID removedMessage)
        {
            ClanFeedEntry entryToBeRemoved = messageUIEntries[removedMessage];
            if (entryToBeRemoved != null)
            {
                entryToBeRemoved.gameObject.transform.SetParent(null);
                Destroy(entryToBeRemoved.gameObject);
            }
            messageUIEntries.Remove(removedMessage);
        }

        /// <summary>
        /// Shows a locally built row at once, keyed by a random ID, and scrolls to the bottom.
        /// </summary>
        private void AddPlaceholderMessage(ClanFeedEntry tempMessage)
        {
            tempMessage.gameObject.SetActive(true);
            tempMessage.transform.SetParent(ContentScroll.gameObject.transform, false);
            tempMessage.PlayCreationAnimation();
            messageUIEntries[new MetaID((long)rnd.Next())] = tempMessage;

            ContentScrollRect.StopMovement();
            DOTween.To(() => { return ContentScrollRect.verticalNormalizedPosition; }, x => { ContentScrollRect.verticalNormalizedPosition = x; }, 0, 0.2f);
        }

        /// <summary>
        /// The screen animator is turned off while the spinner shows and back on when it hides.
        /// </summary>
        void ShowProgressSpinner(bool val)
        {
            if (Spinner == null)
            {
                return;
            }
            Spinner.gameObject.SetActive(val);
            animator.enabled = !val;
        }

        /// <summary>
        /// The scroll group's alpha follows the spinner flag: 1 while it shows, 0 once hidden.
        /// </summary>
        void ShowMessageProgressSpinner(bool val)
        {
            if (MessageSpinner == null)
            {
                return;
            }
            MessageSpinner.gameObject.SetActive(val);
            ScrollCanvasGroup.alpha = val ? 1 : 0;
        }

        /// <summary>
        /// Closes any context menu and destroys only active rows under the scroll content; the
        /// dictionary is emptied so the next poll rebuilds every row and scrolls down.
        /// </summary>
        public void Clear()
        {
            ContextMenuPopup.ClosePopup();
            ClansLockedMessage.SetActive(false);
            List<GameObject> gameObjectsToRemove = new List<GameObject>();
            foreach (Transform t in ContentScroll.gameObject.transform)
            {
                if (t.gameObject.activeSelf)
                {
                    gameObjectsToRemove.Add(t.gameObject);
                }
            }

            foreach (GameObject g in gameObjectsToRemove)
            {
                Destroy(g);
            }
            messageUIEntries.Clear();

            if (CentralLabel != null)
            {
                CentralLabel.gameObject.SetActive(false);
            }

        }

        public void InfoButtonPressed()
        {
            ClanMemberInfoPopup popUp = ClanMemberInfoPopup.Launch(MonoSingletonAuto<ProfileManager>.Instance.CartelData, MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank);
            
            PopupManager.LaunchPopup(popUp);
        }

        public void ChatButtonPressed()
        {
            // Opens an empty, autocorrecting keyboard; Update watches it and sends the text.
            keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, true);
        }

        /// <summary>
        /// Swaps the request button between its label and image and the cooldown timer, and sets
        /// the matching sprite.
        /// </summary>
        void SetTimerActive(bool value)
        {
            RequestButtonLabel.gameObject.SetActive(!value);
            RequestButtonCardImg.gameObject.SetActive(!value);
            RequestTimer.SetActive(value);
            RequestButtonImage.sprite = value ? DisabledButtonSprite : EnabledButtonSprite;
        }

        void Update()
        {
            // Checked every frame so the button flips back as soon as the next request time
            // passes.
            bool isInFuture = ClanFeedManager.Instance.GetNextRequestTime().IsInTheFuture();
            SetTimerActive(isInFuture);
            if (isInFuture)
            {
                RequestsUnlockIn.text = LocalisationManager.Instance.MakeTimeForChat(ClanFeedManager.Instance.GetNextRequestTime().SpanToServer());
            }

            if (keyboard != null)
            {
                // A finished keyboard with text sends a message; both finished and cancelled
                // keyboards are dropped so they are handled only once.
                if (keyboard.done == true)
                {
                    if (keyboard.text.Length > 0)
                    {
                        SubmitTextMessage(keyboard.text);
                    }
                    keyboard = null;
                }
                else if (keyboard.wasCanceled == true)
                {
                    keyboard = null;
                }
            }
        }

        /// <summary>
        /// Sends a text chat message with no ID arguments; on success a local row built from the
        /// player's own name, avatar and rank is shown until the next poll brings the server's
        /// copy.
        /// </summary>
        void SubmitTextMessage(string message)
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelChatPutNew(
                CartelMessageType.CartelMessageText,
                new string[] { message },
                new MetaID[] { },
                (err) =>
                {
                    if (!err)
                    { 
                        ChatClanEntry chatEntry = Instantiate(ChatEntryTemplate).Init(
                            MonoSingletonAuto<ProfileManager>.Instance.GetProfile().Name,
                            MonoSingletonAuto<ProfileManager>.Instance.GetAvatarName(),
                            message,
                            MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank
                        );
                        AddPlaceholderMessage(chatEntry);
                    }
                }
            );
        }

        /// <summary>
        /// Shows an error instead of the picker when no card request is currently allowed.
        /// </summary>
        public void RequestButtonPressed()
        {
            if (!ClanFeedManager.Instance.CanRequestCards())
            {
                ShowErrorMessage(LocalisationManager.Instance.LookupString("social.clans.card.requests.limit"));
                return;
            }

            var card_index = 0;

            PopupManager.LaunchPopup(RequestCardsPopup.Create((cardRef) =>
            {
                RequestButtonCardImg.sprite = DisabledButtonSprite;
                // Keeps the text before the first underscore of the card ID, so an ID of the form
                // "abc_2" is requested as "abc"; an ID with no underscore is used whole.
                string baseCardName = cardRef.FID.Split('_')[0];
                Logger.InfoFormat("Requesting card: {0}", baseCardName);
                
                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelRequestTroops(baseCardName, (err) =>
                    {
                        // A network failure turns the timer off so the button is usable again.
                        if (err)
                        {
                            Logger.WarnFormat("Failed to request the card: {0}", baseCardName);
                            SetTimerActive(false);
                        }
                        else if (CARD_REQ_COOLDOWN_ERR == MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString())
                        {
                            Logger.WarnFormat("Failed to request the card: {0} - card request is on the cooldown", baseCardName);
                        }
                        else
                        {
                            ClanFeedManager.Instance.RefreshMiscCards();
                            // remove the other messages displayed in the chat
                            RemoveCardRequests();
                            AddPlaceholderMessage(Instantiate(CardRequestTemplate).Init(baseCardName));
                            AnalyticsRequestCard(baseCardName);
                        }
                    }
                );
            }, card_index), false);

        }

        /// <summary>
        /// Reports the card request to analytics and user-acquisition tracking.
        /// </summary>
        void AnalyticsRequestCard(string cardFriendlyID)
        {
            CardLimits cardLimits = FriendsManager.Instance.GetSocialSettings().cardsToRequest[0];
            GameCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(cardFriendlyID);
            int cardLimitForRequest = cardLimits.GetLimit(cardDef.rarity);
            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.ClanEvent.ClanInteractionRequest(cardDef.friendlyID));
            // User acquisition tracking
            MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.ClanAccount);
        }

        void RemoveCardRequests()
        {
            // Selects the player's own card-request rows; ToList copies them first because
            // RemoveMessageFromUI changes the dictionary during the loop.
            List<KeyValuePair<MetaID, ClanFeedEntry>> cardReqMessages = messageUIEntries.Where<KeyValuePair<MetaID, ClanFeedEntry>>(e =>
                (e.Value.Message.CartelMsgType == CartelMessageType.CartelMessageCardRequest &&
                    e.Value.Message.ProfileID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID()))
                ).ToList();

            foreach (KeyValuePair<MetaID, ClanFeedEntry> e in cardReqMessages)
            {
                RemoveMessageFromUI(e.Key);
            }
        }

        /// <summary>
        /// Opens the clan creation popup and reloads the whole screen after a successful creation
        /// so the new clan's panel appears.
        /// </summary>
        public void CreateClanPressed()
        {
            CreateClanPopup popUp = CreateClanPopup.Launch();

            popUp.Init(CreateClanPopup.PopupMode.Create,
            (error, data) =>
            {
                if (!error)
                {
                    LoadData();
                }
            }
            );

            PopupManager.LaunchPopup(popUp, false);
        }

        /// <summary>
        /// Offers a store trip when the player lacks gems to create a clan; the body text includes
        /// cartelCostToCreate.
        /// </summary>
        private void InsufficientGems()
        {
            var popup = GenericPopup.LaunchTwoButtonPopup(
                LocalisationManager.Instance.LookupString("social.clans.notenoughgems.title"),
                LocalisationManager.Instance.LookupString("social.clans.notenoughgems.body", MetaConstsManager.metaConsts.cartelCostToCreate),
                "OK",
                "Cancel"
            );

            popup.SetPrimaryButtonAction(() =>
            {
                // The context is set before the store opens, then the store is scrolled to the
                // gems category once its screen is shown.
                StoreUI.interaction_context = "create_clan_popup.notenoughgems";
                FindObjectOfType<UIManager>().ShowNewScreen("Store UI", (sceenBase) =>
                {
                    FindObjectOfType<StoreUI>().ScrollToCategory("gems");
                });
            });

            PopupManager.LaunchPopup(popup);            
        }

        /// <summary>
        /// Passes this screen into the popup so the application list can work with it.
        /// </summary>
        public void ShowApplications()
        {
            var popup = ApplicationListPopup.Launch();
            popup.Init(this);

            PopupManager.LaunchPopup(popup);
        }

        /// <summary>
        /// Hides the pending-applications badge without changing the application data.
        /// </summary>
        public void HideApplications()
        {
            ApplicationsPendingBadge.SetActive(false);
        }

        /// <summary>
        /// Opens search through the root passed to Init; does nothing when none was given.
        /// </summary>
        public void ShowSearch()
        {
            if (screenRoot != null)
            {
                screenRoot.ShowAndLoadSearch();
            }
        }
    }
}
