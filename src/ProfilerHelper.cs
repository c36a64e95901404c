/// <summary>
/// Profiler sampling of the engine layer. Outside the editor's deep profiler nothing is sampled, and
/// DeepProfiling (which makes the log quieter while profiling) is off.
/// </summary>
public static class ProfilerHelper
{
    public static bool DeepProfiling
    {
        get { return false; }
    }

    public static void BeginSample(string name, UnityEngine.Object context = null)
    {
    }

    public static void EndSample()
    {
    }
}
