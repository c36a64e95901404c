/*
 * Maps a ServerEnv value to per-environment settings and reports the running environment, which
 * Current fixes on its first call and then returns unchanged.
 */
using System;
using System.IO;
public static class ServerEnvExtensions {

  // Amplitude

  private static readonly string AMPLITUDE_DEV  = "YOUR_AMPLITUDE_DEV_API_KEY";
  private static readonly string AMPLITUDE_PROD = "YOUR_AMPLITUDE_PROD_API_KEY";

  // Cached
  static ServerEnv cached;
  static bool isCached = false;

  // Debugging console commands and cheats enabled?
  const bool _HacksEnabled = false;

  public static bool HacksEnabled(this ServerEnv target) {
    switch(target) {
      case ServerEnv.DEV:   return false;
      case ServerEnv.LOCAL: return false;
      default:              return _HacksEnabled;
    }
  }

  /// <summary>
  /// CLIENT yields null instead of a key, so callers must handle a missing ID; PROD gets the
  /// production key and every other value gets the dev key.
  /// </summary>
  public static string GetAmplitudeID(this ServerEnv target) {
    switch(target) {
      case ServerEnv.CLIENT: return null;
      case ServerEnv.PROD:  return AMPLITUDE_PROD;
      default:              return AMPLITUDE_DEV;
    }
  }

  /// <summary>
  /// Checks config/&lt;enum name&gt; for each value in enum declaration order, returns the first
  /// value whose file exists, and falls back to LOCAL.
  /// </summary>
  static ServerEnv FromFile() {
    foreach (ServerEnv env in Enum.GetValues( typeof( ServerEnv ) )) {
      if( File.Exists( "config/" + Enum.GetName( typeof(ServerEnv), env ) ) ) {
        return env;
      }
    }

    return ServerEnv.LOCAL;
  }

  public static ServerEnv Current() {
    if( !isCached ) {
      cached   = ServerEnv.CLIENT;
      isCached = true;
    }

    return cached;
  }

  public static bool Production() {
    return Current() == ServerEnv.PROD;
  }
}
