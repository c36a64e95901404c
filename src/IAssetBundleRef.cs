using UnityEngine;

// Token: 0x02000626 RID: 1574
public interface IAssetBundleRef
{
    // Token: 0x17000221 RID: 545
    // (get) Token: 0x0600180F RID: 6159
    bool Loaded { get; }

    // Token: 0x17000222 RID: 546
    // (get) Token: 0x06001810 RID: 6160
    string Error { get; }

    // Token: 0x17000223 RID: 547
    // (get) Token: 0x06001811 RID: 6161
    ZALVATIA.AssetList FileList { get; }

    // Token: 0x06001812 RID: 6162
    bool UserUnload();

    // Token: 0x06001813 RID: 6163
    void Log();
}
