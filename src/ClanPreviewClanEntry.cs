/*
 * Shows one clan as a list row: name, score, member count against the cap, trophies and region,
 * with a badge spawned into its icon container. Pressing the row requests the clan's full details.
 * On success, it opens the member info popup with the profile's cached clan info and the Unknown
 * rank, which gives the guest layout.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClanPreviewClanEntry : MonoBehaviour
{
	[SerializeField]
	private Text ClanName;

	[SerializeField]
	private TextMeshProUGUI ClanLevel;

	[SerializeField]
	private TextMeshProUGUI MemberCount;

	[SerializeField]
	private TextMeshProUGUI RegionLabel;

	[SerializeField]
	private TextMeshProUGUI BattleChipsTotal;

	[SerializeField]
	private ClanBadge ClanBadgePrefab;

	[SerializeField]
	private RectTransform ClanIconContainer;

	private MetaCartel clanInfo;

	public void Init(MetaCartel clan)
	{
		clanInfo = clan;
		ClanName.text = (string)clanInfo.Name;
		ClanLevel.text = clanInfo.Score.ToString();
		MemberCount.text = LocalisationManager.Instance.LookupString("social.clans.info.members", clanInfo.NumMembers, MetaConstsManager.metaConsts.CartelMaxMembers);
		BattleChipsTotal.text = LocalisationManager.Instance.FormatIntToString(clanInfo.Trophies);
		// The label reads as the localised region title, a colon, then the region name looked up
		// under common.region plus the ClanRegion enum name.
		RegionLabel.text = string.Format("{0}: {1}", LocalisationManager.Instance.LookupString("social.clans.region.title"), LocalisationManager.Instance.LookupString("common.region." + (ClanRegion)clanInfo.Region));
		ClanBadge clanBadge = UnityEngine.Object.Instantiate(ClanBadgePrefab);
		clanBadge.Init(clan.Icon);
		clanBadge.SetAndStretchToParentSize(ClanIconContainer);
	}

	public void ShowClanInfo()
	{
		ClansManager.Instance.RequestClanDetails(clanInfo.InternalID, delegate(bool error)
		{
			if (!error)
			{
				bool getStatsOnly = false;
				ClanMemberInfoPopup popup = ClanMemberInfoPopup.Launch(MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(getStatsOnly), MetaCartelRank.Unknown);
				PopupManager.LaunchPopup(popup);
			}
		});
	}
}
