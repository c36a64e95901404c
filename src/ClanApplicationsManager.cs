using System;
using System.Collections;
using LitJson;
using log4net;
using UnityEngine;

/// <summary>
/// The applications to join the player's clan, for the members who may accept them: while the clan screen polls
/// (StartApplicationPolling), asks the backend every clan chat period ("cartelApplications", its reply line
/// "CartelApplications") and tells OnApplicationsRecieved each time they came.
/// </summary>
public class ClanApplicationsManager : MonoSingletonAuto<ClanApplicationsManager>
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ClanApplicationsManager));

    /// <summary>The applications as the backend last sent them.</summary>
    public ResponseCartelApplications Applications = new ResponseCartelApplications();

    /// <summary>Told after each reply of the poll.</summary>
    public Action OnApplicationsRecieved;

    private bool polling;

    public override void OnCreate()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RegisterResponseHandler("CartelApplications", ApplyApplications);
    }

    public void StartApplicationPolling()
    {
        StopApplicationPolling();
        polling = true;
        StartCoroutine("ApplicationPolling");
    }

    public void StopApplicationPolling()
    {
        polling = false;
        StopCoroutine("ApplicationPolling");
    }

    private IEnumerator ApplicationPolling()
    {
        while (polling && ClansManager.IsInAClan())
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelApplications(Applications.Hash, delegate (bool error)
            {
                if (error)
                {
                    Logger.Info("Failed to fetch the clan applications");
                }
                else if (polling && OnApplicationsRecieved != null)
                {
                    OnApplicationsRecieved();
                }
            });

            yield return new WaitForSeconds(FriendsManager.Instance.GetSocialSettings().clanChatUpdateFreqSlowSec);
        }
    }

    private void ApplyApplications(JsonData line)
    {
        if (line == null || !line.IsObject)
        {
            return;
        }
        try
        {
            Applications = JsonMapper.ToObject<ResponseCartelApplications>(line.ToJson());
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the clan applications", e);
        }
    }
}
