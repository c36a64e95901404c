/*
 * Finds the open social screen, if any, and starts its login with a home-tab switch.
 */
using UnityEngine;

public class ConnectPanel : MonoBehaviour
{
	public void ConnectToFacebook()
	{
		UI.Screens.SocialUI socialUI = Object.FindObjectOfType<UI.Screens.SocialUI>();
		if (socialUI != null)
		{
			socialUI.OnFacebookLogin(changeToHomeTab: true);
		}
	}
}
