using UnityEngine;

public enum HeroPowerState
{
    /// <summary>
    /// This is 0, so a default-initialized field starts here, and Unavailable shares it.
    /// </summary>
    NotAvailable,
    Available,
    ChangeToAvailable,
    ChangeToUnavailable,
    // The name the source-style callers use for NotAvailable.
    Unavailable = NotAvailable
}
