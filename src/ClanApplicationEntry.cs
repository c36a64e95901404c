/*
 * Shows one clan join application with accept, reject and profile buttons. Init copies the
 * applicant's name and ProfileID from the message. Accept and reject send that ID and the clan's
 * InternalID to UpdateCartelApplicant and hide the entry when the callback fires, whatever its
 * error flag. IsValid lets an application lapse after applicationDurationHours.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClanApplicationEntry : ClanFeedEntry
{
	[SerializeField]
	private Image PlayerIcon;

	[SerializeField]
	private Text PlayerName;
		
	[SerializeField]
	private TextMeshProUGUI MessageBody;
		
	/// <summary>
	/// Serialized, but Init overwrites it with the message's ProfileID.
	/// </summary>
	[SerializeField]
	private string profileID;

	private bool openingProfile;

    public override ClanFeedEntry Init(ResponseMetaChatMsgStruct msg, Action<string> ShowErrMessageCallback)
    {
		base.Init(msg, ShowErrMessageCallback);

		PlayerName.text = Message.Name;
		MessageBody.text = LocalisationManager.Instance.LookupString("social.clans.application.body", string.Empty);
		profileID = Message.ProfileID;

		return this;
    }

    public override bool IsValid()
    {
	    // Expired when the timestamp is before server time minus the duration; with 48 hours and a
	    // server time of noon, anything sent before noon two days earlier has lapsed.
	    bool expired = Message.TimeStamp.Time() < ProfileManager.Instance.GetServerTime().AddHours(- MetaConstsManager.metaConsts.applicationDurationHours);
	    return !expired;
    }

    public void AcceptButtonPressed()
    {
	    ClansManager.Instance.UpdateCartelApplicant(ProfileManager.Instance.CartelData.InternalID, profileID, true, delegate (bool error)
	    {
		    gameObject.SetActive(false);
	    });
    }
		
    public void RejectButtonPressed()
    {
	    ClansManager.Instance.UpdateCartelApplicant(ProfileManager.Instance.CartelData.InternalID, profileID, false, delegate (bool error)
	    {
		    gameObject.SetActive(false);
	    });
    }
    
    public void InformationButtonPressed()
    {
	    // Drops taps while a peek is pending; the flag clears on error and after the popup opens.
	    if(openingProfile)
		    return;
	    
	    openingProfile = true;

	    bool isMe = Message.ProfileID == ProfileManager.Instance.GetAnalID();
	    ProfileManager.Instance.RequestPeekProfile(Message.ProfileID, delegate (bool error)
	    {
		    if (error)
		    {
			    openingProfile = false;
			    return;
		    }
				
		    // The popup is built from ProfileManager.Instance.ProfilePeek, read once the peek
		    // request succeeds.
		    PopupManager.LaunchPopup(PlayerProfileUIController.Create(isMe, ProfileManager.Instance.ProfilePeek), false);

		    openingProfile = false;
	    });
    }
}
