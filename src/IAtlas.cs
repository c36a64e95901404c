/// <summary>
/// Lets an atlas holder drop its references through one parameterless call.
/// </summary>
public interface IAtlas
{
    void ReleaseAtlasReferences();
}
