/*
 * Flies a card from a launch point to a destination along a quadratic curve that bows out to z =
 * -5, turning and scaling it on the way, then fades both faces out and destroys the card. Launch
 * stores the path and rotation state and sets the ready flag, and Update does nothing until then.
 * Each frame moves the card along the eased curve. Once elapsed flight time reaches
 * dissolveStartNormalized, the fade runs alongside the flight, so the two can overlap. A flip
 * sound event is posted on launch and a stack sound event when the card is removed.
 */
using Fabric;
using log4net;
using UnityEngine;

public class AnimatedCard : MonoBehaviour
{
    [SerializeField] private MeshRenderer CardFrontRenderer;
    [SerializeField] private MeshRenderer CardBackRenderer;

    [SerializeField] private float flightTimeSec;
    [SerializeField] private float dissolveTimeSec;
    [SerializeField] private float dissolveStartNormalized;
    [SerializeField] private Vector3 TargetScale;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(AnimatedCard));
    private Vector3 origin;
    private Vector3 destination;

    private Quaternion fromRotation;
    private Quaternion toRotation;

    private bool ready;

    private float animationLerpTime;
    private float dissolveLerpTime;

    private Vector3 midPoint;

    [SerializeField] private string CardFlipSFX = "BM_card_Flip";
    [SerializeField] private string CardStackSFX = "BM_card_Stack";

    public float GetFlightTimeSec()
    {
        return flightTimeSec;
    }

    void Update()
    {
        if (!ready)
        {
            return;
        }

        AnimateCard();   

        // animationLerpTime counts seconds, not a 0..1 fraction, so this threshold is compared in
        // seconds.
        if (animationLerpTime >= dissolveStartNormalized){
            MakeTransparent();
        }
    }

    private void AnimateCard()
    {
        // Once elapsed time passes flightTimeSec, Smooth returns more than 1, but the Clamp01
        // below, Slerp and Lerp all clamp, so the card holds its end pose.
        float t = Smooth(animationLerpTime / flightTimeSec);

        // de casteljau
        transform.position = Bezier(origin, midPoint, destination, Mathf.Clamp01(t));
        transform.rotation = Quaternion.Slerp(fromRotation, toRotation, t);
        transform.localScale = Vector3.Lerp(Vector3.one, TargetScale, t);

        animationLerpTime += Time.deltaTime;
    }

    private void MakeTransparent(){
        // Color.black and Color.clear differ only in alpha, so only opacity falls. For example,
        // with dissolveTimeSec 0.5, at 0.25 s t is 0.5 and alpha is 0.5. The check below uses t
        // read before this frame's increment.
        float t = dissolveLerpTime / dissolveTimeSec;

        var material = CardFrontRenderer.material;
        var backMaterial = CardBackRenderer.material;

        var color = Color.Lerp(Color.black, Color.clear, t);
        backMaterial.color = color;
        material.color = color;

        dissolveLerpTime += Time.deltaTime;

        if (t >= 1f)
        {
            EventManager.Instance.PostEvent(CardStackSFX);
            Destroy(gameObject);
        }
    }

    Vector3 Bezier(Vector3 P0, Vector3 P1, Vector3 P2, float t)
    {
        // Quadratic Bezier built from two nested linear interpolations. At t = 0.5 it gives 0.25
        // P0 + 0.5 P1 + 0.25 P2.
        return (1 - t) * ((1 - t) * P0 + t * P1) + t * ((1 - t) * P1 + t * P2);
    }

    float Smooth(float t)
    {
        // Quintic smoothstep 6t^5 - 15t^4 + 10t^3: it maps 0 to 0, 0.5 to 0.5 and 1 to 1, with
        // zero slope at both ends.
        return t * t * t * (t * (6f * t - 15f) + 10f);
    }

    public void Launch(Texture cardFrontTexture, Vector3 origin, Vector3 destination)
    {
        this.origin = origin;
        this.destination = destination;

        // Reading .material gives this renderer its own material instance, so the texture does not
        // change other cards sharing the asset.
        CardFrontRenderer.material.SetTexture("_EmissionMap", cardFrontTexture);
        
        midPoint = (destination + origin) * 0.5f;
        // Only depth is overridden, which pulls the curve's control point to z = -5 between the
        // two ends.
        midPoint = new Vector3(midPoint.x, midPoint.y, -5f);

        fromRotation = transform.rotation;
        toRotation = Quaternion.Euler(0, 180f, 30);

        ready = true;

        EventManager.Instance.PostEvent(CardFlipSFX);
    }
}
