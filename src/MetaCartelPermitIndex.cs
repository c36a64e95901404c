// Token: 0x02000A7E RID: 2686
public enum MetaCartelPermitIndex
{
    // Token: 0x04003C14 RID: 15380
    PromoteToLeader,
    // Token: 0x04003C15 RID: 15381
    PromoteToElder,
    // Token: 0x04003C16 RID: 15382
    DemoteToMember,
    // Token: 0x04003C17 RID: 15383
    KickElder,
    // Token: 0x04003C18 RID: 15384
    KickMember,
    // Token: 0x04003C19 RID: 15385
    Invite,
    // Token: 0x04003C1A RID: 15386
    ChangeCartelIcon,
    // Token: 0x04003C1B RID: 15387
    ChangeCartelDescription,
    // Token: 0x04003C1C RID: 15388
    ChangeCartelAccess,
    // Token: 0x04003C1D RID: 15389
    ChangeCartelMOTD
}
