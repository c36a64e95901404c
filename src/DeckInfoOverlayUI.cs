/*
 * Fills an overlay with a card's name and a sprite loaded from Resources under Cards/, with spaces
 * replaced by underscores, then shows it; CloseOverlay hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;
using Zeus.UI;

public class DeckInfoOverlayUI : MonoBehaviour
{
    public GameObject overlayRoot;
    public Text titleText;
    public Image cardImage;
    public void Setup(Zeus.Simulation.CardData card)
    {
        titleText.text = card.Name;
        cardImage.sprite = Resources.Load<Sprite>("Cards/" + card.Name.Replace(' ', '_'));

        overlayRoot.SetActive(true);
    }

    public void CloseOverlay()
    {
        overlayRoot.SetActive(false);
    }
}
