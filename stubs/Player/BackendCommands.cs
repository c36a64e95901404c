// Stand-in for the game's backend, not this project's: the commands it answers, each computed from the request and
// the stored profile. A command it does not know is refused with a LinkError "unknownCommand".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Player
{
    public sealed partial class Backend
    {
        // The payload of a command: CardMessageMulti's Strs, Ints and IDs.
        private sealed class Message
        {
            public readonly string[] Strs;
            public readonly long[] Ints;
            public readonly string[] IDs;

            public Message(JsonObject msg)
            {
                Strs = Read(msg, "Strs", n => n == null ? null : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)n : n.ToJsonString());
                Ints = Read(msg, "Ints", n => n == null ? 0L : (long)n.AsValue().GetValue<double>());
                IDs = Read(msg, "IDs", n => n == null ? null : n is JsonObject o ? (string)o.First().Value : (string)n);
            }

            private static T[] Read<T>(JsonObject msg, string key, Func<JsonNode, T> item)
            {
                return msg != null && msg[key] is JsonArray array ? array.Select(item).ToArray() : new T[0];
            }

            public string Str(int i) { return i < Strs.Length ? Strs[i] : null; }
            public long Int(int i) { return i < Ints.Length ? Ints[i] : 0; }
            public string ID(int i) { return i < IDs.Length ? IDs[i] : null; }
        }

        private sealed class Refusal : Exception
        {
            public readonly string Type;
            public readonly string Key;
            public readonly string Text;

            public Refusal(string type, string key, string text = null) : base(key)
            {
                Type = type;
                Key = key;
                Text = text;
            }
        }

        // What a command answers besides the profile: the lines of the reply.
        private sealed class Result
        {
            private readonly JsonObject reply;
            private readonly List<string> summary = new List<string>();

            public Result(JsonObject reply) { this.reply = reply; }

            public Refusal Error;

            public string Summary { get { return string.Join(", ", summary); } }

            public void Note(string text) { summary.Add(text); }

            public void Line(string key, JsonNode value) { reply[key] = value; }

            public void Response(params string[] strs) { reply["Response"] = Backend.Response(strs); }

            public void NewCard(JsonObject card)
            {
                if (!(reply["NewCards"] is JsonArray list))
                {
                    reply["NewCards"] = list = new JsonArray();
                }
                list.Add((string)card["IID"]);
            }

            public void Reward(string friendlyID)
            {
                if (!(reply["Rewards"] is JsonObject rewards))
                {
                    reply["Rewards"] = rewards = new JsonObject { ["FriendlyIDs"] = new JsonArray() };
                }
                rewards["FriendlyIDs"].AsArray().Add(friendlyID);
                summary.Add("+" + friendlyID);
            }
        }

        //==================================================================================
        private void Run(string cmd, Message msg, Account player, Result result)
        {
            JsonObject profile = player.Profile;
            switch (cmd)
            {
                case "rewardPoll":
                    // the quests a match moved on (once the day's were drawn)
                    if (Quests(player).Count > 0)
                    {
                        result.Line("Quests", QuestsLine(player, false));
                    }
                    return;

                case "personalLeague":
                    if ((bool)profile["LeaguesUnlocked"])
                    {
                        result.Line("PersonalLeague", LeagueLine(player));
                    }
                    return;

                case "getProfile":
                case "purchasePreValidate":
                    return;

                // the market's natural reset, once a day (after midnight, server time, as BlackMarketManager has it)
                case "blackMarketLogin":
                    if (Long(profile["LastNaturalBMReset"]) < new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds())
                    {
                        profile["LastNaturalBMReset"] = NowSeconds();
                        BlackMarket(player, true);
                    }
                    return;

                // the debug option: the last natural reset a day back, so that the next login resets the market
                case "debugBMresetTime":
                    profile["LastNaturalBMReset"] = NowSeconds() - 24 * 3600;
                    return;

                case "updateTutorialStage":
                    profile["TutorialStage"] = (int)msg.Int(0);
                    result.Note("tutorial stage " + msg.Int(0));
                    // the stage's reward (data/Backend.json's TutorialRewards): the wagered battle's pot, once it is won
                    foreach (string reward in Strings(starting["TutorialRewards"]?[msg.Int(0).ToString()]))
                    {
                        Give(player, reward, result);
                    }
                    return;

                case "profileRename":
                    if (string.IsNullOrEmpty(msg.Str(0)) || Uri.UnescapeDataString(msg.Str(0)).Trim().Length == 0)
                    {
                        throw new Refusal("SocialError", "invalidName");
                    }
                    profile["Name"] = msg.Str(0);
                    result.Note("name " + Uri.UnescapeDataString(msg.Str(0)));
                    return;

                case "tosConfirm":
                    // the terms of the backend's TermsVersion setting are confirmed
                    player.State["TermsConfirmed"] = Int(Setting("TermsVersion"));
                    result.Note("terms " + player.State["TermsConfirmed"]);
                    return;

                case "registerNotifications":
                    profile["PushNotifs"] = (int)msg.Int(0);
                    result.Note("notifications " + msg.Int(0));
                    return;

                case "purchaseItem":
                    PurchaseItem(player, msg.Str(0), result);
                    return;

                case "purchaseValidateGoogle2":
                    // no store receipt can be checked here: the purchase is not granted
                    throw new Refusal("GracefulFail", "receiptNotValid");

                case "pullFreeGacha":
                    PullFreeGacha(player, msg.Str(0), result);
                    return;

                case "pullRegularGacha":
                    PullRegularGacha(player, msg.ID(0), msg.Int(0) != 0, result);
                    return;

                case "levelUp":
                    LevelUp(player, msg.ID(0), result);
                    return;

                case "sellCards":
                    SellCards(player, msg.IDs, result);
                    return;

                case "validateAchievement":
                    ValidateAchievement(player, msg.Str(0), msg.Str(1), result);
                    return;

                case "seasonCashIn":
                    SeasonCashIn(player, result);
                    return;

                case "fetchQuests":
                    result.Line("Quests", QuestsLine(player, true));
                    return;

                case "claimQuests2":
                    ClaimQuest(player, msg.Str(0), result);
                    result.Line("Quests", QuestsLine(player, false));
                    return;

                case "refreshQuest":
                    RefreshQuest(player, msg.Str(0), result);
                    result.Line("Quests", QuestsLine(player, false));
                    return;

                case "debugUpdateQuests":
                {
                    JsonObject quest = Quest(player, msg.Str(0));
                    quest["Progress"] = (int)msg.Int(0);
                    quest["Claimed"] = msg.Int(1) != 0;
                    result.Line("Quests", QuestsLine(player, false));
                    return;
                }

                case "debugDeleteQuests":
                    player.State["Quests"] = new JsonArray();
                    return;

                case "debugFakeRefreshTime":
                {
                    long at = NowSeconds() + msg.Int(0) * 3600 + msg.Int(1) * 60 + msg.Int(2);
                    foreach (JsonNode quest in Quests(player))
                    {
                        quest["RefreshTime"] = at;
                    }
                    result.Line("Quests", QuestsLine(player, false));
                    return;
                }

                case "blackMarketItems":
                    result.Line("BlackMarket", BlackMarket(player, false));
                    return;

                case "refreshBlackMarketItems":
                case "debugResetBM":
                    if (cmd == "refreshBlackMarketItems")
                    {
                        // the refresh's price, as the client's Tweaks (costOfBMReset) tell it
                        Take(player, (string)starting["BlackMarketRefreshCost"]);
                    }
                    profile["LastNaturalBMReset"] = NowSeconds();
                    result.Line("BlackMarket", BlackMarket(player, true));
                    return;

                case "purchaseBlackMarketItem":
                    PurchaseBlackMarketItem(player, (int)msg.Int(0), result);
                    return;

                case "claimBonusMarketItem":
                    ClaimBonusMarketItem(player, result);
                    return;

                case "globalPost":
                case "postBox":
                    result.Line("Messages", Posts(player).DeepClone());
                    return;

                case "actionPost":
                case "dismissPost":
                    ActionPosts(player, msg.IDs, cmd == "actionPost", result);
                    result.Line("Messages", Posts(player).DeepClone());
                    return;

                case "consumeIngameNotifications":
                {
                    var consumed = new HashSet<string>(msg.IDs);
                    JsonArray notifications = IngameNotifications(player);
                    foreach (JsonNode notification in notifications.Where(n => consumed.Contains((string)n["InternalID"])).ToList())
                    {
                        notifications.Remove(notification);
                    }
                    break;
                }

                case "ingameNotifications":
                {
                    JsonArray notifications = IngameNotifications(player);
                    result.Line("IngameNotifications", new JsonObject { ["Hash"] = notifications.ToJsonString().GetHashCode(), ["Notifications"] = notifications.DeepClone() });
                    return;
                }

                case "CheckApplicationStatus":
                    result.Response(string.IsNullOrEmpty((string)profile["PendingApplication"]) ? "false" : "true");
                    return;

                case "generateCode":
                {
                    const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                    string code = new string(Enumerable.Range(0, 6).Select(i => letters[random.Next(letters.Length)]).ToArray());
                    var transfer = new JsonObject { ["Code"] = code, ["ValidTill"] = NowSeconds() + Int(starting["TransferCodeSeconds"], 600) };
                    player.State["TransferCode"] = transfer;
                    result.Line("TransferCode", transfer.DeepClone());
                    result.Note("code " + code);
                    return;
                }

                case "transferProfile":
                    TransferProfile(player, msg.Str(0), msg.Str(3), result);
                    return;

                // the clans (BackendClans.cs)
                case "createCartel2":
                case "changeCartelDetails2":
                case "findCartels":
                case "findCartelsAdvanced":
                case "recommendedCartels":
                case "findRandomCartels":
                case "cartelData":
                case "cartelMembers":
                case "cartelMember":
                case "joinCartel":
                case "cartelApplications":
                case "acceptCartelApplicant":
                case "changeCartelMemberRank":
                case "leaveCartel":
                case "cartelInvite":
                case "cartelUpdateChat":
                case "cartelChatPutNew":
                case "cartelRequestTroops":
                case "cartelDonateTroops":
                case "cartelAcceptReward":
                case "clanLB":
                    Clans(cmd, msg, player, result);
                    return;

                case "seasonInfo":
                    result.Line("SeasonInfo", SeasonLine(player));
                    return;

                case "getFriends":
                    result.Line("Friends", FriendsLine(player));
                    // FriendsManager's SocialSettings: the limits this backend keeps
                    var social = new JsonObject
                    {
                        ["coinsPerGift"] = Int(starting["CoinsPerGift"], 10), ["requestTroopTimeoutSec"] = Int(starting["CardRequestSeconds"], 3600),
                        ["goldPerCard"] = starting["GoldPerDonatedCard"]?.DeepClone(), ["cardsToRequest"] = new JsonArray(starting["CardsPerRequest"]?.DeepClone())
                    };
                    // and the others where the settings set them (maxFriends...)
                    foreach (var limit in Setting("SocialSettings")?.AsObject() ?? new JsonObject())
                    {
                        social[limit.Key] = limit.Value?.DeepClone();
                    }
                    result.Line("SocialSettings", social);
                    return;

                // a player is in the game while their last command is at most five minutes old
                case "playersActivityStatus":
                    result.Line("PlayersActivity", ActivityLine(player, msg.IDs));
                    return;

                case "peekProfile":
                    result.Line("ProfilePeek", Peek(Other(player, msg.IDs.FirstOrDefault(), true)));
                    return;

                case "addFriend":
                    AddFriend(player, Other(player, msg.Str(0), false));
                    return;

                case "respondToFriendRequest":
                    RespondToFriendRequest(player, msg.IDs.FirstOrDefault(), msg.Int(0) != 0);
                    result.Line("Messages", Posts(player).DeepClone());
                    return;

                case "removeFriend":
                {
                    Account other = Other(player, msg.Str(0), false);
                    Friends(player).Remove(other.Uid);
                    Friends(other).Remove(player.Uid);
                    Save(other);
                    result.Line("Friends", FriendsLine(player));
                    return;
                }

                case "sendGold":
                    foreach (string adminID in msg.Strs)
                    {
                        SendGold(player, Other(player, adminID, false));
                    }
                    result.Line("Friends", FriendsLine(player));
                    return;

                case "globalLB":
                case "personalLB":
                    Leaderboard(player, cmd == "globalLB", result);
                    return;

                default:
                    throw new Refusal("LinkError", "unknownCommand", cmd);
            }
        }

        //==================================================================================
        // Friends, gifts and leaderboards: other players stored on this backend, found by admin id (the invite code),
        // uid or analytics id. State.Friends: uid -> "friend" or "sent" (a request waiting); State.Posts: the inbox.
        //==================================================================================
        // The line PlayersActivity: when each of these players was last active, and whether they are in the game now.
        private JsonObject ActivityLine(Account player, IEnumerable<string> ids)
        {
            Account[] players = ids.Select(id => Other(player, id, true)).ToArray();
            return new JsonObject
            {
                ["ProfileIDs"] = new JsonArray(ids.Select(id => (JsonNode)id).ToArray()),
                ["Statuses"] = new JsonArray(players.Select(p => (JsonNode)new JsonObject
                {
                    ["LastActiveTime"] = Long(p.State["LastActive"]), ["IsInGame"] = InGame(p)
                }).ToArray())
            };
        }

        private Account Other(Account player, string id, bool self)
        {
            string code = (id ?? string.Empty).ToUpperInvariant();
            Account other = player.Uid.ToUpperInvariant() == code || (string)player.Profile["AdminID"] == code ? (self ? player : null)
                : AllAccounts().FirstOrDefault(a => a.Uid.ToUpperInvariant() == code || (string)a.Profile["AdminID"] == code || (string)a.Profile["AnalID"] == id);
            if (other == null)
            {
                throw new Refusal("SocialError", "SocialError", "No such player");
            }
            return other;
        }

        private static JsonObject Friends(Account player)
        {
            if (!(player.State["Friends"] is JsonObject friends))
            {
                player.State["Friends"] = friends = new JsonObject();
            }
            return friends;
        }

        private static JsonArray Posts(Account player)
        {
            if (!(player.State["Posts"] is JsonArray posts))
            {
                player.State["Posts"] = posts = new JsonArray();
            }
            return posts;
        }

        private void Post(Account to, int type, int group, params string[] strs)
        {
            Posts(to).Add(new JsonObject
            {
                ["InternalID"] = "m" + to.NextIID++,
                ["TimeStamp"] = NowSeconds(),
                ["MsgType"] = type,
                ["Strs"] = new JsonArray(strs.Select(text => (JsonNode)Uri.EscapeDataString(text ?? string.Empty)).ToArray()),
                ["Flags"] = group
            });
        }

        private static JsonArray IngameNotifications(Account player)
        {
            if (!(player.State["IngameNotifications"] is JsonArray notifications))
            {
                player.State["IngameNotifications"] = notifications = new JsonArray();
            }
            return notifications;
        }

        // An in-game notification (ResponseIngameNotification), kept until the player's client consumes it. IngameNotifType:
        // 0 cards sent by a clan mate to the player's card request (ChatMessage), 1 a quest's progress moved (QuestsUpdated).
        private void Notify(Account to, int type, string[] strs, long[] ints)
        {
            IngameNotifications(to).Add(new JsonObject
            {
                ["InternalID"] = "n" + to.NextIID++,
                ["TimeStamp"] = NowSeconds(),
                ["NotifType"] = type,
                ["Strs"] = new JsonArray(strs.Select(text => (JsonNode)text).ToArray()),
                ["Ints"] = new JsonArray(ints.Select(i => (JsonNode)i).ToArray())
            });
        }

        private long Trophies(Account player)
        {
            return CardList(player, "trophy").Sum(card => Long(card["Value"]));
        }

        private bool InGame(Account player)
        {
            return NowSeconds() - Long(player.State["LastActive"]) <= 300;
        }

        private JsonObject Peek(Account other)
        {
            return new JsonObject
            {
                ["AdminID"] = (string)other.Profile["AdminID"],
                ["Name"] = Uri.UnescapeDataString((string)other.Profile["Name"]),
                ["Avatar"] = (string)other.Profile["AvatarName"],
                ["ChipCount"] = Trophies(other),
                ["CartelName"] = CartelName(other),
                ["Cards"] = new JsonArray(CardList(other, "creep").Select(card => (JsonNode)(string)card["FID"]).ToArray()),
                ["Stats"] = other.Profile["Stats"]?.DeepClone()
            };
        }

        // A request to be friends: waits in the other's inbox (name, avatar, the sender's uid) until answered.
        private void AddFriend(Account player, Account other)
        {
            if (Friends(player).ContainsKey(other.Uid))
            {
                throw new Refusal("SocialError", "SocialError", "Already friends");
            }
            Friends(player)[other.Uid] = "sent";
            Post(other, MetaMessageTypeFriendRequest, 0, Uri.UnescapeDataString((string)player.Profile["Name"]), (string)player.Profile["AvatarName"], player.Uid);
            Save(other);
        }

        private const int MetaMessageTypeFriendRequest = 10, MetaMessageTypeRequestedCard = 8, InboxGifts = 3;

        private void RespondToFriendRequest(Account player, string messageID, bool accepted)
        {
            JsonObject request = Posts(player).OfType<JsonObject>().FirstOrDefault(m => (string)m["InternalID"] == messageID);
            if (request == null)
            {
                throw new Refusal("SocialError", "SocialError", "No such request");
            }
            Posts(player).Remove(request);
            Account sender = Load(Uri.UnescapeDataString((string)request["Strs"][2]));
            if (sender == null || (string)Friends(sender)[player.Uid] != "sent")
            {
                throw new Refusal("SocialError", "SocialError", "Other player has deleted invite");
            }
            if (accepted)
            {
                Friends(sender)[player.Uid] = "friend";
                Friends(player)[sender.Uid] = "friend";
            }
            else
            {
                Friends(sender).Remove(player.Uid);
            }
            Save(sender);
        }

        // The friends and the requests sent (FriendType INGAME 0, INVITE_SENT 2), with when a gift may next be sent.
        private JsonArray FriendsLine(Account player)
        {
            var list = new JsonArray();
            foreach (var friend in Friends(player).ToList())
            {
                Account other = Load(friend.Key);
                if (other == null)
                {
                    continue;
                }
                long sent = Long(player.State["GiftsSent"]?[friend.Key]);
                list.Add(new JsonObject
                {
                    ["adminID"] = (string)other.Profile["AdminID"],
                    ["profileID"] = other.Uid,
                    ["name"] = (string)other.Profile["Name"],
                    ["avatar"] = (string)other.Profile["AvatarName"],
                    ["clanName"] = CartelName(other),
                    ["trophies"] = Trophies(other),
                    ["friendType"] = (string)friend.Value == "friend" ? 0 : 2,
                    ["online"] = InGame(other),
                    ["lastActive"] = Long(other.Profile["LastLogin"]),
                    ["claimDate"] = sent == 0 ? null : (JsonNode)(sent + 24 * 3600)
                });
            }
            return list;
        }

        // A friend's gift of gold (SocialSettings' coinsPerGift), once a day: it waits in the friend's inbox.
        private void SendGold(Account player, Account friend)
        {
            if ((string)Friends(player)[friend.Uid] != "friend")
            {
                throw new Refusal("SocialError", "SocialError", "Not a friend");
            }
            if (!(player.State["GiftsSent"] is JsonObject sent))
            {
                player.State["GiftsSent"] = sent = new JsonObject();
            }
            if (Long(sent[friend.Uid]) + 24 * 3600 > NowSeconds())
            {
                throw new Refusal("SocialError", "SocialError", "Gift already sent today");
            }
            sent[friend.Uid] = NowSeconds();
            JsonNode stats = player.Profile["Stats"];
            stats["GiftsSent"] = Int(stats["GiftsSent"]) + 1;
            Post(friend, MetaMessageTypeRequestedCard, InboxGifts, "commodityGold", Int(starting["CoinsPerGift"], 10).ToString(),
                (string)player.Profile["AdminID"], Uri.UnescapeDataString((string)player.Profile["Name"]), (string)player.Profile["AvatarName"], CartelName(player));
            // a friend's gift is taken from its sending on
            Posts(friend).Last()["ClaimDate"] = NowSeconds();
            Save(friend);
        }

        // An actioned post pays what it holds (a gift's card and count); a dismissed one is gone.
        private void ActionPosts(Account player, string[] ids, bool action, Result result)
        {
            foreach (JsonObject post in Posts(player).OfType<JsonObject>().Where(m => ids.Contains((string)m["InternalID"])).ToList())
            {
                Posts(player).Remove(post);
                if (action && Int(post["MsgType"]) == MetaMessageTypeRequestedCard)
                {
                    Give(player, Uri.UnescapeDataString((string)post["Strs"][0]) + ":" + Uri.UnescapeDataString((string)post["Strs"][1]), result);
                }
            }
        }

        // Every player of this backend by trophies: the global board (LBGlobal) or the trophies board (LBPersonal).
        private void Leaderboard(Account player, bool global, Result result)
        {
            List<Account> ranked = AllAccounts().OrderByDescending(Trophies).ToList();
            int ours = ranked.FindIndex(a => a.Uid == player.Uid) + 1;
            JsonArray entries = global
                ? new JsonArray(ranked.Select((a, i) => (JsonNode)new JsonObject
                {
                    ["PlayerAdminID"] = (string)a.Profile["AdminID"], ["PlayerEncodedName"] = (string)a.Profile["Name"],
                    ["PlayerIcon"] = AvatarNumber(a), ["PlayerHonor"] = Trophies(a), ["Rank"] = i + 1
                }).ToArray())
                : new JsonArray(ranked.Select(a => (JsonNode)new JsonObject
                {
                    ["ProfileID"] = a.Uid, ["Name"] = (string)a.Profile["Name"], ["Avatar"] = (string)a.Profile["AvatarName"], ["Value"] = Trophies(a)
                }).ToArray());
            result.Line(global ? "LBGlobal" : "LBPersonal", new JsonObject
            {
                ["OurPosition"] = ours, ["TopN"] = Board(entries, 0, LeaderboardTop),
                ["AroundUs"] = Board(entries, ours - 1 - LeaderboardAround, ours + LeaderboardAround), ["LastUpdated"] = NowSeconds()
            });
        }

        // A board shows its first entries, then those around the player's (or clan's) own rank.
        private const int LeaderboardTop = 100, LeaderboardAround = 5;

        // The entries of a ranked board from one index up to another (both kept within it).
        private static JsonArray Board(JsonArray entries, int from, int to)
        {
            from = Math.Max(0, from);
            return new JsonArray(entries.Skip(from).Take(Math.Min(entries.Count, to) - from).Select(e => e.DeepClone()).ToArray());
        }

        // The leaderboard's icon: the number of the player's avatar ("Avatars/" + PlayerIcon, as LeaderboardsUI loads it).
        private static short AvatarNumber(Account player)
        {
            short number;
            return short.TryParse(((string)player.Profile["AvatarName"] ?? string.Empty).Replace("Avatars/", string.Empty), out number) ? number : (short)0;
        }

        //==================================================================================
        private void PurchaseItem(Account player, string id, Result result)
        {
            JsonObject item = DataItems("Purchase.JSON").OfType<JsonObject>().FirstOrDefault(i => (string)i["id"] == id);
            if (item == null)
            {
                throw new Refusal("GracefulFail", "noSuchItem", id);
            }
            foreach (string cost in Strings(item["costs"]))
            {
                Take(player, cost);
            }
            foreach (string good in Strings(item["items"]))
            {
                Give(player, good, result);
            }
            result.Note("bought " + id + " for " + string.Join(" ", Strings(item["costs"])));
        }

        // A free or keyed chest: the misc card says when it is free again (LevelUpTime) and what it costs (keys).
        private void PullFreeGacha(Account player, string fid, Result result)
        {
            JsonObject def = Definition(fid);
            JsonObject card = FindByFriendlyID(player, fid);
            if (card == null)
            {
                card = NewCard(player, fid, 1);
                CardList(player, CardType(fid)).Add(card);
            }
            if (card["LevelUpTime"] != null && (long)card["LevelUpTime"] > NowSeconds())
            {
                throw new Refusal("GracefulFail", "notReady", fid);
            }
            foreach (string cost in def == null ? new string[0] : Strings(def["levelUpCost"]))
            {
                Take(player, cost);
            }
            string[] data = def == null ? new string[0] : Strings(def["stringData"]);
            string chest = data.FirstOrDefault(s => CardType(s) == "chest") ?? Catalogue().Values.Where(d => (string)d["cardType"] == "chest").Select(d => (string)d["friendlyID"]).FirstOrDefault();
            if (chest != null)
            {
                OpenChest(player, chest, result);
            }
            int wait = def == null ? 0 : Int(def["levelUpTime"]);
            card["LevelUpTime"] = NowSeconds() + wait;
            result.Note("opened " + fid);
        }

        // A held chest: a locked one starts unlocking; one whose unlocking is over, or one of the kind that opens at
        // once, opens; for gems (skip) one opens before its time.
        private void PullRegularGacha(Account player, string iid, bool skip, Result result)
        {
            JsonObject chest = FindCard(player, iid);
            if (chest == null || CardType((string)chest["FID"]) != "chest")
            {
                throw new Refusal("GracefulFail", "noSuchChest", iid);
            }
            long now = NowSeconds();
            JsonObject def = Definition((string)chest["FID"]);
            string opened = (string)def?["levelUpID"];
            bool ready = string.IsNullOrEmpty(opened) || (chest["LevelUpTime"] != null && (long)chest["LevelUpTime"] <= now);
            if (!ready && !skip)
            {
                if (chest["LevelUpTime"] != null)
                {
                    throw new Refusal("GracefulFail", "chestLocked", iid);
                }
                chest["LevelUpTime"] = now + Int(def["levelUpTime"]);
                result.Note(chest["FID"] + " unlocking");
                return;
            }
            if (!ready)
            {
                long seconds = chest["LevelUpTime"] != null ? (long)chest["LevelUpTime"] - now : Int(def["levelUpTime"]);
                // a gem for each started period of the Tweaks' minutesPerGemConversion
                long period = 60L * Int(ReadJson(FindDataFile("Tweaks.JSON"))["minutesPerGemConversion"], 10);
                long gems = (seconds + period - 1) / period;
                Take(player, "commodityGem:" + gems);
                result.Note("skipped for " + gems + " gems");
            }
            RemoveCard(player, chest);
            OpenChest(player, string.IsNullOrEmpty(opened) ? (string)chest["FID"] : opened, result);
        }

        // The gold and cards of a chest's opened kind: its guaranteed rares, epics and mythics, the rest from every
        // troop and spell card of its arena.
        private void OpenChest(Account player, string chestFID, Result result)
        {
            JsonObject def = Definition(chestFID);
            int minGold = Int(def?["minGold"], 10);
            int maxGold = Math.Max(minGold, Int(def?["maxGold"], 20));
            int cards = Int(def?["totalCards"], 3);
            Give(player, "commodityGold:" + random.Next(minGold, maxGold + 1), result);

            List<JsonObject> pool = Catalogue().Values
                .Where(d => (string)d["cardType"] == "creep" && ((string)d["friendlyID"]).EndsWith("_0", StringComparison.Ordinal))
                .Where(d => Int(d["discoveryArena"]) <= Int(def?["arena"]))
                .ToList();
            var drawn = new List<string>();
            foreach (var guaranteed in new[] { ("rare", "guaranteedRares"), ("epic", "guaranteedEpics"), ("mythic", "guaranteedMythics") })
            {
                List<JsonObject> ofRarity = pool.Where(d => (string)d["rarity"] == guaranteed.Item1).ToList();
                for (int i = 0; i < Int(def?[guaranteed.Item2]) && ofRarity.Count > 0 && drawn.Count < cards; i++)
                {
                    drawn.Add((string)ofRarity[random.Next(ofRarity.Count)]["friendlyID"]);
                }
            }
            while (drawn.Count < cards && pool.Count > 0)
            {
                drawn.Add((string)pool[random.Next(pool.Count)]["friendlyID"]);
            }
            foreach (var card in drawn.GroupBy(f => f))
            {
                Give(player, card.Key + ":" + card.Count(), result);
            }
            result?.Note("opened " + chestFID);
        }

        // A card pays its levelUpCost and becomes its levelUpID.
        private void LevelUp(Account player, string iid, Result result)
        {
            JsonObject card = FindCard(player, iid);
            if (card == null)
            {
                throw new Refusal("GracefulFail", "noSuchCard", iid);
            }
            string fid = (string)card["FID"];
            JsonObject def = Definition(fid);
            string next = def == null ? null : (string)def["levelUpID"];
            if (string.IsNullOrEmpty(next))
            {
                throw new Refusal("GracefulFail", "maxLevel", fid);
            }
            // the card's own copies (VS) first, then the goods (gold)
            string[] costs = Strings(def["levelUpCost"]);
            string own = costs.FirstOrDefault(c => c.Split(':')[0] == fid);
            long needed = own == null ? 0 : long.Parse(own.Split(':')[1]);
            long held = card["VS"] == null ? 0 : (long)card["VS"];
            if (held < needed)
            {
                throw new Refusal("GracefulFail", "notEnough", fid);
            }
            foreach (string cost in costs.Where(c => c != own))
            {
                Take(player, cost);
            }
            card["VS"] = held - needed;
            card["FID"] = next;
            result.Note(fid + " -> " + next);
        }

        // Sold cards (arena rewards, misc cards) pay out their rewards and are gone.
        private void SellCards(Account player, string[] iids, Result result)
        {
            foreach (string iid in iids)
            {
                JsonObject card = FindCard(player, iid);
                if (card == null)
                {
                    throw new Refusal("GracefulFail", "noSuchCard", iid);
                }
                JsonObject def = Definition((string)card["FID"]);
                RemoveCard(player, card);
                foreach (string reward in def == null ? new string[0] : Strings(def["rewards"] ?? def["sellReward"]))
                {
                    Give(player, reward, result);
                    if (CardType((string)card["FID"]) == "arenaReward" && reward.StartsWith("commodityGold:", StringComparison.Ordinal))
                    {
                        // a match's gold counts in the player's league
                        League(player)["Gold"] = Long(League(player)["Gold"]) + long.Parse(reward.Split(':')[1]);
                    }
                }
            }
        }

        private void ValidateAchievement(Account player, string id, string cardID, Result result)
        {
            JsonObject template = DataItems("AchievementTemplates.JSON").OfType<JsonObject>().FirstOrDefault(t => (string)t["ID"] == id);
            if (template == null || string.IsNullOrEmpty(cardID) || FindByFriendlyID(player, cardID) != null || !Achieved(player, template))
            {
                result.Response("false");
                return;
            }
            Give(player, cardID, result);
            string reward = (string)template["RewardCard"];
            if (!string.IsNullOrEmpty(reward))
            {
                Give(player, reward, result);
            }
            result.Response("true");
        }

        // An achievement's condition on the stored profile: Params name a statistic or profile value, or are numbers.
        private bool Achieved(Account player, JsonObject template)
        {
            string[] names = Strings(template["Params"]).ToArray();
            // a statistic not yet counted is 0
            Func<int, string> value = i => (player.Profile["Stats"]?[names[i]] ?? player.Profile[names[i]])?.ToJsonString()
                ?? (double.TryParse(names[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? names[i] : "0");
            switch ((string)template["CompareMethod"])
            {
                case "GreaterThan":
                    return double.Parse(value(0)) > double.Parse(value(1));
                case "Equals":
                    return double.Parse(value(0)) == double.Parse(value(1));
                case "IsTrue":
                    return value(0) == "true";
                case "IsFalse":
                    return value(0) != "true";
                default:
                    return false;
            }
        }

        // This device moves to the player whose transfer code it gives: its next login without a uid finds that
        // player. LinkError "2": no valid code of that text; "3": the code is this player's own.
        private void TransferProfile(Account player, string code, string device, Result result)
        {
            long now = NowSeconds();
            Account owner = AllAccounts().FirstOrDefault(a =>
                a.State["TransferCode"] is JsonObject t && (string)t["Code"] == (code ?? string.Empty).Trim().ToUpperInvariant() && (long)t["ValidTill"] > now);
            if (owner == null)
            {
                throw new Refusal("LinkError", "LinkError", "2");
            }
            if (owner.Uid == player.Uid)
            {
                throw new Refusal("LinkError", "LinkError", "3");
            }
            LinkDevice(device, owner.Uid);
            result.Note("device moves to " + owner.Uid);
        }

        //==================================================================================
        // Black market: the offers of data/Backend.json, each bought at most PurchaseLimit times until a refresh
        //==================================================================================
        private JsonObject BlackMarket(Account player, bool reset)
        {
            if (reset || !(player.State["BlackMarket"] is JsonArray) || player.State["BlackMarketBonus"] == null)
            {
                var offers = new JsonArray();
                List<string> troops = Catalogue().Keys.Where(fid => CardType(fid) == "creep" && fid.EndsWith("_0", StringComparison.Ordinal)).ToList();
                foreach (JsonObject offer in starting["BlackMarketOffers"].AsArray().OfType<JsonObject>())
                {
                    var copy = (JsonObject)offer.DeepClone();
                    copy["PurchasedCount"] = 0;
                    if (reset && (string)copy["Display"]["Style"] == "Card")
                    {
                        // a refreshed card slot offers a troop card drawn from the catalogue
                        string card = troops[random.Next(troops.Count)];
                        copy["CardFID"] = card;
                        copy["Display"]["CardFID"] = card;
                    }
                    offers.Add(copy);
                }
                player.State["BlackMarket"] = offers;
                player.State["BlackMarketBonus"] = starting["BlackMarketBonus"].DeepClone();
            }
            return new JsonObject { ["BonusItem"] = player.State["BlackMarketBonus"].DeepClone(), ["Offers"] = player.State["BlackMarket"].DeepClone() };
        }

        // The bonus item, once as many items were bought as its ProgressTotal: its chest is held, and the item opens it.
        private void ClaimBonusMarketItem(Account player, Result result)
        {
            BlackMarket(player, false);
            JsonNode bonus = player.State["BlackMarketBonus"];
            if ((bool)bonus["Claimed"] || Int(bonus["ProgressCurrent"]) < Int(bonus["ProgressTotal"]))
            {
                throw new Refusal("GracefulFail", "bonusNotReady");
            }
            Give(player, (string)bonus["CardFID"] + ":" + Math.Max(1, Int(bonus["Qty"], 1)), result, true);
            bonus["Claimed"] = true;
            result.Line("BlackMarketBonus", new JsonObject { ["BonusItem"] = bonus.DeepClone() });
        }

        private void PurchaseBlackMarketItem(Account player, int slot, Result result)
        {
            BlackMarket(player, false);
            JsonObject offer = player.State["BlackMarket"].AsArray().OfType<JsonObject>().FirstOrDefault(o => Int(o["SlotId"], -1) == slot);
            if (offer == null)
            {
                throw new Refusal("GracefulFail", "noSuchOffer", slot.ToString());
            }
            if (Int(offer["PurchasedCount"]) >= Int(offer["PurchaseLimit"], 1))
            {
                throw new Refusal("GracefulFail", "soldOut", slot.ToString());
            }
            // CurrencyType: 0 gold, 1 gems
            string currency = Int(offer["CurrencyType"]) == 1 ? "commodityGem" : "commodityGold";
            int cost = Int(offer["Cost"]);
            if (cost > 0)
            {
                Take(player, currency + ":" + cost);
            }
            // a chest bought here is held: the black market's item opens it (pullRegularGacha)
            Give(player, (string)offer["CardFID"] + ":" + Math.Max(1, Int(offer["Qty"], 1)), result, true);
            offer["PurchasedCount"] = Int(offer["PurchasedCount"]) + 1;
            // each item bought stamps the bonus item
            JsonNode bonus = player.State["BlackMarketBonus"];
            bonus["ProgressCurrent"] = Math.Min(Int(bonus["ProgressCurrent"]) + 1, Int(bonus["ProgressTotal"]));
            result.Line("BlackMarketUpdate", new JsonObject { ["UpdatedOffer"] = offer.DeepClone(), ["BonusItem"] = bonus.DeepClone() });
            result.Note("black market slot " + slot + " for " + currency + ":" + cost);
        }

        //==================================================================================
        // A match's start, from the game server stand-in: the arena joined (data/Arenas, the client's ArenaDefinition
        // assets) takes its wager from the player's battle chips, and is kept for the match's result
        //==================================================================================
        public void MatchStart(string uid, int arena)
        {
            lock (gate)
            {
                Account player = Load(uid);
                if (player == null)
                {
                    Log("match start for no player " + uid);
                    return;
                }
                long wager = Long(Arena(arena)?["chipWager"]);
                if (wager > 0)
                {
                    Take(player, "commodityBattleChip:" + wager);
                }
                player.State["MatchArena"] = arena;
                Save(player);
            }
            Log("match start " + uid + " in arena " + arena);
        }

        // The arena of that index in data/Arenas, or null.
        private JsonNode Arena(int index)
        {
            return Directory.GetFiles(Path.Combine(dataDir, "Arenas")).Select(ReadJson).FirstOrDefault(a => Int(a["index"]) == index);
        }

        //==================================================================================
        // A match's result, from the game server stand-in: the rewards of data/Backend.json's MatchRewards, and the
        // statistics and daily quests' progress (games won and played, troops deployed, towers destroyed)
        //==================================================================================
        public void MatchResult(string uid, string result, int cardsPlayed, int towersDestroyed)
        {
            lock (gate)
            {
                Account player = Load(uid);
                if (player == null)
                {
                    Log("match result for no player " + uid);
                    return;
                }
                foreach (string reward in Strings(starting["MatchRewards"]?[result]))
                {
                    Give(player, reward, null);
                }
                // the arena of the match's start pays its prize for a win and gives the wager back for a draw
                JsonNode arena = player.State["MatchArena"] == null ? null : Arena(Int(player.State["MatchArena"]));
                long chips = result == "Win" ? Long(arena?["chipReward"]) : result == "Draw" ? Long(arena?["chipWager"]) : 0;
                if (chips > 0)
                {
                    Give(player, "commodityBattleChip:" + chips, null);
                }
                player.State.Remove("MatchArena");
                Rank(player);
                Season(player);
                JsonNode stats = player.Profile["Stats"];
                stats["PlayerGamesPlayed"] = Int(stats["PlayerGamesPlayed"]) + 1;
                stats["PlayerWinCount"] = Int(stats["PlayerWinCount"]) + (result == "Win" ? 1 : 0);
                foreach (JsonObject quest in Quests(player).OfType<JsonObject>().Where(q => !(bool)q["Claimed"]))
                {
                    string type = (string)quest["Type"];
                    int done = type == "WIN_GAMES" ? (result == "Win" ? 1 : 0) : type == "PLAY_GAMES" ? 1
                        : type == "DEPLOY_RANDOM" ? cardsPlayed : type == "DESTROY_TOWERS" ? towersDestroyed : 0;
                    int before = Int(quest["Progress"]);
                    quest["Progress"] = Math.Min(Int(quest["Progress"]) + done, Int(quest["TargetAmount"]));
                    if (Int(quest["Progress"]) > before)
                    {
                        // the quest's progress, from and to, for the player's next notifications poll
                        Notify(player, 1, new[] { (string)quest["UID"] }, new long[] { before, Int(quest["Progress"]) });
                    }
                }
                Save(player);
            }
            Log("match result " + uid + ": " + result + ", " + cardsPlayed + " cards played, " + towersDestroyed + " towers destroyed");
        }

        //==================================================================================
        // Arenas, leagues and seasons
        //==================================================================================

        // The player's rank (the arena ladder's step) is the last of data/Backend.json's RankTrophies that their trophies
        // reach, and is kept once reached; the leagues open at the rank LeaguesRank (the client's minArenaForLeaderboards).
        private void Rank(Account player)
        {
            long trophies = Trophies(player);
            int rank = Math.Max((int)player.Profile["PlayerRank"], starting["RankTrophies"].AsArray().Count(t => Long(t) <= trophies) - 1);
            player.Profile["PlayerRank"] = rank;
            player.Profile["LeaguesUnlocked"] = rank >= Int(starting["LeaguesRank"]);
        }

        // A league runs a week (from Monday, UTC) among the players of one league rank whose leagues are open; the
        // places go by the gold that their matches brought in that week.
        private static long LeagueWeek()
        {
            return (NowSeconds() / 86400 + 3) / 7;
        }

        private static JsonObject League(Account player)
        {
            string id = "league" + (int)player.Profile["LeagueRank"] + "_" + LeagueWeek();
            if (!(player.State["League"] is JsonObject league) || (string)league["ID"] != id)
            {
                player.State["League"] = league = new JsonObject { ["ID"] = id, ["Gold"] = 0 };
            }
            return league;
        }

        private JsonObject LeagueLine(Account player)
        {
            int leagueRank = (int)player.Profile["LeagueRank"];
            List<Account> members = AllAccounts()
                .Where(a => (bool)a.Profile["LeaguesUnlocked"] && (int)a.Profile["LeagueRank"] == leagueRank)
                .OrderByDescending(a => a.Uid == player.Uid ? Long(League(player)["Gold"]) : Long(League(a)["Gold"]))
                .ThenBy(a => (string)a.Profile["Name"])
                .ToList();
            int place = members.FindIndex(a => a.Uid == player.Uid) + 1;
            JsonNode rewards = ReadJson(Path.Combine(dataDir, "Leagues.JSON"))["SeasonRewards"]?[leagueRank];
            return new JsonObject
            {
                ["LeagueID"] = (string)League(player)["ID"],
                ["LeagueRank"] = leagueRank,
                ["PlayerRank"] = place,
                ["Rankings"] = new JsonArray(members.Select(a => (JsonNode)new JsonObject
                {
                    ["AdminID"] = (string)a.Profile["AdminID"],
                    ["Name"] = (string)a.Profile["Name"],
                    ["AvatarName"] = (string)a.Profile["AvatarName"],
                    ["GoldCollected"] = a.Uid == player.Uid ? Long(League(player)["Gold"]) : Long(League(a)["Gold"])
                }).ToArray()),
                ["ExpectedRewards"] = (string)rewards?[place.ToString()] ?? string.Empty,
                ["Expires"] = (LeagueWeek() * 7 + 4) * 86400
            };
        }

        // A season runs a calendar month (UTC); its high score is the most battle chips the player held in it. A season
        // that ended stays the player's (State "Season") until it is cashed in.
        private static int SeasonIndex(DateTimeOffset time)
        {
            return (time.Year - 2017) * 12 + time.Month - 1;
        }

        private JsonObject Season(Account player)
        {
            int current = SeasonIndex(DateTimeOffset.UtcNow);
            if (!(player.State["Season"] is JsonObject season))
            {
                player.State["Season"] = season = new JsonObject { ["Index"] = current, ["HighScore"] = 0 };
            }
            if (Int(season["Index"]) == current)
            {
                season["HighScore"] = Math.Max(Long(season["HighScore"]), Amount(player, "commodityBattleChip"));
            }
            return season;
        }

        // The tier that a high score reaches in data/SeasonDefinitions.JSON, -1 for none.
        private int SeasonTier(long highScore, out JsonArray tiers)
        {
            tiers = ReadJson(Path.Combine(dataDir, "SeasonDefinitions.JSON"))["tiers"].AsArray();
            return tiers.Count(t => Long(t["reqChips"]) <= highScore) - 1;
        }

        private JsonObject SeasonLine(Account player)
        {
            JsonObject season = Season(player);
            var start = new DateTimeOffset(2017 + Int(season["Index"]) / 12, Int(season["Index"]) % 12 + 1, 1, 0, 0, 0, TimeSpan.Zero);
            var end = start.AddMonths(1);
            return new JsonObject
            {
                ["SeasonIndex"] = Int(season["Index"]),
                ["SeasonStartDate"] = start.ToUnixTimeSeconds(),
                ["SeasonEndDate"] = end.ToUnixTimeSeconds(),
                // an ended season's results are kept for a week
                ["SeasonExpiry"] = end.ToUnixTimeSeconds() + (end < DateTimeOffset.UtcNow ? 7 * 86400 : 0),
                ["CurrentHighScore"] = Long(season["HighScore"]),
                ["CurrentTier"] = SeasonTier(Long(season["HighScore"]), out _)
            };
        }

        // An ended season pays the chest of its tier (opened at once) for the battle chips, which are gone; the next
        // season starts. A season not over yet, or paid already, is refused.
        private void SeasonCashIn(Account player, Result result)
        {
            JsonObject season = Season(player);
            int current = SeasonIndex(DateTimeOffset.UtcNow);
            if (Int(season["Index"]) >= current)
            {
                throw new Refusal("GracefulFail", "seasonNotOver");
            }
            int tier = SeasonTier(Long(season["HighScore"]), out JsonArray tiers);
            long chips = Amount(player, "commodityBattleChip");
            if (chips > 0)
            {
                Take(player, "commodityBattleChip:" + chips);
            }
            var chest = new JsonObject();
            if (tier >= 0)
            {
                Give(player, (string)tiers[tier]["reward"], new Result(chest));
            }
            JsonNode rewards = chest["Rewards"]?["FriendlyIDs"] ?? new JsonArray();
            if (chest["NewCards"] != null)
            {
                result.Line("NewCards", chest["NewCards"].DeepClone());
            }
            result.Line("Response", new JsonObject { ["DataObject"] = new JsonObject { ["Rewards"] = rewards.DeepClone() }.ToJsonString() });
            result.Note("season " + season["Index"] + " cashed in: " + string.Join(", ", rewards.AsArray().Select(r => (string)r)));
            player.State["Season"] = new JsonObject { ["Index"] = current, ["HighScore"] = 0 };
        }

        //==================================================================================
        // Daily quests: drawn from data/Backend.json's Quests, renewed at the next midnight (UTC)
        //==================================================================================
        private JsonArray Quests(Account player)
        {
            if (!(player.State["Quests"] is JsonArray quests))
            {
                player.State["Quests"] = quests = new JsonArray();
            }
            return quests;
        }

        private JsonObject Quest(Account player, string uid)
        {
            JsonObject quest = Quests(player).OfType<JsonObject>().FirstOrDefault(q => (string)q["UID"] == uid);
            if (quest == null)
            {
                throw new Refusal("GracefulFail", "noSuchQuest", uid);
            }
            return quest;
        }

        private JsonObject QuestsLine(Account player, bool renew)
        {
            JsonArray quests = Quests(player);
            long now = NowSeconds();
            if (renew && (quests.Count == 0 || quests.OfType<JsonObject>().Any(q => (long)q["RefreshTime"] <= now)))
            {
                quests.Clear();
                foreach (JsonObject template in starting["Quests"].AsArray().OfType<JsonObject>().OrderBy(t => random.Next()).Take(Int(starting["QuestsPerDay"], 3)))
                {
                    quests.Add(NewQuest(template));
                }
            }
            return new JsonObject { ["Quests"] = quests.DeepClone(), ["SwapQuestCost"] = Int(starting["SwapQuestCost"], 20) };
        }

        private static JsonObject NewQuest(JsonObject template)
        {
            var quest = (JsonObject)template.DeepClone();
            quest["Progress"] = 0;
            quest["Claimed"] = false;
            quest["RefreshTime"] = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1)).ToUnixTimeSeconds();
            return quest;
        }

        // A quest claim pays its Reward ("commodityGold:50"; a chest's id may name the player's arena as {0}).
        private void ClaimQuest(Account player, string uid, Result result)
        {
            JsonObject quest = Quest(player, uid);
            if ((bool)quest["Claimed"])
            {
                throw new Refusal("GracefulFail", "questClaimed", uid);
            }
            if ((int)quest["Progress"] < (int)quest["TargetAmount"])
            {
                throw new Refusal("GracefulFail", "questNotComplete", uid);
            }
            quest["Claimed"] = true;
            string reward = string.Format((string)quest["Reward"], (int)player.Profile["PlayerRank"]);
            Give(player, reward, result);
        }

        private void RefreshQuest(Account player, string uid, Result result)
        {
            JsonObject quest = Quest(player, uid);
            JsonArray quests = Quests(player);
            var held = new HashSet<string>(quests.OfType<JsonObject>().Select(q => (string)q["UID"]));
            JsonObject other = starting["Quests"].AsArray().OfType<JsonObject>().FirstOrDefault(t => !held.Contains((string)t["UID"]));
            if (other == null)
            {
                throw new Refusal("GracefulFail", "noOtherQuest", uid);
            }
            Take(player, "commodityGem:" + Int(starting["SwapQuestCost"], 20));
            quests[quests.IndexOf(quest)] = NewQuest(other);
            result.Note("quest " + uid + " -> " + (string)other["UID"]);
        }
    }
}
