using UnityEngine;

// Token: 0x02000628 RID: 1576
internal struct IdMap
{
    // Token: 0x040023E1 RID: 9185
    public string Platform;

    // Token: 0x040023E2 RID: 9186
    public string[] Keys;
}
