/*
 * Holds scene references to a hero Animator and a gacha base sprite.
 */
using Fabric;

using UnityEngine;

using Zeus.Views;

public class WorldEnvironment : MonoBehaviour {
    public Animator heroAnimator;

    public Sprite gachaBase;

}
