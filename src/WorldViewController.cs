using UnityEngine;

/// <summary>
/// The frontend's world view behind the menus: the hero on its pad, which the chest opening (gacha)
/// hides while it shows its own podium, with the gacha base sprite of the current environment.
/// </summary>
public class WorldViewController : MonoBehaviour
{
	[SerializeField] private WorldEnvironment environment;
	[SerializeField] private GameObject gachaRoot;	// what the world shows while a chest opens

	private bool gacha;

	private WorldEnvironment Environment
	{
		get
		{
			if (environment == null)
				environment = GetComponentInChildren<WorldEnvironment>();
			return environment;
		}
	}

	public void SetHeroVisibility(bool visible)
	{
		var env = Environment;
		if (env != null && env.heroAnimator != null)
			env.heroAnimator.gameObject.SetActive(visible);
	}

	public void SetGacha(bool value)
	{
		gacha = value;
		if (gachaRoot != null)
			gachaRoot.SetActive(value);
	}

	public Sprite GachaBaseSprite()
	{
		var env = Environment;
		return env != null ? env.gachaBase : null;
	}
}
