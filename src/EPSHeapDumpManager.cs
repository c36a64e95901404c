/// <summary>
/// Dumps the managed heap on request in development builds; created at start-up with the other managers.
/// </summary>
public sealed class EPSHeapDumpManager : MonoSingletonAuto<EPSHeapDumpManager>
{
}
