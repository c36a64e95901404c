/*
 * Keeps received messages in one list per inbox group, keyed by the group number packed into each
 * message's flags. AddMessage files a message under its group and replaces any entry there with
 * the same InternalID, while FindMessage and RemoveMessage scan the groups in order and act on the
 * first match. GetMessages hands back the live internal lists.
 */
using System.Collections.Generic;

public sealed class InboxStore
{
    List<MetaMessage>[] inboxes;

    /// <summary>
    /// Shared list returned for out-of-range groups; it is cleared on each hand-out so items a
    /// caller added to it do not reach the next caller.
    /// </summary>
    List<MetaMessage> emptyList = new List<MetaMessage>();

    public InboxStore()
    {
        // One list per InBoxGroup value below TotalGroups, so valid groups run from 0 to 4.
        inboxes = new List<MetaMessage>[(int)MetaMessage.InBoxGroup.TotalGroups];
        for (int i = 0; i < inboxes.Length; i++)
            inboxes[i] = new List<MetaMessage>();
    }

    /// <summary>
    /// Groups of 5 or more get the shared empty list, but a negative group is not checked and
    /// throws from the array access.
    /// </summary>
    public List<MetaMessage> GetMessages(int group)
    {
        if (group >= inboxes.Length)
            return GetEmptyList();
        return inboxes[group];
    }

    public void AddMessage(MetaMessage msg)
    {
        int grp = msg.InboxGroup;
        // InboxGroup comes from the low four flag bits, so values 5 to 15 can arrive; those are
        // filed under group 0.
        if (grp >= inboxes.Length)
            grp = 0;                                        // Default group
        int index;
        if (FindMessageIndex(msg.InternalID, grp, out index))
        {
            inboxes[grp][index] = msg;                      // Update it - we've received an updated copy from the server
        }
        else
        {
            inboxes[grp].Add(msg);
        }
    }

    public void RemoveMessage(MetaID uid)
    {
        int group, index;
        if (FindMessageGroupIndex(uid, out group, out index))
        {
            inboxes[group].RemoveAt(index);
        }
    }

    public MetaMessage FindMessage(MetaID uid)
    {
        int group, index;
        if (FindMessageGroupIndex(uid, out group, out index))
        {
            return inboxes[group][index];
        }
        return null;
    }

    bool FindMessageGroupIndex(MetaID uid, out int group, out int index)
    {
        group = -1;
        index = -1;
        for (int gi = 0; gi < inboxes.Length; gi++)
        {
            if (FindMessageIndex(uid, gi, out index))
            {
                group = gi;
                return true;
            }
        }
        return false;
    }

    bool FindMessageIndex(MetaID uid, int group, out int index)
    {
        index = -1;
        List<MetaMessage> msgs = inboxes[group];
        for (int i = 0; i < msgs.Count; i++)
        {
            if (msgs[i].InternalID == uid)
            {
                index = i;
                return true;
            }
        }
        return false;
    }

    private List<MetaMessage> GetEmptyList()
    {
        if (emptyList.Count > 0) emptyList.Clear();
        return emptyList;
    }
}
