/// <summary>
/// Adds typed modifier registration; the base interface still allows untyped removal by Delegate.
/// </summary>
public interface IProcessedNamedVariable<T> : IProcessedNamedVariable
{
    void RegisterModifier(NamedVariableModifier<T> modifier);

    void RemoveModifier(NamedVariableModifier<T> modifier);
}
