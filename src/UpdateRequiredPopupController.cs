/*
 * A popup whose prefab is loaded from Resources and instantiated by Launch. The caller chains
 * SetPrimaryButtonAction to store a callback. Close destroys the whole GameObject.
 */
using System;
using UnityEngine;

public class UpdateRequiredPopupController : AbstractPopupController {

	[SerializeField] private CanvasGroup group;

	private const string prefabPath = "UIScreensTemp/Popup/UpdateRequiredPopup";

	private Action primaryActionResponse;

	public static UpdateRequiredPopupController Launch( ) {
		UpdateRequiredPopupController popupController = Instantiate( Resources.Load< UpdateRequiredPopupController >( prefabPath ) );
		return popupController;
	}

	public UpdateRequiredPopupController SetPrimaryButtonAction( Action del ) {
		primaryActionResponse = del;
		return this;
	}

	public void OnPrimaryButtonPressed( ) {
		// CloseButtonPressed runs first, and the stored action runs afterwards only if one was
		// set.
		CloseButtonPressed( );

		//calling the main action delegate
		if( primaryActionResponse != null ) {
			primaryActionResponse( );
		}
	}
    public override void SetInteractive( bool isInteractive ) {
       
    }

	public override void Close() {
        Destroy(gameObject);
    }
}
