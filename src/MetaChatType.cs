// Token: 0x02000A81 RID: 2689
public enum MetaChatType
{
    // Token: 0x04003C29 RID: 15401
    Free1,
    // Token: 0x04003C2A RID: 15402
    DEPRECATED_CartelChat,
    // Token: 0x04003C2B RID: 15403
    Free2,
    // Token: 0x04003C2C RID: 15404
    Free3,
    // Token: 0x04003C2D RID: 15405
    AdminChat,
    // Token: 0x04003C2E RID: 15406
    CartelJoinRequest,
    // Token: 0x04003C2F RID: 15407
    CartelRequestCards,
    // Token: 0x04003C30 RID: 15408
    NewGlobal,
    // Token: 0x04003C31 RID: 15409
    NewCartel,
    // Token: 0x04003C32 RID: 15410
    PrivateChat
}
