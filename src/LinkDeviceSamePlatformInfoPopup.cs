/*
 * Shows three localised lines about same-platform linking, using the Android keys on Android and
 * the iOS keys on every other platform.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LinkDeviceSamePlatformInfoPopup : AbstractPopupController 
{
	const string prefabPath = "UIScreensTemp/Popup/LinkDeviceSamePlatformInfoPopup";
    
	[SerializeField] private TextMeshProUGUI Description1;
	[SerializeField] private TextMeshProUGUI Description2;
	[SerializeField] private TextMeshProUGUI Description3;
	
	
	/// <summary>
	/// Instantiates the prefab without any setup, since the text is filled in Start.
	/// </summary>
	public static LinkDeviceSamePlatformInfoPopup Create( )
	{
		var dialog = Instantiate<LinkDeviceSamePlatformInfoPopup>(Resources.Load<LinkDeviceSamePlatformInfoPopup>(prefabPath));
            
		return dialog;
	}

	private void Start()
	{
		// Each line makes the same platform test, so all three always come from one platform's key
		// set.
		Description1.text = LocalisationManager.Instance.LookupString(Application.platform == RuntimePlatform.Android ? "options.linkdevice.sameplatforminfo.title.gp" : "options.linkdevice.sameplatforminfo.title.ios");
		Description2.text = LocalisationManager.Instance.LookupString(Application.platform == RuntimePlatform.Android ? "options.linkdevice.sameplatforminfo.description1.gp" : "options.linkdevice.sameplatforminfo.description1.ios");
		Description3.text = LocalisationManager.Instance.LookupString(Application.platform == RuntimePlatform.Android ? "options.linkdevice.sameplatforminfo.description2.gp" : "options.linkdevice.sameplatforminfo.description2.ios");
	}

	public override void Close()
	{
		GameObject.Destroy(gameObject);
	}
}
