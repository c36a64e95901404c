using UnityEngine;

/// <summary>
/// Marks the scene whose baked light probes a scene group uses: SceneGroup assigns the first one it finds.
/// </summary>
public sealed class LightProbeHelper : MonoBehaviour
{
	private static LightProbeHelper assigned;

	public void Assign()
	{
		assigned = this;
	}

	private void OnDestroy()
	{
		if (assigned == this)
		{
			assigned = null;
		}
	}

	public override string ToString()
	{
		return "LightProbeHelper(" + name + ")";
	}
}
