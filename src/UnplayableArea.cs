/*
 * Shows a marker over the enemy lanes where the current placement type does not allow spawning.
 * Show stores the placement type, faction and spawn rules. Update then re-checks lane availability
 * every frame and picks one of five states. SwitchState replaces the displayed prefab instance
 * only when the state actually changes.
 */
using UnityEngine;
using Zeus.Messaging;

public class UnplayableArea : MonoBehaviour
{
    [SerializeField]
    private GameObject NoneBlocked;
    [SerializeField]
    private GameObject AllBlocked;
    [SerializeField]
    private GameObject TopBlocked;
    [SerializeField]
    private GameObject BottomBlocked;

    private GameObject currentPrefab;
    private Zeus.SpawnRulesData.PlacementType placementType;
    private Faction playersFaction;
    private Zeus.SpawnRules spawnRules;
    private State currentState = State.Hide;

    private enum State
    {
        Hide,
        None,
        Top,
        Bottom,
        All
    }

    public void Show(Zeus.SpawnRulesData.PlacementType placementType, Faction playersFaction, Zeus.SpawnRules spawnRules)
    {
        this.placementType = placementType;
        this.playersFaction = playersFaction;
        this.spawnRules = spawnRules;

        // Resetting to Hide removes any marker left from the previous placement before the next
        // Update picks the new state.
        SwitchState(State.Hide);
    }

    private void Update()
    {
        switch(placementType)
        {
            case Zeus.SpawnRulesData.PlacementType.Anywhere:
            case Zeus.SpawnRulesData.PlacementType.SpawnAnywhere:
                SwitchState(State.Hide);
                break;
            case Zeus.SpawnRulesData.PlacementType.SpawnInTerritory:
                {
                    // The state names the blocked side. Only the top lane open gives Bottom, only
                    // the bottom open gives Top, neither open gives All, and both open give None.
                    var top = spawnRules.IsEnemyTopLaneAvailable(playersFaction);
                    var bottom = spawnRules.IsEnemyBottomLaneAvailable(playersFaction);

                    if(top && bottom)
                    {
                        SwitchState(State.None);
                    }
                    else if(top)
                    {
                        SwitchState(State.Bottom);
                    }
                    else if(bottom)
                    {
                        SwitchState(State.Top);
                    }
                    else
                    {
                        SwitchState(State.All);
                    }
                }
                break;

        }
    }

    private void SwitchState(State state)
    {
        // Returning on an unchanged state stops the per-frame Update from destroying and
        // recreating the same instance each frame.
        if (currentState == state)
        {
            return;
        }

        currentState = state;

        switch (state)
        {
            case State.Hide:
                ShowGameObject(null);
                break;
            case State.All:
                ShowGameObject(AllBlocked);
                break;
            case State.Top:
                ShowGameObject(TopBlocked);
                break;
            case State.Bottom:
                ShowGameObject(BottomBlocked);
                break;
            case State.None:
                ShowGameObject(NoneBlocked);
                break;
        }
    }

    private void ShowGameObject(GameObject go)
    {
        if(currentPrefab != null)
        {
            Destroy(currentPrefab);
            currentPrefab = null;
        }

        if(go != null)
        {
            // The instance is parented without keeping its world position, so it takes this
            // object's transform, and is then turned 180 degrees around Y.
            currentPrefab = Instantiate(go, transform, false);
            currentPrefab.transform.localEulerAngles = new Vector3(0,180,0);
        }
    }
}
