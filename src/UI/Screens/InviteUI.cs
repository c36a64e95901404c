/*
 * Runs the invite tab: shows the player's own code in dashed groups, takes a friend's code, and
 * handles Facebook sign-in and invites. InsertCode opens a touch keyboard that Update polls every
 * frame. ValidateInput reformats typed text into dashed form, and SubmitCode checks it, peeks the
 * profile on the server, then shows an add-friend popup whose confirmation sends the friend
 * request. currentCode is shared by the keyboard loop and SubmitCode. Social-type server errors
 * appear in a popup, then the error is cleared and the nonce rolled back.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Zeus.UI;
using Logger = log4net.ILog;
using LogManager = log4net.LogManager;

namespace UI.Screens
{
    /// <summary>
    /// ActivateTab resets the displayed state and clears currentCode each time it runs; Init must
    /// have set the friends-tab callback before a friend add completes.
    /// </summary>
    public class InviteUI : MonoBehaviour
    {
        private int textLength;

        /// <summary>
        /// Shows the player's own code in 4-3-3-3 groups, as built by ActivateTab.
        /// </summary>
        public TextMeshProUGUI InviteCode;
        /// <summary>
        /// InvalidCodeText and EnterCodeText are toggled as a pair: a rejected code shows this one
        /// and hides EnterCodeText.
        /// </summary>
        public TextMeshProUGUI InvalidCodeText;
        public TextMeshProUGUI EnterCodeText;

        /// <summary>
        /// Mirrors currentCode while the touch keyboard is in use; cleared when the keyboard
        /// finishes or is cancelled.
        /// </summary>
        public TextMeshProUGUI InviteEntryText;

        /// <summary>
        /// Exactly one of these two buttons is visible, chosen by Facebook login state.
        /// </summary>
        public Button FacebookSignInButton;
        public Button FacebookInviteButton;

        /// <summary>
        /// Awake shows this object and hides PCInputPanel.
        /// </summary>
        public GameObject MobileInputInput;
        public TMP_InputField PCInputPanel;

        public TextMeshProUGUI RewardText;

        /// <summary>
        /// Invoked after a friend is added successfully; set by Init.
        /// </summary>
        private Action ActivateFriendsTabCallback;
        /// <summary>
        /// Non-null only while a keyboard opened by InsertCode is in use; Update polls it and sets
        /// it back to null on done or cancel.
        /// </summary>
        private TouchScreenKeyboard keyboard;
        /// <summary>
        /// The code as currently entered, in dashed form after ValidateInput; read by SubmitCode.
        /// </summary>
        private string currentCode;

        /// <summary>
        /// Starts with the mobile input visible and the desktop text field hidden.
        /// </summary>
        private void Awake()
        {
            PCInputPanel.gameObject.SetActive(false);
            MobileInputInput.SetActive(true);
        }

        public void Init(Action ActivateFriendsTabCallback)
        {
            this.ActivateFriendsTabCallback = ActivateFriendsTabCallback;
        }

        public void ActivateTab()
        {
            // AdminID must have at least 13 characters, or Substring throws.
            String code = MonoSingletonAuto<ProfileManager>.Instance.AdminID();
            // Splits the first 13 characters into 4-3-3-3 groups: "ABCD123EFG456" becomes
            // "ABCD-123-EFG-456". Characters after the 13th are not shown.
            String withSeperator =
                code.Substring(0, 4) + "-" +
                code.Substring(4, 3) + "-" +
                code.Substring(7, 3) + "-" +
                code.Substring(10, 3);

            // Rich text: a smaller "x" followed by the sign-in reward coin count from the social
            // settings, e.g. "x100" for 100 coins.
            RewardText.text =
                String.Format("<size=80%>x</size>{0}",
                              FriendsManager.Instance.GetSocialSettings().friendSignInRewardCoins);


            InviteCode.text = withSeperator;

            // Resets the hint state left by an earlier rejected code.
            InvalidCodeText.gameObject.SetActive(false);
            EnterCodeText.gameObject.SetActive(true);

            // The initial button choice comes from the current login state; FacebookConnectButton
            // changes it later from the login result.
            if (EPSFacebookManager.IsLoggedIn())
            {
                FacebookSignInButton.gameObject.SetActive(false);
                FacebookInviteButton.gameObject.SetActive(true);
            }
            else
            {
                FacebookSignInButton.gameObject.SetActive(true);
                FacebookInviteButton.gameObject.SetActive(false);
            }

            // Every activation starts with an empty entry.
            currentCode = String.Empty;
        }

        public void InsertCode()
        {
            // The keyboard opens with the current entry in the NamePhonePad layout; from here on,
            // Update drives the entry.
            keyboard = TouchScreenKeyboard.Open(currentCode, TouchScreenKeyboardType.NamePhonePad);
        }

        /// <summary>
        /// TouchScreenKeyboard reports typing and completion only through its properties, so they
        /// are checked each frame.
        /// </summary>
        private void Update()
        {
            if (keyboard != null)
            {
                // Any difference, whether typed or deleted, goes through ValidateInput, which may
                // rewrite keyboard.text so that the next frame sees no difference.
                if (keyboard.text != currentCode)
                {
                    ValidateInput();
                    InviteEntryText.text = currentCode;
                }

                // done is checked after the text update, so the last keystroke is already in
                // currentCode when SubmitCode reads it; both branches null the keyboard so polling
                // stops.
                if (keyboard.done)
                {
                    SubmitCode();
                    keyboard = null;
                    currentCode = String.Empty;
                    InviteEntryText.text = String.Empty;
                }
                else if (keyboard.wasCanceled)
                {
                    // Cancel discards the entry without submitting.
                    currentCode = String.Empty;
                    InviteEntryText.text = String.Empty;
                    keyboard = null;
                }
            }
        }

        /// <summary>
        /// Desktop entry path: reads the text field on any key press and submits on Return or
        /// keypad Enter.
        /// </summary>
        private void ProcessStandaloneInput()
        {
            if (Input.anyKeyDown)
            {
                // Trimmed and Unicode-normalised (form C by default); this runs before the Enter
                // check in the same frame, so the submitted code includes the latest text.
                currentCode = PCInputPanel.text.Trim().Normalize();
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SubmitCode();
            }
        }

        /// <summary>
        /// Reformats only when the text grew. Shorter text is taken as typed, so a deleted dash is
        /// not restored until the next character is added.
        /// </summary>
        private void ValidateInput()
        {
            String receivedInput = keyboard.text;

            if (receivedInput.Length > currentCode.Length)
            {
                // Uppercases and strips every dash, so the grouping is rebuilt from scratch each
                // time.
                String upperCase = receivedInput.ToUpper().Replace("-", string.Empty);

                StringBuilder stringBuilder = new StringBuilder(15);

                // Keeps at most 13 characters and adds a dash after the 4th, 7th and 10th, for at
                // most 16 in all; "abcd123" becomes "ABCD-123-", with a trailing dash ready for
                // the next group.
                for (int i = 0; i < Mathf.Min(upperCase.Length, 13); i++)
                {
                    stringBuilder.Append(upperCase[i]);

                    if (i == 3 || i == 6 || i == 9)
                    {
                        stringBuilder.Append("-");
                    }
                }

                currentCode = stringBuilder.ToString();
                // Writing the result back keeps keyboard.text equal to currentCode, so Update
                // stops calling this method until the player types again.
                keyboard.text = stringBuilder.ToString();
            }
            else
            {
                currentCode = receivedInput;
            }
        }

        /// <summary>
        /// Opens a keyboard prefilled with the dashed code; it is not stored in keyboard, so Update
        /// neither polls nor submits it.
        /// </summary>
        public void CopyCode()
        {
            TouchScreenKeyboard.Open(InviteCode.text);
        }


        /// <summary>
        /// Swaps the buttons by the login result: success shows the invite button, and failure
        /// keeps the sign-in button.
        /// </summary>
        public void FacebookConnectButton()
        {
            EPSFacebookManager.PerformEPSFacebookLogin(delegate(bool success)
            {
                FacebookSignInButton.gameObject.SetActive(!success);
                FacebookInviteButton.gameObject.SetActive(success);
            });
        }

        public void FacebookInviteButtonPressed()
        {
            // Posts the localised invite text as a Facebook app request; everything below runs in
            // the request callback.
            EPSFacebookManager.PostInvite(
                LocalisationManager.Instance.LookupString("social.facebook.friends.invite.text"),
                delegate(IAppRequestResult result)
                {
                    // Logs the request ID and the recipient IDs joined with commas.
                    Debug.Log(result.RequestID);
                    Debug.Log(String.Join(",", result.To.ToArray()));
                    // Sends the request ID and recipient list to the server; err is true on
                    // failure.
                    MonoSingletonAuto<ProfileManager>.Instance.RequestSendInvites(result.RequestID, result.To.ToArray(),
                                                                                  delegate(bool err)
                                                                                  {
                                                                                      // A failure is only logged, with the server error
                                                                                      // string; no popup is shown.
                                                                                      if (err)
                                                                                      {
                                                                                          Debug.LogError(
                                                                                              "Error transmitting invites: " +
                                                                                              MonoSingletonAuto<
                                                                                                      ServerDataManager>.Instance.
                                                                                                  GetErrorString());
                                                                                      }
                                                                                      // On success: tracks a social acquisition event,
                                                                                      // sends an analytics event whose count is the number
                                                                                      // of recipients, then refreshes the profile.
                                                                                      if (!err)
                                                                                      {
                                                                                          MonoSingletonAuto<
                                                                                                  UserAcquisition>.
                                                                                              Instance.trackEvent(
                                                                                                  UserAcquisitionEvent.
                                                                                                      SocialEvent);
                                                                                          MonoSingletonAuto<Analytics>.
                                                                                              Instance.Send(
                                                                                                  AnalyticsEvents.
                                                                                                      Standard.
                                                                                                      SocialEvent(
                                                                                                          AnalyticsEvents
                                                                                                              .Standard.
                                                                                                              SocialInteractionTypes.
                                                                                                              InviteSentFb,
                                                                                                          "invite_tab",
                                                                                                          result.To.
                                                                                                                 Count()));

                                                                                          MonoSingletonAuto<
                                                                                                  ProfileManager>.
                                                                                              Instance.RequestProfile(
                                                                                                  delegate(bool succ)
                                                                                                  {
                                                                                                      // The achievement event fires once the profile
                                                                                                      // request returns, whether or not it succeeded,
                                                                                                      // since succ is not checked.
                                                                                                      AchievementEvent
                                                                                                          e =
                                                                                                              new FriendInvitedEvent();
                                                                                                      e.Init();
                                                                                                      AchievementManager
                                                                                                          .Instance
                                                                                                          .TriggerEvent(
                                                                                                              e);
                                                                                                  });
                                                                                      }
                                                                                  });
                });
        }

        /// <summary>
        /// Checks run in order: a free friend slot, the code format, not the player's own code,
        /// then the server lookup. Each failure stops there.
        /// </summary>
        public void SubmitCode()
        {
            // A full friend list shows a popup and leaves the entry and hint texts untouched.
            if (!FriendsManager.Instance.FriendSlotsAvailable())
            {
                PopupManager.LaunchPopup(FriendListFullPopup.Create());
                return;
            }

            string code = currentCode;
            // Uppercase and dash-free: "abcd-123-efg-456" becomes "ABCD123EFG456", the form
            // compared with AdminID and sent to the server.
            string cleanInviteCode = code.ToUpper().Replace("-", String.Empty);

            // IsMatch looks for 13 consecutive uppercase letters or digits anywhere in the string;
            // the pattern has no anchors, so a longer string containing such a run also matches.
            Regex r = new Regex("[A-Z0-9]{13}");
            // The player's own code is rejected the same way as a malformed one.
            if (r.IsMatch(cleanInviteCode) && cleanInviteCode != MonoSingletonAuto<ProfileManager>.Instance.AdminID())
            {
                // Only the invalid hint is hidden here; EnterCodeText stays as it was.
                InvalidCodeText.gameObject.SetActive(false);

                // Peeks the profile by code; the result is then read from ProfilePeek rather than
                // passed to the callback.
                MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile(new MetaID(cleanInviteCode),
                                                                              delegate(bool error)
                                                                              {
                                                                                  // Failure covers both a server error and a
                                                                                  // successful call that left no peeked profile.
                                                                                  if (error || MonoSingletonAuto<
                                                                                          ProfileManager>.Instance.
                                                                                          ProfilePeek == null)
                                                                                  {
                                                                                      Debug.LogErrorFormat(
                                                                                          "Error fetching profile for user {0} - {1}",
                                                                                          cleanInviteCode,
                                                                                          MonoSingletonAuto<
                                                                                                  ServerDataManager>.
                                                                                              Instance.GetErrorString());

                                                                                      // Social errors get a popup with the server's
                                                                                      // message; other errors, and a missing profile
                                                                                      // without an error, show the invalid-code hint
                                                                                      // instead.
                                                                                      if (error && MonoSingletonAuto<
                                                                                              ServerDataManager>.
                                                                                              Instance.GetErrorType() ==
                                                                                          ServerDataManager.
                                                                                              ServerErrorType.
                                                                                              SocialError)
                                                                                      {
                                                                                          // Split('=')[1] needs the error string to contain
                                                                                          // '='; for "code=message" the popup shows "message".
                                                                                          PopupManager.LaunchPopup(
                                                                                              GenericPopup.
                                                                                                  LaunchOneButtonPopup
                                                                                                  ("Social Error",
                                                                                                   MonoSingletonAuto<
                                                                                                               ServerDataManager
                                                                                                               >.Instance.
                                                                                                           GetErrorString
                                                                                                           ().Split('=')[
                                                                                                               1], "Ok"));
                                                                                          // After a social error, the error is cleared and
                                                                                          // then the nonce is rolled back.
                                                                                          MonoSingletonAuto<
                                                                                              ServerDataManager
                                                                                          >.Instance.ClearServerError();
                                                                                          MonoSingletonAuto<
                                                                                              ServerDataManager
                                                                                          >.Instance.RollBackNonce();
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          InvalidCodeText
                                                                                              .gameObject
                                                                                              .SetActive(true);
                                                                                          EnterCodeText.gameObject
                                                                                                       .SetActive(
                                                                                                           false);
                                                                                      }
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      // Add-friend popup for the peeked profile; its
                                                                                      // callback runs only if the player confirms there,
                                                                                      // and receives the peek it was given.
                                                                                      PopupManager.LaunchPopup(
                                                                                          AddFriendPopup.Create(
                                                                                              MonoSingletonAuto<
                                                                                                      ProfileManager
                                                                                                      >.Instance.
                                                                                                  ProfilePeek,
                                                                                              delegate(
                                                                                                  MetaProfilePeek peek)
                                                                                              {
                                                                                                  MonoSingletonAuto<
                                                                                                          UserAcquisition
                                                                                                          >.Instance.
                                                                                                      trackEvent(
                                                                                                          UserAcquisitionEvent
                                                                                                              .SocialEvent);
                                                                                                  // The analytics count is 1, and the event carries
                                                                                                  // the invited player's AdminID.
                                                                                                  MonoSingletonAuto<
                                                                                                          Analytics>.
                                                                                                      Instance.Send(
                                                                                                          AnalyticsEvents
                                                                                                              .Standard.
                                                                                                              SocialEvent
                                                                                                                  (AnalyticsEvents
                                                                                                                       .
                                                                                                                       Standard
                                                                                                                       .
                                                                                                                       SocialInteractionTypes
                                                                                                                       .
                                                                                                                       InviteSentGame,
                                                                                                                   "invite_tab",
                                                                                                                   1,
                                                                                                                   peek.
                                                                                                                       AdminID));

                                                                                                  // Sends the friend request by the peeked AdminID.
                                                                                                  MonoSingletonAuto<
                                                                                                          ProfileManager
                                                                                                          >.Instance.
                                                                                                      RequestAddFriend(
                                                                                                          peek.AdminID,
                                                                                                          delegate(
                                                                                                              bool err)
                                                                                                          {
                                                                                                              // Same social-error popup handling as the profile
                                                                                                              // lookup, but other errors are only logged and no
                                                                                                              // hint is shown.
                                                                                                              if (err)
                                                                                                              {
                                                                                                                  Debug.
                                                                                                                      LogErrorFormat
                                                                                                                      (
                                                                                                                          "Error adding friend {0} - {1}",
                                                                                                                          cleanInviteCode,
                                                                                                                          MonoSingletonAuto
                                                                                                                              <
                                                                                                                                  ServerDataManager
                                                                                                                                  >.
                                                                                                                              Instance.
                                                                                                                          GetErrorString
                                                                                                                              ());
                                                                                                                  if (err &&
                                                                                                                      MonoSingletonAuto
                                                                                                                          <
                                                                                                                             ServerDataManager
                                                                                                                             >.
                                                                                                                          Instance
                                                                                                                         .
                                                                                                                         GetErrorType() ==
                                                                                                                      ServerDataManager
                                                                                                                          .
                                                                                                                          ServerErrorType
                                                                                                                          .
                                                                                                                          SocialError)
                                                                                                                  {
                                                                                                                      PopupManager
                                                                                                                          .
                                                                                                                          LaunchPopup(
                                                                                                                              GenericPopup
                                                                                                                                  .
                                                                                                                                  LaunchOneButtonPopup
                                                                                                                                  (
                                                                                                                                      "Social Error",
                                                                                                                                      MonoSingletonAuto
                                                                                                                                          <
                                                                                                                                              ServerDataManager
                                                                                                                                              >
                                                                                                                                          .Instance.
                                                                                                                                      GetErrorString
                                                                                                                                          ().
                                                                                                                                      Split(
                                                                                                                                          '=')[1],
                                                                                                                                      "Ok"));
                                                                                                                      MonoSingletonAuto
                                                                                                                          <
                                                                                                                              ServerDataManager
                                                                                                                          >.Instance.
                                                                                                                      ClearServerError
                                                                                                                          ();
                                                                                                                      MonoSingletonAuto
                                                                                                                          <
                                                                                                                             ServerDataManager
                                                                                                                          >.Instance.
                                                                                                                      RollBackNonce
                                                                                                                          ();
                                                                                                                  }
                                                                                                              }
                                                                                                              else
                                                                                                              {
                                                                                                                  // A successful add switches to the friends tab; this
                                                                                                                  // throws if Init was never called.
                                                                                                                  ActivateFriendsTabCallback
                                                                                                                      .Invoke
                                                                                                                      ();
                                                                                                              }
                                                                                                          });
                                                                                              }));
                                                                                  }
                                                                              });
            }
            else
            {
                // A bad format or the player's own code shows the invalid hint without contacting
                // the server.
                InvalidCodeText.gameObject.SetActive(true);
                EnterCodeText.gameObject.SetActive(false);
            }
        }
    }
}
