/// <summary>
/// Reports email as always available and opens the Android email composer with recipient, subject
/// and body, using an empty recipient when none is given.
/// </summary>
public sealed class EPSEmailManager : MonoSingletonAuto<EPSEmailManager> {

    public static bool IsEmailAvailable() {
        return true;
    }

    public static void ShowComposer( string subject, string body ) {
        ShowComposer( string.Empty, subject, body );
    }

    public static void ShowComposer( string toaddress, string subject, string body ) {
        Prime31.EtceteraAndroid.showEmailComposer( toaddress, subject, body, true );
    }
}
