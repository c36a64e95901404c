/*
 * A MonoBehaviour whose Start and Update callbacks have empty bodies.
 */
using UnityEngine;

public class FriendsLeaderboardItem : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
