// Stand-in for the MiniJSON copy bundled with the OneSignal SDK (OneSignalPush.MiniJSON.Json), as
// RemoteNotificationsManager calls it: writes as the MiniJSON stand-in does.
namespace OneSignalPush.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
