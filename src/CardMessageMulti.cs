/// <summary>
/// The general request payload: strings, integers and internal IDs.
/// </summary>
public class CardMessageMulti : CardMessageRequest
{
    /// <summary>
    /// These start as empty arrays, so the parameterless constructor leaves none of them null.
    /// </summary>
    public string[] Strs = new string[0];
    public int[] Ints = new int[0];
    public MetaID[] IDs = new MetaID[0];

    public CardMessageMulti()
    {
    }

    /// <summary>
    /// The single string becomes a one-element Strs, and Ints and IDs stay empty.
    /// </summary>
    public CardMessageMulti(string str)
        : this(new string[] { str }, null, null)
    {
    }

    public CardMessageMulti(string[] strs)
        : this(strs, null, null)
    {
    }

    public CardMessageMulti(int[] ints)
        : this(null, ints, null)
    {
    }

    public CardMessageMulti(MetaID[] ids)
        : this(null, null, ids)
    {
    }

    public CardMessageMulti(string[] strs, int i)
        : this(strs, new int[] { i }, null)
    {
    }

    public CardMessageMulti(string[] strs, int[] ints)
        : this(strs, ints, null)
    {
    }

    public CardMessageMulti(string str, MetaID[] ids)
        : this(new string[] { str }, null, ids)
    {
    }

    /// <summary>
    /// Every other constructor chains here. Each null argument becomes an empty array, so new
    /// CardMessageMulti(new[] { "a" }, 5) gives Strs ["a"], Ints [5] and an empty IDs.
    /// </summary>
    public CardMessageMulti(string[] strs, int[] ints, MetaID[] ids)
    {
        Strs = strs ?? new string[0];
        Ints = ints ?? new int[0];
        IDs = ids ?? new MetaID[0];
    }
}
