// Token: 0x02000630 RID: 1584
public interface IAtlas
{
    // Token: 0x06001839 RID: 6201
    void ReleaseAtlasReferences();
}
