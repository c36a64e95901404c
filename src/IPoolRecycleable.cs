// Token: 0x02000956 RID: 2390
public interface IPoolRecycleable
{
    // Token: 0x0600273A RID: 10042
    void PoolObject_Warmup();

    // Token: 0x0600273B RID: 10043
    void PoolObject_Start();

    // Token: 0x0600273C RID: 10044
    void PoolObject_OnDestroy();
}
