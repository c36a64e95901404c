/// <summary>
/// Delegate shapes for a named variable: getter, setter, name-aware modifier and change
/// notification.
/// </summary>
public delegate T NamedVariableRefGet<T>();

public delegate void NamedVariableRefSet<T>(T value);

public delegate T NamedVariableModifier<T>(string name, T value);

public delegate void NamedVariableChangedNotification<T>(string name, T newValue, T oldValue);
