// Token: 0x02000A7F RID: 2687
public enum MetaCartelRank
{
    // Token: 0x04003C1F RID: 15391
    Leader,
    // Token: 0x04003C20 RID: 15392
    CoLeader,
    // Token: 0x04003C21 RID: 15393
    Elder,
    // Token: 0x04003C22 RID: 15394
    Member,
    // Token: 0x04003C23 RID: 15395
    Banished,
    // Token: 0x04003C24 RID: 15396
    Unknown
}
