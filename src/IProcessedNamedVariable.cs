/*
 * Non-generic base, so any modifier delegate can be removed without knowing its type.
 */
using System;

public interface IProcessedNamedVariable
{
    void TryRemoveModifier(Delegate target);
}
