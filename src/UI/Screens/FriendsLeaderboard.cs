/*
 * Builds the friends leaderboard in a scroll view. LoadFriendsLeaderboard filters the friend list,
 * appends the local player, sorts everyone by trophies and ranks them. It clones an inactive row
 * template for each one, parents the clones under the scroll content, and scrolls to the player's
 * row, which then triggers the fade-in. playerEntry is shared between the ranking and snapping
 * steps, and Clear resets it while destroying the active rows. Init must run first so the template
 * stays hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	[RequireComponent(typeof(Animator))]
	public class FriendsLeaderboard : MonoBehaviour
	{
		[SerializeField]
		private GameObject ContentScroll;

		[SerializeField]
		private ScrollRect ContentScrollRect;

		[SerializeField]
		private FriendLeaderboardItem friendLeaderboardItemTemplate;

		private Animator animator;

		private GameObject playerEntry;

		private void Awake()
		{
			animator = base.gameObject.GetComponent<Animator>();
		}

		public void Init()
		{
			friendLeaderboardItemTemplate.gameObject.SetActive(false);
		}

		public void LoadFriendsLeaderboard()
		{
			// By default only Facebook friends active this season are kept. When the Facebook
			// status is CONNECTED, any friend active this season is kept except those with a
			// pending INVITE_SENT.
			Func<FriendsEntry, bool> func = (FriendsEntry f) => f.friendType == FriendType.FACEBOOK && f.ActiveThisSeason();
			if (EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.CONNECTED)
			{
				func = (FriendsEntry f) => f.friendType != FriendType.INVITE_SENT && f.ActiveThisSeason();
			}
			List<FriendsEntry> list = FriendsManager.Instance.Friends.Where(func).ToList();
			Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
			// The local player is added as an INGAME entry. Its trophies come from the
			// "commodityBattleChip" commodity cast to int.
			list.Add(new FriendsEntry
			{
				adminID = profile.AdminID,
				name = profile.Name,
				avatar = (string)profile.AvatarName,
				clanName = string.Empty,
				trophies = (int)MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityBattleChip"),
				friendType = FriendType.INGAME
			});
			ContentScrollRect.gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			// The list is hidden with alpha 0 before rows are added. OrderByDescending is stable,
			// so the player, appended last, ranks below friends with equal trophies.
			FillLeaderboard(ToLeaderboardEntries(list.OrderByDescending((FriendsEntry x) => x.trophies).ToList(), profile.AdminID));
			if (playerEntry != null && base.gameObject.activeInHierarchy)
			{
				SnapTo(playerEntry.GetComponent<RectTransform>());
			}
		}

		private void FillLeaderboard(List<GameObject> entries)
		{
			foreach (GameObject entry in entries)
			{
				entry.gameObject.SetActive(true);
				entry.transform.SetParent(ContentScroll.gameObject.transform, false);
			}
		}

		private List<GameObject> ToLeaderboardEntries(List<FriendsEntry> friends, string playerAdminID)
		{
			List<GameObject> list = new List<GameObject>();
			int rank = 1;
			foreach (FriendsEntry friend in friends)
			{
				// Facebook friends are dropped when not logged in, and rank only advances for rows
				// actually created, so ranks stay contiguous. For example, with Facebook 500,
				// in-game 400 and player 300 while logged out, the ranks are 1 and 2.
				if (!EPSFacebookManager.IsLoggedIn() && friend.friendType == FriendType.FACEBOOK)
				{
					continue;
				}
				// The clone copies the template's inactive state, so it stays hidden until
				// FillLeaderboard activates it.
				FriendLeaderboardItem friendLeaderboardItem = UnityEngine.Object.Instantiate(friendLeaderboardItemTemplate);
				bool isPlayer = friend.adminID.Equals(playerAdminID);
				friendLeaderboardItem.Init(new LeaderboardUIEntry(friendLeaderboardItem.gameObject, rank++, friend.name, friend.avatar, friend.adminID, friend.trophies, isPlayer));
				list.Add(friendLeaderboardItem.gameObject);
				if (isPlayer)
				{
					playerEntry = friendLeaderboardItem.gameObject;
				}
			}
			return list;
		}

		public void Clear()
		{
			playerEntry = null;
			List<GameObject> list = new List<GameObject>();
			// Only active children of the content are destroyed; inactive ones are kept.
			foreach (Transform item in ContentScroll.gameObject.transform)
			{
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

		private void SnapTo(RectTransform target)
		{
			RectTransform component = ContentScroll.GetComponent<RectTransform>();
			if (!(target == null) && !(component == null))
			{
				// Elasticity is zeroed and the canvases are forced to rebuild, so that layout
				// positions for the new rows exist before measuring.
				ContentScrollRect.elasticity = 0f;
				Canvas.ForceUpdateCanvases();
				Vector3 anchoredPosition = component.anchoredPosition;
				// The content is offset by the vertical distance between its own position and the
				// target's, both in the ScrollRect's local space. It is then lowered by half the
				// ScrollRect's height. For example, content at 0, target at -500 and height 800
				// give y = 100.
				anchoredPosition.y = ContentScrollRect.transform.InverseTransformPoint(component.position).y - ContentScrollRect.transform.InverseTransformPoint(target.position).y;
				anchoredPosition.y -= ContentScrollRect.GetComponent<RectTransform>().rect.height / 2f;
				component.anchoredPosition = anchoredPosition;
				PlayAnimation();
			}
		}
	}
}
