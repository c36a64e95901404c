/*
 * Fills the quest info popup's body with the total number of quests through Init. The Setup
 * coroutine gives every bullet point the same font size.
 */
using TMPro;
using System.Collections;
using UnityEngine;

public class QuestInfoPopup: MonoBehaviour
{
    [SerializeField]
    string infoBody1Key = string.Empty;
    [SerializeField]
    TextMeshProUGUI infoBody1Text;

    [SerializeField]
    TextMeshProUGUI[] bulletPoints;

    private const string prefabPath = "UIScreensTemp/Popup/QuestInfoPopup";

    public void Init()
    {
        int numOfQuests = MonoSingletonAuto<QuestManager>.Instance.getTotalNumOfQuests();
        infoBody1Text.text = LocalisationManager.Instance.LookupString(infoBody1Key, numOfQuests);
    }

    public IEnumerator Setup()
    {
        // Waits for the end of the frame so TextMeshPro auto-sizing has already produced each
        // bullet's fontSize for the current layout.
        yield return new WaitForEndOfFrame();

        float minFontSize = float.MaxValue;

        for (int i = 0; i < bulletPoints.Length; ++i)
        {
            // Auto-sizing is switched off first so the shared size set below is not recalculated.
            // The smallest size found is applied to all bullets, so sizes 24, 20 and 22 all become
            // 20. An empty array leaves nothing changed.
            bulletPoints[i].enableAutoSizing = false;
            minFontSize = Mathf.Min(bulletPoints[i].fontSize, minFontSize);
        }

        for (int i = 0; i < bulletPoints.Length; ++i)
        {
            bulletPoints[i].fontSize = minFontSize;
        }
    }
}
