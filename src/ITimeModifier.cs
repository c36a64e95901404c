// Token: 0x02000BE7 RID: 3047
public interface ITimeModifier
{
    // Token: 0x17000388 RID: 904
    // (get) Token: 0x060030FB RID: 12539
    float LocalTime { get; }

    // Token: 0x17000389 RID: 905
    // (get) Token: 0x060030FC RID: 12540
    float DeltaTime { get; }

    // Token: 0x1700038A RID: 906
    // (get) Token: 0x060030FD RID: 12541
    float Time { get; }

    // Token: 0x1700038B RID: 907
    // (get) Token: 0x060030FE RID: 12542
    // (set) Token: 0x060030FF RID: 12543
    TimeModifier.UpdateMethods UpdateMethod { get; set; }

    // Token: 0x1700038C RID: 908
    // (get) Token: 0x06003100 RID: 12544
    // (set) Token: 0x06003101 RID: 12545
    TimeModifier.InheritMethods InheritMethod { get; set; }
}
