/*
 * Shows one league in a league list: its localised name, its icon, and a perks value and
 * description, with a different background for the player's own league. An Animator, fetched in
 * Awake, plays the start and icon-rotation animations when those methods set its bools.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeagueInfoItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI LeagueNameLabel;

	[SerializeField]
	private TextMeshProUGUI PerksValue;

	[SerializeField]
	private TextMeshProUGUI PerksDescription;

	[SerializeField]
	private Image Background;

	[SerializeField]
	private Image LeagueIcon;

	[SerializeField]
	private GameObject PerksInfo;

	[SerializeField]
	private Sprite PlayerBackground;

	private Animator animator;

	private void Awake()
	{
		animator = base.gameObject.GetComponent<Animator>();
	}

	public void Init(int leagueIx, string perksValue, string perksDescription, bool playerEntry, Sprite leagueIcon)
	{
		// leagueIx is zero-based but the lookup keys start at one, so leagueIx 0 looks up
		// "league.name.1".
		int ix = leagueIx + 1;
		LeagueNameLabel.text = LocalisationManager.Instance.LookupString($"league.name.{ix}");
		LeagueIcon.sprite = leagueIcon;
		PerksValue.text = perksValue;
		// The perks block is hidden only when the value is exactly "+0%". Any other text,
		// including "0%", shows it.
		if (perksValue == "+0%")
		{
			PerksInfo.SetActive(false);
		}
		else
		{
			PerksInfo.SetActive(true);
		}
		PerksDescription.text = perksDescription;
		if (playerEntry)
		{
			Background.sprite = PlayerBackground;
		}
	}

	public void StartAnimation()
	{
		animator.SetBool("StartAnimation", value: true);
	}

	public void RotateIcon()
	{
		animator.SetBool("RotateIcon", value: true);
	}
}
