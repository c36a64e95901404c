/*
 * Plays a card-reward animation from a screen position to the navbar's deck. ShowCardStream stores
 * the camera, card count, per-card rotations and front texture, then starts MoveCards. MoveCards
 * spawns sparks and a sound at the source and launches up to CeremonyCardsMax cards, one interval
 * apart. It then waits one flight time, pulses the deck button and removes the sparks. The
 * rotation list is indexed once per spawned card, so it must hold at least as many entries as
 * cards launched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using UnityEngine;
using UnityEngine.Assertions;
using Zeus;
using Zeus.UI;


public class CardStream : MonoBehaviour
{
    [SerializeField] private AnimatedCard CardPrefab3d;
    /// <summary>
    /// Caps the number of cards shown whatever the reward quantity; for example, quantity 12 with a
    /// cap of 5 spawns 5 cards.
    /// </summary>
    [SerializeField] private int CeremonyCardsMax;
    /// <summary>
    /// Delay between card launches in milliseconds; MoveCards divides it by 1000f to get seconds.
    /// </summary>
    [SerializeField] private int CardSpawnIntervalMs; 
    [SerializeField] private string ShimmerSFX = "BM_card_Shimmer";
    [SerializeField] private ParticleSystem SparksVfxPrefab;
    [SerializeField] private Vector3 VfxOffset;

    private Camera UIWorldCamera;
    private int Quantity;
    private List<Quaternion> InitialCardRotations;
    private Camera uiWorldCamera;
    private Texture CardFrontTexture;

    public void ShowCardStream(Camera uiWorldCamera, Vector3 initialPos, List<Quaternion> initialCardRotations, string imgPath, int quantity)
    {
        this.UIWorldCamera = uiWorldCamera;
        Quantity = quantity;
        InitialCardRotations = initialCardRotations;
        this.uiWorldCamera = uiWorldCamera;
        // The front texture comes from the Resources folder under "Cards/" followed by imgPath.
        CardFrontTexture = Resources.Load<Texture>("Cards/" + imgPath);

        NavbarController navbarController = FindObjectOfType<NavbarController>();
        // Keeps the given x and y but places the start at the negated camera z.
        initialPos = new Vector3(initialPos.x, initialPos.y,-uiWorldCamera.transform.position.z);
        Vector3 toWorld = navbarController.CardStreamDestination.position;
        // destination is the position of the deck, instead of hooking into its button, to give feedback about how long a card must travel to arrive
        StartCoroutine(MoveCards(initialPos, toWorld, navbarController));
    }

    private IEnumerator MoveCards(Vector3 fromWorld, Vector3 toWorld, NavbarController  navbarController)
    {
        UIWorldCamera.gameObject.SetActive(true);
        // The sparks sit at a quarter of that depth, shifted by VfxOffset.
        Vector3 vfxPos = new Vector3(fromWorld.x, fromWorld.y, -uiWorldCamera.transform.position.z / 4) + VfxOffset;
        ParticleSystem vfx = Instantiate(SparksVfxPrefab, vfxPos, Quaternion.identity);
        vfx.Play();
        EventManager.Instance.PostEvent(ShimmerSFX);
        int cardsToSpawn = Math.Min(Quantity, CeremonyCardsMax);
        for (int i = 0; i < cardsToSpawn; ++i)
        {
            // Needs InitialCardRotations[i] for every i below cardsToSpawn, or the index throws.
            AnimatedCard card3d = Instantiate(CardPrefab3d, fromWorld, InitialCardRotations[i]);
            card3d.Launch(CardFrontTexture, fromWorld, toWorld);
            yield return new WaitForSeconds(CardSpawnIntervalMs / 1000f);
        }
        // Waits one prefab flight time after the last launch, so the deck pulses when the last
        // card should land.
        yield return new WaitForSeconds(CardPrefab3d.GetFlightTimeSec());
        navbarController.PulseDeckButton();
        Destroy(vfx.gameObject);
    }

    /// <summary>
    /// Takes the centre of a RectTransform from its world corners: corner 0 is bottom-left, 1
    /// top-left and 3 bottom-right. For example, x from 0 to 100 and y from 0 to 40 give (50, 20),
    /// with z taken from the transform.
    /// </summary>
    private Vector3 GetComponentWorldCenter(GameObject go)
    {
        Vector3[] corners = new Vector3[4];
        go.GetComponent<RectTransform>().GetWorldCorners(corners);
        float width = corners[3].x - corners[0].x;
        float height = corners[1].y - corners[0].y;
        return new Vector3(corners[0].x + width/2, corners[0].y + height/2, go.transform.position.z); 
    }
}
