/*
 * Base for in-match tutorial steps: it turns incoming tutorial messages into step state and gives
 * subclasses helpers that act on the running match. RecieveMessage hides the gameplay prompt when
 * a card is played, clears waitForMessage when the awaited message arrives, and records the match
 * result in gameOverState. The helpers forward elixir multipliers and pause or resume requests to
 * the game manager. Two coroutines poll each frame for the matchmaking or game-over UI and write
 * the localised bot name into it. The card helpers gather the animators of active selection
 * buttons. Execute itself only yields one frame.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Zeus.Messaging;

/// <summary>
/// Handles basic dispatching of tutorial messages 
/// and give a basis for all Gameplay tutorial steps.
/// </summary>
public class GameplayTutorialStep : TutorialStep
{
	/// <summary>
	/// Stays None until a result message arrives, and a draw counts as a failure to win.
	/// </summary>
	protected enum GameOverState
	{
		None,
		PlayerWon,
		PlayerFailedToWin,
	}

	/// <summary>
	/// Default multipliers, used by the one-argument SetElixirMultipliers overload.
	/// </summary>
	[Header("Elixir")]
	[SerializeField]
	private float playerElixirMultiplier;
	[SerializeField]
	private float botElixirMultiplier;

	/// <summary>
	/// Localisation key looked up by both bot-name coroutines.
	/// </summary>
	[Header("Bots")]
	[SerializeField]
	private string botNameKey;
	[SerializeField]
	public TutorialBotDescription botDescripion;


	[Header("Heroes")]
	public bool suspendHeroCards;

	/// <summary>
	/// Whether or not the game is completed.
	/// </summary>
	protected GameOverState gameOverState;
	/// <summary>
	/// The message this step is waiting for; cleared once that message is received.
	/// </summary>
	protected string waitForMessage;

	public override string StepName { get { return "Gameplay Tutorial Step"; } }

	public override void RecieveMessage(string message, object[] parameters)
	{
		// The prompt is hidden after any card is played, and the null check covers matches where
		// no tutorial gameplay UI exists.
		if (message == "CardPlayed")
		{
			if(Tutorial.TutorialController.Instance.tutorialGameplayUI != null)
			{
				Tutorial.TutorialController.Instance.tutorialGameplayUI.HidePrompt();
			}
		}

		// This runs before the switch, so a step waiting for "Faction1Wins" both stops waiting and
		// records the win from the same message.
		if (waitForMessage == message)
		{
			waitForMessage = null;
		}

		// Faction1 is treated as the player; any other message leaves gameOverState unchanged.
		switch (message)
		{
			case "Faction1Wins":
				gameOverState = GameOverState.PlayerWon;
				break;
			case "Faction2Wins":
			case "Draw":
				gameOverState = GameOverState.PlayerFailedToWin;
				break;
		}
	}

	protected void SetElixirMultipliers(Zeus.GameManager gameManager)
	{
		SetElixirMultipliers(gameManager, playerElixirMultiplier, botElixirMultiplier);
	}

	protected void SetElixirMultipliers(Zeus.GameManager gameManager, float playerMultiplier, float botMultiplier)
	{
		gameManager.SendTutorialElixirMultiplierMessage(playerMultiplier, botMultiplier);
	}

	protected void PauseGameplay(Zeus.GameManager gameManager, int delayMs)
	{
		gameManager.SendPauseGameRequest(0);
	}

	protected void ResumeGameplay(Zeus.GameManager gameManager, int delayMs)
	{
		gameManager.SendResumeRequest(0);
	}

	protected IEnumerator ShowBotNameOnGameStart()
	{
		// This is a bit test, so the name is written only when the ShowBotNameOnIntro flag is set,
		// whatever other flags are present.
		if((StateFlags & Tutorial.TutorialController.StateFlags.ShowBotNameOnIntro) == Tutorial.TutorialController.StateFlags.ShowBotNameOnIntro)
		{		
			NewMatchmakingController mmc = null;
			// Polls once per frame and keeps waiting for as long as no NewMatchmakingController
			// exists.
			while(mmc == null)
			{
				mmc = FindObjectOfType<NewMatchmakingController>();
			
				if(mmc == null)
				{
					yield return null;
				}
			}
			mmc.OtherName.text = LocalisationManager.Instance.LookupString(botNameKey);
		}
		yield return null;
	}

	protected IEnumerator ShowBotNameOnGameOver()
	{
		if((StateFlags & Tutorial.TutorialController.StateFlags.ShowBotNameOnGameOver) == Tutorial.TutorialController.StateFlags.ShowBotNameOnGameOver)
		{		
			GameOverUIController goc = null;
			while(goc == null)
			{
				goc = FindObjectOfType<GameOverUIController>();
			
				if(goc == null)
				{
					yield return null;
				}
			}
			goc.OpponentName.text = LocalisationManager.Instance.LookupString(botNameKey);
		}
		yield return null;
	}

	public override IEnumerator Execute(System.Action EarlyComplete)
	{
		yield return null;
	}

	/// <summary>
	/// Parenting with worldPositionStays false keeps the prefab's local layout under the new
	/// parent, and the pointer is returned inactive for the caller to show.
	/// </summary>
	protected static TutorialPointer CreatePointer(Transform parentTransform, TutorialPointer pointerPrefab)
	{
		TutorialPointer TutorialPointer = Instantiate(pointerPrefab);
		TutorialPointer.transform.SetParent(parentTransform, false);
		TutorialPointer.gameObject.SetActive(false);
		TutorialPointer.ScaleTo(TutorialPointer.CommonScales.Gameplay);
		TutorialPointer.transform.localScale = new Vector3(1, 1, 1);
		return TutorialPointer;
	}

	protected System.Collections.Generic.List<Animator> GetFlippableCards()
	{
		// Inactive buttons and cards without an animator are skipped, and each collected animator
		// is enabled as a side effect.
		var cards = FindObjectsOfType<UnitSelectionButton>().Where(i => i.gameObject.activeSelf).ToArray();

		var cardAnimators = new System.Collections.Generic.List<Animator>();

		foreach (var card in cards)
		{
			var animator = card.GetCardAnimator();
			if (animator != null)
			{
				cardAnimators.Add(animator);
				animator.enabled = true;
			}
		}

		return cardAnimators;
	}

	/// <summary>
	/// Collects animators the same way as GetFlippableCards, then plays the "FaceDown" state on
	/// each one.
	/// </summary>
	protected void SetupFlippedCards()
	{
		var cards = FindObjectsOfType<UnitSelectionButton>().Where(i => i.gameObject.activeSelf).ToArray();

		var cardAnimators = new System.Collections.Generic.List<Animator>();

		foreach (var card in cards)
		{
			var animator = card.GetCardAnimator();
			if (animator != null)
			{
				cardAnimators.Add(animator);
				animator.enabled = true;
			}
		}

		foreach (var anim in cardAnimators)
		{
			anim.Play("FaceDown");
		}
	}

}
