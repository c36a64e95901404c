using UnityEngine;

/// <summary>
/// The notice that the player's game is being moved (MigrationManager.LaunchMigrationPopup queues it, shown once the
/// frontend is up): a text and one button that closes it.
/// </summary>
public class MigrationPopupController : AbstractPopupController {

	private const string prefabPath = "UIScreensTemp/Popup/MigrationPopup";

	public static MigrationPopupController Create( ) {
		MigrationPopupController popupController = Instantiate( Resources.Load< MigrationPopupController >( prefabPath ) );
		return popupController;
	}

	public void OnPrimaryButtonPressed( ) {
		CloseButtonPressed( );
	}

	public override void Close() {
		Destroy(gameObject);
	}
}
