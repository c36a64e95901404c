/*
 * Runs a panel that lets the player promote, demote or kick one cartel member. Init must run
 * first: it records the target and enables each button according to ClansManager permission
 * checks. Each public press opens a confirmation popup whose primary button calls the matching
 * private method. That method locks the buttons, asks ClansManager to change the rank, and in the
 * callback runs the optional action, destroys the panel and, on success, updates the local
 * profile's rank when the player acted on themselves. A lower numeric rank is a higher rank, so
 * promoting subtracts one and demoting adds one.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class LeadershipOptions : MonoBehaviour
{
    /// <summary>
    /// Set by Init; every press handler reads it without a null check.
    /// </summary>
    [CanBeNull] private MetaCartelMember targetMember;

    [CanBeNull] private MetaCartel targetCartel;
    
    [SerializeField] private Button promoteB;

    [SerializeField] private Button demoteB;

    [SerializeField] private Button kickB;

    /// <summary>
    /// Optional callback passed to Init, run after every rank-change response, whether it failed or
    /// not.
    /// </summary>
    private Action action;

    /// <summary>
    /// Set by Init when the target is the local player, so that a successful rank change is copied
    /// into the local profile.
    /// </summary>
    bool isMe = false;
    /// <summary>
    /// Set when the confirmed promotion takes the target to rank value 0; on success the local
    /// profile rank then becomes CoLeader.
    /// </summary>
    bool isDemotingSelfFromLeader = false;

    /// <summary>
    /// Performs the same three permission checks as Init, so callers can skip opening the panel
    /// when every button would be disabled.
    /// </summary>
    public static bool canShowLeaderOptions(MetaCartelRank playerRank, MetaCartelMember member)
    {
        bool t1 = ClansManager.Instance.CanPromote(playerRank, member.Rank - 1);
        bool d1 = ClansManager.Instance.CanDemote(playerRank, member.Rank + 1);
        bool k1 = ClansManager.Instance.CanKick(playerRank, member.Rank);

        return t1 || d1 || k1;
    }

    public void Init(MetaCartelRank playerRank, MetaCartelMember member, Action onActionTaken = null)
    {
        action = onActionTaken;
        targetMember = member;

        bool t = ClansManager.Instance.CanPromote(playerRank, member.Rank - 1);
        bool d = ClansManager.Instance.CanDemote(playerRank, member.Rank + 1);
        bool k = ClansManager.Instance.CanKick(playerRank, member.Rank);

        promoteB.interactable = t;
        demoteB.interactable = d;
        kickB.interactable = k;

        // Players cannot kick themselves, whatever the permission check allowed.
        if (member.AnalID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID()))
        {
            kickB.interactable = false;
            isMe = true;
        }
    }

    public void PromotePressed()
    {
        // Promoting to rank value 0 uses its own popup text, which names the CoLeader rank, and
        // sets the flag read by promote.
        if (targetMember.Rank - 1 == 0)
        {
            string rankName = ClansManager.LookupRankLocalisation(MetaCartelRank.CoLeader);
            GenericPopup leaderPopup = (GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.promote.leader.title"), LocalisationManager.Instance.LookupString("social.clans.promote.leader.body", targetMember.Name, rankName), LocalisationManager.Instance.LookupString("common.yes")));
            leaderPopup.SetPrimaryButtonAction(promote);
            PopupManager.LaunchPopup(leaderPopup);
            isDemotingSelfFromLeader = true;
        }
        else
        {
            string rankName = ClansManager.LookupRankLocalisation(targetMember.Rank - 1);
            GenericPopup promotePopup = (GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.promote.title"), LocalisationManager.Instance.LookupString("social.clans.promote.body", targetMember.Name, rankName), LocalisationManager.Instance.LookupString("common.yes")));
            promotePopup.SetPrimaryButtonAction(promote);
            PopupManager.LaunchPopup(promotePopup);
        }
    }

    private void promote()
    {
        // Buttons are disabled before the request so the same action cannot be sent twice while a
        // response is pending.
        promoteB.interactable = false;
        demoteB.interactable = false;
        kickB.interactable = false;
        
        // Clamps the rank to between 0 and the number of enum names, then moves it one step up;
        // for example, rank 2 becomes target rank 1.
        int targetRankNum = Mathf.Clamp((int) targetMember.Rank, 0, Enum.GetNames(typeof(MetaCartelRank)).Length);
        MetaCartelRank targetRank = (MetaCartelRank) (targetRankNum - 1);
        ClansManager.Instance.ChangeClanMemberRank(targetMember.InternalID, targetRank, (error)=>
        {
            action?.Invoke();
            // Unity defers Destroy until the end of the frame, so the profile updates below still
            // run.
            CloseButtonPressed();

            if (isMe && !error)
            {
                MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank = targetRank;
            }

            if (isDemotingSelfFromLeader && !error)
            {
                MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank = MetaCartelRank.CoLeader;
            }
        });
    }
    
    public void DemotePressed()
    {
        // The popup opens only while the rank one step lower stays within the count of enum names;
        // otherwise the press does nothing.
        if ((int) targetMember.Rank + 1 <= Enum.GetNames(typeof(MetaCartelRank)).Length)
        {
            string rankName = ClansManager.LookupRankLocalisation(targetMember.Rank + 1);
            
            GenericPopup confirmDemoteP = GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.demote.title"), LocalisationManager.Instance.LookupString("social.clans.demote.body", targetMember.Name, rankName), LocalisationManager.Instance.LookupString("common.yes"));
            confirmDemoteP.SetPrimaryButtonAction(demote);
            PopupManager.LaunchPopup(confirmDemoteP);
        }
    }
    
    private void demote()
    {
        promoteB.interactable = false;
        demoteB.interactable = false;
        kickB.interactable = false;
        
        MetaCartelRank targetRank = targetMember.Rank + 1;
        ClansManager.Instance.ChangeClanMemberRank(targetMember.InternalID, targetRank, (error) =>
        {
            action?.Invoke();
            CloseButtonPressed();

            if (isMe && !error)
            {
                MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank = targetRank;
            }
        });
    }

    public void KickPressed()
    {
        GenericPopup confirmKickP = GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.kick.title"), LocalisationManager.Instance.LookupString("social.clans.kick.body", targetMember.Name), LocalisationManager.Instance.LookupString("common.yes"));
        confirmKickP.SetPrimaryButtonAction(kick);
        PopupManager.LaunchPopup(confirmKickP);
    }
    
    private void kick()
    {
        promoteB.interactable = false;
        demoteB.interactable = false;
        kickB.interactable = false;
        
        // Kicking is a rank change to Banished, and the local profile is not updated.
        ClansManager.Instance.ChangeClanMemberRank(targetMember.InternalID, MetaCartelRank.Banished, (error) =>
        {
            action?.Invoke();
            CloseButtonPressed();
        });
    }

    public void CloseButtonPressed()
    {
        Destroy(gameObject);
    }
}
