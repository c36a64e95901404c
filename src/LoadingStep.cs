/// <summary>
/// One step of the start-up loading (the DLC manifest, the bundles, the VFX bundle...).
/// AssetBundleManager.LoadVFXBundle takes the step it reports into; nothing reads a member of it yet.
/// </summary>
public class LoadingStep
{
}
