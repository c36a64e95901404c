/*
 * Drives the game's social features against a second player whose commands go as JSON envelopes to
 * the backend's /cmd endpoint, while the game's own player acts through its screens, popups and
 * managers. Each test logs the second player in, which sets the UID and nonce that every later
 * envelope carries. The game then asks for friendship, the second player accepts the request from
 * its inbox and sends gold, and the test pumps frames until the game's state shows the result.
 * Each test ends by removing the friends it made and reopening the home screen.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using FriendInvitePopup = global::UI.Screens.FriendInvitePopup;
using AddFriendPopup = global::UI.Screens.AddFriendPopup;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// Friends, gifts and the leaderboard with a second player of the backend stand-in (another device, which answers
    /// over the backend's own protocol): added by code from the friends screen, accepted, sent gold, ranked, removed.
    /// </summary>
    [Collection("Game")]
    public class SocialTests
    {
        /// <summary>
        /// Held for the backend's URL and for the home-screen setup in the constructor.
        /// </summary>
        private readonly BootFixture boot;
        private readonly UIManager ui;
        /// <summary>
        /// One client shared by all instances; each send blocks on .Result, so a command's reply is
        /// parsed before the test goes on.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        public SocialTests(BootFixture boot)
        {
            this.boot = boot;
            // AtHome leaves the game on its home screen and gives the UIManager that later screen
            // changes go through.
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>The second player: a command sent as its own client would (login makes it, on a device of its own).</summary>
        private string uid = string.Empty;
        /// <summary>
        /// Raised before each send and replaced by the login reply's value, so a login answered
        /// with Nonce 5 makes the next command send 6.
        /// </summary>
        private long nonce;
        /// <summary>
        /// Numbers for the next send only: set by the overload above, then read and cleared by the
        /// shared path.
        /// </summary>
        private long[] ints;

        /// <summary>A command of the second player with numbers (CardMessageMulti's Ints) besides its strings.</summary>
        internal JsonNode Other(string cmd, long[] ints, params string[] strs)
        {
            // Stored before delegating so the shared path adds them to this one envelope.
            this.ints = ints;
            return Other(cmd, strs);
        }

        internal JsonNode Other(string cmd, params string[] strs)
        {
            var envelope = new JsonObject
            {
                ["UID"] = uid, ["Nonce"] = ++nonce, ["Cmd"] = cmd,
                ["Msg"] = new JsonObject { ["Strs"] = new JsonArray(strs.Select(s => (JsonNode)s).ToArray()) }
            };
            // For these commands the strings go as IDs instead of Strs, beside an Ints array
            // holding 1.
            if (cmd == "respondToFriendRequest" || cmd == "actionPost" || cmd == "joinCartel" || cmd == "cartelAcceptReward" || cmd == "cartelDonateTroops")
            {
                envelope["Msg"] = new JsonObject { ["Ints"] = new JsonArray(1), ["IDs"] = new JsonArray(strs.Select(s => (JsonNode)s).ToArray()) };
            }
            // Given numbers replace that Ints array; clearing them keeps the next command from
            // sending them again.
            if (ints != null)
            {
                envelope["Msg"]["Ints"] = new JsonArray(ints.Select(i => (JsonNode)i).ToArray());
                ints = null;
            }
            // Trimming a trailing '/' keeps the path from becoming '//cmd'.
            string body = http.PostAsync(boot.Backend.Url.TrimEnd('/') + "/cmd", new StringContent(envelope.ToJsonString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            JsonNode reply = JsonNode.Parse(body);
            // Only the login reply sets the session, so any command sent before a login carries
            // the empty UID.
            if (cmd == "login")
            {
                uid = (string)reply["UID"];
                nonce = (long)reply["Nonce"];
            }
            return reply;
        }

        /// <summary>The friends screen's invite popup: the code typed, the add-friend popup's Add.</summary>
        private void AddByCode(string code)
        {
            ui.OpenFromNavbar("SocialTabs/FriendsScreenRoot");
            Assert.True(BootTests.Pump(() => ui.currentScreen == "SocialTabs/FriendsScreenRoot" && !ui.isLoadingScreen() && Object.FindObjectOfType<global::UI.Screens.FriendsUI>() != null), "the friends screen is shown");
            Object.FindObjectOfType<global::UI.Screens.FriendsUI>().OpenFriendInvitePopup();
            TouchScreenKeyboard.Typed = code;
            Object.FindObjectOfType<global::UI.Screens.InviteUI>().InsertCode();
            // One frame runs with no condition first; only then is the request queue awaited to
            // drain.
            BootTests.Pump(() => false, 1);
            Assert.True(BootTests.Pump(() => MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() == 0), "the code is looked up");
            ((FriendInvitePopup)PopupManager.Instance.CurrentPopup).CloseButtonPressed();
        }

        [Fact]
        public void FriendIsAddedByCodeAcceptedSentGoldRankedAndRemoved()
        {
            // The second player logs in on its own device; getProfile's AdminID is the code the
            // game types to find it.
            Other("login", "1", "second-device");
            string code = (string)Other("getProfile")["Profile"]["AdminID"];

            // A code nobody has: the game's social error.
            AddByCode("ZZZZZZZZZZZZZ");
            // An unknown code ends in a GenericPopup whose texts include "No such player".
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is GenericPopup), "the error is shown");
            Assert.Contains(PopupManager.Instance.CurrentPopup.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.text == "No such player");
            PopupManager.Instance.CloseAllPopups();

            AddByCode(code);
            // A known code opens the add-friend popup instead; its Add leaves the friend listed as
            // INVITE_SENT.
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is AddFriendPopup), "the player is found");
            ((AddFriendPopup)PopupManager.Instance.CurrentPopup).OnAddFriend();
            Assert.True(BootTests.Pump(() => FriendsManager.Instance.GetFriend(code)?.friendType == FriendType.INVITE_SENT), "the request is sent");

            // The second player finds the request in its inbox and accepts it.
            JsonNode request = Other("postBox")["Messages"].AsArray().Single(m => (int)m["MsgType"] == (int)MetaMessageType.MsgTypeFriendRequestAccept);
            // Single requires exactly one friend-request message in the second player's inbox; its
            // InternalID answers it.
            Other("respondToFriendRequest", (string)request["InternalID"]);
            // The game refetches its friends, so the entry turns from INVITE_SENT to FRIEND.
            FriendsManager.Instance.GetFriends(null);
            Assert.True(BootTests.Pump(() => FriendsManager.Instance.GetFriend(code)?.friendType == FriendType.FRIEND), "they are friends");

            // The friend's gift in the inbox lights the social badge (as the navbar does at a start).
            Other("sendGold", Profile.AdminID());
            // The badge starts inactive, so only SetInboxBadges finding the waiting gift can
            // switch it on.
            var badge = new GameObject("badge");
            badge.SetActive(false);
            global::UI.Screens.SocialUI.SetInboxBadges(badge);
            Assert.True(BootTests.Pump(() => badge.activeSelf), "the gift is waiting");

            // Gold sent (GiftsUI's request), once a day.
            bool? sent = null;
            // The callback's value is stored, and HasValue alone shows that an answer came.
            Profile.SendGold(new[] { code }, error => sent = error);
            Assert.True(BootTests.Pump(() => sent.HasValue), "the gift is sent");
            sent = null;
            Profile.SendGold(new[] { code }, error => sent = error);
            Assert.True(BootTests.Pump(() => sent.HasValue), "the second gift is answered");
            // A second gift to the same friend on the same day is answered with this error string.
            Assert.Equal("SocialError=Gift already sent today", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());

            // The leaderboard ranks both players by trophies.
            Profile.RequestGlobalLB(null);
            // Waits until the global leaderboard has arrived and includes the friend.
            Assert.True(BootTests.Pump(() => Profile.LBGlobal != null && Profile.LBGlobal.TopN.Any(e => e.PlayerAdminID == code)), "the leaderboard came");
            var honours = Profile.LBGlobal.TopN.Select(e => e.PlayerHonor).ToList();
            // The TopN honours must already be in descending order.
            Assert.Equal(honours.OrderByDescending(h => h), honours);
            Assert.Contains(Profile.LBGlobal.TopN, e => e.PlayerAdminID == Profile.AdminID());

            bool? removed = null;
            Profile.RequestRemoveFriend(code, error => removed = error);
            // Waits for both the callback and the friend's disappearance from FriendsManager.
            Assert.True(BootTests.Pump(() => removed.HasValue && FriendsManager.Instance.GetFriend(code) == null), "the friend is removed");

            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }

        /// <summary>A new player (a device of its own) becomes a friend and sends gold; gives its code.</summary>
        private string FriendSendingGold(string device)
        {
            // Clearing the UID makes the login below start a new session, so each call brings in a
            // different second player.
            uid = string.Empty;
            Other("login", "1", device);
            string code = (string)Other("getProfile")["Profile"]["AdminID"];
            bool? added = null;
            // The request goes through ProfileManager directly rather than the invite popup.
            Profile.RequestAddFriend(code, error => added = error);
            Assert.True(BootTests.Pump(() => added.HasValue), "the request is sent");
            JsonNode request = Other("postBox")["Messages"].AsArray().Single(m => (int)m["MsgType"] == (int)MetaMessageType.MsgTypeFriendRequestAccept);
            Other("respondToFriendRequest", (string)request["InternalID"]);
            // The new friend's gift to the game's own player is what the gifts tab lists.
            Other("sendGold", Profile.AdminID());
            return code;
        }

        /// <summary>Two new friends' gifts on the social screen's gifts tab; one is accepted (its row's button).</summary>
        private global::UI.Screens.GiftsUI AcceptOneOfTwoGifts(string[] friends, out global::UI.Screens.FriendlyGift[] rows)
        {
            FriendsManager.Instance.GetFriends(null);
            // Every given code must be a FRIEND before the screen opens, so both gifts can be
            // listed.
            Assert.True(BootTests.Pump(() => friends.All(code => FriendsManager.Instance.GetFriend(code)?.friendType == FriendType.FRIEND)), "they are friends");
            ui.OpenFromNavbar("SocialTabs/FriendsScreenRoot");
            Assert.True(BootTests.Pump(() => ui.currentScreen == "SocialTabs/FriendsScreenRoot" && !ui.isLoadingScreen() && Object.FindObjectOfType<global::UI.Screens.GiftsUI>() != null), "the gifts tab is shown");
            var gifts = Object.FindObjectOfType<global::UI.Screens.GiftsUI>();
            // Waits until exactly two gift rows exist.
            Assert.True(BootTests.Pump(() => gifts.GetComponentsInChildren<global::UI.Screens.FriendlyGift>().Length == 2), "both gifts are listed");
            rows = gifts.GetComponentsInChildren<global::UI.Screens.FriendlyGift>();
            gifts.OnAcceptFriendGift(rows[0]);
            // Unity's == reports a destroyed object as null, so the wait below ends once the
            // accepted row is gone and no request is queued.
            global::UI.Screens.FriendlyGift accepted = rows[0];
            Assert.True(BootTests.Pump(() => accepted == null && MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() == 0), "the gift is accepted");
            // One more frame runs before the gifts tab is handed back.
            BootTests.Pump(() => false, 1);
            return gifts;
        }

        /// <summary>
        /// Removes each friend in turn, waiting for each removal, then returns home.
        /// </summary>
        private void RemoveFriends(string[] friends)
        {
            foreach (string code in friends)
            {
                bool? removed = null;
                Profile.RequestRemoveFriend(code, error => removed = error);
                Assert.True(BootTests.Pump(() => removed.HasValue && FriendsManager.Instance.GetFriend(code) == null), "the friend is removed");
            }
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }

        [Fact]
        public void AcceptingOneOfTwoGiftsListsTheOtherOnce()
        {
            // Two distinct devices give two friends, each with one gift waiting.
            string[] friends = { FriendSendingGold("gift-device-1"), FriendSendingGold("gift-device-2") };
            var gifts = AcceptOneOfTwoGifts(friends, out global::UI.Screens.FriendlyGift[] rows);
            global::UI.Screens.FriendlyGift[] left = gifts.GetComponentsInChildren<global::UI.Screens.FriendlyGift>();
            Assert.Single(left);
            // The one row left belongs to the second, unaccepted gift.
            Assert.Equal(rows[1].GetGift().senderID, left[0].GetGift().senderID);
            RemoveFriends(friends);
        }

        [Fact]
        public void AcceptingOneOfTwoGiftsStreamsItsGoldOnly()
        {
            string[] friends = { FriendSendingGold("gift-device-3"), FriendSendingGold("gift-device-4") };
            // Gold before accepting; afterwards it must have risen by exactly the accepted gift's
            // cardCount.
            long gold = Profile.Gold();
            AcceptOneOfTwoGifts(friends, out global::UI.Screens.FriendlyGift[] rows);
            Assert.Equal(gold + rows[0].GetGift().cardCount, Profile.Gold());
            // The top bar's gold shows the new total in the game's number format.
            Assert.Equal(LocalisationManager.Instance.FormatIntToString(Profile.Gold()), GlobalMenuController.Instance.GoldValue.text);
            RemoveFriends(friends);
        }
    }
}
