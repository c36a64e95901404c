/*
 * Counts a delay down each frame and, at zero, destroys its game object, or only deactivates it
 * when destroyOnTimeout is false. The countdown is loaded by Start, by the pool's start callback
 * or by InitialiseDestroyDelayed, and the initialised flag keeps Start from overwriting a delay
 * set earlier.
 */
using UnityEngine;

public sealed class DestroyDelayed : MonoBehaviour, IPoolRecycleable
{
    public float delay          = 0;
    private float delayTimer    = 0;
    private bool initialised    = false;
	public bool  destroyOnTimeout = true;

	public bool  pooledObject=false;

    public void Start()
    {
        if (!initialised)
        {
            delayTimer = delay;
            initialised = true;
        }
    }

    void IPoolRecycleable.PoolObject_Warmup()
    {
    }

    void IPoolRecycleable.PoolObject_Start()
    {
        delayTimer = delay;
        initialised = true;
    }

    public void InitialiseDestroyDelayed( float _delay )
    {
        delayTimer = delay = _delay;
        initialised = true;
    }

    void IPoolRecycleable.PoolObject_OnDestroy()
    {
        // Clearing the flag lets a later Start reload the timer from delay.
        initialised = false;
    }

    private void Update()
    {
        // Clamping at zero lets the exact equality test below reliably catch the end of the
        // countdown.
        delayTimer = Mathf.Max( 0f, delayTimer - Time.deltaTime );
        if ( delayTimer == 0f )
        {
            OnTimeout();
        }
    }

    public void ForceTimeout()
    {
        delayTimer = 0f;
        OnTimeout();
    }

	public void ForceTime(float time)
	{
		// Changes only the remaining time; delay keeps its value for the next pool start.
		delayTimer = time;
	}

    private void OnTimeout()
    {
		if (!destroyOnTimeout) 
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			GameObject.Destroy(this.gameObject);
		}
    }
}
