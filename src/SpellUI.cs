/*
 * Init places and scales the reticule at the cast point. The GoTo methods recolour it, and the
 * Duration variants also start the animator's duration trigger. FlashRed and CleanUp set the
 * fading-out flag that IsFadingOut reports. FadeOutText runs a coroutine that CleanUp stops.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The marker a spell shows on the battlefield while it is cast: its reticule (scaled to the spell's radius), a
/// cost text that fades out, and a duration ring coloured for the friendly or the enemy side.
/// </summary>
public class SpellUI : MonoBehaviour
{
	public SpriteRenderer ReticuleSpriteRenderer;
	[SerializeField] private GameObject groundEffect;
	[SerializeField] private TextMeshProUGUI costText;
	[SerializeField] private Animator animator;
	[SerializeField] private Color friendlyColour = new Color(0.2f, 0.6f, 1f, 1f);
	[SerializeField] private Color enemyColour = new Color(1f, 0.25f, 0.2f, 1f);
	[SerializeField] private Color flashColour = Color.red;
	[SerializeField] private float textFadeSeconds = 1f;

	private Vector3 worldPosition;
	private bool fadingOut;

	/// <summary>
	/// The radius vector becomes the reticule's local scale as given, so the caller sets all three
	/// axes.
	/// </summary>
	public void Init(Vector3 radius, Vector3 worldPosition, bool showGroundEffect)
	{
		this.worldPosition = worldPosition;
		if (ReticuleSpriteRenderer != null)
		{
			ReticuleSpriteRenderer.transform.position = worldPosition;
			ReticuleSpriteRenderer.transform.localScale = radius;
		}
		if (groundEffect != null)
		{
			groundEffect.SetActive(showGroundEffect);
		}
	}

	public void FadeOutText()
	{
		// Unity will not start a coroutine on an inactive object, so the fade is skipped then and
		// the text keeps its alpha.
		if (costText != null && gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeText());
		}
	}

	private IEnumerator FadeText()
	{
		float t = 0f;
		Color start = costText.color;
		while (t < textFadeSeconds)
		{
			t += Time.deltaTime;
			Color c = start;
			// Lerp clamps its factor at 1, so a last frame that overshoots still leaves alpha at
			// 0. With textFadeSeconds 1 and 0.25 s frames, alpha goes to 75%, 50%, 25%, then 0 of
			// the start. A textFadeSeconds of 0 skips the loop.
			c.a = Mathf.Lerp(start.a, 0f, t / textFadeSeconds);
			costText.color = c;
			yield return null;
		}
	}

	public bool IsFadingOut()
	{
		return fadingOut;
	}

	public void FlashRed()
	{
		SetColour(flashColour);
		fadingOut = true;
	}

	public void GoToFriendly()
	{
		SetColour(friendlyColour);
	}

	public void GoToEnemy()
	{
		SetColour(enemyColour);
	}

	public void GoToFriendlyDuration(float duration)
	{
		GoToFriendly();
		PlayDuration(duration);
	}

	public void GoToEnemyDuration(float duration)
	{
		GoToEnemy();
		PlayDuration(duration);
	}

	public void CleanUp()
	{
		// This stops a running text fade part-way, leaving the text at whatever alpha it had
		// reached.
		StopAllCoroutines();
		fadingOut = true;
	}

	private void PlayDuration(float duration)
	{
		// A non-positive duration is skipped, which also avoids dividing by zero. With duration 4
		// the speed is 0.25, so a clip one second long plays over four seconds.
		if (animator != null && duration > 0f)
		{
			animator.speed = 1f / duration;
			animator.SetTrigger("Duration");
		}
	}

	private void SetColour(Color colour)
	{
		if (ReticuleSpriteRenderer != null)
		{
			ReticuleSpriteRenderer.color = colour;
		}
	}
}
