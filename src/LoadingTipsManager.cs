using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class LoadingTipsManager {
	public class LoadingTipStruct {
		public int tipNumber;
		public string imageUrl;
		public string tipLocKey;
		public List<int> arenasToDisplay;
	}
	static LoadingTipsManager m_inst = null;
	public static LoadingTipsManager Instance {
		get
		{
			return ( m_inst != null ) ? m_inst : ( m_inst = new LoadingTipsManager() );
		}
	}

	public static bool Initialised = false;
	static ServerDataManager.ServerResponseDel cb;
	private LoadingTipStruct[] loadingTips;

	public static void Init(){
		if( m_inst == null )
			m_inst = new LoadingTipsManager();
		m_inst.LoadData ();
	}

	public void LoadData(){
		// Queues the tips file; the callback parses the JSON array with LitJson and only then sets
		// Initialised, so GetTip returns null until the file arrives.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("LoadingTips.JSON", 
			delegate(string data) {
				loadingTips = EPSJson.ToObject<LoadingTipStruct[]>(data, EPSJson.JsonLib.LitJson);
				Initialised = true;
			}
		);
		// Processes the queued requests and logs the manager's error string whenever the
		// completion callback runs, whatever the error flag.
		MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles (null, 
			delegate(bool error){
				Debug.Log(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
			}
		);
	}
	/// <summary>
	/// Before the data loads this returns an empty array rather than null.
	/// </summary>
	public LoadingTipStruct[] GetLoadingTips(){
		if (loadingTips != null) {
			return loadingTips;
		} else {
			return new LoadingTipStruct[0];
		}
	}
	public LoadingTipStruct GetTip()
	{
		int selectedTipIndex = PlayerPrefsHelper.ReadInt("LAST_LOADING_TIP_SEEN", 0);
		if (loadingTips == null) {
			return null;
		}
		// Round-robin that tests each tip at most once, starting after the last one shown and
		// wrapping. With 3 tips and a saved index of 2, it checks 0, 1, then 2. It returns null if
		// none is eligible.
		for (int i2 = loadingTips.Count<LoadingTipStruct> (); i2 > 0; i2--) {
			selectedTipIndex++;
			if (selectedTipIndex >= loadingTips.Count<LoadingTipStruct> ()) {
				selectedTipIndex = 0;
			}
			if (EvaluateTipEligibility (loadingTips [selectedTipIndex])) {
				// Persists the chosen index so the next call starts after it.
				PlayerPrefsHelper.WriteInt ("LAST_LOADING_TIP_SEEN", selectedTipIndex);
				PlayerPrefs.Save ();
				return loadingTips [selectedTipIndex];
			}
		}
		return null;


	}
	/// <summary>
	/// A tip is eligible when its arena list contains the current profile's PlayerRank.
	/// </summary>
	private bool EvaluateTipEligibility(LoadingTipStruct tip){
		return tip.arenasToDisplay.Contains (MonoSingletonAuto<ProfileManager>.Instance.GetProfile ().PlayerRank);
	}

}
