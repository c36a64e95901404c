/// <summary>
/// Ten permission indices numbered zero to nine in declared order; reordering members changes every
/// index.
/// </summary>
public enum MetaCartelPermitIndex
{
    PromoteToLeader,
    PromoteToElder,
    DemoteToMember,
    KickElder,
    KickMember,
    Invite,
    ChangeCartelIcon,
    ChangeCartelDescription,
    ChangeCartelAccess,
    ChangeCartelMOTD
}
