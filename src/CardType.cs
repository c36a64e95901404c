/*
 * Names four card kinds, numbered zero to three in declared order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;


public enum CardType
{
    COINS,
    CHEST,
    GEMS,
    OTHER_CARDS
}
