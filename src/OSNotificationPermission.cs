// Token: 0x02000709 RID: 1801
public enum OSNotificationPermission
{
    // Token: 0x04002693 RID: 9875
    NotDetermined,
    // Token: 0x04002694 RID: 9876
    Authorized,
    // Token: 0x04002695 RID: 9877
    Denied
}
