using System;
using UnityEngine;

/// <summary>
/// The hero standing on a castle: the view that plays the animations the server asks for and reacts to the game's end.
/// </summary>
public interface ICastleHero
{
    bool IsSecondPlayer { get; }

    Vector3 GetPosition();

    void FromServer(String animationId);

    void Win();

    void Lose();

    void OnGameOver();
}
