/// <summary>
/// A reply line from the backend (the "Response" of a reply, handed to the caller's ProfileResponseDel).
/// Typed replies derive from it (CardMessageResponseFetchQuests).
/// </summary>
public class CardMessageResponse
{
    public string[] Strs = new string[0];
    public long[] Ints = new long[0];
    public string[] IDs = new string[0];
}
