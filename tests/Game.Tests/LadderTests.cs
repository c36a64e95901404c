using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>The arena ladder, the leagues and the season, as the home and events screens show them.</summary>
    [Collection("Game")]
    public class LadderTests
    {
        private readonly BootFixture boot;
        private readonly UIManager ui;

        public LadderTests(BootFixture boot)
        {
            this.boot = boot;
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>Runs frames until the requests sent are answered.</summary>
        internal static void Answered()
        {
            Assert.True(BootTests.Pump(() => MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() == 0), "the requests are answered");
        }

        [Fact]
        public void WonTrophiesOpenTheNextArenaAndTheLeagueRanksTheMatchesGold()
        {
            // A win on the game server (30 trophies, data/Backend.json's RankTrophies) reaches rank 1: arena 2 and the leagues open.
            ArenaDefinition arena2 = ArenaController.Instance.GetArenaById(2);
            // This passes both when an earlier test already reached rank 1 and when arena 2 is
            // still locked.
            Assert.True(Profile.GetProfile().PlayerRank > 0 || !arena2.isActive, "arena 2 waits for rank 1");
            // The queue is emptied before the backend is changed behind the client.
            Answered();
            boot.Backend.MatchResult(MonoSingletonAuto<ServerDataManager>.Instance.GetUID(), "Win", 0, 0);
            Profile.RequestProfile();
            Assert.True(BootTests.Pump(() => Profile.GetProfile().PlayerRank == 1 && Profile.GetProfile().LeaguesUnlocked), "rank 1, the leagues open");

            // (the battle button of a player in the tutorial, as the fixture's, starts the tutorial's battle instead)
            ui.ShowNewScreen("ArenaSelectUI", null);
            Assert.True(FrontendTests.ShownAlone(ui, "ArenaSelectUI"), "the arena screen is shown");
            // Single fails the test unless exactly one arena item has index 2.
            ArenaItemController item = Object.FindObjectsOfType<ArenaItemController>().Single(arena => arena.ArenaIndex == 2);
            Assert.False(item.transform.Find("LockedPanel").gameObject.activeSelf, "arena 2 is open");

            // The match's arena reward, sold (as the polling does), brings its gold into the player's league.
            Profile.RequestSellCards(Profile.GetCards("arenaReward").Select(card => card.IID).ToArray());
            Profile.RequestPersonalLeague();
            Answered();
            LeaguesManager.LeagueData league = LeaguesManager.Instance.ActiveLeague;
            Assert.NotNull(league);
            LeaguesManager.Ranking mine = league.Rankings.Single(row => row.AdminID == Profile.GetProfile().AdminID);
            Assert.True(mine.GoldCollected >= 100, "the reward's gold counts");
            // PlayerRank is one-based: the first row is rank 1.
            Assert.Equal(Array.IndexOf(league.Rankings, mine) + 1, league.PlayerRank);
            // Zip with Skip(1) pairs each row with the next, so gold must never rise down the
            // list. A league of one row has no pairs and passes.
            Assert.True(league.Rankings.Zip(league.Rankings.Skip(1), (a, b) => a.GoldCollected >= b.GoldCollected).All(ordered => ordered), "the places go by gold");

            ui.OpenFromNavbar("SocialTabs/EventsUI");
            Assert.True(FrontendTests.ShownAlone(ui, "SocialTabs/EventsUI"), "the events screen is shown");
            Assert.Contains(Object.FindObjectsOfType<LeaguesItem>(), row => row.getName() == Profile.GetProfile().Name);
            PopupManager.Instance.CloseAllPopups();
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
        }

        [Fact]
        public void EndedSeasonIsCashedInOnceForItsTiersChest()
        {
            // The season the chips were won in ended (its stored index a month back, as the README sets it up): 600 chips
            // reached the second tier.
            Answered();
            // The player's state is read only after the queue is empty, so no answer still on its
            // way overwrites the rewrite.
            string file = Path.Combine(boot.Root, "backend", MonoSingletonAuto<ServerDataManager>.Instance.GetUID() + ".json");
            JsonNode state = JsonNode.Parse(File.ReadAllText(file));
            DateTime now = DateTime.UtcNow;
            // The index counts months from 2017 with January as 0. The current month's index is
            // (year-2017)*12+month-1, so the -2 is the month before. For example, the third month
            // of the third year after 2017 gives 3*12+3-2 = 37. In January this is linear and
            // falls to the previous December with no special case.
            state["Season"] = new JsonObject { ["Index"] = (now.Year - 2017) * 12 + now.Month - 2, ["HighScore"] = 600 };
            File.WriteAllText(file, state.ToJsonString());
            SeasonsManager.Instance.UpdateSeasons();
            Answered();
            Assert.True(SeasonsManager.Instance.seasonInfo.SeasonEndDate.IsInThePast(), "the season has ended");
            // currentTier is zero-based: 1 is the second tier, which 600 chips reach.
            Assert.Equal(1, SeasonsManager.Instance.currentTier);

            // Its cash-in popup waits for the next screen (past the tutorial, which the fixture's player is in); the tier's
            // chest is paid for the chips.
            PopupManager.Instance.CloseAllPopups();
            Assert.True(SeasonsManager.Instance.InvokeMissedPopups(), "the cash-in is offered");
            SeasonCashInPopupController popup = null;
            // The lambda assigns popup, so it is set once the pump succeeds.
            Assert.True(BootTests.Pump(() => (popup = PopupManager.Instance.CurrentPopup as SeasonCashInPopupController) != null), "the cash-in popup is shown");
            // Gold is taken before the cash-in so the rise shows the chest paid.
            long gold = Profile.Gold();
            popup.OnCashInButtonPressed();
            Assert.True(BootTests.Pump(() => Profile.Commodity("commodityBattleChip") == 0 && Profile.Gold() > gold), "the chest is paid for the chips");
            popup.Close();
            Assert.True(FrontendTests.ShownAlone(ui, "GachaScreenUI"), "the chest opens");

            // A second cash-in is refused.
            Profile.RequestSeasonCashIn();
            Answered();
            // The refusal of an already cashed-in season is the same error as for a season still
            // running.
            Assert.Equal("seasonNotOver", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
        }

        [Fact]
        public void RefusedCashInClosesItsPopup()
        {
            // A cash-in popup (launched as the missed popups launch it) for a season not over: the backend refuses it,
            // and the popup, with no chest to open, goes.
            Answered();
            SeasonCashInPopupController popup = SeasonCashInPopupController.Launch();
            // Launch only builds the popup, and LaunchPopup shows it, as in the popup tests.
            PopupManager.LaunchPopup(popup);
            popup.OnCashInButtonPressed();
            Answered();
            Assert.Equal("seasonNotOver", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
            // Unity's == makes the destroyed popup equal null.
            Assert.True(BootTests.Pump(() => popup == null), "the popup goes");
            PopupManager.Instance.CloseAllPopups();
        }
    }
}
