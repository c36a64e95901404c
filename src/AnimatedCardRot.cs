using UnityEngine;

/// <summary>
/// Turns its object from one rotation to another over rotationTimeSec once Launch is called, then
/// destroys only this component and leaves the GameObject in place.
/// </summary>
public class AnimatedCardRot : MonoBehaviour
{
    [SerializeField] private float rotationTimeSec;
    private bool ready;

    private Quaternion fromRot;
    private Quaternion toRot;

    private float animationLerpTime;
    void Update()
    {
        if (!ready){
            return;
        }

        RotateCard();

        if(animationLerpTime >= rotationTimeSec){
            Destroy(this);
        }
    }

    private void RotateCard()
    {
        float t = animationLerpTime / rotationTimeSec;
        transform.rotation = Quaternion.Slerp(fromRot, toRot, t);

        animationLerpTime += Time.deltaTime;
    }

    /// <summary>
    /// Both rotations come from the caller, so on the next Update the object snaps to fromRot even
    /// if it was rotated differently.
    /// </summary>
    public void Launch(Quaternion fromRot, Quaternion toRot)
    {
        this.fromRot = fromRot;
        this.toRot = toRot;
        ready = true;
    }
}
