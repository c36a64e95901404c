/*
 * Runs in edit and play mode, scaling AdaptedPosition by the canvas pixel size over the scaler's
 * reference resolution and writing it to localPosition. For example, a pixel width of 2160 against
 * a reference of 1080 doubles x, while z is copied unscaled.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TransformAdapter : MonoBehaviour
{
	public Vector3 AdaptedPosition;
	private CanvasScaler scaler;

	private bool write;

	public void Update()
	{
		if (scaler == null)
		{
			// The first CanvasScaler found is cached and reused on later frames.
			scaler = FindObjectOfType<CanvasScaler>();
		}

		float scaleFactorWidth = this.scaler.GetComponent<Canvas>().pixelRect.width / this.scaler.referenceResolution.x;
		float scaleFactorHeight = this.scaler.GetComponent<Canvas>().pixelRect.height / this.scaler.referenceResolution.y;
		Vector3 actualPosition = new Vector3(AdaptedPosition.x * scaleFactorWidth, AdaptedPosition.y * scaleFactorHeight, AdaptedPosition.z);
		this.transform.localPosition = actualPosition;
	}	
}
