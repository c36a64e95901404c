/*
 * Treats an Image's fillAmount as a progress bar, with an optional text label showing an integer.
 * SetFill and getFillAmount write and read the fill, logging a warning when no fill Image is
 * assigned, and SetValue writes the label only if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProgressBar : MonoBehaviour
{
    [Header("ProgressBar()")]
    public Image fillingPart;
    public TextMeshProUGUI valueText;
    public float followFactor = 10;
    
    public virtual void SetFill(float fillAmount)
    {
        if (fillingPart)
            fillingPart.fillAmount = fillAmount;
        else
            Debug.LogWarning("The progress bar " + name + " is being modified but there is no filling part assigned.");
    }
    
    public float getFillAmount()
    {
        if (fillingPart)
            return fillingPart.fillAmount;
        else
            Debug.LogWarning("The progress bar " + name + " is being modified but there is no filling part assigned.");
        // Without a fill Image, the warning is logged and 0 is returned.
        return 0;
    }
    
    public void SetValue(int value)
    {
        if (valueText)
        {
            valueText.text = value.ToString();
        }
    }

    void FixedUpdate()
    {
      
    }
}
