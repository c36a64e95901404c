/*
 * Each frame turns the object so its forward axis points along world +X; the up hint is Unity's
 * default for None, the object's own current up for Local, or world up for World.
 */
using UnityEngine;

public class KeepFacingRight: MonoBehaviour {
	[SerializeField] private Up upType;

	public enum Up {
		None,
		Local,
		World
	}

	void Update () {
		switch (upType) {
			case Up.None:
				transform.LookAt (transform.position + Vector3.right);
				break;
			case Up.Local:
				transform.LookAt (transform.position + Vector3.right, transform.up);
				break;
			case Up.World:
				transform.LookAt (transform.position + Vector3.right, Vector3.up);
				break;
		}
	}
}
