// Token: 0x02000989 RID: 2441
public enum FriendType
{
    // Token: 0x04003A2C RID: 14892
    INGAME,
    // Token: 0x04003A2D RID: 14893
    FACEBOOK,
    // Token: 0x04003A2E RID: 14894
    INVITE_SENT,

    // the friend screens' name for an in-game friend
    FRIEND = INGAME
}
