using UnityEngine;

// Token: 0x02000D29 RID: 3305
public interface IUnitSnappingTutorialStep
{
    // Token: 0x1700040A RID: 1034
    // (get) Token: 0x0600380C RID: 14348
    Vector2 SnapPosition { get; }
}
