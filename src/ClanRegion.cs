/// <summary>
/// Where a clan plays (MetaCartel.Region): the region popup's buttons send these numbers, and the clan screens show
/// the text "common.region." + the name. A new clan starts in World.
/// </summary>
public enum ClanRegion
{
    World = 0,
    Europe = 1,
    NorthAmerica = 2,
    SouthAmerica = 3,
    Asia = 4,
    Africa = 5,
    Oceania = 6
}
