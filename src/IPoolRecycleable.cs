/// <summary>
/// Three parameterless hooks a pooled object implements: warmup, start and destroy.
/// </summary>
public interface IPoolRecycleable
{
    void PoolObject_Warmup();

    void PoolObject_Start();

    void PoolObject_OnDestroy();
}
