// Token: 0x02000A31 RID: 2609
public enum CurrencyType
{
    // Token: 0x04003AC4 RID: 15044
    GOLD,
    // Token: 0x04003AC5 RID: 15045
    GEMS,
    // Names of other versions' callers
    Soft = GOLD,
    SOFT = GOLD,
    Hard = GEMS
}
