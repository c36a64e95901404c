// Token: 0x02000A87 RID: 2695
public enum MetaPvPBaseState
{
    // Token: 0x04003C42 RID: 15426
    Undefined,
    // Token: 0x04003C43 RID: 15427
    Destroyed,
    // Token: 0x04003C44 RID: 15428
    Active
}
