/*
 * Adapts Unity Ads to the game's advert provider interface. ShowAdvert stores the caller's handler
 * and shows the given placement, or the default one when none is given. The Unity Ads result
 * callback forwards the result as an int together with the provider id. CanShowAdd logs the
 * placement state and reports readiness.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Random = UnityEngine.Random;

public class UnityAdvertProvider : IAdvertProvider
{
    /// <summary>
    /// Holds the handler of the most recent ShowAdvert, so a second show replaces the handler of
    /// the first.
    /// </summary>
    PostAdvertHandler addDel;

    public UnityAdvertProvider()
    {
    }

    public void Init()
    {
    }

    public void ShowAdvert(string placementID = null, PostAdvertHandler del = null)
    {
        addDel = del;

        ShowOptions option = new ShowOptions();
        option.resultCallback = CallBack;

        if (placementID != null)
        {
            Advertisement.Show(placementID, option);
        }
        else
        {
            Advertisement.Show(option);
        }
    }

    void CallBack(ShowResult result)
    {
        if (addDel != null)
        {
            // With no handler the result is dropped.
            addDel.Invoke((int) result, ProviderId);
        }
    }

    public bool CanShowAdd(string placementID = null)
    {
        Debug.LogFormat("Placement {0} Status: {1}", placementID, Advertisement.GetPlacementState(placementID));

        if (placementID != null)
        {
            return Advertisement.IsReady(placementID);
        }

        return Advertisement.IsReady();
    }

    public string ProviderId
    {
        get { return "unity-ads"; }
    }
}
