using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One room per other participant, with its own MetaChatCache tracking new, modified and deleted
/// messages.
/// </summary>
public sealed class MetaPrivateChatRoom
{
    public MetaID ReceiverID { get; private set; }

    MetaChatCache cache;

    MetaPrivateChatCache owner;

    public MetaPrivateChatRoom(MetaID receiverUid, bool ignoreHistoric, MetaPrivateChatCache owner)
    {
        ReceiverID = receiverUid;
        this.owner = owner;
        cache = new MetaChatCache(ignoreHistoric);
    }

    public override string ToString()
    {
        // "[!]" marks a room whose latest delta contained new messages.
        return string.Format("{0} ({1})\n{2}", Name, Messages.Count, NewMessages.Count > 0 ? "[!]" : string.Empty);
    }

    public void DeltaChatMessages(MetaChatMessageAll msgs)
    {
        cache.DeltaChatMessages(msgs);
    }

    public List<MetaChatMessage> Messages { get { return cache.messages; } }
    public List<MetaChatMessage> OldMessages { get { return cache.oldMessages; } }
    public List<MetaChatMessage> NewMessages { get { return cache.newMessages; } }
    public List<MetaChatMessage> ModMessages { get { return cache.modMessages; } }
    public List<MetaChatMessage> DelMessages { get { return cache.delMessages; } }
    public string Name {
        get {
            MetaPrivateChatFriend friend = owner.GetFriend(ReceiverID);
            // A receiver missing from the friends list shows as "?? (id)".
            return friend != null ? friend.Name.ToString() : string.Format("?? ({0})", ReceiverID.ToString());
        }
    }
}

public sealed class MetaPrivateChatFriend
{
    public MetaID ProfileID;
    public MetaUTF8String Name;
    public string FaceBookID;

    public override string ToString()
    {
        return string.Format("{0}\n{1}", Name, ProfileID.ToString());
    }
}

/// <summary>
/// Identity is the ID alone, built as "recip[0]-recip[1]", so the recipient order matters. For
/// example, recip [A, B] gives "A-B", while [B, A] gives a different key.
/// </summary>
public sealed class MetaPrivateChatRoomKey
{
    public MetaID ID { get; private set; }
    public MetaID ProfID { get; private set; }
    public MetaID ReceiverID { get; private set; }

    int hash;
    /// <summary>
    /// Needs at least two recipients; MakeChatRoomKey checks this before constructing.
    /// </summary>
    public MetaPrivateChatRoomKey(MetaID[] recip, MetaID profID)
    {
        ID = new MetaID(string.Format("{0}-{1}", recip[0], recip[1]));
        ProfID = profID;
        // If profID matches neither recipient, recip[0] is taken as the receiver.
        ReceiverID = (profID == recip[0]) ? recip[1] : recip[0];
        hash = ID.GetHashCode();
    }

    public override int GetHashCode()
    {
        return hash;
    }

    public override bool Equals(Object other)
    {
        return Equals(other as MetaPrivateChatRoomKey);
    }

    public bool Equals(MetaPrivateChatRoomKey other)
    {
        return other != null && other.ID == ID;
    }
}

public sealed class MetaPrivateChatCache
{
    bool ignoreHistoric;
    public string chatHash = string.Empty;

    Dictionary<MetaID, MetaPrivateChatRoom> chatRooms = new Dictionary<MetaID, MetaPrivateChatRoom>(32);
    Dictionary<MetaID, MetaPrivateChatFriend> friends = new Dictionary<MetaID, MetaPrivateChatFriend>(32);

    public MetaPrivateChatCache(bool ignoreHistoric)
    {
        this.ignoreHistoric = ignoreHistoric;
    }

    public void DeltaChatMessages(MetaChatMessageAll msgs)
    {
        Dictionary<MetaPrivateChatRoomKey, MetaChatMessageAll> chatRoomDeltas = new Dictionary<MetaPrivateChatRoomKey, MetaChatMessageAll>();
        
        // split msgs into rooms...
        if (msgs.Messages != null)
        {
            foreach (MetaChatMessage m in msgs.Messages)
            {
                MetaPrivateChatRoomKey key = MakeChatRoomKey(m);
                // Messages with fewer than two recipients or an invalid room ID belong to no room
                // and are dropped.
                if (key == null || !key.ID.Valid()) continue;

                if (!chatRoomDeltas.ContainsKey(key))
                {
                    MetaChatMessageAll newMsgAll = new MetaChatMessageAll();
                    // Each room's update carries the full update's hash, so an empty hash leaves
                    // every room's set unchanged.
                    newMsgAll.Hash = msgs.Hash;
                    newMsgAll.Messages = new List<MetaChatMessage>();
                    chatRoomDeltas.Add(key, newMsgAll);
                }
                chatRoomDeltas[key].Messages.Add(m);
            }
        }

        // delta chat rooms...
        foreach (var cr in chatRoomDeltas)
        {
            // Rooms are looked up by receiver. Rooms with no messages in this update get no delta
            // and keep their previous lists.
            MetaID uid = cr.Key.ReceiverID;
            MetaPrivateChatRoom oldCr = null;
            if (!chatRooms.TryGetValue(uid, out oldCr))
            {
                // A new room takes the ignoreHistoric value given to this cache. That value is
                // never cleared here, so every new room's first delta suppresses its new messages.
                oldCr = CreateNewChatRoom(uid);
            }
            if (oldCr != null)
            {
                oldCr.DeltaChatMessages(cr.Value);
            }
        }
        // This stores the hash even when it is null or empty, which MetaChatCache does not.
        chatHash = msgs.Hash;
    }

    MetaPrivateChatRoomKey MakeChatRoomKey(MetaChatMessage m)
    {
        if (m.Recip == null) return null;
        if (m.Recip.Length<2) return null;

        // The local player's ID decides which recipient is the other party.
        return new MetaPrivateChatRoomKey(m.Recip, MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
    }

    MetaPrivateChatRoom CreateNewChatRoom(MetaID receiverUid)
    {
        MetaPrivateChatRoom chatRoom = new MetaPrivateChatRoom(receiverUid, ignoreHistoric, this);
        if (chatRoom != null)
        {
            // Dictionary.Add throws on a duplicate key; both callers check for an existing room
            // first.
            chatRooms.Add(receiverUid, chatRoom);
        }
        return chatRoom;
    }

    public void EnumerateChatRooms()
    {        
        // Makes sure every friend has a room, even one with no messages yet.
        foreach (var f in friends.Values)
        {
            if (!chatRooms.ContainsKey(f.ProfileID))
            {
                CreateNewChatRoom(f.ProfileID);
            }
        }
    }

    public List<MetaPrivateChatRoom> GetChatRooms()
    {
        // Returns a new list; the room objects themselves are shared.
        return chatRooms.Values.ToList();
    }

    public MetaPrivateChatRoom GetChatRoom(MetaID uid)
    {
        MetaPrivateChatRoom cr = null;
        chatRooms.TryGetValue(uid, out cr);
        return cr;
    }

    public void AddFriends(List<MetaPrivateChatFriend> friends)
    {
        if (friends != null)
        {
            MetaID me = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();

            foreach (var f in friends)
            {
                // The player's own profile is skipped. A later entry with the same ProfileID
                // replaces an earlier one.
                if (f.ProfileID != me)
                    this.friends[f.ProfileID] = f;
            }
        }
    }
    public List<MetaPrivateChatFriend> GetFriends()
    {
        return friends.Values.ToList();
    }

    public MetaPrivateChatFriend GetFriend(MetaID uid)
    {
        MetaPrivateChatFriend friend = null;
        friends.TryGetValue(uid, out friend);
        return friend;
    }

    // Missing friends are chat room receivers that are not in the friends list
    public List<MetaID> GetMissingFriends()
    {
        List<MetaID> missingFriends = new List<MetaID>();
        foreach (var cr in chatRooms.Values)
        {
            if (!friends.ContainsKey(cr.ReceiverID))
            {
                missingFriends.Add(cr.ReceiverID);
            }
        }
        return missingFriends;
    }
}
