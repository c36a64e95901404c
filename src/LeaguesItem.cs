/*
 * Populates one leaderboard row from the values passed to Init: reward chest, formatted position,
 * name, trophy count, avatar and a medal frame. It also keeps the row's admin ID and button for
 * the screen that opens profiles.
 */
using ZALVATIA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaguesItem : MonoBehaviour
{		
		[SerializeField] private Text NameLabel;
		[SerializeField] private TextMeshProUGUI PositionLabel;
		[SerializeField] private TextMeshProUGUI TrophiesCountLabel;

		[SerializeField] private Image BackgroundImg;
		[SerializeField] private Image PlayerIcon;
		[SerializeField] private Image FrameImg;

		[SerializeField] private ChestAttachPoint RewardViewAttachPoint;
		[Space(10), Header("Sprites")]
		[SerializeField] private Sprite FrameGold;
		[SerializeField] private Sprite FrameSilver;
		[SerializeField] private Sprite FrameBronze;
		[SerializeField] private Sprite PlayerEntryBackground;

		[SerializeField] private Button button;		

		private string adminID;
		
		public string AdminID { get { return adminID; } }
		
		public Button getButton()
		{
				return button;
		}

		public string getName()
		{
				return NameLabel.text;
		}
    
		public void Init(int position, string adminID, string playerName, string reward, string playerIcon, long trophiesCount, bool currentPlayer)
		{
				this.adminID = adminID;
				// A reward is attached only when the ID resolves to a chest definition whose
				// cardType is "chest"; an empty ID or any other definition clears the attach
				// point.
				if (!string.IsNullOrEmpty(reward))
				{
						ChestCardDefinition def = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(reward);
						if (def != null && def.cardType == "chest")
						{								
								RewardViewAttachPoint.AttachChest(def, false);
						}
						else
						{
								RewardViewAttachPoint.Clear();
						}							
				}
				else 
				{
						RewardViewAttachPoint.Clear();
				}				
				
				PositionLabel.text = LocalisationManager.Instance.FormatRelativePosition(LocalisationManager.Instance.FormatIntToString(position, false));
				NameLabel.text = playerName;
				if (TrophiesCountLabel != null)
				{
						TrophiesCountLabel.text = LocalisationManager.Instance.FormatIntToString (trophiesCount, false);
				}				
				// A null icon path keeps whatever sprite the prefab already has.
				if (playerIcon != null)
				{
						PlayerIcon.sprite = Resources.Load<Sprite>(playerIcon);	
				}				
				// Other rows keep the template's background and name colour.
				if (currentPlayer)
				{
						BackgroundImg.sprite = PlayerEntryBackground;
						NameLabel.color = Color.white;
				}
				
				FrameImg.gameObject.SetActive(true);
				
				// Positions 1, 2 and 3 get gold, silver and bronze frames; any other position,
				// including 0 or negatives, hides the frame enabled just above.
				switch (position)
				{
						case 1:								
								FrameImg.sprite = FrameGold;
								break;
						case 2:							
								FrameImg.sprite = FrameSilver;
								break;
						case 3:								
								FrameImg.sprite = FrameBronze;
								break;
						default:
								FrameImg.gameObject.SetActive(false);
								break;
								
				}
		}
}
