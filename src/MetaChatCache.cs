using System.Collections.Generic;

using System.Linq;

public class MetaChatCache
{
    public bool ignoreHistoric = false;
    public string chatHash = string.Empty;

    // all chat messages received (old and new)
    public List<MetaChatMessage> messages = new List<MetaChatMessage>();

    // previous messages
    public List<MetaChatMessage> oldMessages = new List<MetaChatMessage>();

    // newly received messages that were not received in previous hash-update
    public List<MetaChatMessage> newMessages = new List<MetaChatMessage>();

    // messages where one or more fields in the individual message has been modified since previous hash-update
    public List<MetaChatMessage> modMessages = new List<MetaChatMessage>();

    // messages no longer in chat for some reason or other
    public List<MetaChatMessage> delMessages = new List<MetaChatMessage>();

    public MetaChatCache(bool ignoreHistoric)
    {
        this.ignoreHistoric = ignoreHistoric;
    }

    private MetaChatMessage FindChatMessage(List<MetaChatMessage> msgs, MetaID uid)
    {
        if (msgs == null) return null;
        foreach (MetaChatMessage m in msgs) {
            if (m.InternalID == uid) {
                return m;
            }
        }
        return null;
    }

    public void DeltaChatMessages(MetaChatMessageAll msgs)
    {
        // A null or empty hash means the set is unchanged, so only the delta lists are cleared;
        // messages, oldMessages and chatHash keep their previous values.
        if (string.IsNullOrEmpty(msgs.Hash))
        {   // message all has not changed...
            newMessages = new List<MetaChatMessage>();
            delMessages = new List<MetaChatMessage>();
            modMessages = new List<MetaChatMessage>();
        }
        else
        {
            chatHash = msgs.Hash;
            // The previous list is kept by reference; messages is replaced below rather than
            // mutated.
            oldMessages = messages;
            newMessages = msgs.Messages.Where(msg => FindChatMessage(oldMessages, msg.InternalID) == null).ToList();
            delMessages = oldMessages.Where(msg => FindChatMessage(msgs.Messages, msg.InternalID) == null).ToList();
            // A message counts as modified when its InternalID was present before but its fields
            // differ; != compares the JSON of both messages.
            modMessages = msgs.Messages.Where(msg => FindChatMessage(oldMessages, msg.InternalID) != null && msg != FindChatMessage(oldMessages, msg.InternalID)).ToList();
            messages = msgs.Messages;

            // Suppresses new-message reporting for this delta only, so history loaded on first
            // sync is not flagged as new.
            if (ignoreHistoric) newMessages = new List<MetaChatMessage>();
        }

        // Cleared after every call, even an unchanged one, so only the first call can suppress new
        // messages.
        ignoreHistoric = false;
    }
}
