/*
 * Fades every Image under this object along an alpha curve. OnEnable caches the images once and
 * sets them to the curve's starting alpha, and Play starts the clock. Update then rewrites only
 * each image's alpha until the curve's last key time passes, and at that point deactivates the
 * object.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class FadingImageOnCurve : MonoBehaviour {

    [SerializeField]
    private AnimationCurve alphaOverTime;

    float duration;
    Image[] images;
    Color intendedColour;

    float timer = 0f;
    bool animating = false;

    private void OnEnable()
    {
        if (images == null)
        {
            images = GetComponentsInChildren<Image>();
        }
        
        timer = 0f;
        // The fade lasts until the last key's time, so the curve needs at least one key.
        duration = alphaOverTime.keys[alphaOverTime.keys.Length - 1].time;
        foreach (var img in images)
        {
            intendedColour = img.color;

            Color newCol = intendedColour;
            newCol.a = alphaOverTime.Evaluate(0f);
            img.color = newCol;
        }
    }

    public void Play()
    {
        animating = true;
        timer = 0f;
        foreach (var img in images)
        {
            intendedColour = img.color;

            Color newCol = intendedColour;
            newCol.a = alphaOverTime.Evaluate(0f);
            img.color = newCol;
        }
    }

    private void Update()
    {
        if (animating)
        {
            timer += Time.deltaTime;
            // animating stays true after deactivation, so re-enabling the object restarts the fade
            // from zero without another Play.
            if (timer > duration)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Color newColour = intendedColour;
                newColour.a = Mathf.Clamp01(alphaOverTime.Evaluate(timer));
                foreach (var img in images)
                    img.color = new Color(img.color.r, img.color.g, img.color.b, newColour.a);
            }
        }
    }
}
