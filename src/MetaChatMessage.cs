/*
 * Holds one chat message: its ID, timestamp, type, a positional string array, recipients and
 * sender details, with several sender attributes packed into the MemberFlags integer and read
 * through bit-shifting properties. The Decode methods, Text and CardRequests read entries of Strs
 * whose meaning depends on MsgType, and they throw NotImplementedException for types they don't
 * handle. ToString builds a multi-line description from these. Equality (==, != and Equals)
 * compares the LitJson serializations of two messages, so separate instances with identical values
 * count as equal.
 */
using System;
using LitJson;

public class MetaChatMessage
{
	public MetaID InternalID;
	public ServerTime TimeStamp;
	public MetaChatType MsgType;
	public MetaUTF8String[] Strs;
    public MetaID[] Recip;
    public MetaUTF8String Name;
    public MetaID ProfileID;
    public int XP;
    public bool IsEPSMember { get { return (MemberFlags & (1 << 0)) != 0; } }
    public bool IsChatModerator { get { return (MemberFlags & (1 << 21)) != 0; } }
    public bool IsVIPMember { get { return (MemberFlags & (1 << 1)) != 0; } }
    public MetaCartelRank Rank { get { return (MetaCartelRank)((MemberFlags >> 2) & 15); } }
    public int League { get { return (MemberFlags >> 6) & 255; } }
    /// <summary>
    /// Bit layout read by the properties above and CartelIcon: bit 0 EPS, bit 1 VIP, bits 2–5 rank,
    /// bits 6–13 league, bits 14–19 cartel icon and bit 21 moderator. For example, 331 (3 + (2
    /// &lt;&lt; 2) + (5 &lt;&lt; 6)) sets EPS and VIP and gives Rank 2 and League 5.
    /// </summary>
    public int MemberFlags;
    public MetaID CartelID;
    public MetaUTF8String CartelName;
    public int CartelIcon { get { return (MemberFlags >> 14) & 63; } }
    public int VIPPoints;

    /// <summary>
    /// Strs layout for join requests is [0] name, [1] text, [2] profile ID and [4] XP. Card
    /// requests use [0] name, [2] profile ID, [3] rank, [4] XP and [5..] the cards. A Strs array
    /// that is too short throws IndexOutOfRangeException.
    /// </summary>
    public string DecodeName()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelJoinRequest:
            case MetaChatType.CartelRequestCards:
                return Strs[0];

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have a name");
        }
    }

    public string Text()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelJoinRequest:
                return Strs[1];

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have text");
        }
    }

    public MetaID DecodeProfileID()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelJoinRequest:
            case MetaChatType.CartelRequestCards:
                return new MetaID(Strs[2]);

            case MetaChatType.AdminChat:
                // Admin chat returns a MetaID built from an empty string and does not read Strs.
                return new MetaID(string.Empty);

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have a profileID");
        }
    }

    public MetaCartelRank DecodeRank()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelRequestCards:
                // int.Parse throws FormatException if the entry is not an integer.
                return (MetaCartelRank)int.Parse(Strs[3]);

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have a rank");
        }
    }

    public int DecodeXP()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelRequestCards:
            case MetaChatType.CartelJoinRequest:
                return int.Parse(Strs[4]);

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have XP");   
        }
    }

    public string[] CardRequests()
    {
        switch (MsgType)
        {
            case MetaChatType.CartelRequestCards:
                var requests = new System.Collections.Generic.List<string>();
                // Starts at 5 because entries 0–4 hold the header fields, so five or fewer entries
                // give an empty array.
                for (int i = 5; i < Strs.Length; ++i)
                {
                    requests.Add(Strs[i]);
                }
                return requests.ToArray();

            default:
                throw new NotImplementedException(MsgType.ToString() + " does not have request cards");
        }
    }

    public override string ToString()
    {
        string str = string.Empty;
        switch (MsgType)
        {
            case MetaChatType.CartelJoinRequest:
                // The placeholders are out of order: name, XP and league are printed first, and
                // the message text comes last.
                str += string.Format("Join request from\n{0}\nXP({2}) League({3})\n{1}\n", DecodeName(), Text(), DecodeXP(), League);
                break;

            case MetaChatType.CartelRequestCards:
                str += string.Format("Card request from\n{0} XP({1})\n{2}\n", DecodeName(), DecodeXP(), DecodeRank());
                foreach (var req in CardRequests())
                {
                    str += string.Format("{0}\n", req);
                }
                break;
            case MetaChatType.NewGlobal:
            case MetaChatType.NewCartel:
            case MetaChatType.PrivateChat:
                str += string.Format("Msg from ({0})\nXP({1}) League({2})\nRank({3}){4}{5}{6}\nVIPPoints({7})\n",
                                     Name, XP, League, Rank, IsEPSMember ? "(EPS)":string.Empty, IsChatModerator ? "(MOD)":string.Empty, IsVIPMember ? "(VIP)":string.Empty, VIPPoints);
                // The cartel line appears only when a CartelID is present and reports itself as
                // Valid.
                if (CartelID != null && CartelID.Valid()) {
                    str += string.Format("Cartel({0}) Icon({1})\n", CartelName, CartelIcon);
                }
                
                foreach (var str1 in Strs)
                {
                    str += (string)str1 + "\n";
                }
                break;
            default:
                // Any other type prints every string in quotes on one line.
                foreach (var str1 in Strs)
                {
                    str += "\"" + (string)str1 + "\" ";
                }
                str += "\n";
                break;
        }
        return str;
    }

    static bool CheckFields(MetaChatMessage a, MetaChatMessage b)
    {
        // Two messages match when their JSON text is identical, so array contents are compared
        // element by element. MetaChatCache.DeltaChatMessages uses != on same-ID messages to find
        // modified ones.
        return JsonMapper.ToJson(a).Equals(JsonMapper.ToJson(b));
    }

    public static bool operator ==(MetaChatMessage a, MetaChatMessage b)
    {
        // This also covers two nulls, which compare as equal.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // Casting to object keeps this check from calling the operator recursively.
        if ((object)a == null || (object)b == null)
        {
            return false;
        }

        return CheckFields(a, b);
    }

    public static bool operator !=(MetaChatMessage a, MetaChatMessage b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        // Sums the hashes of the non-null fields; the arrays contribute their own object hashes.
        int hash = 0;

        if (InternalID != null)
        {
            hash += InternalID.GetHashCode();
        }
        if (TimeStamp != null)
        {
            hash += TimeStamp.GetHashCode();
        }
        hash += MsgType.GetHashCode();
        if (Strs != null)
        {
            hash += Strs.GetHashCode();
        }
        if (Recip != null)
        {
            hash += Recip.GetHashCode();
        }

        return hash;
    }

    public override bool Equals(Object obj)
    {
        if (obj == null) {
            return false;
        }

        // as yields null for objects of another type, so those compare unequal.
        MetaChatMessage other = obj as MetaChatMessage;

        if ((Object)other == null)
        {
            return false;
        }
        return CheckFields(this, other);
    }
}
