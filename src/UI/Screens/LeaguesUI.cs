/*
 * Drives the leagues screen. Init hides the templates and reads the zone sizes, and LoadLeagueData
 * fills the header, perk, timer and reward from LeaguesManager and the profile. LoadLeagueData
 * then builds rows with ToLeagueEntries, parents them in FillLeagueLeaderboard and scrolls to the
 * player's row with SnapTo. ShowPlayers and ShowLeaguesInfo switch between the leaderboard and a
 * per-league info list built from LeagueInfoTemplate. Clear destroys rows and resets playerEntry,
 * Update keeps the countdown current while currentData is set, and OpenProfile opens a context
 * popup for another player's row.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
		public class LeaguesUI : MonoBehaviour
		{
				[SerializeField] private GameObject MainPanel;
								
				[SerializeField] private GameObject ContentLeaguesScroll;
				[SerializeField] private GameObject PlayerList;
				[SerializeField] private GameObject LeaguesList;

				[SerializeField] private ScrollRect ContentLeaguesScrollRect;

				[SerializeField] private LeaguesItem LeaguesItemTemplate;
				[SerializeField] private TextMeshProUGUI LeagueName;
				[SerializeField] private TextMeshProUGUI LeagueTimer;
				[SerializeField] private TextMeshProUGUI PerkTitle;
				[SerializeField] private TextMeshProUGUI PerkDescription;
				[SerializeField] private TextMeshProUGUI PerkPercentage;
				[SerializeField] private Image PerkImage;

				[SerializeField] private GameObject PromotionIndicatorTemplate;
				[SerializeField] private GameObject DemotionIndicatorTemplate;

				[SerializeField] private GameObject LockedImage;
				[SerializeField] private TextMeshProUGUI ReachXToUnlockLabel;

				[Space(10), Header("League Info Panel")]
				[SerializeField] private GameObject LeagueInfoPanel;
				[SerializeField] private GameObject LeagueInfoScroll;
				[SerializeField] private Image LeagueImage;
    		
				[SerializeField] private ScrollRect LeagueInfoScrollRect;
				[SerializeField] private LeagueInfoItem LeagueInfoTemplate;
				[SerializeField] private Sprite[] LeagueIconsSmall;

				[Space(10), Header("Buttons")]
				[SerializeField] private GameObject ShowLeaguesButton;
    		[SerializeField] private GameObject ShowPlayersButton;
    		
    		
    		[Space(10), Header("Awaiting placement Panel")]
    		[SerializeField] private AwaitingLeaguePlacementPnl AwaitingPlacementPanel;

				[SerializeField] private TextMeshProUGUI Position;
				[SerializeField] private ChestAttachPoint ChestReward;

				private static readonly ILog Logger = LogManager.GetLogger(typeof(LeaguesUI));

				
				/// <summary>
				/// Defaults until Init copies the zone sizes from LeaguesManager; they are row
				/// counts, so the promotion indicator goes after row promotionZoneCount and the
				/// demotion indicator after row demotionZoneCount.
				/// </summary>
				int promotionZoneCount = 10;
				int demotionZoneCount = 90;

				private LeaguesManager.LeagueData currentData;

				/// <summary>
				/// Row to scroll to after the leaderboard is built; set by ToLeagueEntries and only
				/// reset to null by Clear.
				/// </summary>
				private GameObject playerEntry;
				/// <summary>
				/// Info-list item for the player's own league, set by GenerateLeaguesInfo.
				/// </summary>
				private GameObject infoEntry;

				private Animator playerListAnimator;

		    private void Awake()
		    {
			    	// PlayAnimation needs this Animator, so PlayerList must carry one.
			    	playerListAnimator = PlayerList.GetComponent<Animator>();
		    }

		    public void Init()
				{
						// Templates stay inactive; clones start inactive too and are switched on
						// when parented.
						LeaguesItemTemplate.gameObject.SetActive(false);
						LeagueInfoTemplate.gameObject.SetActive(false);
						PromotionIndicatorTemplate.SetActive(false);
						DemotionIndicatorTemplate.SetActive(false);
						AwaitingPlacementPanel.gameObject.SetActive(false);
						LockedImage.gameObject.SetActive(false);


						promotionZoneCount = LeaguesManager.Instance.PromotionZone;
						demotionZoneCount = LeaguesManager.Instance.DemotionZone;
				}

		    public void LoadLeagueData(bool lockedState, bool awaitingLeaguePlacement)
		    {
			    	LockedImage.SetActive(lockedState);
			    	// While awaiting placement the content stays visible at full alpha; otherwise
			    	// it starts hidden at 0.
			    	ContentLeaguesScroll.GetComponent<CanvasGroup>().alpha = awaitingLeaguePlacement ? 1f : 0f;
			    	
				    ReachXToUnlockLabel.text = LocalisationManager.Instance.LookupString("league.locked.text", MetaConstsManager.metaConsts.minArenaForLeaderboards);
				    
						AwaitingPlacementPanel.gameObject.SetActive(!lockedState && awaitingLeaguePlacement);
						LeagueTimer.gameObject.SetActive(!awaitingLeaguePlacement);
						
						var activeLeague = LeaguesManager.Instance.ActiveLeague;
		    	// LeagueRank is zero-based: it indexes LeagueIconsSmall, PerkLevels and
		    	// SeasonRewards, while localisation keys use rank + 1, so rank 0 reads
		    	// league.name.1.
		    	var leagueRankIndex = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank;
		    	// Set even when locked or awaiting, so Update refreshes the timer text from here
		    	// on whenever the active league is non-null.
		    	currentData = activeLeague;
		    	var leagueRank = leagueRankIndex + 1;
		    	
		    	LeagueImage.sprite = LeagueIconsSmall[leagueRankIndex];
		    	LeagueName.text = LocalisationManager.Instance.LookupString("league.name." + leagueRank);
		    	PerkPercentage.text = LeaguesManager.Instance.GetFriendlyMultipier(leagueRankIndex);
		    	
		    	// A multiplier above 1 shows the extra-perk text and image; 1 or below shows the
		    	// promotion hint instead.
		    	if (LeaguesManager.Instance.PerkLevels[leagueRankIndex] > 1f)
		    	{
				    	PerkDescription.text = LocalisationManager.Instance.LookupString("league.extra.text");
				    	PerkImage.gameObject.SetActive(true);
		    	}
		    	else
		    	{
				    	PerkDescription.text = LocalisationManager.Instance.LookupString("league.unlocked.promotion.text");
				    	PerkImage.gameObject.SetActive(false);
		    	}
					 
		    	// Always returns to the leaderboard view, whatever was showing before.
		    	ShowPlayers();

		    	// Awaiting placement takes precedence over the leaderboard; a locked screen fills
		    	// neither.
		    	if (awaitingLeaguePlacement)
		    	{
		    		AwaitingPlacementPanel.Init(LocalisationManager.Instance.LookupString("league.name." + (leagueRankIndex+1)));
		    	}
		    	else if (!lockedState)
		    	{
				    	LeagueTimer.text = LocalisationManager.Instance.LookupString("leagues.timer", LocalisationManager.Instance.MakeTime(activeLeague.ExpireTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime(), true));
				    	// PlayerRank is the player's 1-based position, matched against row indices
				    	// in ToLeagueEntries.
				    	FillLeagueLeaderboard(ToLeagueEntries(activeLeague.Rankings, activeLeague.PlayerRank));	
					    Position.text = LocalisationManager.Instance.FormatRelativePosition(LeaguesManager.Instance.ActiveLeague.PlayerRank.ToString());

						    // Empty expected rewards hide the whole reward container; a non-chest
						    // definition only clears it.
						    if (string.IsNullOrEmpty(LeaguesManager.Instance.ActiveLeague.ExpectedRewards))
						    {
								    ChestReward.transform.parent.gameObject.SetActive(false);
						    }
						    else
						    {
								    ChestCardDefinition def = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(LeaguesManager.Instance.ActiveLeague.ExpectedRewards);
								    if (def != null && def.cardType == "chest")
								    {								
										    ChestReward.AttachChest(def, false);
								    }
								    else
								    {
										    ChestReward.Clear();
								    }
						    }		    			
			    			
		    	}
		    }

		    void FillLeagueLeaderboard(List<GameObject> entries)
		    {
						// Alpha stays 0 here; SnapTo ends by setting the list animator's FadeIn
						// flag.
						ContentLeaguesScroll.GetComponent<CanvasGroup>().alpha = 0f;
						
						foreach (var entry in entries)
						{
								entry.gameObject.SetActive(true);
								// Passing false keeps the row's local layout values rather than
								// its world position.
								entry.transform.SetParent(ContentLeaguesScroll.gameObject.transform, false);
						}

						// SnapTo contains no yield return, so it runs to completion inside
						// StartCoroutine, before this method returns.
						if (playerEntry != null)
						{
								StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>()));
						}
		    }

		    void Update()
		    {
			    	if (currentData != null)
			    	{
				    	// Recomputed every frame; once the expiry passes, the timer shows "0"
				    	// instead of a negative time.
				    	var time = currentData.ExpireTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
				    	LeagueTimer.text = LocalisationManager.Instance.LookupString("leagues.timer", time.TotalSeconds > 0 ? LocalisationManager.Instance.MakeTime(time, true) : "0");
			    	}
		    }

		    List<GameObject> ToLeagueEntries(LeaguesManager.Ranking[] data, int leagueRank)
		    {
			    var newObjectList = new List<GameObject>();
			    
					// Rewards for the player's league, keyed by 1-based position; a position
					// without a key gets a null reward, so its row shows no chest.
					var userLeagueData = LeaguesManager.Instance.SeasonRewards[MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank];
					for (int i = 0; i < data.Length; i++)
					{
							var leagues = Instantiate(LeaguesItemTemplate);

							var index = i + 1;
							
							// Row i holds position i + 1, so a PlayerRank of 3 marks the third
							// row.
							var isPlayer = leagueRank == index;

								Debug.Log(data[i].Name);
								Debug.Log(new MetaUTF8String(data[i].Name).text);
						
							leagues.Init(index, data[i].AdminID, data[i].Name, userLeagueData.ContainsKey(index)? userLeagueData[index] : null,
									data[i].AvatarName, data[i].GoldCollected,
									leagueRank == index);								

							newObjectList.Add(leagues.gameObject);
							if (isPlayer)
							{
									playerEntry = leagues.gameObject;
							}
							
							// With promotionZoneCount 10 the indicator follows row 10; with only 6
							// rows it follows row 6 instead. It is skipped when the player's
							// LeagueRank is not below MaxLeague.
							if (i == promotionZoneCount - 1 || (data.Length < promotionZoneCount && i == data.Length-1))
							{
									if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank < LeaguesManager.Instance.MaxLeague)
									{
											newObjectList.Add(Instantiate(PromotionIndicatorTemplate));
									}
							}

							// No demotion indicator appears when there are fewer rows than
							// demotionZoneCount, or when the player is in league 0.
							if (i == (demotionZoneCount-1) && (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank > 0))
							{
									newObjectList.Add(Instantiate(DemotionIndicatorTemplate));
							}
					}

					// If no row matched the player, the first object becomes the scroll target;
					// this happens only when Clear has reset playerEntry, otherwise the earlier
					// value is kept.
					if (playerEntry == null && newObjectList.Count > 0)
					{
							playerEntry = newObjectList[0];
					}

			    return newObjectList;
		    }	    

		    void PlayAnimation()
		    {
				    playerListAnimator.SetBool("FadeIn", true);
		    }

		    public void ShowPlayers()
		    {
				    	PlayerList.gameObject.SetActive(true);
				    	LeaguesList.gameObject.SetActive(false);
				    	ShowLeaguesButton.SetActive(true);
				    	ShowPlayersButton.SetActive(false);
						
				    	ShowPlayersButton.transform.localScale = Vector3.one;
		    }

		    public void ShowLeaguesInfo()
		    {
				    	PlayerList.gameObject.SetActive(false);
				    	LeaguesList.gameObject.SetActive(true);
				    	
				    	// Existing info items are destroyed first so each visit rebuilds the list
				    	// once.
				    	ClearLeagueInfo();

				    	FillLeaguesInfo(GenerateLeaguesInfo());
		    	
				    	ShowLeaguesButton.transform.localScale = Vector3.one;
				    	ShowLeaguesButton.SetActive(false);
				    	ShowPlayersButton.SetActive(true);
		    }

		    List<LeagueInfoItem> GenerateLeaguesInfo()
		    {
					var newObjectList = new List<LeagueInfoItem>();				
					
					// Counts down so the highest league is listed first; MaxLeague + 1 items are
					// built, so LeagueIconsSmall needs at least that many sprites.
					for (int i = LeaguesManager.Instance.MaxLeague; i >= 0; i--)
					{
							var leagues = Instantiate(LeagueInfoTemplate);
							leagues.Init(i, LeaguesManager.Instance.GetFriendlyMultipier(i), LocalisationManager.Instance.LookupString("league.extra.text"), i == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank, LeagueIconsSmall[i]);							
							if (i == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeagueRank)
							{
									infoEntry = leagues.gameObject;
							}
		    				
							newObjectList.Add(leagues);						
					}
					
					return newObjectList;
		    }
		    
		    void FillLeaguesInfo(List<LeagueInfoItem> entries)
		    {						
						foreach (var entry in entries)
						{
								entry.gameObject.SetActive(true);
								entry.transform.SetParent(LeagueInfoScroll.gameObject.transform, false);
						}
		    }


		    IEnumerator SnapToInfo(RectTransform target)
				{
						// Waits so the newly parented items are laid out before positioning; with
						// the target or the content missing, it stops after this wait.
						yield return new WaitForSeconds(0.5f);

						RectTransform contentScrollRectTransform = LeagueInfoScroll.GetComponent<RectTransform>();

						if (target == null || contentScrollRectTransform == null)
						{
								yield break;
						}

						// Elasticity 0 stops the ScrollRect springing back during the jump; the
						// second wait lets it settle before 0.1 is restored.
						LeagueInfoScrollRect.elasticity = 0f;
						
						Canvas.ForceUpdateCanvases();
						contentScrollRectTransform.anchoredPosition =
								(Vector2)LeagueInfoScrollRect.transform.InverseTransformPoint(contentScrollRectTransform.rect.center)
								- (Vector2)LeagueInfoScrollRect.transform.InverseTransformPoint(target.position);
		    		
						yield return new WaitForSeconds(0.5f);
						LeagueInfoScrollRect.elasticity = 0.1f;
				}

		    public void ClearLeagueInfo()
		    {
						var removableItems = new List<GameObject>();
						
						foreach (Transform item in LeagueInfoScroll.gameObject.transform)
						{
								// activeInHierarchy skips inactive children; this runs right after
								// LeaguesList is activated, so the visible items match.
								if (item.gameObject.activeInHierarchy)
								{
										removableItems.Add(item.gameObject);								
								}
						}
						
						foreach (var item in removableItems)
						{
								GameObject.Destroy(item);
						}
		    }

		    public void Clear()
				{
						// Clearing playerEntry lets ToLeagueEntries pick a fresh row and keeps
						// SnapTo from targeting a destroyed one.
						playerEntry = null;
						LockedImage.SetActive(false);
						AwaitingPlacementPanel.gameObject.SetActive(false);

						var removableItems = new List<GameObject>();
						
						foreach (Transform item in ContentLeaguesScroll.gameObject.transform)
						{
								// activeSelf, unlike activeInHierarchy, still matches rows while
								// the player list is hidden, and skips inactive children.
								if (item.gameObject.activeSelf)
								{
										removableItems.Add(item.gameObject);								
								}
						}
						
						foreach (var item in removableItems)
						{
								GameObject.Destroy(item);
						}
				}

				public void OpenProfile(LeaguesItem item)
				{						
						
						// Tapping the player's own row does nothing.
						if (MonoSingletonAuto<ProfileManager>.Instance.GetAnalID() != item.AdminID)
						{
								// Uses touch 0 as the popup anchor, converted to world space
								// through the main camera.
								Vector3 desiredPosition = Camera.main.ScreenToWorldPoint(MonoSingletonAuto<ZALVATIA.InputManager>.Instance.TouchPosition(0));
								// The button stays disabled while the popup is up; the close
								// callback re-enables it, and if DisplayPopup returns false it is
								// re-enabled at once.
								item.getButton().interactable = false;

								ContextVisibleOptions options = ContextVisibleOptions.Default;
								
								
								DefaultContextDesc desc = new DefaultContextDesc()
								{
										container = ContentLeaguesScrollRect.transform as RectTransform,
										parent = this.transform as RectTransform,
										desiredPosition = desiredPosition,
										visibleOptions = options,
										targetMember = new MetaID(item.AdminID),
										targetName = item.getName()
								};
    		
								if (!ContextMenuPopup.DisplayPopup(desc,
										() =>
										{
												item.getButton().interactable = true;
										}))
								{
										item.getButton().interactable = true;
								}
						}		
				}
		    
		    
		    IEnumerator SnapTo(RectTransform target)
		    {				
					RectTransform contentScrollRectTransform = ContentLeaguesScroll.GetComponent<RectTransform>();

					if (target == null || contentScrollRectTransform == null)
					{
							yield break;
					}

					ContentLeaguesScrollRect.elasticity = 0f;
					
					// Forces layout so the freshly parented rows have their final positions before
					// they are measured.
					Canvas.ForceUpdateCanvases();

					// convert world space positions to local space positions
					Vector3 ls1 = contentScrollRectTransform.anchoredPosition;
					// axis is half the viewport height, for example 400 for a viewport 800 tall,
					// and is subtracted from the content-to-target offset; only y changes, and x
					// keeps the current anchoredPosition.
					Vector2 axis = new Vector2(0, ContentLeaguesScrollRect.GetComponent<RectTransform>().rect.height/2);
					
					ls1.y  = ((Vector2)ContentLeaguesScrollRect.transform.InverseTransformPoint(contentScrollRectTransform.position) - axis - (Vector2)ContentLeaguesScrollRect.transform.InverseTransformPoint(target.position)   ).y;					
					
					contentScrollRectTransform.anchoredPosition = ls1;

					// Elasticity is restored straight away, since the coroutine never pauses.
					ContentLeaguesScrollRect.elasticity = 0.1f;
					PlayAnimation();		    	
		    }
		}
}
