/*
 * Holds the tuning values read from the server tweak file. MetaConstsManager deserializes the JSON
 * into one instance and warns about any public instance field whose name is absent from the JSON
 * keys. It then initializes the A/B test values with a single random roll. The conversion tables
 * here feed MetaConstsManager's piecewise-linear cost functions, and the two methods parse the
 * black market reset cost string. Both methods read the instance held in
 * MetaConstsManager.metaConsts, not the object they are called on, so they only work after
 * loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EData;

/// <summary>
/// MetaConstsManager.LoadData treats every public instance field as a JSON key. Renaming a field,
/// or adding one without a matching key in the tweak data, produces a missing-field warning unless
/// the name is listed in tweakWarnIgnoreFields.
/// </summary>
public class MetaConsts
{
    //
    // Config
    //
    public int tweakVersion;
    /// <summary>
    /// ConcreteABTests reads each public field by reflection. A value that is a MetaABTest, or an
    /// array of them, gets Init with the same random value as every other test.
    /// </summary>
    public MetaABTestString group;
    public MetaABTestString experimentNames;

    /// <summary>
    /// These EData fields are filled right after LoadData reseeds EData.ECtrl with the current UTC
    /// ticks XORed with a random number.
    /// </summary>
    public EData.Efloat crew1XPPercentage;
    public EData.Efloat crew2XPPercentage;

    public int languageTextEntryMaxWordLength;

    public string[] languageSortedAvailableList;

    //UI element will fade in with this duration
    public float uiElementGenericFadeInDuration;

    public string forumUrl;

    //socially related
    public int[] newTotalMaxCommonCards;
    public int[] newTotalMaxRareCards;
    public int[] newTotalMaxEpicCards;
    public int[] newTotalMaxMythicCards;

    public int minutesPerGemConversion;

    //Cartels
    public int CartelMaxMembers;

    public Boolean[] CartelLeaderPermit;
    public Boolean[] CartelCoLeaderPermit;
    public Boolean[] CartelElderPermit;
    public Boolean[] CartelMemberPermit;

    public int cartelMaxNameLength;
    public int cartelMaxMottoLength;
    public int cartelMaxSearchLength;
    public string cartelCostToCreate2;
    public int cartelCostToCreate;
    public int rankForClans;
    public int rankForEvents;
    public int cartelCreateMinPlayerTrophy;
    public int cartelCreateMaxPlayerTrophy;
    public int cartelCreateMinTrophyStep;
    public int cartelMinHeroLevel;
    public int cartelNumIcons;
    public int applicationDurationHours;
    public int inboxNewPostCheck_IntervalMin;
    public int inboxNewPostCheck_IntervalMax;
    public int inboxNewPostCheck_IntervalDelta;
    public float inboxUnreadMessageLifetime;
    public float inboxReadMessageLifetime;
    public Boolean inboxClientCheckMsgCriteria;
    public int inboxCartelLegacyInviteExpireHours;

    public int playerMaxNameLength;

    //content
    public string[] playerXPPurchaseItems;
    public string[] advertXPReward;
    public string watchAdvertReward;
    public string fuseZone_exitLevel;
    public Boolean purchaseCloseNow;
    public int purchaseCleanupAfter;

    /// <summary>
    /// Flat pairs of threshold and value, with thresholds ascending, read by PieceWiseLinear. For
    /// example {60,1, 3600,20} gives 1 below 60 seconds and values interpolated between 1 and 20
    /// from 60 up to just under 3600. From 3600 on it gives -1, because no later threshold exceeds
    /// the input.
    /// </summary>
    public int[] timeToHard;
    /// <summary>
    /// Same layout as timeToHard, used by CoolTimeToHard, which has no freeUpgradeTime cutoff.
    /// </summary>
    public int[] coolTimeToHard;
    /// <summary>
    /// Same pair layout. CommodityToHard picks goldToHard for "commodityGold", oilToHard for
    /// "commodityOil" and elixirToHard for "commodityElixir".
    /// </summary>
    public int[] goldToHard;
    public int[] oilToHard;
    public int[] elixirToHard;
    /// <summary>
    /// Shared by all five medal commodities in CommodityToHard.
    /// </summary>
    public int[] medalToHard;

    /// <summary>
    /// TimeToHard returns 0 for any duration whose rounded-up seconds fall below this value, before
    /// the table is consulted.
    /// </summary>
    public int freeUpgradeTime;

    //For showing the PossibleValueButton for a given index of the button layout.  
    //-1 to disable
    public int buttonMostPopular;
    public int buttonBestValue;

    /// <summary>
    /// Expected as "currency:amount", such as "commodityGold:250". It must not be null, because
    /// both methods below call Split on it directly.
    /// </summary>
    public string costOfBMReset;

    public Boolean syncOneSignalLang;
    public Boolean enableSdkAdjust;

    //Local Notifications
    public string[] comebackNotifText;
    public float[] comebackNotifDays;

    public string[] serverNotifsText;
    public int serverNotifsEnabled;
    public int[] serverNotifsUIOrder;
    public int defaultNotifFlags;

    public float rewardBargeNotifHours;

    public int pendingEventNotifCount;
    public int enableEventEndedNotif;
    public float pvpShieldNotifWarnSeconds;

    public string appUpdateUrl;
    public string appRateURL_iOS;

    //
    // Caps Manager
    //
    public string[] devCapsOverride;

    public int devCapsMemDefaultYearMin;
    public int devCapsMemDefaultYearMid;

    public int devCapsMemDefaultLevelMin;
    public int devCapsMemDefaultLevelMid;
    public int devCapsMemDefaultLevelMax;

    public int devCapsPerfDefaultYearMin;
    public int devCapsPerfDefaultYearMid;

    public int devCapsPerfDefaultLevelMin;
    public int devCapsPerfDefaultLevelMid;
    public int devCapsPerfDefaultLevelMax;

    //Device Settings

    public int deviceSettings_LowMemFSDivisor;

    public string[] deviceSettings_gameLODBiasLevels;

    public bool dumpCardIcons_512;
    public bool dumpCardIcons_1Gb;

    public float uiSpinnerVisDelay;
    public float commodityCycleDelay;

    public int minLevelForLevelAnimationOptions;

    public int minLevelForSquadMode;
    public int minLevelForGachaMode;

    //Profile

    public Boolean gameCenterAppPrompt;
    public float gameCenterPostScoreTimeout;

    public Boolean allowGoogleSignOut;
    public int GPGCacheEnable;

    public int amazonLoginStrategy;
    public float amazonToastTimeout;
    public float amazonSignInTimeout;

    public Boolean showProfileStatusDialogToConnect;
    public Boolean showProfileStatusDialogToDisconnect;

    public string[] socialAchievements;
    public string[] socialLeaderboards;

    public string loadPolicy;
    public Boolean assetManagerThrowOnNullBundle_FILE;
    public Boolean assetManagerfallbackToWWWLoader;

    public string[] assetFallbacks;

    public float uiSortIndex;

    //Anti-cheat
    public Boolean enableTimeModificationCheck;
    public Boolean enableTimeModificationCheck_PVP;
    public float timeModificationThresholdSeconds;

    //Analytics
    public string[] excludeClientMissionVersions;

    public Boolean processConnectivity;
    public float retryConnectivityDelay;

    public string[] rewardForRedeem;
    public string[] rewardForInvite;
    public int inviteRewardAtLevel;
    public int inviteCodeLength;
    public float inviteMediaWaitTimeout;
    public int inviteEnabledSocialPlatformsMask;
    public string inviteAppLink;
    public string inviteFBPostImage;

    //Log consts
    public int poslInd0;

    public string rlogIp;
    public int rlogPort;
    public string[] rlogIds;
    public float rlogThreshold;
    public string[] rlogInclude;
    public string[] rlogExclude;
    public int rlogFlags;
    public int rlogQSize;
    public int rlogQDrain;
    public string[] rlogTestAdrs;

    public Boolean enableVideoAd;
    public Boolean enableVideoAd_512;

    public Boolean dumpResourcesVideoAd_1Gb;
    public Boolean dumpResourcesVideoAd_512;

    public Boolean enableOneSignal;

    public Boolean ingameNotifEnabled;
    public int ingameNotifStoredMax;
    public int ingameNotifPollRateSec;

    public string[] loadingScreenMap;

    //LockScreen
    public Eint inactivityTimeOutSeconds;
    public Ebool inactivityTouchFirst;

    //Leaderboards
    public string offerContentURL;
    public float leaderboardsValidDuration_Leaderboard;
    public float leaderboardsValidDuration_League;
    public string[] leaderboardsContentList;
    public string[] leaderboardsHOF_Content;
    public int leaderboardsNotifyVersion_HallOfFame;
    public string[] leaderboardsCartelTrophyRewards;
    public int leaderboardsCartelTrophyNumber;
    public int leaderboardsMinPlayerVisibilityLevel;

    //OfferIAP
    public MetaABTestString offerIAP_Trigger;
    public MetaABTestInt offerIAP_DurationInMinutes;
    public MetaABTestString offerIAP_ProductID;
    public MetaABTestString[] offerIAP_DailyRewards;
    public MetaABTestString offerIAP_FinalReward;
    public MetaABTestInt offerIAP_CostSavingPercentage;

    // VCA offers
    public bool enableNewOfferSystem;

    //Interstitials
    public bool enableInterstitials;
    public bool enableInterstitialSpotFreeChest;
    public bool enableInterstitialSpotPVPBoat;
    public bool enableInterstitialSpotExitLevel;
    /// <summary>
    /// This is a List rather than an array, so ConcreteABTests passes over it, but its name is
    /// still checked against the JSON keys like every other public field.
    /// </summary>
    public List<string> liveOffers;
    public string interstitialProxyAd;
    public string interstitialProxyAd_ExitLevel;

    //Transfer profile
    public Boolean profTransferEnabled;
    public Boolean profTransferMakeBackup;
    public int profTransferSourceRoleMinLevel;
    public int profTransferSourceRoleMaxLevel;
    public int profTransferTargetRoleMinLevel;
    public int profTransferTargetRoleMaxLevel;
    public string[] profTransferPeekList;

    //Troops
    public int troopMaxRequestMessageLength;
    public string[] donateTroopRewards;
    public int donateTroopLimit;
    public string[] troopDonateList;
    public int troopDelayBetweenServerChecks;
    public string[] troopForcePose;

    //AB testing
    public MetaABTestBool compScreenEnabled;
    public MetaABTestBool leaguesEnabled;
    public MetaABTestBool friendsLBEnabled;
    public MetaABTestBool globalLBEnabled;
    public MetaABTestBool clansLBEnabled;
    public MetaABTestBool socialEnabled;
    public int minArenaForLeaderboards;

    // For CDN hot-swapping
    public string[] cdnRootURLArray;
    public int cdnSwitchRetryCount;

    public string[] appIDPatchVersionMap;

    public float carrierDataCheckLimitMb;

    // For Fabric custom events
    public MetaABTestString[] abMsgKeys;
    public Boolean fabricLogs;
    public Boolean fabricKeys;

    /// <summary>
    /// LoadData skips the missing-field warning for names listed here. The field itself has to be
    /// present in the data whenever any other field is missing, since the check calls Contains on
    /// it.
    /// </summary>
    public string[] tweakWarnIgnoreFields;

    public string[] extraSnapshotFilters;

    public string adFreeChestType;
    public long adFreeGoldTimeSecond;
    public long adQuickChestTimeSecond;
    public bool adEnableServerVerification;

    //Local push notifications
    public int localNotifsPerDay;

    //A/B test
    public MetaABTestInt storeTestGroup;

    //Campaign Analysis
    public MetaABTestBool serversideRevenue;

    /// <summary>
    /// Reads the text after the first colon: "commodityGem:50" splits to ["commodityGem","50"] and
    /// returns 50, while a string with no colon returns -1.
    /// </summary>
    public int blackMarketRefreshCost()
    {
        string[] splitString = MetaConstsManager.metaConsts.costOfBMReset.Split(':');

        int cost = -1;

        if (splitString.Length > 1)
        {
            // TryParse writes 0 into cost when the text is not a valid integer, so
            // "commodityGem:abc" yields 0, not -1.
            int.TryParse(splitString[1], out cost);
        }

        return cost;
    }

    /// <summary>
    /// Only the exact text "commodityGold" before the first colon gives GOLD; any other prefix
    /// gives GEMS, so both "commodityGem:50" and "gold:50" map to GEMS.
    /// </summary>
    public CurrencyType blackMarketRefreshCurrency()
    {
        string[] splitString = MetaConstsManager.metaConsts.costOfBMReset.Split(':');

        if (splitString.Length > 0)
        {
            return splitString[0].Equals("commodityGold") ? CurrencyType.GOLD : CurrencyType.GEMS;
        }
        else
        {
            return CurrencyType.GOLD;
        }
    }
}
