// Token: 0x02000A45 RID: 2629
public enum ItemType
{
    // Token: 0x04003B41 RID: 15169
    HardCurrency,
    // Token: 0x04003B42 RID: 15170
    SoftCurrency,
    // Token: 0x04003B43 RID: 15171
    Item
}
