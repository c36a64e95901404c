/// <summary>
/// Undefined is zero, so it is the default value of an unset field.
/// </summary>
public enum MetaPvPBaseState
{
    Undefined,
    Destroyed,
    Active
}
