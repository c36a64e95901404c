using TMPro;
using UnityEngine;

/// <summary>
/// The setup of a gold flow animation: coins fly from each side into the pot in the given time,
/// while the side labels count the gold up.
/// </summary>
public abstract class CoinFlowController : MonoBehaviour
{
    #region inspector fields

    [Header("Coins")]
    [SerializeField] protected GameObject animatedCoinPrefab;
    [SerializeField] protected Transform background;
    [SerializeField] protected int totalCoins = 10;
    [SerializeField] protected float totalDuration = 1f;
    [SerializeField] protected float bringInGoldDelay = 0.5f;
    [SerializeField] protected float coinHeightFrom = 50f;
    [SerializeField] protected float coinHeightTo = 150f;

    [Header("Path")]
    [SerializeField] protected Vector2 fromBlue;
    [SerializeField] protected Vector2 fromRed;
    [SerializeField] protected Vector2 toPot;

    [Header("Labels")]
    [SerializeField] protected TextMeshProUGUI blueCoinText;
    [SerializeField] protected TextMeshProUGUI redCoinText;

    [Header("Pot")]
    [SerializeField] protected GameObject potLevel1;
    [SerializeField] protected GameObject potLevel2;
    [SerializeField] protected GameObject potLevel3;

    #endregion
}
