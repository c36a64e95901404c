/*
 * A singleton that wraps the Adjust SDK. Init adds and configures an Adjust component if one is
 * missing, then asks for the device ad id. The id arrives through a callback and is cached in
 * GoogleAdId. The static methods forward directly to Adjust.
 */
using System;
using UnityEngine;

public class UserAcquisition : MonoSingletonAuto<UserAcquisition> {

	static string GoogleAdId = string.Empty; //Will only work on Android

	public void Init() {
		var adjust = this.gameObject.GetComponent<com.adjust.sdk.Adjust>();
		if (adjust == null) {
			// The original active state is saved so it can be restored after the component is
			// added.
			bool isActive = gameObject.activeSelf;
			// While the object is inactive, the new component's Awake is deferred until
			// reactivation, which comes after startManually is set.
			gameObject.SetActive (false);
			var adjustPrefab = this.gameObject.AddComponent<com.adjust.sdk.Adjust>();
			adjustPrefab.startManually = true;

			var appToken = "YOUR_ADJUST_APP_TOKEN";
			// The Production or Sandbox environment is chosen from the build's analytics setting.
			com.adjust.sdk.AdjustEnvironment environment = (ZALVATIA.EPSBuildSettings.AnalyticsProduction ? com.adjust.sdk.AdjustEnvironment.Production : com.adjust.sdk.AdjustEnvironment.Sandbox);

			var adjustConfig = new com.adjust.sdk.AdjustConfig(appToken, environment); // Replace {YourAppToken} with your app token.
	
			// A non-empty click label is appended to an invite deep link and handed to the deep
			// link manager.
			adjustConfig.setAttributionChangedDelegate ((com.adjust.sdk.AdjustAttribution attribution) =>{
				if(attribution.clickLabel != string.Empty)
				{
					DeepLinkManager.Instance.HandleDeeplink(new Uri( "ccbattle://invite/" + attribution.clickLabel));
				}
			}, "Adjust");
			gameObject.SetActive (isActive);

			// Adjust is started here only if the object was active before Init.
			if (isActive) {
				com.adjust.sdk.Adjust.start (adjustConfig);
			}
		}
		// This call runs even when an Adjust component already existed. The id arrives later
		// through OnDeviceIdsRead.
		getGoogleAdId (OnDeviceIdsRead);
	}

	public void trackEvent(UserAcquisitionEvent userAcquisitionEvent) {
		com.adjust.sdk.Adjust.trackEvent(userAcquisitionEvent);
	}

	public static void setEnabled(bool enabled)
    {
		com.adjust.sdk.Adjust.setEnabled(enabled);
	}

	public static bool isEnabled()
    {
		return com.adjust.sdk.Adjust.isEnabled();
	}

	public static void setOfflineMode(bool enabled)
    {
		com.adjust.sdk.Adjust.setOfflineMode(enabled);
	}

	public static void sendFirstPackages()
    {
		com.adjust.sdk.Adjust.sendFirstPackages ();
	}

	public static void addSessionPartnerParameter(string key, string value)
    {
		com.adjust.sdk.Adjust.addSessionPartnerParameter(key, value);
	}

	public static void addSessionCallbackParameter(string key, string value)
    {
		com.adjust.sdk.Adjust.addSessionCallbackParameter(key, value);
	}

	public static void removeSessionPartnerParameter(string key)
    {
		com.adjust.sdk.Adjust.removeSessionPartnerParameter(key);
	}

	public static void removeSessionCallbackParameter(string key){
		com.adjust.sdk.Adjust.removeSessionCallbackParameter(key);
	}

	public static void resetSessionPartnerParameters()
    {
		com.adjust.sdk.Adjust.resetSessionPartnerParameters();
	}

	public static void resetSessionCallbackParameters() {
		com.adjust.sdk.Adjust.resetSessionCallbackParameters();
	}

	public static string getAdid()
    {
		return com.adjust.sdk.Adjust.getAdid();
	}

	public static UserAcquisitionAttribution getAttribution()
    {
		var attribution = com.adjust.sdk.Adjust.getAttribution();
		// A null attribution from the SDK stays null and is not wrapped.
		return attribution == null ? null : new UserAcquisitionAttribution(attribution);
	}

	public static void setDeviceToken(string deviceToken)
    {
		com.adjust.sdk.Adjust.setDeviceToken(deviceToken);
	}

	public static string getIdfa()
    {
		return com.adjust.sdk.Adjust.getIdfa();
	}

	public static void setReferrer(string referrer) {
		com.adjust.sdk.Adjust.setReferrer(referrer);
	}

 	/// <summary>
 	/// Returns the cached id, which stays empty until OnDeviceIdsRead has run.
 	/// </summary>
 	public static string getGoogleAdId()
    {
		return GoogleAdId;
 	}

	//This callback will only return result on Android
	public static void getGoogleAdId(Action<string> onDeviceIdsRead)
    {
		com.adjust.sdk.Adjust.getGoogleAdId(onDeviceIdsRead);
	}

	static void OnDeviceIdsRead(string id)
    {
		GoogleAdId = id;
	}
}
