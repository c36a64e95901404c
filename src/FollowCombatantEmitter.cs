/*
 * Keeps this object on a troop view's position each frame, and destroys the object once the
 * playtime countdown drops below zero or the view is null or destroyed.
 */
using UnityEngine;
using Zeus;

public class FollowCombatantEmitter : MonoBehaviour {

	private SimTroopView view;

	private float playtimeSeconds;

	public void Init(SimTroopView view, float playtimeSeconds)
    {
		this.view = view;
		this.playtimeSeconds = playtimeSeconds;
	}

	void Start () {
	}

	void Update ()
    {
		playtimeSeconds -= Time.deltaTime;

		if(playtimeSeconds < 0 || view == null)
        {
			Destroy(this.gameObject);
		}
        else
        {
			this.transform.position = view.gameObject.transform.position;
		}
	}
}
