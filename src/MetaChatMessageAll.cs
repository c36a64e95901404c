/*
 * Full chat message list plus hash; DeltaChatMessages treats an empty Hash as unchanged.
 */
using System.Collections.Generic;

public class MetaChatMessageAll
{
    public string Hash;
    public List<MetaChatMessage> Messages;
}
