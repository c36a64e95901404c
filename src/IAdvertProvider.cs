// Token: 0x02000BDF RID: 3039
public interface IAdvertProvider
{
    // Token: 0x1700037F RID: 895
    // (get) Token: 0x060030D3 RID: 12499
    string ProviderId { get; }

    // Token: 0x060030D4 RID: 12500
    bool CanShowAdd(string placementID = null);

    // Token: 0x060030D6 RID: 12502
    void Init();

    // Token: 0x060030D8 RID: 12504
    void ShowAdvert(string placementID = null, PostAdvertHandler del = null);
}
