/// <summary>The kinds of inbox (post box) message; the backend sends them as these numbers.</summary>
public enum MetaMessageType
{
    MsgTypeNewText = 0,
    MsgTypeNewCard = 1,
    MsgTypeCartelInvite = 2,
    MsgTypeCartelJoinAccept = 3,
    MsgTypeCartelJoinDeny = 4,
    MsgTypePrivateChatInvite = 5,
    MsgTypeRBaseTakeOver = 6,
    MsgTypeLostRBase = 7,
    MsgTypeRequestedCard = 8,
    MsgTypeAdvertCard = 9,
    MsgTypeFriendRequestAccept = 10,
    MsgTypeClanApplicationOutcome = 11,
    MsgTypeClanKicked = 12
}
