using UnityEngine;

/// <summary>
/// Pulls a beam's particles along the line from origin to target each frame (drain and heal beams).
/// RootGameObject is the beam's whole object, destroyed with the beam.
/// </summary>
public class ParticleAttractorLinear : MonoBehaviour
{
    public Transform origin;
    public Transform target;

    [SerializeField]
    private float speed = 5f;

    private ParticleSystem system;
    private float travelled;

    public GameObject RootGameObject { get; set; }

    private void Awake()
    {
        system = GetComponent<ParticleSystem>();
    }

    private void LateUpdate()
    {
        if (origin == null || target == null)
        {
            return;
        }

        // the emitter runs along the line and starts again from the origin, so the particles stream to the target
        Vector3 from = origin.position;
        Vector3 to = target.position;
        float length = (to - from).magnitude;
        if (length <= Mathf.Epsilon)
        {
            transform.position = to;
            return;
        }

        travelled += speed * Time.deltaTime;
        if (travelled > length)
        {
            travelled = 0f;
        }
        transform.position = Vector3.Lerp(from, to, travelled / length);
    }
}
