/*
 * Turns a membership-change message (joined, left, kicked, promoted or demoted) into localised
 * feed text and swaps the background sprite to match. After the switch, it asks the open member
 * info popup, if there is one, to reload its clan data. That reload runs for every message type,
 * including types the switch does not handle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class PlayerStatusChangeClanEntry : ClanFeedEntry
	{
		[SerializeField]
		private Image BackgroundImage;

		[Space(10f)]
		[Header("Background Images")]
		[SerializeField]
		private Sprite JoinedBackground;

		[SerializeField]
		private Sprite LeftBackground;

		[SerializeField]
		private Sprite KickedBackground;

		[SerializeField]
		private Sprite PromotedBackground;

		[SerializeField]
		private Sprite DemotedBackground;

		[Space(10f)]
		[SerializeField]
		private Text Text;

		public override ClanFeedEntry Init(ResponseMetaChatMsgStruct msg, System.Action<string> ShowErrMessageCallback)
		{
			base.Init(msg, ShowErrMessageCallback);
			switch (msg.CartelMsgType)
			{
			case CartelMessageType.CartelMessageJoined:
				Text.text = LocalisationManager.Instance.LookupString("social.clans.joined", msg.Name);
				InitJoined();
				break;
			case CartelMessageType.CartelMessageLeft:
				Text.text = LocalisationManager.Instance.LookupString("social.clans.left", msg.Name);
				InitLeft();
				break;
			case CartelMessageType.CartelMessagePlayerKicked:
				// A kick message with no extra strings gets empty text. Otherwise, the first extra
				// string fills the second placeholder.
				Text.text = ((msg.Strs.Length != 0) ? LocalisationManager.Instance.LookupString("social.clans.player.kicked", msg.Name, msg.Strs[0]) : string.Empty);
				InitKicked();
				break;
			case CartelMessageType.CartelMessagePromotion:
			{
				int rank = 1;
				// The second extra string holds the new rank as a number. It is cast to
				// MetaCartelRank, and the enum's name builds the rank key, so a value naming Elder
				// looks up social.clans.rank.Elder.
				int.TryParse((string)msg.Strs[1], out rank);
				Text.text = LocalisationManager.Instance.LookupString("social.clans.promotion", msg.Name, LocalisationManager.Instance.LookupString("social.clans.rank." + (MetaCartelRank)rank));
				InitPromoted();
				break;
			}
			case CartelMessageType.CartelMessageDemotion:
			{
				int rank = 1;
				int.TryParse((string)msg.Strs[1], out rank);
				Text.text = LocalisationManager.Instance.LookupString("social.clans.demotion", msg.Name, LocalisationManager.Instance.LookupString("social.clans.rank." + (MetaCartelRank)rank));
				InitDemoted();
				break;
			}
			}
			UpdateClanWindow();
			return this;
		}

		private void InitJoined()
		{
			BackgroundImage.sprite = JoinedBackground;
		}

		private void InitLeft()
		{
			BackgroundImage.sprite = LeftBackground;
		}

		private void InitKicked()
		{
			BackgroundImage.sprite = KickedBackground;
		}

		private void InitPromoted()
		{
			BackgroundImage.sprite = PromotedBackground;
		}

		private void InitDemoted()
		{
			BackgroundImage.sprite = DemotedBackground;
		}

		private void UpdateClanWindow()
		{
			// FindObjectOfType returns a single object, so at most one popup is refreshed per
			// message.
			ClanMemberInfoPopup clanMemberInfoPopup = Object.FindObjectOfType<ClanMemberInfoPopup>();
			if (clanMemberInfoPopup != null)
			{
				clanMemberInfoPopup.ReloadClanData();
			}
		}
	}
}
