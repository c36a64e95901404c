/*
 * Handles the client side of clans. A lazily created singleton passes create, leave, join, edit,
 * member, invite and application requests to ProfileManager, and adds analytics callbacks to the
 * create and leave requests. It reads the cartel inbox to find application outcomes and kicks, and
 * records them in flags and fields. The matching popups appear only when InvokeAppCeremony runs or
 * the caller takes the kicked-popup action, so callers decide when ceremonies show. Rank
 * permissions are per-rank bool arrays from meta constants, indexed by ClanAction. A struct checks
 * clan name and motto lengths, and two plain classes hold applicant data.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UI.Screens;
using UI;

#endregion

public class ClansManager
{
    #region Instance

    /// <summary>
    /// Says which popup ShowApplicationOutcome will show. Pending means there is nothing to show,
    /// and it is the value restored after a popup is shown.
    /// </summary>
    private enum ClanAppOutcome
    {
        Pending = 0,
        Expired = 1,
        Accepted = 2,
        Refused = 3
    }

    static private ClansManager m_inst;
    /// <summary>
    /// The first access builds the instance, and the constructor runs Init and LoadData, so
    /// ProfileManager and MetaConstsManager must already be usable. If LoadData throws, the
    /// assignment never happens, m_inst stays null, and the next access tries again.
    /// </summary>
    static public ClansManager Instance
    {
        get
        {
            if (m_inst == null)
                m_inst = new ClansManager();
            return m_inst;
        }
    }

    #endregion

    #region PrivateVars

    private Dictionary<string, Sprite> LanguageLabels;
    private const string LabelsDir = "Languages";
    /// <summary>
    /// Maps each rank to a bool array indexed by the integer value of a ClanAction. Ranks with no
    /// entry, such as Banished or Unknown, make CheckPermission return false.
    /// </summary>
    private Dictionary<MetaCartelRank, bool[]> permissionMaps = new Dictionary<MetaCartelRank, bool[]>();
    /// <summary>
    /// Clan name used in the kicked popup body. It comes from the current cartel on load and from
    /// Strs[0] of a kick message.
    /// </summary>
    private string OldClanName;

    //Ceremony Toggles
    private bool NeedToShowCeremony;
    /// <summary>
    /// Set by QueueAppCeremony and cleared by InvokeAppCeremony. The kind of outcome is kept
    /// separately in PendingOutcomeMessage.
    /// </summary>
    private bool NeedToShowAppOutcome;
    private ClanAppOutcome PendingOutcomeMessage = ClanAppOutcome.Pending;
    /// <summary>
    /// Clan name taken from Strs[2] of an outcome message and inserted into the accepted or refused
    /// popup body.
    /// </summary>
    private string ApplicationClanCache;
    /// <summary>
    /// While true, CheckForApplicationUpdate leaves a queued outcome for a later InvokeAppCeremony
    /// call. InvokeAppCeremony sets it back to false once it shows a popup.
    /// </summary>
    public bool DelayAppCeremony;

    /// <summary>
    /// Kicked popup saved for later when a kick is handled away from the clans screen.
    /// GetKickedPopupAction hands it out once.
    /// </summary>
    private Action showKickedPopup;



    #endregion

    public ClansManager()
    {
        Init();
    }

    /// <summary>
    /// If the player has cartel data, keeps its name, but only when the name is non-empty so an
    /// earlier name survives. It then asks for the member list with no callback and rebuilds the
    /// permission map. Any exception is logged and rethrown, so a failed load fails the
    /// constructor.
    /// </summary>
    private void LoadData()
    {
        try
        {
            if(MonoSingletonAuto<ProfileManager>.Instance.CartelData != null)
            {
                
                if (!string.IsNullOrEmpty(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Name))
                {
                    OldClanName = MonoSingletonAuto<ProfileManager>.Instance.CartelData.Name;
                }
                
                RequestClanMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID);
            }

            // A new dictionary is built on each call, so calling Init again does not hit
            // Dictionary.Add's duplicate-key exception.
            permissionMaps = new Dictionary<MetaCartelRank, bool[]>();
            permissionMaps.Add(MetaCartelRank.Leader, MetaConstsManager.metaConsts.CartelLeaderPermit);
            permissionMaps.Add(MetaCartelRank.CoLeader, MetaConstsManager.metaConsts.CartelCoLeaderPermit);
            permissionMaps.Add(MetaCartelRank.Elder, MetaConstsManager.metaConsts.CartelElderPermit);
            permissionMaps.Add(MetaCartelRank.Member, MetaConstsManager.metaConsts.CartelMemberPermit);
        }
        catch (Exception e)
        {
            Logger.Error("Error Encountered loading Clans info", e);
            throw;
        }
    }
    
    //v1.40 - E1 Clans
    public void Init()
    {
        // Public, so callers can run it again to reload the cached clan name and the permission
        // map.
        LoadData();
    }

    public string GetLanguageLabel(LocalisationManager.SupportedLanguage language)
    {
        // Joins "Language" with the enum member's name as ToString gives it; nothing is looked up.
        string label = "Language" + language;

        return label;
    }

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ClansManager));
    
    

    //v1.40 - E1 Clans
    public void RequestClanCreation(ClanCreationStruct data, ServerDataManager.ServerResponseDel del = null)
    {
        // With no caller delegate, the analytics handler becomes the callback. Otherwise it is
        // appended with +=, so the caller's handler runs first. Either way, analytics are sent
        // only when the request succeeded.
        if (del == null)
            del =
                delegate(bool error)
                {
                    if (!error)
                    {
                        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.ClanEvent.ClanAccountCreate());
                        // Reports the create cost from meta constants as currency spent, under the
                        // "create_clan" item and the "create_clan_popup" context.
                        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.CurrencySpent("create_clan",
                            0, MetaConstsManager.metaConsts.cartelCostToCreate, 1, "create_clan_popup"));
                    }
                };
        else
            del +=
                delegate(bool error)
                {
                    if (!error)
                    {
                        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.ClanEvent.ClanAccountCreate());
                        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.CurrencySpent("create_clan",
                            0, MetaConstsManager.metaConsts.cartelCostToCreate, 1, "create_clan_popup"));
                    }
                };

        // Sends name, description, icon, access, language and region in that order; the struct's
        // Badge is not passed.
        MonoSingletonAuto<ProfileManager>.Instance.RequestCreateCartel2(
            data.Name,
            data.Description,
            data.Icon,
            data.Access,
            data.Language,
            data.Region,
            del);
    }

    //v1.40 - E1 Clans
    public void RequestClanLeave(ServerDataManager.ServerResponseDel del = null, bool wasKicked = false)
    {
        //Capture pre leave values for analytics pre-leave
        MetaCartel preLeaveCartelInfo = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo();
        // Clan info, member list and the player's own member entry are captured before the
        // request. The success callback then reports the clan and rank as they were before
        // leaving, not what the profile holds after the server answers.
        List<MetaCartelMember> preLeaveCartelMembers = MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers();
        // FirstOrDefault gives null when the player's AnalID is not in the member list, and that
        // null goes to the analytics event as is.
        MetaCartelMember preLeaveMyMemberInfo =
            preLeaveCartelMembers.Where(x => x.AnalID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
                .FirstOrDefault();

        // Lets analytics tell a kick, which arrives through KickMessageRecieved, apart from a
        // voluntary leave.
        string context = wasKicked ? "kicked" : "leave";

        if (del == null)
            del =
                delegate(bool error)
                {
                    if (!error)
                    {
                        var analytic = AnalyticsEvents.ClanEvent.ClanAccount(context, preLeaveCartelInfo, preLeaveMyMemberInfo);
                        // On success, records a user-acquisition event as well as the analytics
                        // event.
                        MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.ClanAccount);
                        MonoSingletonAuto<Analytics>.Instance.Send(analytic);
                    }
                        
                };
        else
            del +=
                delegate(bool error)
                {
                    if (!error)
                    {
                        var analytic = AnalyticsEvents.ClanEvent.ClanAccount(context, preLeaveCartelInfo, preLeaveMyMemberInfo);
                        MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.ClanAccount);
                        MonoSingletonAuto<Analytics>.Instance.Send(analytic);
                    }
                };

        MonoSingletonAuto<ProfileManager>.Instance.RequestLeaveCartel(del);
    }

    //v1.40 - E1 Clans
    public void RequestRandomClans(int numberOfClans, ServerDataManager.ServerResponseDel del = null)
    {
        // Like the wrappers below, it forwards to ProfileManager unchanged; del may be null.
        MonoSingletonAuto<ProfileManager>.Instance.RequestFindRandomCartels(numberOfClans, del);
    }

    //v1.40 - E1 Clans
    public void RequestJoinClan(MetaID internalID, ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestJoinCartel(internalID, del);
    }

    //v1.40 - E1 Clans
    public void RequestClanMembers(MetaID internalID, ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(internalID, del);
    }

    //v1.40 - E1 Clans
    public void RequestEditClan(ClanCreationStruct data, ServerDataManager.ServerResponseDel del = null)
    {
        // The argument order differs from creation: description, icon, name, access, a fixed 0,
        // language, region. Keep this order if the call is changed.
        MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelDetails2(
            data.Description,
            data.Icon,
            data.Name,
            data.Access,
            0,
            data.Language,
            data.Region,
            del);
    }

    //v1.40 - E1 Clans
    public void RequestClanDetails(MetaID internalID, ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(internalID, del);
    }

    //v1.40 - E1 Clans
    public void RequestOwnData(ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(del);
    }

    //v1.40 - E1 Clans
    public void RequestClanInvite(MetaID id, ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelInvite(id, del);
    }

    //v1.40 - E1 Clans
    public void UpdateCartelApplicant(MetaID id, MetaID applicantID, bool response,
        ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.AcceptCartelApplicant(id, applicantID, response, del);
    }

    //v1.40 - E1 Clans
    public void FetchAndCheckForApplicationUpdate()
    {
        // Does nothing unless the profile shows a pending application. Otherwise it fetches the
        // post box and, on success, reads the messages.
        if (!string.IsNullOrEmpty(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication))
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestPostBox(
                delegate(bool error)
                {
                    if (!error)
                    {
                        Instance.CheckForApplicationUpdate();
                        // Runs even when DelayAppCeremony is set, so an outcome queued during the
                        // read is shown here. If CheckForApplicationUpdate already showed it, the
                        // flag is cleared and this call returns false. An expiry found by
                        // CheckApplicationIsActive arrives later, in its own callback.
                        InvokeAppCeremony();
                    }
                });
        }
    }

    public void ChangeClanMemberRank(MetaID memberId, MetaCartelRank newRank,
        ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(memberId, newRank, del);
    }

    public bool IsClanMember(MetaID analID)
    {
        List<MetaCartelMember> members = MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers();
        // Matches on AnalID with Equals; an empty member list gives false.
        return members.Exists(m => m.AnalID.Equals(analID));
    }

    /// <summary>
    /// Reads the cartel inbox group. For an outcome message, Strs[1] equal to "true" means accepted
    /// and anything else means refused, and Strs[2] holds the clan name. If there are several
    /// outcome messages, the last one decides both fields. A kick message stores Strs[0] as
    /// OldClanName and starts a leave.
    /// </summary>
    public void CheckForApplicationUpdate()
    {
        var messages = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.InboxGroupCartelMessages);
        var ids = new List<MetaID>();
        var applicationExists = false;
        foreach (var message in messages)
        {
            if (message.MsgType == MetaMessageType.MsgTypeClanApplicationOutcome)
            {
                applicationExists = true;
                if ((string) message.Strs[1] == "true")
                {
                    //Outcome Accepted
                    PendingOutcomeMessage = ClanAppOutcome.Accepted;
                    ApplicationClanCache = (string) message.Strs[2];
                    QueueAppCeremony();
                }
                else
                {
                    //Outcome denied
                    PendingOutcomeMessage = ClanAppOutcome.Refused;
                    ApplicationClanCache = (string) message.Strs[2];
                    QueueAppCeremony();
                }
            }
            else if (message.MsgType == MetaMessageType.MsgTypeClanKicked)
            {
                OldClanName = (string) message.Strs[0];
                KickMessageRecieved();
            }

            // Every message id is collected whatever its type, so messages this loop does not
            // handle are dismissed too.
            ids.Add(message.InternalID);
        }

        // Dismisses the whole batch in one request after the loop.
        MonoSingletonAuto<ProfileManager>.Instance.RequestDismissPost(ids.ToArray());

        // With no outcome message in the inbox, asks the server whether the pending application is
        // still alive, which may queue an Expired outcome later.
        if (applicationExists == false)
            CheckApplicationIsActive();

        if (!DelayAppCeremony)
            InvokeAppCeremony();
    }

    /// <summary>
    /// Shows the expiry popup, then rolls back the server data manager's nonce and clears its error
    /// state.
    /// </summary>
    public void HandelExpiredApplication()
    {
        var popup = GenericPopup.LaunchOneButtonPopup(
            LocalisationManager.Instance.LookupString("social.clans.application.expired.title"),
            LocalisationManager.Instance.LookupString("social.clans.application.timedout.body"), "Ok");
        PopupManager.LaunchPopup(popup);
        MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
        MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
    }

    public void CheckApplicationIsActive()
    {
        // Sends "CheckApplicationStatus" with an empty CardMessageMulti, only while the profile
        // shows a pending application. The first delegate is deliberately empty.
        if (!string.IsNullOrEmpty(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication))
            MonoSingletonAuto<ServerDataManager>.Instance.AddMessage(
                "CheckApplicationStatus",
                new CardMessageMulti(),
                delegate
                {
                    //To be blank
                },
                delegate(LitJson.JsonData line)
                {
                    // The reply's Strs field is mapped to a string array. "false" at index 0 means
                    // the application is no longer active.
                    var response = LitJson.JsonMapper.ToObject<string[]>(line["Strs"].ToJson());
                    if (response[0] == "false")
                    {
                        // Only queues the popup and marks it Expired; it appears on the next
                        // InvokeAppCeremony call.
                        QueueAppCeremony();
                        PendingOutcomeMessage = ClanAppOutcome.Expired;
                    }
                });
    }

    #region Ceremonies

    public void QueueAppCeremony()
    {
        NeedToShowAppOutcome = true;
    }

    /// <summary>
    /// Returns true only when a popup was shown. Afterwards it resets the delay flag, the queue
    /// flag and the outcome to Pending, so each queued outcome shows once.
    /// </summary>
    public bool InvokeAppCeremony()
    {
        if (NeedToShowAppOutcome)
        {
            ShowApplicationOutcome();
            DelayAppCeremony = false;
            NeedToShowAppOutcome = false;
            PendingOutcomeMessage = ClanAppOutcome.Pending;
            return true;
        }

        return false;
    }

    private void ShowApplicationOutcome()
    {
        // Each shown case also asks for the profile again. Pending shows nothing, and a value
        // outside the enum throws.
        switch (PendingOutcomeMessage)
        {
            case ClanAppOutcome.Pending:
                break;
            case ClanAppOutcome.Expired:
                var popup = GenericPopup.LaunchOneButtonPopup(
                    LocalisationManager.Instance.LookupString("social.clans.application.timedout.title"),
                    LocalisationManager.Instance.LookupString("social.clans.application.timedout.body"), "Ok");
                PopupManager.LaunchPopup(popup);
                MonoSingletonAuto<ProfileManager>.Instance.RequestProfile();
                break;
            case ClanAppOutcome.Accepted:
                popup = GenericPopup.LaunchOneButtonPopup(
                    LocalisationManager.Instance.LookupString("social.clans.accepted.title"),
                    LocalisationManager.Instance.LookupString("social.clans.accepted.body", ApplicationClanCache), "Ok");
                PopupManager.LaunchPopup(popup);

                    // After the profile reloads, an open ClansUI, if one is found in the scene,
                    // reloads its data so it shows the newly joined clan.
                    MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(
                    delegate
                    {
                        ClansUI ui = GameObject.FindObjectOfType<ClansUI>();
                        if (ui != null)
                            ui.LoadData();
                    });
                break;
            case ClanAppOutcome.Refused:
                popup = GenericPopup.LaunchOneButtonPopup(
                    LocalisationManager.Instance.LookupString("social.clans.refused.title"),
                    LocalisationManager.Instance.LookupString("social.clans.refused.body", ApplicationClanCache), "Ok");
                PopupManager.LaunchPopup(popup);
                MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(
                    delegate
                    {
                        //ProfileReload happens to update the cartel uid
                    });
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void KickMessageRecieved()
    {
        // Sends a leave marked as a kick only while the profile still has a cartel UID. The empty
        // delegate gets the analytics handler attached in RequestClanLeave.
        if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID != null)
            RequestClanLeave(delegate { }, true);
    }

    public bool KickedMessageReceived()
    {
        // True while a deferred kicked popup is waiting to be taken.
        return showKickedPopup != null;
    }
    public Action  GetKickedPopupAction()
    {
        // Returns the stored action and clears it, so only one caller gets it; it is null when
        // nothing is waiting.
        Action theAction = showKickedPopup;
        showKickedPopup = null;
        return theAction;
    }

    public void HandelKicked(string clanName = null)
    {
        // Rolls back the nonce and clears the server error before reloading the profile.
        MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
        MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
        // If a ClansUI is open, the popup shows as soon as the profile reloads. Otherwise the
        // popup is stored in showKickedPopup for a caller to fetch through GetKickedPopupAction.
        bool wasFromClanUI = GameObject.FindObjectOfType<UI.Screens.ClansUI>() != null;
        if (wasFromClanUI)
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(

               delegate (bool error2)
               {
                   LaunchClanKickedPopup();
                });

        }
        else
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(delegate (bool e)
            {

            });

            showKickedPopup = LaunchClanKickedPopup;
        }
    }

    private void LaunchClanKickedPopup()
    {
        // Uses the generic body when no clan name is cached; otherwise the body names OldClanName.
        string body = String.IsNullOrEmpty(OldClanName) ? LocalisationManager.Instance.LookupString("social.clans.kicked.body.generic") :
           LocalisationManager.Instance.LookupString("social.clans.kicked.body", OldClanName);
        var popup = GenericPopup.LaunchOneButtonPopup(
           LocalisationManager.Instance.LookupString("social.clans.kicked.title"),
           body, "Ok");
        // Pressing Ok reopens the player's own clan view through a ClansRoot, if one exists in the
        // scene.
        popup.SetPrimaryButtonAction(
            delegate
            {
                ClansRoot clansRoot = GameObject.FindObjectOfType<ClansRoot>();
                if (clansRoot != null)
                    clansRoot.ShowAndLoadMyClanData();
            });

        PopupManager.LaunchPopup(popup,true);
    }

    #endregion

    /// <summary>
    /// Returns the player's own rank only when the given cartel is the player's clan. Any other
    /// cartel, or no cartel data at all, gives Unknown.
    /// </summary>
    public MetaCartelRank GetClanRank(MetaCartel cartel)
    {
        if (MonoSingletonAuto<ProfileManager>.Instance.CartelData == null)
            return MetaCartelRank.Unknown;
        return cartel.InternalID == MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID
            ? MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank
            : MetaCartelRank.Unknown;
    }

    /// <summary>
    /// Looks up the rank's array and reads the entry at the action's integer value. For example,
    /// Elder with KickMember reads CartelElderPermit[(int)ClanAction.KickMember]. A rank with no
    /// map entry is logged as an error and gives false.
    /// </summary>
    public bool CheckPermission(MetaCartelRank playerRank, ClanAction action)
    {
        if (permissionMaps.ContainsKey(playerRank))
        {
            return permissionMaps[playerRank][(int) action];
        }

        Logger.ErrorFormat("Error checking clan permissions, missing permission map for rank {0}", playerRank);
        return false;
    }

    #region Unlock Cerremony

    public void QueueUnlockCeremony()
    {
        // These unlock flags are separate from the application-outcome flags, so the two
        // ceremonies queue independently.
        NeedToShowCeremony = true;
    }

    public void UnqueueUnlockCeremony()
    {
        NeedToShowCeremony = false;
    }

    /// <summary>
    /// Launches the unlock tutorial once and clears the flag; returns whether it launched.
    /// </summary>
    public bool InvokeUnlockCeremony()
    {
        if (NeedToShowCeremony)
        {
            ClanUnlockTutorialUI.Launch();
            NeedToShowCeremony = false;
            return true;
        }

        return false;
    }

    #endregion

    public static bool IsInAClan()
    {
        // Based only on whether the profile holds a CartelMember entry, not on CartelData.
        return !(MonoSingletonAuto<ProfileManager>.Instance.CartelMember == null);
    }

    public static string LookupRankLocalisation(MetaCartelRank rank)
    {
        // Builds the key from the enum member name, so CoLeader looks up
        // "social.clans.rank.CoLeader".
        return LocalisationManager.Instance.LookupString("social.clans.rank." + rank);
    }


    /// <summary>
    /// Turns the target rank into a promote action and checks it against the player's rank. For
    /// example, a Leader promoting someone to Elder checks CheckPermission(Leader, PromoteToElder).
    /// Member and any other rank give false without looking at the map.
    /// </summary>
    public bool CanPromote(MetaCartelRank playerRank, MetaCartelRank postPromotionRank)
    {
        ClanAction promotionAction;

        switch (postPromotionRank)
        {
            case MetaCartelRank.Leader:
                promotionAction = ClanAction.PromoteToLeader;
                break;
            case MetaCartelRank.CoLeader:
                promotionAction = ClanAction.PromoteToCoLeader;
                break;
            case MetaCartelRank.Elder:
                promotionAction = ClanAction.PromoteToElder;
                break;
            case MetaCartelRank.Member:
                return false; //Cannot promote to member, should use demote to member from higher rank instead
            default:
                return false;
        }

        return CheckPermission(playerRank, promotionAction);
    }

    /// <summary>
    /// Only Elder and Member can be demotion targets. Leader, CoLeader and any other rank give
    /// false before any permission check.
    /// </summary>
    public bool CanDemote(MetaCartelRank playerRank, MetaCartelRank postDemotionRank)
    {
        ClanAction demotionAction;

        switch (postDemotionRank)
        {
            case MetaCartelRank.Leader:
                return false; //You cannot demote someone to leader
            case MetaCartelRank.CoLeader:
                return false; //You cannot demote someone to coleader
            case MetaCartelRank.Elder:
                demotionAction = ClanAction.DemoteToElder;
                break;
            case MetaCartelRank.Member:
                demotionAction = ClanAction.DemoteToMember;
                break;
            default:
                return false; ;
        }

        return CheckPermission(playerRank, demotionAction);

    }

    /// <summary>
    /// A Leader can never be kicked. CoLeader, Elder and Member each map to their own kick action.
    /// </summary>
    public bool CanKick(MetaCartelRank playerRank, MetaCartelRank kickTargetRank)
    {
        ClanAction kickAction;

        switch (kickTargetRank)
        {
            case MetaCartelRank.Leader:
                return false;
            case MetaCartelRank.CoLeader:
                kickAction = ClanAction.KickCoLeader;
                break;
            case MetaCartelRank.Elder:
                kickAction = ClanAction.KickElder;
                break;
            case MetaCartelRank.Member:
                kickAction = ClanAction.KickMember;
                break;
            default:
                return false; ;
        }

        return CheckPermission(playerRank, kickAction);
    }

    /// <summary>
    /// True if any one of the five edit permissions is granted. Checking Banished and Unknown first
    /// also avoids the error that CheckPermission logs for ranks with no map.
    /// </summary>
    public bool CanEditClan(MetaCartelRank playerRank)
    {
        if (playerRank == MetaCartelRank.Banished || playerRank == MetaCartelRank.Unknown)
            return false;

        return
            CheckPermission(playerRank, ClanAction.ChangeCartelAccess) ||
            CheckPermission(playerRank, ClanAction.ChangeCartelDescription) ||
            CheckPermission(playerRank, ClanAction.ChangeCartelIcon) ||
            CheckPermission(playerRank, ClanAction.ChangeCartelLanguage) ||
            CheckPermission(playerRank, ClanAction.ChangeCartelName);


    }

    /// <summary>
    /// True if any kick, promote or demote permission is granted. The || chain stops at the first
    /// true.
    /// </summary>
    public bool CanEditRanks(MetaCartelRank playerRank)
    {
        if (playerRank == MetaCartelRank.Banished || playerRank == MetaCartelRank.Unknown)
            return false;

        return
            CheckPermission(playerRank, ClanAction.KickMember) ||
            CheckPermission(playerRank, ClanAction.KickCoLeader) ||
            CheckPermission(playerRank, ClanAction.KickElder) ||
            CheckPermission(playerRank, ClanAction.PromoteToElder) ||
            CheckPermission(playerRank, ClanAction.PromoteToCoLeader) ||
            CheckPermission(playerRank, ClanAction.PromoteToLeader) ||
            CheckPermission(playerRank, ClanAction.DemoteToMember) ||
            CheckPermission(playerRank, ClanAction.DemoteToElder);
    }

    public bool CanAcceptApplication(MetaCartelRank playerRank)
    {
        // Banished and Unknown are turned away before the map lookup, as in the two methods above.
        if (playerRank == MetaCartelRank.Banished || playerRank == MetaCartelRank.Unknown)
            return false;

        return CheckPermission(playerRank, ClanAction.AcceptApplication);
    }
}

/// <summary>
/// Form data shared by clan creation and clan editing; the requests above do not send Badge.
/// </summary>
public struct ClanCreationStruct
{
    public string Name;
    public string Description;
    public long Icon;
    public MetaCartel.Accessibility Access;
    public int Language;
    public int Region;
    public ClanBadge Badge;

    /// <summary>
    /// The name must fit the inclusive range from cartelNameMin to cartelNameMax. For example, with
    /// 3 and 15, "AB" fails and "ABC" passes. The first failed check shows a popup and returns
    /// false.
    /// </summary>
    public static bool ValidateClanInfo(ClanCreationStruct info, TMP_InputField ClanNameInput = null,
        TMP_InputField ClanDescriptionInput = null)
    {
        if (info.Name.Length < FriendsManager.Instance.GetSocialSettings().cartelNameMin ||
            info.Name.Length > FriendsManager.Instance.GetSocialSettings().cartelNameMax)
        {
            var popup = GenericPopup.LaunchOneButtonPopup(
                LocalisationManager.Instance.LookupString("social.clans.invalid.name.title"),
                LocalisationManager.Instance.LookupString("social.clans.invalid.name.body", 
                    FriendsManager.Instance.GetSocialSettings().cartelNameMin, FriendsManager.Instance.GetSocialSettings().cartelNameMax), "Ok");
            PopupManager.LaunchPopup(popup);
            return false;
        }

        // The motto may be empty; only cartelMottoMax limits it, and the popup body shows 0 and
        // that maximum as the limits.
        if (info.Description.Length < 0 ||
            info.Description.Length > FriendsManager.Instance.GetSocialSettings().cartelMottoMax)
        {
            var popup = GenericPopup.LaunchOneButtonPopup(
                LocalisationManager.Instance.LookupString("social.clans.invalid.description.title"),
                LocalisationManager.Instance.LookupString("social.clans.invalid.description.body", 
                0, FriendsManager.Instance.GetSocialSettings().cartelMottoMax), "Ok");
            PopupManager.LaunchPopup(popup);
            return false;
        }
        return true;
    }
}

/// <summary>
/// Applications starts as an empty array rather than null.
/// </summary>
public class ResponseCartelApplications
{
    public int Hash;
    public CartelApplication[] Applications = new CartelApplication[] { };
}
/// <summary>
/// One applicant entry: when the application was made, the applicant's AnalID, user name and avatar
/// name.
/// </summary>
public class CartelApplication
{
    public ServerTime TimeStamp;
    public string AnalID;
    public MetaUTF8String UserName;
    public string AvatarName;
}
