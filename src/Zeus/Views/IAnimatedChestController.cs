/*
 * Drives an animated chest view through bringing it in, opening it with a rarity, and dismissing
 * it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Zeus.Views
{
    public interface IAnimatedChestController
    {
        void BringIn(bool playIdleAnimation);
        void Open(bool lastCard, string rarity);
        void Dismiss();
    }
}
