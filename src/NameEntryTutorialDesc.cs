using System;
using UnityEngine;


// Token: 0x02000A56 RID: 2646
[Serializable]
public struct NameEntryTutorialDesc
{
    // Token: 0x04003B85 RID: 15237
    public TutorialPointerDesc desc1;

    // Token: 0x04003B86 RID: 15238
    public TutorialPointerDesc desc2;
}
