/// <summary>
/// What a clan member may do, by rank: the index into the tweak file's permit arrays (MetaConsts.CartelLeaderPermit,
/// CartelCoLeaderPermit, CartelElderPermit, CartelMemberPermit), read by ClansManager.CheckPermission. The newer
/// form of MetaCartelPermitIndex: promotions, demotions, kicks, applications, then the clan's details.
/// </summary>
public enum ClanAction
{
    PromoteToLeader,
    PromoteToCoLeader,
    PromoteToElder,
    DemoteToElder,
    DemoteToMember,
    KickCoLeader,
    KickElder,
    KickMember,
    AcceptApplication,
    ChangeCartelName,
    ChangeCartelDescription,
    ChangeCartelIcon,
    ChangeCartelAccess,
    ChangeCartelLanguage
}
