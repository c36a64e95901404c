/*
 * Holds one inbox message as delivered by the server: timestamps, a type, a string payload and a
 * flags word. The flags word packs the inbox group into its low four bits and the auto-action flag
 * into bit 4, and InboxStore files messages by that group. The typed accessors read fixed Strs
 * slots for the types they support and throw NotImplementedException for any other type. ToString
 * calls each accessor only under a type that accessor supports.
 */
using System;
using System.Linq;

public class MetaMessage
{
    /// <summary>
    /// Bit layout of Flags. For Flags = 19 (binary 10011), the group is 19 &amp; 15 = 3, Gifts, and
    /// AutoAction is true because bit 4 (value 16) is set.
    /// </summary>
    private enum Flag
    {
        InboxGroupNumBits   = 4,
        AutoActionBit       = 4,
        // Masks
        InboxGroupMask      = 15,   // (1 << InboxGroupNumBits) - 1
        AutoActionMask      = 16    // (1 << AutoActionBit)
    }

    /// <summary>
    /// TotalGroups equals 5 and sizes InboxStore's lists. Group values 5 to 15, which still fit in
    /// the four flag bits, have no list there and are filed under Default.
    /// </summary>
    public enum InBoxGroup
    {
        Default = 0,
        Rewards = 1,
        News = 2,
        Gifts = 3,
        InboxGroupCartelMessages = 4,
        TotalGroups
    }

    public MetaID InternalID;               // Server instance ID internal - ie saying cartel 3 rather than The Cure

    public ServerTime TimeStamp;                // Time messagfe was sent

    public ServerTime OpenedDate,
                      ExpireDate,
                      ClaimDate;

    public MetaMessageType MsgType;
    /// <summary>
    /// Strs must hold enough entries for the type: ProfileID reads index 2 for join accept and
    /// deny, and ToString reads up to index 2 for a lost base message.
    /// </summary>
    public MetaUTF8String[] Strs;           // Arbitrary messages. Format depends on MsgType
    public int Flags;                       // Arbitrary message flags - format depends on MsgType

    public MetaUTF8String Criteria;         // While this message is in the inbox, it is checked against these criteria
                                            // and if it passes, do auto action (Flags & MsgFlags.AutoActionMask) 

    public MetaID ProfileID()
    {
        // Join accept and deny messages keep the acting profile in slot 2, while a private chat
        // invite keeps it in slot 1.
        switch (MsgType)
        {
            case MetaMessageType.MsgTypeCartelJoinAccept:
            case MetaMessageType.MsgTypeCartelJoinDeny:
                return new MetaID(Strs[2]);                 // By
            case MetaMessageType.MsgTypePrivateChatInvite:
                return new MetaID(Strs[1]);
            default:
                throw new NotImplementedException(MsgType + " does not have a profileID");
        }
    }

    public string CartelName()
    {
        switch (MsgType)
        {
            case MetaMessageType.MsgTypeCartelInvite:
            case MetaMessageType.MsgTypeCartelJoinAccept:
            case MetaMessageType.MsgTypeCartelJoinDeny:
                return Strs[0].text;
            default:
                throw new NotImplementedException(MsgType + " does not have a cartel name");
        }
    }

    /// <summary>
    /// Requested-card and advert-card messages both keep the card text in slot 0.
    /// </summary>
    public string Card()
    {
        switch (MsgType)
        {
            case MetaMessageType.MsgTypeRequestedCard:
            case MetaMessageType.MsgTypeAdvertCard:
                return Strs[0].text;
            default:
                throw new NotImplementedException(MsgType + " does not have a card");
        }
    }

    public string ProfileName()
    {
        switch (MsgType)
        {
            case MetaMessageType.MsgTypePrivateChatInvite:
                return Strs[0].text;
            default:
                throw new NotImplementedException(MsgType + " does not have a name");
        }
    }

    /// <summary>
    /// A message with no expiry date never counts as expired.
    /// </summary>
    public bool HasExpired()
    {
        if (ExpireDate == null)
            return false;
        return ExpireDate.IsInThePast();
    }

    public bool AutoAction
    {
        get
        {
            return (Flags & (int)Flag.AutoActionMask) != 0;
        }
    }

    public int InboxGroup
    {
        get
        {
            return Flags & (int)Flag.InboxGroupMask;
        }
    }

    /// <summary>
    /// Builds a multi-line debug description: a banner for invites, the dates, then payload lines
    /// for the type. Types absent from the second switch get only the common lines.
    /// </summary>
    public override string ToString()
    {
        string str = String.Empty;

        switch (MsgType)
        {
            case MetaMessageType.MsgTypeCartelInvite:
                str += "Invite to join a cartel\n";
                break;
            case MetaMessageType.MsgTypePrivateChatInvite:
                str += "Invite to private chat\n";
                break;
        }

        str += "Date\n" + TimeStamp + "\n";
        str += "Opened date\n" + OpenedDate + "\n";
        if (ExpireDate != null)
            str += (HasExpired() ? "<EXPIRED>\n" : "Expire date\n" + ExpireDate + "\n");
        if (ClaimDate != null)
            str += "Claim date\n" + ClaimDate + "\n";
        if (Criteria != null)
            str += "Criteria\n" + Criteria + "\n";
        str += MsgType + "\n";
        str += "Group " + InboxGroup + "\n";
        switch (MsgType)
        {
            case MetaMessageType.MsgTypeCartelInvite:
                str += String.Format("Please join my cartel\n{0}", CartelName());
                break;
            case MetaMessageType.MsgTypeCartelJoinAccept:
                str += String.Format("Accepted into cartel\n{0}\nBy\n{1}", CartelName(), ProfileID());
                break;
            case MetaMessageType.MsgTypeCartelJoinDeny:
                str += String.Format("Denied from cartel\n{0}\nBy\n{1}", CartelName(), ProfileID());
                break;
            case MetaMessageType.MsgTypeRequestedCard:
                str += String.Format("Got a requested card\n{0}", Card());
                break;
            case MetaMessageType.MsgTypeAdvertCard:
                str += String.Format("Reward for watching advert\n{0}", Card());
                break;
            case MetaMessageType.MsgTypeNewCard:
            case MetaMessageType.MsgTypeNewText:
                // New card and new text messages print every entry in Strs, so Strs must not be
                // null for them.
                str += "Auto Action " + AutoAction + "\n";
                foreach (var s in Strs)
                    str += s + "\n";
                break;
            case MetaMessageType.MsgTypePrivateChatInvite:
                str += String.Format("Please chat with me\n{0}\n{1}", ProfileName(), ProfileID().ToString());
                break;
            case MetaMessageType.MsgTypeRBaseTakeOver:
                str += String.Format("Rbase {0} has new owner\n", Strs[0].text);
                str += "Auto Action " + AutoAction + "\n";
                break;
            case MetaMessageType.MsgTypeLostRBase:
                str += String.Format("Lost Rbase {0} to {1} of {2}\n", Strs[0].text, Strs[1].text, Strs[2].text );
                break;
        }

        return str;
    }
}
