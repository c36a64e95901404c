using TMPro;
using UnityEngine;

/// <summary>
/// The tutorial's lasting hint line of the frontend unlock tutorials (EventsUnlockTutorialUI): shows a text already
/// looked up until it is hidden, sliding in and out as GameplayTutorialUI's persistent text does.
/// </summary>
public class PersistantTutorialText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private Animator animator;

    public bool IsShowing { get; private set; }

    public void ShowPersistentText(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }
        var firstTime = text == null || text.text != message;
        if (text != null)
        {
            text.text = message;
        }
        gameObject.SetActive(true);
        if (!IsShowing)
        {
            IsShowing = true;
            if (animator != null)
            {
                animator.SetTrigger("Show");
                animator.SetBool("IsShowing", true);
            }
        }
        else if (firstTime && animator != null)
        {
            animator.SetTrigger("NewText");
        }
    }

    public void HidePersistentText()
    {
        if (!IsShowing)
        {
            return;
        }
        IsShowing = false;
        if (animator != null)
        {
            animator.SetTrigger("Hide");
            animator.SetBool("IsShowing", false);
        }
    }
}
