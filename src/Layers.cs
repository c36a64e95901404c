using UnityEngine;

public enum Layers
{
    // Token: 0x04001CEC RID: 7404
    Default,
    // Token: 0x04001CED RID: 7405
    TransparentFX,
    // Token: 0x04001CEE RID: 7406
    IgnoreRaycast,
    // Token: 0x04001CEF RID: 7407
    BuiltIn_3,
    // Token: 0x04001CF0 RID: 7408
    Water,
    // Token: 0x04001CF1 RID: 7409
    BuiltIn_5,
    // Token: 0x04001CF2 RID: 7410
    BuiltIn_6,
    // Token: 0x04001CF3 RID: 7411
    BuiltIn_7,
    // Token: 0x04001CF4 RID: 7412
    User_Player,
    // Token: 0x04001CF5 RID: 7413
    User_Enemy,
    // Token: 0x04001CF6 RID: 7414
    User_ProjectileEnemy,
    // Token: 0x04001CF7 RID: 7415
    User_Projectile,
    // Token: 0x04001CF8 RID: 7416
    User_CarSurface,
    // Token: 0x04001CF9 RID: 7417
    User_EPSUI,
    // Token: 0x04001CFA RID: 7418
    User_HUD,
    // Token: 0x04001CFB RID: 7419
    User_ShadowReceive,
    // Token: 0x04001CFC RID: 7420
    User_ProjectileEnemyHittable,
    // Token: 0x04001CFD RID: 7421
    User_DestroySurface,
    // Token: 0x04001CFE RID: 7422
    User_Bullet_PassThrough,
    // Token: 0x04001CFF RID: 7423
    User_BlueScreen,
    // Token: 0x04001D00 RID: 7424
    User_Ground,
    // Token: 0x04001D01 RID: 7425
    User_EPSModalUI,
    // Token: 0x04001D02 RID: 7426
    User_UIBluescreen,
    // Token: 0x04001D03 RID: 7427
    User_HUDPerspective,
    // Token: 0x04001D04 RID: 7428
    User_GridCell,
    // Token: 0x04001D05 RID: 7429
    User_NearRenderEnemy,
    // Token: 0x04001D06 RID: 7430
    User_NearRenderCell,
    // Token: 0x04001D07 RID: 7431
    User_OnboardingChars,
    // Token: 0x04001D08 RID: 7432
    User_Shop2D,
    // Token: 0x04001D09 RID: 7433
    User_Shop2DOverlay,
    // Token: 0x04001D0A RID: 7434
    User_Shop3D,
    // Token: 0x04001D0B RID: 7435
    User_UI3D
}
