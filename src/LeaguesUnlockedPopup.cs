/*
 * Leagues announcement popup. It is created only when both the competition screen and leagues are
 * enabled, and once shown it records that the league entry was seen.
 */
using UnityEngine;

public class LeaguesUnlockedPopup : AbstractPopupController
{
	const string prefabPath = "UIScreensTemp/Popup/LeaguesUnlockedPopup";

	public static LeaguesUnlockedPopup Create()
	{
		// Returns null when either flag is off, so the result needs a null check before launching.
		if( !MetaConstsManager.metaConsts.compScreenEnabled || !MetaConstsManager.metaConsts.leaguesEnabled )
		{
			return null;
		}

		return Instantiate(Resources.Load<LeaguesUnlockedPopup>(prefabPath));
	}
    
	private void Start()
	{
		PlayerPrefsHelper.WriteBool(LeaguesManager.LeagueEntrySeenKey, true);
	}

	public void OnAcceptButtonClick()
	{
		CloseButtonPressed();
	}

	public override void Close()
	{
		Destroy(gameObject);
	}

    public override void SetInteractive(bool isInteractive)
    {
    }
}
