/*
 * Waits until the scene named by WaitForScene is loaded, then guides the player through tapping a
 * locked chest twice. Execute first scans the scenes already loaded and subscribes
 * OnLevelFinishedLoading to sceneLoaded only if the target scene is not among them. Both paths set
 * the shared SceneLoaded flag, which ends the polling loop. The pointer is parented under the UI
 * root, moved to the chest's marker for each press and hidden in between, then destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Tutorial;
using Zeus.UI;
using UnityEngine.Events;

public class TutorialStepFrontend : TutorialStep
{
    public UnityEngine.Object WaitForScene;
    private bool SceneLoaded;
    private string WaitForMessage;

    public TutorialStepFrontend()
    {
        StateFlags = TutorialController.StateFlags.HideFrontEndUI | TutorialController.StateFlags.DeactivateBattleButton;
    }

    public override string StepName
    {
        get { return "Frontend"; }
    }

    public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // Matching is by name only, so any loaded scene with the same name as the assigned object
        // counts.
        if (scene.name == WaitForScene.name)
            SceneLoaded = true;
    }

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        SceneLoaded = false;
        // The scan catches a scene loaded before this step began, since sceneLoaded will not fire
        // again for it.
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            if (SceneManager.GetSceneAt(i).name == WaitForScene.name)
                SceneLoaded = true;
        }

        if (!SceneLoaded)
        {
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
        }

        while (!SceneLoaded)
        {
            yield return null;
        }

        TutorialPointer pointer = Instantiate(pointerPrefab);
        UIManager uiManager = FindObjectOfType<UIManager>();

        pointer.transform.SetParent(uiManager.UIRoot.transform, false);

        RegularChestController cbestController = null;
        TutorialPointerMarker marker = null;

        // Stops at the first locked chest that has a TutorialPointerMarker child. If no locked
        // chest has one, no prompt is shown and the pointer is just destroyed.
        RegularChestController[] controllers = FindObjectsOfType<RegularChestController>();
        foreach (RegularChestController c in controllers)
        {
            if (c.State == ChestController.ChestState.Locked)
            {
                cbestController = c;
                TutorialPointerMarker markerSearch = Helper.FindInChildren<TutorialPointerMarker>(c.gameObject);
                if (markerSearch != null)
                {
                    marker = markerSearch;
                    break;
                }
            }
        }
        if (cbestController != null && marker != null)
        {
            Button button = cbestController.GetComponent<Button>();
            if (button != null)
            {
                bool waitForButtonPress = false;
                // The lambda captures the local flag, so one listener ends whichever press-wait
                // loop is currently running.
                UnityAction waitFn = () => { waitForButtonPress = false; };
                button.onClick.AddListener(waitFn);
                pointer.SetToMarker(marker);

                waitForButtonPress = true;
                while (waitForButtonPress)
                {
                    yield return null;
                }
                pointer.SetToMarker(null);

                // The pointer stays hidden until the chest reports Unlocked, then returns for the
                // second tap.
                while (cbestController.State != ChestController.ChestState.Unlocked)
                {
                    yield return null;
                }

                pointer.SetToMarker(marker);
                waitForButtonPress = true;
                while (waitForButtonPress)
                {
                    yield return null;
                }
                pointer.SetToMarker(null);

                button.onClick.RemoveListener(waitFn);
            }
        }

        Destroy(pointer.gameObject);
    }    
}
