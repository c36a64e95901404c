// Token: 0x02000A08 RID: 2568
public delegate T NamedVariableRefGet<T>();

// Token: 0x02000A09 RID: 2569
public delegate void NamedVariableRefSet<T>(T value);

// Token: 0x02000A0A RID: 2570
public delegate T NamedVariableModifier<T>(string name, T value);

// Token: 0x02000A0B RID: 2571
public delegate void NamedVariableChangedNotification<T>(string name, T newValue, T oldValue);
