/*
 * Receives a dragged card's world position, its id and the ability type it plays.
 */
using UnityEngine;


using UnityEngine.SceneManagement;

public interface ICardDragReciever
{
    void OnCardDragged(Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType);
}
