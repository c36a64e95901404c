using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ClanBadgeConstructPopup = global::UI.Screens.ClanBadgeConstructPopup;
using ClansUI = global::UI.Screens.ClansUI;
using DeckCardController = global::UI.DeckCardController;
using Object = UnityEngine.Object;
using RequestCardsPopup = global::UI.Screens.RequestCardsPopup;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// Clans from the navbar's Social screen, with a second player of the backend stand-in (another device, over the
    /// backend's own protocol): a clan created with its badge and region, found and applied to, the application
    /// accepted, a card asked for and donated, a card asked for by the client's popup and donated (the asker notified in
    /// game), a rank changed, the clan left.
    /// </summary>
    [Collection("Game")]
    public class ClansTests
    {
        private readonly BootFixture boot;
        private readonly UIManager ui;

        public ClansTests(BootFixture boot)
        {
            this.boot = boot;
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>
        /// Counts the copies of every level of one card: the VS of each creep entry whose FID is
        /// the base name plus "_". For example, "x_0" with VS 3 and "x_1" with VS 2 give 5. The "_"
        /// stops a longer name that begins with the same base from being counted.
        /// </summary>
        private static long Copies(JsonNode cards, string baseName)
        {
            return cards["creep"].AsArray().Where(c => ((string)c["FID"]).StartsWith(baseName + "_")).Sum(c => (long)c["VS"]);
        }

        [Fact]
        public void ClanIsCreatedFoundJoinedDonatedToRankedAndLeft()
        {
            // (the second player's commands; made at home)
            var other = new SocialTests(boot);
            // The clans open at rank 2 (Tweaks' rankForClans): won trophies reach it.
            LadderTests.Answered();
            // Each win is reported for this player's UID, and then the profile is fetched again.
            // PlayerRank only moves once that reply has been answered.
            while (Profile.GetProfile().PlayerRank < 2)
            {
                boot.Backend.MatchResult(MonoSingletonAuto<ServerDataManager>.Instance.GetUID(), "Win", 0, 0);
                Profile.RequestProfile();
                LadderTests.Answered();
            }
            ui.OpenFromNavbar("ClansUI");
            Assert.True(FrontendTests.ShownAlone(ui, "ClansUI"), "the clans screen is shown");
            ClansUI clans = Object.FindObjectOfType<ClansUI>();

            // A clan with no name: the game's own error, nothing sent.
            clans.CreateClanPressed();
            var create = (CreateClanPopup)PopupManager.Instance.CurrentPopup;
            create.CommitButtonPressed();
            // Once the create popup is closed, the name's error popup is the current one.
            PopupManager.Instance.ClosePopup(create);
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is GenericPopup), "the name's error is shown");
            PopupManager.Instance.CloseAllPopups();
            // No clan data means the empty name sent nothing to the backend.
            Assert.Null(Profile.CartelData);

            // Created, taking no one freely, for its gems, with a badge (its symbol and colours picked) and a region chosen.
            long gems = Profile.Gems();
            clans.CreateClanPressed();
            create = (CreateClanPopup)PopupManager.Instance.CurrentPopup;
            create.ClanTypeButtonPressed();
            create.SelectBadgePressed();
            var badge = (ClanBadgeConstructPopup)PopupManager.Instance.CurrentPopup;
            badge.NextSymbolPressed();
            // The second button of each colour picker picks the colour that the assertion below
            // reads as 1, for both the background and the symbol.
            foreach (ColorPicker picker in badge.GetComponentsInChildren<ColorPicker>())
            {
                picker.GetComponentsInChildren<UnityEngine.UI.Button>()[1].onClick.Invoke();
            }
            badge.ConfirmPressed();
            create.ClanRegionButtonPressed();
            ((RegionSelect)PopupManager.Instance.CurrentPopup).RegionButtonPressed((int)ClanRegion.Europe);
            // The text is set before the click because the click opens the keyboard that hands the
            // text back.
            TouchScreenKeyboard.Typed = "Dragons";
            create.transform.Find("ClanNameInput").GetComponent<TMPro.TMP_InputField>().OnPointerClick(new PointerEventData(EventSystem.current));
            create.CommitButtonPressed();
            ((GenericPopup)PopupManager.Instance.CurrentPopup).OnPrimaryButtonPressed();
            Assert.True(BootTests.Pump(() => Profile.CartelData != null), "the clan is created");
            Assert.Equal(gems - MetaConstsManager.metaConsts.cartelCostToCreate, Profile.Gems());
            // Icon packs the symbol and both colours into one long, and FromLong unpacks it.
            ClanBadge.BadgeData chosen = ClanBadge.BadgeData.FromLong(Profile.CartelData.Icon);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { (int)chosen.Symbol, chosen.BackgroundColor, chosen.SymbolColor });
            Assert.Equal((int)ClanRegion.Europe, Profile.CartelData.Region);
            PopupManager.Instance.CloseAllPopups();

            // The second player finds it by name and applies; the application is accepted from the clan's list.
            other.Other("login", "1", "clan-device");
            // The partial name has to match exactly this one clan, or Single throws.
            string clan = (string)other.Other("findCartels", "drag")["CartelOverviews"].AsArray().Single()["InternalID"];
            other.Other("joinCartel", clan);
            Profile.RequestCartelApplications(0);
            LadderTests.Answered();
            clans.ShowApplications();
            ((ApplicationListPopup)PopupManager.Instance.CurrentPopup).GetComponentInChildren<ApplicationEntry>().OnAcceptPressed();
            // A second member appears only after the accept has reached the backend and the list
            // has been read again.
            Assert.True(BootTests.Pump(() => Profile.GetCartelMembers(true).Count == 2), "both are members");
            PopupManager.Instance.CloseAllPopups();
            // The clan's info tells when each member was last active, the new member too (just now).
            clans.InfoButtonPressed();
            LadderTests.Answered();
            // "Active" here means within an hour of the server's time, for the leader and the new
            // member alike.
            Assert.All(Profile.GetCartelMembers(true), m => Assert.True(Profile.GetServerTime() - FriendsManager.Instance.GetActivityStatus(m.ProfileID).LastActiveTime.Time() < System.TimeSpan.FromHours(1), m.Name + " was active"));
            PopupManager.Instance.CloseAllPopups();

            // The member asks for a common card that the donor has a copy of (one with a next level, as the request popup
            // lists); the donation moves a copy from the donor to the asker, and pays the donor (5 gold a common card).
            string card = Profile.Cards("creep").First(c => c.VS >= 1 && new FrontendCardReference(c).NextLevelCost != 0
                && MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(c.FID).rarity == "common").FID.Split('_')[0];
            // The asker's copies before the donation, as the backend holds them.
            long asked = Copies(other.Other("getProfile")["Profile"]["Cards"], card);
            long held = Profile.Cards("creep").Where(c => c.FID.StartsWith(card + "_")).Sum(c => (long)c.VS);
            other.Other("cartelRequestTroops", card);
            // (the feed's polling does this every clanChatUpdateFreqSlowSec)
            Profile.RequestCartelUpdateChat(0, error => clans.RefreshFeed());
            CardRequestEntry request = null;
            Assert.True(BootTests.Pump(() => (request = Object.FindObjectOfType<CardRequestEntry>()) != null), "the request is in the feed");
            long gold = Profile.Gold();
            request.OnDonatePressed();
            LadderTests.Answered();
            // The donor gives exactly one copy of any level of that card.
            Assert.Equal(held - 1, Profile.Cards("creep").Where(c => c.FID.StartsWith(card + "_")).Sum(c => (long)c.VS));
            // The asker claims the card (its client's CardRequestEntry does); the donor's feed claims the gold for it.
            JsonNode claimed = other.Other("cartelAcceptReward", (string)other.Other("cartelUpdateChat")["CartelChat"]["Messages"].AsArray().Last()["InternalID"]);
            Assert.Equal(asked + 1, Copies(claimed["Profile"]["Cards"], card));
            Profile.RequestCartelUpdateChat(0, error => clans.RefreshFeed());
            Assert.True(BootTests.Pump(() => Profile.Gold() == gold + 5), "the donor's gold is claimed");

            // The leader asks for a card through its own popup: the request is the feed's, and shows on it.
            clans.RequestButtonPressed();
            var ask = (RequestCardsPopup)PopupManager.Instance.CurrentPopup;
            // This is the same base card the member asked for, so the donor below is known to hold
            // a copy of it.
            DeckCardController wanted = ask.GetComponentsInChildren<DeckCardController>().First(c => c.cardReference.CardType == "creep" && c.cardReference.FID.StartsWith(card + "_"));
            wanted.OnPointerClick(new PointerEventData(EventSystem.current));
            ask.RequestButtonPressed();
            LadderTests.Answered();
            JsonNode asking = other.Other("cartelUpdateChat")["CartelChat"]["Messages"].AsArray().Last();
            Assert.Equal(Profile.GetAnalID(), (string)asking["ProfileID"]);
            Assert.Equal(wanted.cardReference.FID.Split('_')[0], (string)asking["Strs"][0]);
            // The member's earlier request and the leader's own one are both in the feed.
            Assert.Equal(2, Object.FindObjectsOfType<CardRequestEntry>().Length);

            // The member donates to it; past the tutorial (as the in-game notifications want), the donation comes to the
            // leader's notifications, polled from the top bar; its notification shows it, and its end consumes it.
            string file = Path.Combine(boot.Root, "backend", Profile.GetUID() + ".json");
            JsonNode stored = JsonNode.Parse(File.ReadAllText(file));
            // The clone is detached from its parent, so it can be put back into a freshly parsed
            // file in the finally. A node that still has a parent cannot be assigned elsewhere.
            JsonNode stage = stored["Profile"]["TutorialStage"].DeepClone();
            stored["Profile"]["TutorialStage"] = 10000;
            // (the quests that the matches above moved on notified too)
            stored.AsObject().Remove("IngameNotifications");
            File.WriteAllText(file, stored.ToJsonString());
            Profile.RequestProfile();
            LadderTests.Answered();
            JsonNode donor = other.Other("getProfile")["Profile"];
            // The donor gives a copy it still holds (VS above 0) to the leader's request.
            other.Other("cartelDonateTroops", (string)donor["Cards"]["creep"].AsArray().First(c => ((string)c["FID"]).StartsWith(card + "_") && (long)c["VS"] > 0)["IID"], (string)asking["InternalID"]);
            NotificationController notification = MonoSingleton<GlobalMenuController>.Instance.getNotificationController();
            var text = notification.transform.Find("NotifObject/NotifText").GetComponent<TMPro.TextMeshProUGUI>();
            try
            {
                MonoSingletonAuto<IngameNotificationsManager>.Instance.StartChatFeedPolling();
                Assert.True(BootTests.Pump(() => text.text.StartsWith((string)donor["Name"] + " sent you 1 ")), "the donation is shown");
                notification.NotificationAnimationComplete();
                Assert.True(BootTests.Pump(() => JsonNode.Parse(File.ReadAllText(file))["IngameNotifications"].AsArray().Count == 0), "it is consumed");
                // Polling stops before the profile is restored, so no poll comes between the
                // restore and later tests.
                MonoSingletonAuto<IngameNotificationsManager>.Instance.StopChatFeedPolling();
            }
            finally
            {
                // Any reply still on its way is awaited first, so the file read below holds the
                // latest state.
                LadderTests.Answered();
                stored = JsonNode.Parse(File.ReadAllText(file));
                // The tutorial stage is put back, so the profile is as it was for the tests after
                // this one.
                stored["Profile"]["TutorialStage"] = stage;
                File.WriteAllText(file, stored.ToJsonString());
                Profile.RequestProfile();
                LadderTests.Answered();
            }

            // The leader makes the member an elder (LeadershipOptions' promotion); the member leaves.
            MetaCartelMember member = Profile.GetCartelMembers(true).Single(m => m.Rank == MetaCartelRank.Member);
            // The rank is changed by the member's InternalID, but the member is looked up by
            // AnalID afterwards.
            ClansManager.Instance.ChangeClanMemberRank(member.InternalID, MetaCartelRank.Elder);
            LadderTests.Answered();
            Assert.Equal(MetaCartelRank.Elder, Profile.GetCartelMembers(true).Single(m => m.AnalID == member.AnalID).Rank);
            other.Other("leaveCartel");
            // The client's member list is refreshed only on request, so the leaving is seen only
            // after this.
            ClansManager.Instance.RequestClanMembers(Profile.CartelData.InternalID);
            Assert.True(BootTests.Pump(() => Profile.GetCartelMembers(true).Count == 1), "the member has left");

            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
        }
    }
}
