// Token: 0x02000B6A RID: 2922
public interface ISceneRoot
{
    // Token: 0x06002E8B RID: 11915
    void OnSceneLoaded();
}
