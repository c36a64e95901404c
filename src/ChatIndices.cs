/// <summary>
/// Where a clan feed message (ResponseMetaChatMsgStruct) keeps its values in Strs and Ints, by message kind.
/// </summary>
public static class ChatIndices
{
    /// <summary>A text message (CartelMessageText): the text and the sender's avatar, the sender's rank.</summary>
    public static class Chat
    {
        public const int MessageIndex = 0;
        public const int Avatar = 1;

        public const int SenderRank = 0;
    }

    /// <summary>A card request (CartelMessageCardRequest): the card asked for; the cards received and still open.</summary>
    public static class CardRequests
    {
        public const int RequestedCardIndex = 0;

        public const int TotalReceivedIndex = 0;
        public const int TotalDonatedIndex = 1;
    }
}
