/// <summary>
/// The environment the game runs in, as ServerEnvExtensions reads it.
/// </summary>
public enum ServerEnv
{
    CLIENT,
    LOCAL,
    DEV,
    PROD
}
