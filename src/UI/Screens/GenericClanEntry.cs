/*
 * Turns a system clan chat message into one localised line of feed text. The message type picks
 * the string key, and the key is filled with the sender name, the first extra string, or both.
 * Message types not listed in the switch leave the text as the prefab set it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class GenericClanEntry : ClanFeedEntry
	{
		[SerializeField]
		private Image Icon;

		[SerializeField]
		private Text Message;

		public override ClanFeedEntry Init(ResponseMetaChatMsgStruct msg, System.Action<string> ShowErrMessageCallback)
		{
			base.Init(msg, ShowErrMessageCallback);
			switch (msg.CartelMsgType)
			{
			case CartelMessageType.CartelMessageCreation:
				// A creation message whose ProfileID matches the profile's AdminID shows the "you
				// created" text. Any other sender is named in the generic creation text.
				Message.text = ((!(msg.ProfileID == (MetaID)MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID)) ? LocalisationManager.Instance.LookupString("social.clans.created", msg.Name) : LocalisationManager.Instance.LookupString("social.clans.you.created"));
				break;
			case CartelMessageType.CartelMessageLevelUp:
				Message.text = LocalisationManager.Instance.LookupString("social.clans.levelup", msg.Strs[0]);
				break;
			case CartelMessageType.CartelMessageDonationBoostActive:
				Message.text = LocalisationManager.Instance.LookupString("social.clans.donation.boost.active", msg.Strs[0]);
				break;
			case CartelMessageType.CartelMessageDonationBoostInactive:
				Message.text = LocalisationManager.Instance.LookupString("social.clans.donation.boost.inactive", msg.Strs[0]);
				break;
			case CartelMessageType.CartelMessageArenaReached:
				Message.text = LocalisationManager.Instance.LookupString("social.clans.arena.reached", msg.Name, msg.Strs[0]);
				break;
			case CartelMessageType.CartelMessageCardFound:
				Message.text = LocalisationManager.Instance.LookupString("social.clans.card.found", msg.Name, msg.Strs[0]);
				break;
			}
			return this;
		}

		/// <summary>
		/// Hides the row and returns it, so a caller can keep chaining calls on the same entry.
		/// </summary>
		public GenericClanEntry Disable()
		{
			base.gameObject.SetActive(value: false);
			return this;
		}
	}
}
