// Stand-in for the game's backend, not this project's: its clans (cartels), kept in cartels.json beside the stored
// players: each clan's details, its members (by uid, with their ranks) and its feed. A player's clan is the profile's
// CartelUID; an application to a clan that takes no one freely is the profile's ReqCartelMsg, a join request in the
// clan's feed until an officer answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Player
{
    public sealed partial class Backend
    {
        // MetaCartelRank
        private const int Leader = 0, CoLeader = 1, Elder = 2, Member = 3, Banished = 4;

        // CartelMessageType
        private const int CartelText = 0, CartelJoinRequest = 1, CartelCardRequest = 2, CartelCreation = 4, CartelJoined = 5,
            CartelLeft = 6, CartelKicked = 7, CartelPromotion = 9, CartelDemotion = 10, CartelDetailsChanged = 11;

        private JsonObject Cartels()
        {
            string file = Path.Combine(stateDir, "cartels.json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
        }

        private void SaveCartels(JsonObject cartels)
        {
            File.WriteAllText(Path.Combine(stateDir, "cartels.json"), cartels.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        private static JsonObject Cartel(JsonObject cartels, string id)
        {
            if (string.IsNullOrEmpty(id) || !(cartels[id] is JsonObject cartel))
            {
                throw new Refusal("GracefulFail", "clan_not_found", id);
            }
            return cartel;
        }

        private static JsonArray Members(JsonObject cartel)
        {
            return cartel["Members"].AsArray();
        }

        private static JsonObject MemberOf(JsonObject cartel, string uid)
        {
            return Members(cartel).OfType<JsonObject>().FirstOrDefault(m => (string)m["Uid"] == uid);
        }

        // The player's clan and membership, or a refusal when in none.
        private JsonObject OwnCartel(JsonObject cartels, Account player, out JsonObject member)
        {
            string id = (string)player.Profile["CartelUID"];
            member = string.IsNullOrEmpty(id) || !(cartels[id] is JsonObject cartel) ? null : MemberOf(cartel, player.Uid);
            if (member == null)
            {
                throw new Refusal("GracefulFail", "notClanMember");
            }
            return cartels[id].AsObject();
        }

        // The name of the player's clan as other players see it (a friend, a peeked profile, a gift); empty when in none.
        private string CartelName(Account player)
        {
            string id = (string)player.Profile["CartelUID"];
            return string.IsNullOrEmpty(id) || !(Cartels()[id] is JsonObject cartel) ? string.Empty : Uri.UnescapeDataString((string)cartel["Name"]);
        }

        // A clan as MetaCartel (its overview and its details).
        private JsonObject CartelLine(JsonObject cartel)
        {
            JsonObject line = cartel.DeepClone().AsObject();
            line.Remove("Members");
            line.Remove("Feed");
            line["NumMembers"] = Members(cartel).Count;
            line["Trophies"] = Members(cartel).OfType<JsonObject>().Select(m => Load((string)m["Uid"])).Where(a => a != null).Sum(Trophies);
            return line;
        }

        // A member as MetaCartelMember: known to the client by the analytics id.
        private JsonObject MemberLine(JsonObject member)
        {
            Account account = Load((string)member["Uid"]);
            return new JsonObject
            {
                ["InternalID"] = (string)account.Profile["AnalID"],
                ["ProfileID"] = (string)account.Profile["AnalID"],
                ["AnalID"] = (string)account.Profile["AnalID"],
                ["Name"] = (string)account.Profile["Name"],
                ["AvatarName"] = (string)account.Profile["AvatarName"],
                ["Rank"] = Int(member["Rank"]),
                ["Joined"] = Long(member["Joined"]),
                ["Trophies"] = Trophies(account),
                ["TroopDonations"] = Int(member["TroopDonations"])
            };
        }

        private JsonArray MembersLine(JsonObject cartel)
        {
            return new JsonArray(Members(cartel).OfType<JsonObject>().OrderBy(m => Int(m["Rank"])).Select(m => (JsonNode)MemberLine(m)).ToArray());
        }

        // A message of the clan's feed (ResponseMetaChatMsgStruct), from a player.
        private JsonObject Feed(JsonObject cartel, int type, Account from, string[] strs, int[] ints)
        {
            long id = Long(cartel["NextMessage"]);
            cartel["NextMessage"] = id + 1;
            var message = new JsonObject
            {
                ["InternalID"] = id.ToString(),
                ["TimeStamp"] = NowSeconds(),
                ["CartelMsgType"] = type,
                ["Name"] = from == null ? string.Empty : (string)from.Profile["Name"],
                ["ProfileID"] = from == null ? string.Empty : (string)from.Profile["AnalID"],
                ["Strs"] = new JsonArray(strs.Select(s => (JsonNode)s).ToArray()),
                ["Ints"] = new JsonArray(ints.Select(i => (JsonNode)i).ToArray())
            };
            cartel["Feed"].AsArray().Add(message);
            return message;
        }

        // The feed as the client reads it: a card request tells its asker of donated cards to claim, and its donors of
        // their gold (by admin id).
        private static JsonObject FeedLine(JsonObject cartel)
        {
            JsonArray feed = cartel["Feed"].AsArray();
            var messages = new JsonArray();
            foreach (JsonObject message in feed.OfType<JsonObject>())
            {
                JsonObject line = message.DeepClone().AsObject();
                if (line.Remove("Unclaimed", out JsonNode unclaimed) & line.Remove("Donors", out JsonNode donors))
                {
                    line["CardsNotClaimed"] = Long(unclaimed) > 0;
                    line["RewardedPlayers"] = new JsonArray(donors.AsObject().Select(d => (JsonNode)d.Key).ToArray());
                }
                messages.Add(line);
            }
            return new JsonObject { ["Hash"] = feed.ToJsonString().GetHashCode(), ["Messages"] = messages };
        }

        private void Join(JsonObject cartel, Account player, int rank)
        {
            Members(cartel).Add(new JsonObject { ["Uid"] = player.Uid, ["Rank"] = rank, ["Joined"] = NowSeconds(), ["TroopDonations"] = 0 });
            player.Profile["CartelUID"] = (string)cartel["InternalID"];
            player.Profile["JoinedCartelUID"] = (string)cartel["InternalID"];
            player.Profile.Remove("ReqCartelMsg");
        }

        private void OwnClanLines(JsonObject cartel, Account player, Result result)
        {
            result.Line("CartelData", CartelLine(cartel));
            result.Line("CartelMembers", MembersLine(cartel));
            result.Line("CartelMember", MemberLine(MemberOf(cartel, player.Uid)));
        }

        // Overviews of the clans a search finds: by name (the terms, any case), open to the player's trophies.
        private JsonArray Overviews(JsonObject cartels, Func<JsonObject, bool> found, int count = 50)
        {
            return new JsonArray(cartels.Select(c => c.Value.AsObject()).Where(found).Take(count).Select(c => (JsonNode)CartelLine(c)).ToArray());
        }

        private static bool Named(JsonObject cartel, string terms)
        {
            return Uri.UnescapeDataString((string)cartel["Name"]).IndexOf(Uri.UnescapeDataString(terms ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Clans(string cmd, Message msg, Account player, Result result)
        {
            JsonObject cartels = Cartels();
            JsonObject member;
            switch (cmd)
            {
                case "createCartel2":
                {
                    if (!string.IsNullOrEmpty((string)player.Profile["CartelUID"]))
                    {
                        throw new Refusal("GracefulFail", "alreadyInClan");
                    }
                    if (Uri.UnescapeDataString(msg.Str(0) ?? string.Empty).Trim().Length == 0)
                    {
                        throw new Refusal("GracefulFail", "invalidName");
                    }
                    // the price, as the client's Tweaks (cartelCostToCreate) tell it
                    Take(player, (string)starting["CartelCostToCreate"]);
                    string id = (cartels.Select(c => long.Parse(c.Key)).DefaultIfEmpty(1000).Max() + 1).ToString();
                    var cartel = new JsonObject
                    {
                        ["InternalID"] = id, ["Name"] = msg.Str(0), ["Motto"] = msg.Str(1) ?? string.Empty, ["Icon"] = long.Parse(msg.Str(2) ?? "0"),
                        ["Access"] = (int)msg.Int(0), ["Language"] = (int)msg.Int(1), ["Region"] = (int)msg.Int(2), ["RequiredTrophies"] = 0,
                        ["Created"] = NowSeconds(), ["Score"] = 0, ["NextMessage"] = 1L, ["Members"] = new JsonArray(), ["Feed"] = new JsonArray()
                    };
                    cartels[id] = cartel;
                    Join(cartel, player, Leader);
                    Feed(cartel, CartelCreation, player, new string[0], new int[0]);
                    OwnClanLines(cartel, player, result);
                    result.Note("clan " + id + " " + Uri.UnescapeDataString(msg.Str(0)));
                    break;
                }

                case "changeCartelDetails2":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    if (Int(member["Rank"]) > CoLeader)
                    {
                        throw new Refusal("GracefulFail", "notAllowed");
                    }
                    cartel["Name"] = msg.Str(0);
                    cartel["Motto"] = msg.Str(1);
                    cartel["Icon"] = long.Parse(msg.Str(2) ?? "0");
                    cartel["Access"] = (int)msg.Int(0);
                    cartel["RequiredTrophies"] = (int)msg.Int(1);
                    cartel["Language"] = (int)msg.Int(2);
                    cartel["Region"] = (int)msg.Int(3);
                    Feed(cartel, CartelDetailsChanged, player, new string[0], new int[0]);
                    result.Line("CartelData", CartelLine(cartel));
                    break;
                }

                case "findCartels":
                    result.Line("CartelOverviews", Overviews(cartels, c => Named(c, msg.Str(0))));
                    return;

                case "findCartelsAdvanced":
                    // AdvancedSearchFilters: region, minimum members, minimum trophies, open only (-1: any)
                    result.Line("CartelOverviews", Overviews(cartels, c => Named(c, msg.Str(0)) && (msg.Int(0) < 0 || Int(c["Region"]) == msg.Int(0))
                        && Members(c).Count >= msg.Int(1) && Long(CartelLine(c)["Trophies"]) >= msg.Int(2) && (msg.Int(3) == 0 || Int(c["Access"]) == 0)));
                    return;

                case "recommendedCartels":
                    result.Line("CartelOverviews", Overviews(cartels, c => Int(c["Access"]) == 0 && Int(c["Language"]) == msg.Int(0)));
                    return;

                case "findRandomCartels":
                    result.Line("CartelOverviews", new JsonArray(cartels.Select(c => c.Value.AsObject()).OrderBy(c => random.Next()).Take((int)msg.Int(0))
                        .Select(c => (JsonNode)CartelLine(c)).ToArray()));
                    return;

                case "cartelData":
                    result.Line("CartelData", CartelLine(Cartel(cartels, msg.ID(0))));
                    return;

                case "cartelMembers":
                {
                    JsonArray members = MembersLine(Cartel(cartels, msg.ID(0)));
                    // and when each was last active, as the clan's info shows it
                    result.Line("PlayersActivity", ActivityLine(player, members.Select(m => (string)m["ProfileID"]).ToArray()));
                    result.Line("CartelMembers", members);
                    return;
                }

                case "cartelMember":
                    OwnCartel(cartels, player, out member);
                    result.Line("CartelMember", MemberLine(member));
                    return;

                case "joinCartel":
                {
                    JsonObject cartel = Cartel(cartels, msg.ID(0));
                    if (!string.IsNullOrEmpty((string)player.Profile["CartelUID"]))
                    {
                        throw new Refusal("GracefulFail", "alreadyInClan");
                    }
                    if (Trophies(player) < Int(cartel["RequiredTrophies"]))
                    {
                        throw new Refusal("GracefulFail", "notEnoughTrophies", cartel["RequiredTrophies"].ToString());
                    }
                    if (Int(cartel["Access"]) == 0)
                    {
                        Join(cartel, player, Member);
                        Feed(cartel, CartelJoined, player, new string[0], new int[0]);
                        OwnClanLines(cartel, player, result);
                        result.Note("joined clan " + cartel["InternalID"]);
                    }
                    else
                    {
                        // an application: a join request in the clan's feed for its officers to answer
                        JsonObject request = Feed(cartel, CartelJoinRequest, player, new[] { (string)player.Profile["Name"] }, new int[0]);
                        player.Profile["ReqCartelMsg"] = (string)request["InternalID"];
                        result.Note("applied to clan " + cartel["InternalID"]);
                    }
                    break;
                }

                case "cartelApplications":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    var applications = cartel["Feed"].AsArray().OfType<JsonObject>().Where(m => Int(m["CartelMsgType"]) == CartelJoinRequest)
                        .Select(m => (JsonNode)new JsonObject
                        {
                            ["TimeStamp"] = Long(m["TimeStamp"]), ["AnalID"] = (string)m["ProfileID"], ["UserName"] = (string)m["Name"],
                            ["AvatarName"] = (string)Other(player, (string)m["ProfileID"], true).Profile["AvatarName"]
                        }).ToArray();
                    result.Line("CartelApplications", new JsonObject { ["Hash"] = new JsonArray(applications).ToJsonString().GetHashCode(), ["Applications"] = new JsonArray(applications.Select(a => a.DeepClone()).ToArray()) });
                    return;
                }

                case "acceptCartelApplicant":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    if (Int(member["Rank"]) > Elder)
                    {
                        throw new Refusal("GracefulFail", "notAllowed");
                    }
                    JsonArray feed = cartel["Feed"].AsArray();
                    Account applicant = Other(player, msg.ID(1), false);
                    JsonObject request = feed.OfType<JsonObject>().FirstOrDefault(m => Int(m["CartelMsgType"]) == CartelJoinRequest
                        && ((string)m["InternalID"] == msg.ID(0) || (string)m["ProfileID"] == (string)applicant.Profile["AnalID"]));
                    if (request == null)
                    {
                        throw new Refusal("GracefulFail", "chatMessageNotFound");
                    }
                    feed.Remove(request);
                    applicant.Profile.Remove("ReqCartelMsg");
                    bool accepted = msg.Int(0) != 0;
                    if (accepted && string.IsNullOrEmpty((string)applicant.Profile["CartelUID"]))
                    {
                        Join(cartel, applicant, Member);
                        Feed(cartel, CartelJoined, applicant, new string[0], new int[0]);
                    }
                    Post(applicant, accepted ? 3 : 4, 0, Uri.UnescapeDataString((string)cartel["Name"]));
                    Save(applicant);
                    result.Line("CartelMembers", MembersLine(cartel));
                    result.Note((accepted ? "accepted " : "refused ") + applicant.Uid);
                    break;
                }

                case "changeCartelMemberRank":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    Account target = Other(player, msg.ID(0), false);
                    JsonObject targetMember = MemberOf(cartel, target.Uid);
                    int rank = (int)msg.Int(0);
                    // an officer changes the ranks below their own, up to the one below theirs; only the leader hands over the clan
                    if (targetMember == null || Int(member["Rank"]) > CoLeader || Int(targetMember["Rank"]) <= Int(member["Rank"]) || rank <= Int(member["Rank"]) && rank != Leader
                        || rank == Leader && Int(member["Rank"]) != Leader)
                    {
                        throw new Refusal("GracefulFail", "notAllowed");
                    }
                    int old = Int(targetMember["Rank"]);
                    if (rank == Banished)
                    {
                        Members(cartel).Remove(targetMember);
                        target.Profile.Remove("CartelUID");
                        Feed(cartel, CartelKicked, target, new[] { (string)player.Profile["Name"] }, new int[0]);
                        Post(target, 12, 0, Uri.UnescapeDataString((string)cartel["Name"]));
                    }
                    else
                    {
                        if (rank == Leader)
                        {
                            // the leader hands over the clan and becomes a co-leader
                            member["Rank"] = CoLeader;
                        }
                        targetMember["Rank"] = rank;
                        Feed(cartel, rank < old ? CartelPromotion : CartelDemotion, target, new[] { (string)player.Profile["Name"], rank.ToString() }, new int[0]);
                    }
                    Save(target);
                    result.Line("CartelMembers", MembersLine(cartel));
                    result.Note(target.Uid + " rank " + rank);
                    break;
                }

                case "leaveCartel":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    Members(cartel).Remove(member);
                    player.Profile.Remove("CartelUID");
                    if (Members(cartel).Count == 0)
                    {
                        cartels.Remove((string)cartel["InternalID"]);
                    }
                    else
                    {
                        Feed(cartel, CartelLeft, player, new string[0], new int[0]);
                        if (Int(member["Rank"]) == Leader)
                        {
                            // the longest-standing of the highest rank leads next
                            JsonObject next = Members(cartel).OfType<JsonObject>().OrderBy(m => Int(m["Rank"])).ThenBy(m => Long(m["Joined"])).First();
                            next["Rank"] = Leader;
                        }
                    }
                    result.Line("CartelMember", null);
                    result.Note("left clan " + cartel["InternalID"]);
                    break;
                }

                case "cartelInvite":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    Account invited = Other(player, msg.ID(0), false);
                    Post(invited, 2, 0, Uri.UnescapeDataString((string)cartel["Name"]), (string)cartel["InternalID"], Uri.UnescapeDataString((string)player.Profile["Name"]));
                    Save(invited);
                    return;
                }

                case "cartelUpdateChat":
                    result.Line("CartelChat", FeedLine(OwnCartel(cartels, player, out member)));
                    return;

                case "cartelChatPutNew":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    // a text: its words and the sender's avatar, the sender's rank
                    Feed(cartel, CartelText, player, new[] { msg.Str(0), (string)player.Profile["AvatarName"] }, new[] { Int(member["Rank"]) });
                    result.Line("CartelChat", FeedLine(cartel));
                    break;
                }

                case "cartelRequestTroops":
                {
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    JsonObject request = FindByFriendlyID(player, "miscTroopRequest");
                    if (request != null && Long(request["LevelUpTime"]) > NowSeconds())
                    {
                        throw new Refusal("GracefulFail", "requestTooSoon");
                    }
                    if (request == null)
                    {
                        request = NewCard(player, "miscTroopRequest", 1);
                        CardList(player, "misc").Add(request);
                    }
                    request["LevelUpTime"] = NowSeconds() + Int(starting["CardRequestSeconds"], 3600);
                    // the card asked for (by its base name, as the client asks); the cards received and still wanted
                    string card = msg.Str(0);
                    // as many as the client's SocialSettings (cardsToRequest) ask of the card's rarity
                    int wanted = Int(starting["CardsPerRequest"][(string)Definition(card + "_0")?["rarity"] ?? string.Empty]);
                    if (wanted <= 0)
                    {
                        throw new Refusal("GracefulFail", "cannotRequest", card);
                    }
                    JsonObject message = Feed(cartel, CartelCardRequest, player, new[] { card }, new[] { 0, wanted });
                    message["Unclaimed"] = 0;
                    message["Donors"] = new JsonObject();
                    result.Line("CartelChat", FeedLine(cartel));
                    break;
                }

                case "cartelDonateTroops":
                {
                    // a copy of the donor's card leaves them, for the asker to claim; the donor claims gold for it
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    JsonObject card = FindCard(player, msg.ID(0));
                    JsonObject request = cartel["Feed"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (string)m["InternalID"] == msg.ID(1) && Int(m["CartelMsgType"]) == CartelCardRequest);
                    if (card == null || request == null || Long(card["VS"]) < 1 || Int(request["Ints"][1]) < 1 || (string)request["ProfileID"] == (string)player.Profile["AnalID"])
                    {
                        throw new Refusal("GracefulFail", "cannotDonate");
                    }
                    card["VS"] = Long(card["VS"]) - 1;
                    request["Ints"][0] = Int(request["Ints"][0]) + 1;
                    request["Ints"][1] = Int(request["Ints"][1]) - 1;
                    request["Unclaimed"] = Long(request["Unclaimed"]) + 1;
                    string donor = (string)player.Profile["AdminID"];
                    request["Donors"][donor] = Int(request["Donors"][donor]) + 1;
                    member["TroopDonations"] = Int(member["TroopDonations"]) + 1;
                    // the asker's notification: the donor, the request and its card, one copy
                    Account asker = Other(player, (string)request["ProfileID"], false);
                    Notify(asker, 0, new[] { (string)player.Profile["Name"], (string)request["InternalID"], (string)request["Strs"][0] }, new long[] { 1 });
                    Save(asker);
                    result.Line("CartelChat", FeedLine(cartel));
                    result.Note(card["FID"] + " donated to " + request["Name"]);
                    break;
                }

                case "cartelAcceptReward":
                {
                    // the asker claims the cards donated (claimCards), a donor the gold of their donations (Backend.json
                    // GoldPerDonatedCard by rarity, as the client's SocialSettings goldPerCard)
                    JsonObject cartel = OwnCartel(cartels, player, out member);
                    JsonObject request = cartel["Feed"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (string)m["InternalID"] == msg.ID(0) && m["Donors"] != null);
                    string donor = (string)player.Profile["AdminID"];
                    string card = request == null ? null : (string)request["Strs"][0];
                    if (msg.Int(0) != 0 && request != null && (string)request["ProfileID"] == (string)player.Profile["AnalID"] && Long(request["Unclaimed"]) > 0)
                    {
                        Give(player, card + "_0:" + Long(request["Unclaimed"]), result);
                        request["Unclaimed"] = 0;
                    }
                    else if (msg.Int(0) == 0 && request?["Donors"][donor] != null)
                    {
                        long gold = Long(starting["GoldPerDonatedCard"][(string)Definition(card + "_0")?["rarity"] ?? string.Empty]) * Long(request["Donors"][donor]);
                        Give(player, "commodityGold:" + gold, result);
                        request["Donors"].AsObject().Remove(donor);
                    }
                    else
                    {
                        throw new Refusal("GracefulFail", "noReward");
                    }
                    result.Line("CartelChat", FeedLine(cartel));
                    break;
                }

                case "clanLB":
                {
                    List<JsonObject> ranked = cartels.Select(c => c.Value.AsObject()).Select(CartelLine).OrderByDescending(c => Long(c["Trophies"])).ToList();
                    string own = (string)player.Profile["CartelUID"];
                    var entries = new JsonArray(ranked.Select((c, i) => (JsonNode)new JsonObject
                    {
                        ["Rank"] = i + 1, ["ClanID"] = long.Parse((string)c["InternalID"]), ["ClanEncodedName"] = (string)c["Name"],
                        ["ClanIcon"] = Long(c["Icon"]), ["ClanMembersCount"] = Int(c["NumMembers"]), ["ClanHonor"] = Long(c["Trophies"])
                    }).ToArray());
                    int ours = ranked.FindIndex(c => (string)c["InternalID"] == own) + 1;
                    result.Line("LBClans", new JsonObject
                    {
                        ["TopN"] = Board(entries, 0, LeaderboardTop), ["AroundUs"] = Board(entries, ours - 1 - LeaderboardAround, ours == 0 ? 0 : ours + LeaderboardAround),
                        ["OurClanPosition"] = ours
                    });
                    return;
                }

                default:
                    throw new Refusal("LinkError", "unknownCommand", cmd);
            }
            SaveCartels(cartels);
        }
    }
}
