using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;


// Token: 0x02000921 RID: 2337
public enum CardType
{
    // Token: 0x040037C4 RID: 14276
    COINS,
    // Token: 0x040037C5 RID: 14277
    CHEST,
    // Token: 0x040037C6 RID: 14278
    GEMS,
    // Token: 0x040037C7 RID: 14279
    OTHER_CARDS
}
