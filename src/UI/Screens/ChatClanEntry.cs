/*
 * Renders one clan chat bubble, laid out and coloured one way for the viewer's own messages and
 * another way for other members' messages. Both Init overloads end in RenderCommonAttributes. The
 * message overload reads rank, text and avatar from the ChatIndices.Chat slots, with fallbacks for
 * short arrays. The local overload sets ProfileID to the viewer so the bubble renders as their
 * own. Tapping another member's message opens a context menu, and the button stays disabled until
 * that menu closes.
 */
using System;

namespace UI.Screens 
{
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Serialization;
	using TMPro;
	using log4net;

	public class ChatClanEntry : ClanFeedEntry
	{
		[SerializeField]
		private Text PlayerName;

		[SerializeField]
		private Text MessageLabel;

		[SerializeField]
		private TextMeshProUGUI PlayerRank;
		
		[SerializeField]
		private Image PlayerIcon;

		[SerializeField]
		private GameObject IconContainer;

		[SerializeField]
		private Image MessageBackground;

		[SerializeField]
		private Sprite TheirMessageBg;

		[SerializeField]
		private HorizontalLayoutGroup LayoutGroup;

		[SerializeField]
		private VerticalLayoutGroup BackgroundLayoutGroup;

		[SerializeField]
		private Sprite OwnMessageBg;

		[SerializeField]
		private RectTransform scrollRectContainerTransform;

		[SerializeField]
		private RectTransform contextMenuParent;
		
		[SerializeField]
		private Button button;

		[SerializeField]
		private ColourScheme[] colourSchemes;

		private String OwnHeaderColor = "<color=#002060>{0}</color>";

		private String TheirHeaderColor = "<color=#002060>{0}</color>";

		/// <summary>
		/// Runs when the component is edited in the Unity editor, refilling colourSchemes from
		/// child components so that runtime uses the cached array.
		/// </summary>
		void OnValidate()
		{
			colourSchemes = GetComponentsInChildren<ColourScheme>();
		}

		public override ClanFeedEntry Init(ResponseMetaChatMsgStruct msg, Action<string> ShowErrMessageCallback)
		{
			base.Init(msg, ShowErrMessageCallback);

			// When an array is too short for a slot, the rank falls back to the value 3 and the
			// avatar to the "Avatars/7" resource path.
			MetaCartelRank senderRank = (MetaCartelRank) (msg.Ints.Length > ChatIndices.Chat.SenderRank ? msg.Ints[ChatIndices.Chat.SenderRank] : 3);
			String messageText = (string) Message.Strs[ChatIndices.Chat.MessageIndex];
			string avatar = msg.Strs.Length > ChatIndices.Chat.Avatar ? msg.Strs[ChatIndices.Chat.Avatar].ToString() : "Avatars/7";

			RenderCommonAttributes(senderRank, messageText, avatar);

			return this;
		}

		public ChatClanEntry Init(string name, string avatar, string text, MetaCartelRank rank)
		{
			gameObject.SetActive(true);

			Message.ProfileID = ProfileManager.Instance.GetAnalID();

			RenderCommonAttributes(rank, text, avatar);

			return this;
		}

		/// <summary>
		/// The itsMe flag drives every branch: the name becomes the localised "you", the colour
		/// scheme switches between primary and secondary, the padding is mirrored and, for the
		/// viewer, the icon moves to the end. The avatar is loaded from Resources by its path
		/// string.
		/// </summary>
		private void RenderCommonAttributes(MetaCartelRank senderRank, string text, string avatar)
		{
			bool itsMe = Message.ProfileID.Equals(ProfileManager.Instance.GetAnalID());

			var usersName = itsMe ? LocalisationManager.Instance.LookupString("social.clans.chat.you") : Message.Name.ToString();
			PlayerName.text = usersName;
			PlayerRank.text = LocalisationManager.Instance.LookupString("social.clans.rank." + senderRank);

			for(int i = 0; i < colourSchemes.Length; i++)
			{
				if (itsMe)
				{
					colourSchemes[i].applyPrimaryColour();
				}
				else
				{
					colourSchemes[i].applySecondaryColour();
				}
			}

			// The inner padding is mirrored: the viewer's bubble gets right 75 and left 50, other
			// members' bubbles the reverse.
			if (itsMe)
			{
				BackgroundLayoutGroup.padding.right = 75;
				BackgroundLayoutGroup.padding.left = 50;
			}
			else
			{
				BackgroundLayoutGroup.padding.right = 50;
				BackgroundLayoutGroup.padding.left = 75;
			}

			MessageLabel.text = text;
			PlayerIcon.sprite = Resources.Load<Sprite>(avatar);

			// Moving the icon to the last sibling places it after the bubble in the horizontal
			// layout, while 175 of padding pushes the viewer's bubble from the left and others'
			// from the right.
			if (itsMe)
			{
				LayoutGroup.padding.left = 175;
				IconContainer.transform.SetAsLastSibling();
			}
			else
			{
				MessageBackground.sprite =TheirMessageBg;
				LayoutGroup.padding.right = 175;
			}

			// This last assignment settles the background sprite for both cases.
			MessageBackground.sprite = itsMe ? OwnMessageBg : TheirMessageBg;
		}

		public override void PlayCreationAnimation()
		{
			if (MessageAnimator != null)
			{
				bool itsMe = Message.ProfileID.Equals(ProfileManager.Instance.GetAnalID());
				MessageAnimator.SetTrigger(itsMe ? "AnimateMessageRight" : "AnimateMessageLeft");
			}
		}

		public void onMessagePressed()
		{
			// A menu opens only when the sender is found in the clan member list and is not the
			// viewer. It is placed at the first touch point converted to world space and carries
			// the message text and IDs for reporting.
			var messageProfile = ProfileManager.Instance.GetCartelMembers(true).Find(element => element.AnalID == Message.ProfileID);

			if (messageProfile != null && ProfileManager.Instance.CartelMember.AnalID != messageProfile.AnalID)
			{
				button.interactable = false;

				//Dig up the correct default position
				Vector3 desiredPosition = Camera.main.ScreenToWorldPoint(ZALVATIA.InputManager.Instance.TouchPosition(0));

				ClanContextMenuDesc desc = new ClanContextMenuDesc ();
				desc.container = scrollRectContainerTransform;
				desc.parent = contextMenuParent;
				desc.desiredPosition = desiredPosition;
				desc.visibleOptions = ContextVisibleOptions.Clan;
				desc.targetMember = messageProfile;
				desc.cartel = ProfileManager.Instance.CartelData;
				desc.reportMessage = new ReportDesc.Message ();
				desc.reportMessage.reportedMessage = MessageLabel.text;
				desc.reportMessage.messageID = Message.InternalID;
				desc.reportMessage.clanID = ProfileManager.Instance.GetCartelInfo(true).InternalID;

				// If the popup does not show, the button is re-enabled at once; otherwise
				// contextMenuClosed re-enables it when the menu closes.
				if (!ContextMenuPopup.DisplayPopup (desc, this.contextMenuClosed))
				{
					button.interactable = true;
				}
			}
		}

		public void contextMenuClosed()
		{
			this.button.interactable = true;
		}

		public override void Deactivate()
		{
			base.Deactivate();
			ContextMenuPopup.ClosePopup();	// Assumes there exists only one active at a given time
		}

		/// <summary>
		/// Instead of firing a trigger, the exit state disables the animator, which freezes the
		/// current pose.
		/// </summary>
		public override void GoToExitAnimationState()
		{
			MessageAnimator.enabled = false;
		}
	}
}
