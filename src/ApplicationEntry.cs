/*
 * Shows one pending cartel application as a row with the applicant's name, an avatar loaded from
 * Resources, and accept, refuse and info buttons. Init must run before any button handler, because
 * it stores the applicant data, the parent ApplicationListPopup and whether the cartel has room.
 * Accept and refuse both call UpdateCartelApplicant with the local cartel's InternalID and the
 * applicant's AnalID, and differ only in the true or false flag. On success the row calls the
 * parent's ApplicationClosed and destroys itself; on failure it shows a localised one-button error
 * popup.
 */
using log4net;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ApplicationEntry : MonoBehaviour
{


    [SerializeField]
    private Image PlayerIcon;
    [SerializeField]
    private Text PlayerName;
    [SerializeField]
    private Button AcceptButton;
    [SerializeField]
    private Button RefuseButton;
    [SerializeField]
    private Sprite InactiveSprite;
    [SerializeField]
    private Sprite ActiveSprite;

    [SerializeField]
    private Image AcceptButtonSprite;

    private CartelApplication applicantData;
    /// <summary>
    /// Set while a profile peek request is pending, so repeated info presses are ignored; the
    /// callback clears it on both error and success.
    /// </summary>
    private bool openingProfile;
    private ApplicationListPopup root;
    private Action ErrorCallback;
    /// <summary>
    /// Decides whether accepting is allowed; it does not disable AcceptButton, so a press while
    /// false is routed to ErrorCallback instead.
    /// </summary>
    private bool canAccept = true;

    public void Init(CartelApplication data, bool hasSpace, ApplicationListPopup parent, Action onError = null)
    {
        applicantData = data;

        PlayerName.text = applicantData.UserName;
        if (!string.IsNullOrEmpty(applicantData.AvatarName))
        {
            PlayerIcon.sprite = Resources.Load<Sprite>(applicantData.AvatarName);
        }
        root = parent;
        canAccept = hasSpace;
        ErrorCallback = onError;
        // Init only switches to InactiveSprite and keeps the prefab's sprite when there is space,
        // whereas UpdateState sets the sprite both ways.
        if (!canAccept)
        {
            AcceptButtonSprite.sprite = InactiveSprite;
        }
    }

    public void UpdateState(bool hasSpace)
    {
        canAccept = hasSpace;
        if (AcceptButtonSprite != null)
        {
            AcceptButtonSprite.sprite = !canAccept ? InactiveSprite : ActiveSprite;
        }
    }

    public void InfoButtonPressed()
    {
        if (openingProfile) return;

        openingProfile = true;

        MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile(applicantData.AnalID, delegate (bool error)
        {
            if (error)
            {
                openingProfile = false;
                return;
            }

            // The profile is read from ProfileManager.ProfilePeek only after the request reports
            // no error.
            PopupManager.LaunchPopup(PlayerProfileUIController.Create(false,
                            MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek), false);
            openingProfile = false;
        });
    }

    public void OnAcceptPressed()
    {
        // With no space, the optional ErrorCallback runs and no request is sent; a null callback
        // makes the press do nothing.
        if (!canAccept)
        {
            if (ErrorCallback != null)
            {
                ErrorCallback();
            }
            return;
        }

        // Disabled so a second tap cannot send a duplicate accept while the request is pending;
        // the callback re-enables it whatever the outcome.
        AcceptButton.interactable = false;

        ClansManager.Instance.UpdateCartelApplicant(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID,
                               applicantData.AnalID, true, delegate (bool error)
              {
                  if (error)
                  {
                      var errorPopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("gameflow.popup.errortitle"),
                                                                         LocalisationManager.Instance.LookupString("social.clans.application.failed.body"),
                                                                         "Ok");
                      PopupManager.LaunchPopup(errorPopup, false);
                  }
                  else
                  {
                      onAccept();
                  }
                  AcceptButton.interactable = true;
              });

    }

    void onAccept()
    {
        // The parent is notified before this row's GameObject is destroyed.
        root.ApplicationClosed();
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public void OnRejectPressed()
    {
        // Same guard as accept: RefuseButton stays disabled until the callback runs.
        RefuseButton.interactable = false;
        ClansManager.Instance.UpdateCartelApplicant(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID,
                                                    applicantData.AnalID, false, delegate (bool error)
              {
                  if (error)
                  {
                      var errorPopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("gameflow.popup.errortitle"),
                                                                         LocalisationManager.Instance.LookupString("social.clans.application.failed.body"),
                                                                         "Ok");
                      PopupManager.LaunchPopup(errorPopup, false);
                  }
                  else
                  {
                      onReject();
                  }
                  RefuseButton.interactable = true;
              });
    }

    void onReject()
    {
        root.ApplicationClosed();
        Destroy(gameObject);
    }

    /// <summary>
    /// Only toggles interactability and leaves canAccept and the button sprite unchanged.
    /// </summary>
    public void SetAcceptButton(bool active)
    {
        AcceptButton.interactable = active;
    }
}
