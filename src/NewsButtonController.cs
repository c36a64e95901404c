/*
 * Shows or hides a news badge, the button's first child, and hides it while the tutorial is
 * unfinished. Awake sets the first state and registers with the news manager, and SetBadgeState
 * changes it after that.
 */
using UnityEngine;
using Zeus;

public class NewsButtonController : MonoBehaviour {
    private GameObject notificationBadge;

    void Awake()
    {
        notificationBadge = gameObject.transform.GetChild(0).gameObject;

        if (notificationBadge != null)
        {
			bool hasTutorial = Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile());
			bool showBadge = !hasTutorial & MonoSingletonAuto<NewsManager>.Instance.NewNewsWaiting();
			notificationBadge.SetActive(showBadge);
        }

		MonoSingletonAuto<NewsManager>.Instance.RegisterButtonController(this);        
    }

    public void SetBadgeState(bool state)
    {
		// This check only blocks turning the badge on, so hiding it still works during the
		// tutorial.
		if(state && Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()))
        {
            // do not enable badge while in tutorial
            return;
        }
		if (notificationBadge != null)
        {
            notificationBadge.SetActive(state);
        }
    }

}
