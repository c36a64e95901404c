// Token: 0x020004BB RID: 1211
public interface IBotInjectorStep
{
    // Token: 0x17000198 RID: 408
    // (get) Token: 0x06001534 RID: 5428
    string GetInjectedCard { get; }

    // Token: 0x17000199 RID: 409
    // (get) Token: 0x06001535 RID: 5429
    int GetCardPosition { get; }
}
