/*
 * Turns one bundle's download fraction into overall progress across an ordered bundle list,
 * weighting each bundle by its byte size; NotifyNextBundle must be called after each bundle
 * finishes.
 */
using log4net;
using Dravetor.AssetManagement;

public class AssetBundleDownloadProgress
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(AssetBundleDownloadProgress));

    int[] sizeByBundle;
    int[] sizeCulmulative;
    int total = 0;

    int currentItem = 0;

    public AssetBundleDownloadProgress (AssetBundleItem[] allBundles)
    {
        sizeByBundle = new int[allBundles.Length];
        sizeCulmulative = new int[allBundles.Length];
        for (int i = 0; i < allBundles.Length; ++i)
        {
            sizeByBundle[i] = allBundles[i].size;
            sizeCulmulative[i] = total;
            total += sizeByBundle[i];
        }
    }

    public void NotifyNextBundle()
    {
        currentItem ++;
    }

    public float CalcProgress (float bundleProgress)
    {
        // Bytes of the earlier bundles plus the current bundle's share; with sizes 100 and 300 and
        // the second bundle half done, this gives (100 + 150) / 400 = 0.625.
        float result = (float)sizeCulmulative [currentItem] + sizeByBundle [currentItem] * bundleProgress;
        result /= total;
        return result;
    }
}
