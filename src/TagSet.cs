/*
 * Gives each distinct lowercase tag word a bit position in a process-wide registry, assigned in
 * order of first appearance. Each instance stores its tags as a 64-bit mask, so matching two sets
 * is a single AND. The two Match overloads turn that overlap test into whitelist and blacklist
 * rules, and ToString maps set bits back to names through the shared dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public class TagSet
{
    /// <summary>
    /// Next bit position to hand out; shared by every TagSet, so the first tag ever seen gets bit
    /// 0, the next new one bit 1, and so on.
    /// </summary>
    public static int tagIndex;
    public static Dictionary<string, int> allTags = new Dictionary<string, int>();

    public ulong tags;

    public TagSet(string tagStrings)
    {
        if (tagStrings.Length > 0)
        {
            // Splitting on single spaces turns repeated spaces into empty entries, which are
            // registered like any other tag.
            foreach (var s in tagStrings.Split(' '))
            {
                var tag = s.ToLowerInvariant();

                int value;

                if (!allTags.TryGetValue(tag, out value))
                {
                    value = tagIndex++;
                    allTags.Add(tag, value);
                }
                tags |= (ulong)1 << value;
            }
        }
    }

    bool match(TagSet other)
    {
        var match = (other.tags & tags) != 0;
        return match;
    }

    /// <summary>
    /// The blacklist is checked first, so an overlap there rejects even when the whitelist also
    /// matches. An empty whitelist admits everything not blacklisted.
    /// </summary>
    public bool Match(TagSet whiteList, TagSet blackList)
    {
        if (!blackList.IsEmpty() && blackList.match(this))
        {
            return false;
        }

        if (whiteList.IsEmpty())
        {
            return true;
        }

        return whiteList.match(this);
    }

    /// <summary>
    /// An empty set matches nothing here, unlike the whitelist rule above.
    /// </summary>
    public bool Match(TagSet other)
    {
        if (other.IsEmpty())
        {
            return false;
        }

        return other.match(this);
    }

    public override string ToString()
    {
        List<string> strings = new List<string>();

        for (int i = 0; i < 64; ++i)
        {
            ulong tagValue = (ulong)1 << i;

            if ((tags & tagValue) > 0)
            {
                // Reverse lookup by a linear scan of the registry for the entry holding bit i.
                var kv = allTags.FirstOrDefault(x => x.Value == i);
                var tag = kv.Key;

                // Skips the blank tags produced by repeated spaces in the input.
                if (tag.Trim().Length > 0)
                {
                    strings.Add(tag);
                }
            }
        }

        return string.Join(" ", strings.ToArray());

    }

    public bool IsEmpty()
    {
        return tags == 0;
    }
}
