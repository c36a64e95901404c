// Token: 0x02000A10 RID: 2576
public interface IProcessedNamedVariable<T> : IProcessedNamedVariable
{
    // Token: 0x06002B41 RID: 11073
    void RegisterModifier(NamedVariableModifier<T> modifier);

    // Token: 0x06002B42 RID: 11074
    void RemoveModifier(NamedVariableModifier<T> modifier);
}
