/*
 * Runs the global leaderboard screen. LoadGlobalLeaderboard respects a locked state, caches
 * results for minRefreshDelay seconds and otherwise asks ProfileManager for fresh data.
 * OnLeaderboardDataReceived turns the top-N and around-us entries into cloned rows, with a blank
 * row standing for skipped ranks, and then snaps the scroll view to the player. playerEntry links
 * the row-building and snapping steps. OpenProfile opens a context menu for a tapped row, and
 * Clear destroys the active rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;
using UnityEngine;
using UnityEngine.UI;
using log4net;
using TMPro;

namespace UI.Screens
{
	[RequireComponent(typeof(Animator))]
	public class LeaderboardsUI : MonoBehaviour
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LeaderboardsUI));

		[Space(19f)]
		[Header("Settings")]
		[SerializeField]
		private float minRefreshDelay = 30f;

		[SerializeField]
		private GameObject ContentScroll;

		[SerializeField]
		private ScrollRect ContentScrollRect;

		[SerializeField]
		private GlobalLeaderboardItem GlobalLeaderBoardItemTemplate;

		[SerializeField]
		private BlankLeaderboardItem BlankLeaderBoardItemTemplate;

		[SerializeField]
		private GameObject Spinner;

		[SerializeField]
		private GameObject LockedImage;

		[SerializeField]
		private TextMeshProUGUI ReachXToUnlockLabel;

		/// <summary>
		/// Shared by all instances. With the default 30-second delay, the starting value makes t at
		/// least 42 on the first call, so the first open always fetches.
		/// </summary>
		private static float lastUpdateTime = -42f;

		private bool loadingLeaderboard;

		private GameObject playerEntry;

		private Animator animator;

		private void Awake()
		{
			animator = base.gameObject.GetComponent<Animator>();
		}

		public void Init()
		{
			GlobalLeaderBoardItemTemplate.gameObject.SetActive(false);
			BlankLeaderBoardItemTemplate.gameObject.SetActive(false);
			LockedImage.gameObject.SetActive(false);
		}

		public void LoadGlobalLeaderboard(bool lockedState)
		{
			LockedImage.SetActive(lockedState);
			ReachXToUnlockLabel.text = LocalisationManager.Instance.LookupString("leaderboards.locked.text", MetaConstsManager.metaConsts.minArenaForLeaderboards);

			if (lockedState)
				return;

			var t = Time.realtimeSinceStartup - lastUpdateTime;
			// t counts from the last successful fetch, not from when the request started. While a
			// request is pending, calls return early until 60 seconds (twice the default delay)
			// have passed; after that a new request is sent anyway.
			if (loadingLeaderboard && t < minRefreshDelay * 2)
			{
				Logger.InfoFormat("The global leaderboard is already loading...");
				return;
			}

			// Recent data is rebuilt from the cached ProfileManager.LBGlobal without a request and
			// without the fade-in.
			if (t < minRefreshDelay)
			{
				OnLeaderboardDataReceived();
				return;
			}

			loadingLeaderboard = true;

			Logger.InfoFormat("Loading the global leaderboard ... last updated {0} seconds ago", t);
			Spinner.SetActive(value: true);
			MonoSingletonAuto<ProfileManager>.Instance.RequestGlobalLB(delegate (bool error)
			{
				loadingLeaderboard = false;
				if (error)
				{
					Logger.Warn((object)"Failed to fetch leaderboards");
					if (this != null && Spinner != null)
						Spinner.SetActive(false);
				}
				else
				{
					// The timestamp is updated before the destroyed check, so a fetch that
					// finishes after the screen is gone still counts for the cache. Unity's
					// overloaded null check catches a destroyed component.
					lastUpdateTime = Time.realtimeSinceStartup;

					// the leaderboard UI has been destroyed
					if (this == null || gameObject == null)
						return;

					Spinner.SetActive(false);
					OnLeaderboardDataReceived(true);
				}
			});
		}

		private void OnLeaderboardDataReceived(bool playFadeInAnimation = false)
		{
			if (MonoSingletonAuto<ProfileManager>.Instance.LBGlobal == null)
			{
				Logger.Warn((object)"Failed to fetch leaderboards");
				return;
			}

			// With fade-in the content starts at alpha 0, and the FadeIn animation is only
			// triggered by SnapTo. Cached rebuilds show the content at full alpha at once.
			ContentScroll.GetComponent<CanvasGroup>().alpha = (playFadeInAnimation ? 0f : 1f);
			FillGlobalLeaderboard(GenerateLeaderboard());
			if (playerEntry != null && base.gameObject.activeInHierarchy)
			{
				// A coroutine cannot start on an inactive GameObject, hence the activeInHierarchy
				// check.
				StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>(), playFadeInAnimation));
			}
		}

		private void LoadGlobalLeaderboardEPS()
		{
			Spinner.SetActive(value: true);
			// Requests the personal leaderboard under the key "TR". The spinner is hidden whether
			// or not the request fails.
			MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLB("TR", delegate (bool error)
			{
				Spinner.SetActive(value: false);
				if (error || MonoSingletonAuto<ProfileManager>.Instance.LBPersonal.TopN == null)
				{
					Logger.Warn((object)"Failed to fetch leaderboards");
				}
				else
				{
					FillGlobalLeaderboard(GenerateLeaderboardEPS());
					if (playerEntry != null)
					{
						StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>()));
					}
				}
			});
		}

		private List<GameObject> GenerateLeaderboard()
		{
			List<GameObject> list = new List<GameObject>();
			GlobalLeaderboard lBGlobal = MonoSingletonAuto<ProfileManager>.Instance.LBGlobal;
			list.AddRange(ToLeaderboardUIEntries(lBGlobal.TopN, lBGlobal.OurPosition));

			if (lBGlobal.AroundUs.Length > 0)
			{
				// skipped is the gap between the last top-N rank and the first around-us rank.
				// With 100 top entries and AroundUs starting at rank 150, skipped = 150 - 100 - 1
				// = 49, covering ranks 101 to 149. If AroundUs starts at 101 or lower, Max clamps
				// the gap to 0 and no blank row is added.
				var skipped = Mathf.Max(0, lBGlobal.AroundUs[0].Rank - lBGlobal.TopN.Length - 1);
				if (skipped > 0)
				{
					var blank = Object.Instantiate(BlankLeaderBoardItemTemplate);
					blank.Init(skipped);
					list.Add(blank.gameObject);
				}

				// Passing TopN.Length as skipBefore drops around-us entries already shown in the
				// top list.
				list.AddRange(ToLeaderboardUIEntries(lBGlobal.AroundUs, lBGlobal.OurPosition, lBGlobal.TopN.Length));
			}

			// If the player matched no rank, the first row becomes the snap target, so the view
			// opens at the top.
			if (playerEntry == null && list.Count > 0)
			{
				playerEntry = list[0];
			}

			return list;
		}

		private List<GameObject> ToLeaderboardUIEntries(LeaderboardEntry[] entries, int ourPosition, int skipBefore = 0)
		{
			if (entries == null)
				return new List<GameObject>(0);
			List<GameObject> list = new List<GameObject>();
			if (entries != null)
			{
				foreach (var x in entries)
				{
					// Entries at or below skipBefore are skipped. The player is found by rank
					// equal to ourPosition, and a later match replaces an earlier one in
					// playerEntry. Icons become "Avatars/" paths that the row loads from
					// Resources.
					if (x.Rank <= skipBefore)
						continue;

					var globalLeaderboardItem = Object.Instantiate(GlobalLeaderBoardItemTemplate);
					var isOurPosition = x.Rank == ourPosition;
					globalLeaderboardItem.Init(new LeaderboardUIEntry(globalLeaderboardItem.gameObject, x.Rank, x.PlayerEncodedName, "Avatars/" + x.PlayerIcon, x.PlayerAdminID, x.PlayerHonor, isOurPosition));
					list.Add(globalLeaderboardItem.gameObject);
					if (isOurPosition)
					{
						playerEntry = globalLeaderboardItem.gameObject;
					}

				}
			}
			return list;
		}

		private List<GameObject> GenerateLeaderboardEPS()
		{
			List<GameObject> list = new List<GameObject>();
			MetaPersonalLB lBPersonal = MonoSingletonAuto<ProfileManager>.Instance.LBPersonal;
			for (int i = 0; i < lBPersonal.TopN.Length; i++)
			{
				GlobalLeaderboardItem globalLeaderboardItem = Object.Instantiate(GlobalLeaderBoardItemTemplate);
				// Here OurPosition is zero-based: index i matches OurPosition, while the displayed
				// rank is i + 1.
				globalLeaderboardItem.Init(new LeaderboardUIEntry(globalLeaderboardItem.gameObject, i + 1, lBPersonal.TopN[i].Name, (lBPersonal.TopN[i].Avatar != null) ? lBPersonal.TopN[i].Avatar.ToString() : null, lBPersonal.TopN[i].ProfileID, lBPersonal.TopN[i].Value, i == lBPersonal.OurPosition));
				list.Add(globalLeaderboardItem.gameObject);
				if (i == lBPersonal.OurPosition)
				{
					playerEntry = globalLeaderboardItem.gameObject;
				}
			}
			// The around-us block is added only when the player's 1-based rank is past the top
			// list. It is centred on the player: with OurPosition 149, five AroundUs entries and
			// 100 top entries, rank starts at 150 - 2 = 148, the blank gets 48, and the rows are
			// ranks 148 to 152 with the player at 150.
			if (lBPersonal.OurPosition + 1 > lBPersonal.TopN.Length)
			{
				int rank = lBPersonal.OurPosition + 1 - lBPersonal.AroundUs.Length / 2;
				BlankLeaderboardItem blankLeaderboardItem = Object.Instantiate(BlankLeaderBoardItemTemplate);
				blankLeaderboardItem.Init(rank - lBPersonal.TopN.Length);
				list.Add(blankLeaderboardItem.gameObject);
				for (int j = 0; j < lBPersonal.AroundUs.Length; j++)
				{
					GlobalLeaderboardItem globalLeaderboardItem2 = Object.Instantiate(GlobalLeaderBoardItemTemplate);
					globalLeaderboardItem2.Init(new LeaderboardUIEntry(globalLeaderboardItem2.gameObject, rank, lBPersonal.AroundUs[j].Name, (lBPersonal.AroundUs[j].Avatar != null) ? lBPersonal.AroundUs[j].Avatar.ToString() : null, lBPersonal.AroundUs[j].ProfileID, lBPersonal.AroundUs[j].Value, rank == lBPersonal.OurPosition + 1));
					list.Add(globalLeaderboardItem2.gameObject);
					if (rank == lBPersonal.OurPosition + 1)
					{
						playerEntry = globalLeaderboardItem2.gameObject;
					}
					rank++;
				}
			}
			return list;
		}

		private void FillGlobalLeaderboard(List<GameObject> entries)
		{
			foreach (GameObject entry in entries)
			{
				entry.gameObject.SetActive(true);
				// worldPositionStays is false, so each clone takes its position from the content's
				// layout instead of keeping its world transform.
				entry.transform.SetParent(ContentScroll.gameObject.transform, false);
			}
		}

		private IEnumerator SnapTo(RectTransform target, bool playFadeInAnimation = false)
		{
			// There is no yield before the end, so the whole snap runs synchronously inside
			// StartCoroutine.
			RectTransform content = ContentScroll.GetComponent<RectTransform>();
			if (target == null || content == null)
			{
				yield break;
			}
			ContentScrollRect.elasticity = 0f;
			// Forcing a canvas update makes the freshly parented rows have final positions before
			// the offset is measured.
			Canvas.ForceUpdateCanvases();
			Vector3 anchoredPosition = content.anchoredPosition;
			// The content is moved by the gap between its own position and the target's in the
			// ScrollRect's local space, then lowered by half the ScrollRect's height. For example,
			// 0 and -500 with height 800 give y = 100.
			anchoredPosition.y = ContentScrollRect.transform.InverseTransformPoint(content.position).y - ContentScrollRect.transform.InverseTransformPoint(target.position).y;
			anchoredPosition.y -= ContentScrollRect.GetComponent<RectTransform>().rect.height / 2f;
			content.anchoredPosition = anchoredPosition;
			Canvas.ForceUpdateCanvases();
			// Elasticity is restored to 0.1 on both paths, and the fade-in plays only when
			// requested.
			ContentScrollRect.elasticity = 0.1f;
			if (playFadeInAnimation)
			{
				PlayAnimation();
				yield break;
			}
			ContentScrollRect.elasticity = 0.1f;
		}

		public void OpenProfile(GlobalLeaderboardItem item)
		{
			OpenProfile(item.entry, item.contextMenuParent, item.contextMenuContainer, item.button);
		}

		public void OpenProfile(FriendLeaderboardItem item)
		{
			OpenProfile(item.entry, item.contextMenuParent, item.contextMenuContainer, item.button);
		}

		private void OpenProfile(LeaderboardUIEntry entry, RectTransform contextMenuParent, RectTransform contextMenuContainer, Button button)
		{
			// Rows whose playerId matches the local player's id do nothing.
			if (MonoSingletonAuto<ProfileManager>.Instance.GetAnalID() != (MetaID)entry.playerId)
			{
				Vector3 touchPosition = Camera.main.ScreenToWorldPoint(MonoSingletonAuto<InputManager>.Instance.TouchPosition());
				// The button stays disabled while the popup is open. The close callback re-enables
				// it, and it is re-enabled at once if DisplayPopup returns false.
				button.interactable = false;

				var desc = new DefaultContextDesc {
					container = contextMenuContainer,
					parent = contextMenuParent,
					desiredPosition = touchPosition,
					visibleOptions = ContextVisibleOptions.Default,
					targetMember = new MetaID(entry.playerId),
					targetName = entry.playerName
				};
				if (!ContextMenuPopup.DisplayPopup(desc, delegate {
					button.interactable = true;
				}))
					button.interactable = true;
			}
		}

		public void Clear()
		{
			playerEntry = null;
			LockedImage.SetActive(false);
			List<GameObject> list = new List<GameObject>();
			foreach (Transform item in ContentScroll.gameObject.transform)
			{
				// Only active children of the content are destroyed; inactive ones are kept.
				if (item.gameObject.activeSelf)
				{
					list.Add(item.gameObject);
				}
			}
			foreach (GameObject entry in list)
			{
				UnityEngine.Object.Destroy(entry);
			}
		}

		private void PlayAnimation()
		{
			animator.SetBool("FadeIn", value: true);
		}

		private MetaProfilePeek ToProfileStub(LeaderboardUIEntry item)
		{
			// Takes the name, avatar and chip count from the entry; the card list and all other
			// stats are fixed values. HighestChips casts the long trophy count to int.
			return new MetaProfilePeek
			{
				Name = item.playerName,
				Avatar = item.playerIcon,
				ChipCount = item.trophiesCount,
				Cards = new string[11]
				{
					"heroFireElf_0",
					"towerArtillery_0",
					"towerBow_0",
					"creepDarkElfRanger_0",
					"creepOgreLord_0",
					"creepSmartBomb_0",
					"creepGoblinSaboteurs_0",
					"creepOrcBerserker_0",
					"creepWyvern_0",
					"creepGoblinFlyer_0",
					"creepGoblinSwarm_0"
				},
				Stats = new Profile.ProfileStats
				{
					PlayerWinCount = 17,
					PlayerGamesPlayed = 23,
					FavouriteCard = 8,
					WinStreak = 3,
					HighestChips = (int)item.trophiesCount,
					CardsFound = 14,
					TotalChipWinnings = 17L
				}
			};
		}
	}
}
