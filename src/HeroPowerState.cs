using UnityEngine;

// Token: 0x0200033E RID: 830
public enum HeroPowerState
{
    // Token: 0x04000E9F RID: 3743
    NotAvailable,
    // Token: 0x04000EA0 RID: 3744
    Available,
    // Token: 0x04000EA1 RID: 3745
    ChangeToAvailable,
    // Token: 0x04000EA2 RID: 3746
    ChangeToUnavailable,
    // The name the source-style callers use for NotAvailable.
    Unavailable = NotAvailable
}
