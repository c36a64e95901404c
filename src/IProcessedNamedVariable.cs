using System;

// Token: 0x02000A0F RID: 2575
public interface IProcessedNamedVariable
{
    // Token: 0x06002B40 RID: 11072
    void TryRemoveModifier(Delegate target);
}
