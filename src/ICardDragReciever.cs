using UnityEngine;


using UnityEngine.SceneManagement;

// Token: 0x020007CC RID: 1996
public interface ICardDragReciever
{
    // Token: 0x06001F12 RID: 7954
    void OnCardDragged(Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType);
}
