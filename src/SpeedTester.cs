/*
 * Moves this object along grid x at dataSpeed and wraps it back to a fixed start. It converts a
 * per-simulation-tick grid step into world units per second and exposes the result as
 * speedInWorld.
 */
using UnityEngine;

public class SpeedTester : MonoBehaviour
{
	public float dataSpeed;
	public float speedInWorld;

	private Zeus.Simulation.GridVector startPosition;

	private void Start()
	{
		startPosition = new Zeus.Simulation.GridVector(113, 100);
		transform.position = Zeus.Gameplay.MapHelper.GridToWorldPosition(startPosition);
	}

	private void Update()
	{
		int millis = Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis;
		var gridStep = new Zeus.Simulation.GridVector(dataSpeed, 0);
		var deltaStep = Zeus.Gameplay.MapHelper.GridToWorld(gridStep);
		// Dividing by the tick length and multiplying by 1000 gives a per-second value. With 100
		// ms ticks, one step becomes 10 steps per second.
		var deltaStepMillis = deltaStep / millis;
		var deltaPosition = deltaStepMillis * 1000;
		speedInWorld = deltaPosition.x;
		transform.position = transform.position + deltaPosition * Time.deltaTime;

		// With the start at x 113, the object wraps once its grid x passes 887.
		if (Zeus.Gameplay.MapHelper.WorldToGridPosition(this.transform.position).x > 1000 - startPosition.x)
		{
			transform.position = Zeus.Gameplay.MapHelper.GridToWorldPosition(startPosition);
		}
	}
}
