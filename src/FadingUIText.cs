/*
 * Fades a TextMeshPro text along one alpha curve and, depending on three flags, also fades its
 * child images, the nearest parent image and child texts. OnEnable caches the targets and applies
 * the curve's value at zero. Update then advances a timer and writes the curve's clamped alpha to
 * each cached target. Each target keeps its own RGB, except the main text, which uses the colour
 * it had on enable. Once the timer passes the last key's time, OnFadeEnded is raised.
 */
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(TextMeshProUGUI))]
public class FadingUIText : MonoBehaviour {

    [SerializeField]
    private AnimationCurve alphaOverTime;
    [SerializeField]
    private bool applyToChildImages = true;
    [SerializeField]
    private bool applyToParentImage = true;
    [SerializeField]
    private bool applyToChildText = true;

    float duration;
    TextMeshProUGUI text;
    Color intendedColour;

    float timer;

    Image[] childImages;
    Image parentImage;

    TextMeshProUGUI[] childText;

    public event Action OnFadeEnded;

    private void OnEnable()
    {
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        timer = 0f;
        duration = alphaOverTime.keys[alphaOverTime.keys.Length-1].time;
        // Captured on every enable, so the text's RGB comes from whatever colour it held then,
        // with only alpha taken from the curve.
        intendedColour = text.color;

        Color newCol = intendedColour;
        newCol.a = alphaOverTime.Evaluate(0f);
        text.color = newCol;

        if (applyToChildImages)
        {
            childImages = GetComponentsInChildren<Image>();
            if (childImages != null)
            {
                foreach (var item in childImages)
                {
                    var col = item.color;
                    col.a = newCol.a;
                    item.color = col;
                }
            }
        }
        if (applyToParentImage)
        {
            // GetComponentInParent also checks this object itself. GetComponentsInChildren below
            // includes this object's own components, so the main text is also in childText.
            parentImage = GetComponentInParent<UnityEngine.UI.Image>();
            if(parentImage != null)
            {
                var col = parentImage.color;
                col.a = newCol.a;
                parentImage.color = col;
            }
        }

        if (applyToChildText)
        {
            childText = GetComponentsInChildren<TextMeshProUGUI>();
            if(childText != null)
            {
                foreach (var item in childText)
                {
                    var col = item.color;
                    col.a = newCol.a;
                    item.color = col;
                }
            }
        }
    }

    private void Update()
    {
        timer += Time.deltaTime;
        // Nothing here stops the component, so OnFadeEnded fires on every frame after the duration
        // until a subscriber disables or destroys it.
        if(timer > duration)
        {
            if(OnFadeEnded != null)
            {
                OnFadeEnded.Invoke();
            }
        }
        else
        {
            Color newCol = intendedColour;
            newCol.a = Mathf.Clamp01(alphaOverTime.Evaluate(timer));
            text.color = newCol;

            if(childImages != null)
            {
                foreach (var item in childImages)
                {
                    var col = item.color;
                    col.a = newCol.a;
                    item.color = col;
                }
            }

            if(parentImage != null)
            {
                var col = parentImage.color;
                col.a = newCol.a;
                parentImage.color = col;
            }

            if(childText != null)
            {
                foreach (var item in childText)
                {
                    var col = item.color;
                    col.a = newCol.a;
                    item.color = col;
                }
            }
        }
    }
}
