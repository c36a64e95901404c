/*
 * One card of the arena carousel. Render fills its art, texts and panels from an ArenaDefinition
 * and the rank and chip checks the caller passes in. A caller supplies the screen center through
 * SetCenterPosition, and PositionChanged shows the join button only on a card whose horizontal
 * distance to that center is under minDistance. Join swaps the join button for cancel and raises
 * OnJoinButtonPressed; cancel swaps back and raises OnCancelButtonPressed. While cancel is
 * showing, recentering does not bring the join button back.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ArenaItemController : MonoBehaviour {
	// The distance (world units) from the screen center within which an arena counts as centered
	public static readonly float minDistance = 9f;

	[SerializeField] private GameObject Content;
	[SerializeField] private Image ArenaHeader;
	[SerializeField] private Image ArenaName;
	[SerializeField] private Image ArenaCorner;
	[SerializeField] private Image ArenaChipValue;
	[SerializeField] private TextMeshProUGUI ArenaNumberText;
	[SerializeField] private TextMeshProUGUI ArenaNameText;
	[SerializeField] private TextMeshProUGUI ChipWagerText;
	[SerializeField] private TextMeshProUGUI ChipRewardText;
	[SerializeField] private GameObject LockedPanel;
	[SerializeField] private GameObject ComingSoonPanel;
	[SerializeField] private GameObject NotEnoughChipsPanel;
	[SerializeField] private Button JoinButton;
	[SerializeField] private Button CancelButton;

	public event Action<ArenaDefinition> OnJoinButtonPressed;
	public event Action<ArenaDefinition> OnCancelButtonPressed;

	private ArenaDefinition arena;
	/// <summary>
	/// Set through SetCenterPosition; only its x is used.
	/// </summary>
	private Vector3 centerPosition;

	public int ArenaIndex {
		// -1 until Render has been called.
		get { return arena != null ? arena.index : -1; }
	}

	private void Awake() {
		// Listeners are added once here, so Render can run again without adding duplicate
		// handlers.
		JoinButton.onClick.AddListener(JoinButtonPressed);
		CancelButton.onClick.AddListener(CancelButtonPressed);
	}

	public void Render(ArenaDefinition definition, bool rankOk, bool chipOk, Sprite headerSprite, Sprite nameSprite,
		Sprite cornerSprite, Sprite chipValueSprite, Color headerColor, Color nameColor) {
		arena = definition;

		ArenaHeader.sprite = headerSprite;
		ArenaName.sprite = nameSprite;
		// A null sprite hides the image.
		ArenaCorner.gameObject.SetActive(cornerSprite != null);
		ArenaCorner.sprite = cornerSprite;
		ArenaChipValue.gameObject.SetActive(chipValueSprite != null);
		ArenaChipValue.sprite = chipValueSprite;

		// The asset's name is the localisation key, and the ".long" suffix selects the long name.
		ArenaNumberText.text = LocalisationManager.Instance.LookupString(definition.name);
		ArenaNumberText.color = headerColor;
		ArenaNameText.text = LocalisationManager.Instance.LookupString(definition.name + ".long");
		ArenaNameText.color = nameColor;
		ChipWagerText.text = LocalisationManager.Instance.FormatIntToString(definition.chipWager);
		ChipRewardText.text = LocalisationManager.Instance.FormatIntToString(definition.chipReward);

		// Shown on rank alone, even for an arena that is coming soon.
		LockedPanel.SetActive(!rankOk);
		ComingSoonPanel.SetActive(definition.isComingSoon);
		// Shown only when the rank is high enough and the arena is open, so it never appears
		// alongside the locked or coming-soon panels.
		NotEnoughChipsPanel.SetActive(rankOk && !chipOk && !definition.isComingSoon);
		// All three checks must pass. For example, enough rank and chips on a coming-soon arena
		// still leaves the button disabled.
		JoinButton.interactable = rankOk && chipOk && !definition.isComingSoon;
		// A new render drops any pending join.
		CancelButton.gameObject.SetActive(false);

		// Reapplies centering to the new state.
		PositionChanged();
	}

	public void SetCenterPosition(Vector3 center) {
		centerPosition = center;
		PositionChanged();
	}

	public float DistanceToCenter() {
		// Only the horizontal distance counts: x 105 against a center at 100 gives 5, which is
		// under 9, so the card is centered.
		return Mathf.Abs(transform.position.x - centerPosition.x);
	}

	public bool IsCentered() {
		return DistanceToCenter() < minDistance;
	}

	// Only the centered arena shows its start button
	public void PositionChanged() {
		// This also re-enables content that SetEnabled(false) had hidden.
		SetEnabled(true);
		JoinButton.gameObject.SetActive(IsCentered() && !CancelButton.gameObject.activeSelf);
	}

	public void SetEnabled(bool isEnabled) {
		Content.SetActive(isEnabled);
	}

	private void JoinButtonPressed() {
		// Cancel replaces join until it is pressed or the card is rendered again.
		JoinButton.gameObject.SetActive(false);
		CancelButton.gameObject.SetActive(true);
		if (OnJoinButtonPressed != null) {
			OnJoinButtonPressed(arena);
		}
	}

	private void CancelButtonPressed() {
		CancelButton.gameObject.SetActive(false);
		// Join comes back only if the card is still centered.
		JoinButton.gameObject.SetActive(IsCentered());
		if (OnCancelButtonPressed != null) {
			OnCancelButtonPressed(arena);
		}
	}
}
