// Token: 0x0200086C RID: 2156
public interface IJSONCondition
{
    // Token: 0x0600224F RID: 8783
    bool ShouldRender(object reflectionObject);
}
