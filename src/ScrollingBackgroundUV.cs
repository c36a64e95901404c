/*
 * Scrolls a renderer's main texture once per frame, after Update, by a per-second UV rate.
 */
using UnityEngine;

public class ScrollingBackgroundUV : MonoBehaviour
{
	[SerializeField]
	private Renderer renderer;
	[SerializeField]
	private Vector2 uvAnimationRate = new Vector2(0f, 0f);

	private Vector2 uvOffset = Vector2.zero;

	private void LateUpdate()
	{
		this.uvOffset += this.uvAnimationRate * Time.deltaTime;
		// Wraps each axis: 1.2 becomes 0.2, while a negative offset stays negative.
		this.uvOffset = new Vector2(this.uvOffset.x % 1f, this.uvOffset.y % 1f);
		this.renderer.material.SetTextureOffset("_MainTex", this.uvOffset);
	}
}
