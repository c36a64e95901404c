using UnityEngine;

/// <summary>
/// The taunt menu's buttons: one set per hero; InitWithHeroID shows the set of the player's hero.
/// </summary>
public class TauntButtonContainer : MonoBehaviour
{
	[Tooltip("The taunt buttons of each hero, in hero id order.")]
	[SerializeField] private GameObject[] heroTauntButtons = new GameObject[0];

	public int HeroId { get; private set; }

	public void InitWithHeroID(int heroId)
	{
		HeroId = heroId;
		for (int i = 0; i < heroTauntButtons.Length; i++)
		{
			if (heroTauntButtons[i] != null)
			{
				heroTauntButtons[i].SetActive(i == heroId);
			}
		}
	}
}
