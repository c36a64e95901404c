/// <summary>
/// Single callback an object implements to be told its scene has loaded.
/// </summary>
public interface ISceneRoot
{
    void OnSceneLoaded();
}
