using UnityEngine;

// Token: 0x0200039E RID: 926
public struct HitpointsChangedMessage
{
    // Token: 0x04001051 RID: 4177
    public int currentHealth;

    // Token: 0x04001052 RID: 4178
    public int effectFlags;
}
