/*
 * Holds a prefab popup whose action closes it and takes the player to tab 0 of the
 * SocialTabs/FriendsScreenRoot screen. Close destroys the popup object, and interactivity changes
 * are ignored.
 */
using UnityEngine;
using Zeus.UI;

namespace UI.Screens
{
	public class FriendListFullPopup : AbstractPopupController
	{
		private const string prefabPath = "UIScreensTemp/Popup/FriendListFullPopup";

		public static FriendListFullPopup Create()
		{
			FriendListFullPopup friendListFullPopup = Object.Instantiate(Resources.Load<FriendListFullPopup>(prefabPath));
			return friendListFullPopup;
		}

		public void OnShowFriendList()
		{
			CloseButtonPressed();
			UIManager uIManager = Object.FindObjectOfType<UIManager>();
			// If the friends screen is already current, only the tab is switched. Otherwise the
			// screen is shown first, and the tab is switched in its completion callback, once a
			// SocialUI exists to be found.
			if (uIManager.currentScreen.Equals("SocialTabs/FriendsScreenRoot"))
			{
				SocialUI socialUI = Object.FindObjectOfType<SocialUI>();
				if ((bool)socialUI)
				{
					socialUI.OnTabSelected(0);
				}
			}
			else
			{
				uIManager.ShowNewScreen("SocialTabs/FriendsScreenRoot", delegate
				{
					SocialUI socialUI2 = Object.FindObjectOfType<SocialUI>();
					if ((bool)socialUI2)
					{
						socialUI2.OnTabSelected(0);
					}
				});
			}
		}

		public override void Close()
		{
			Object.Destroy(base.gameObject);
		}

		public override void SetInteractive(bool isInteractive)
		{
		}
	}
}
