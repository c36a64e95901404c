/*
 * Tutorial opponent that plays as Player2 and takes all of its deck, tower and behaviour settings
 * from a TutorialBotDescription. Each MakeDecision call measures the wall-clock time since the
 * previous call. While IsActive holds, that time is added to two timers. When a timer passes its
 * interval, the bot plays a random hand card at the nearest enemy unit or casts its hero power on
 * the nearest enemy tower.
 */
using System;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation;

public class GenericTutorialBot : ATutorialBot
{
	readonly TutorialBotDescription description;

	float playCardTimer;
	float playHeroPowerTimer;

	DateTime previousDecisionDateTime;

	public GenericTutorialBot(AZeusGame game, TutorialBotDescription description) : base(game, Faction.Player2)
	{
		this.description = description;

		previousDecisionDateTime = DateTime.UtcNow;


		// Seeds the timer so the first card waits only initialCardWaitTime. For example, intervals
		// of 5 and 2 start it at 3, so a card goes out after more than 2 active seconds.
		playCardTimer = description.secondsBetweenCardPlays - description.initialCardWaitTime;
	}

	public override int[] Deck { get { return this.description.deck; } }
	public override int[] Levels { get { return this.description.cardLevels; } }

	protected override void MakeDecision(ZeusGameState gameState)
	{
		if (!description.playsCards)
		{
			return;
		}

		// Timers
		float timeSinceLastDecision = (float)(DateTime.UtcNow - previousDecisionDateTime).TotalSeconds;

		// While the bot is inactive, elapsed time is dropped rather than banked, because
		// previousDecisionDateTime is still reset at the end.
		if(IsActive(gameState))
		{
			playCardTimer += timeSinceLastDecision;
			if (this.playCardTimer > this.description.secondsBetweenCardPlays)
			{
				var target = this.FindClosestEnemyUnit(gameState);
				// Target x is clamped to at least 550 in grid coordinates.
				target.x = Math.Max(target.x, 550);

				var hand = gameState.GetFaction(this.faction).Hand;

				// The int Random.Range excludes its upper bound, so the index lies in 0..Count-1.
				// This assumes the hand holds at least one card.
				this.game.PlayCard(this.faction, hand[UnityEngine.Random.Range(0, hand.Count)].Id, target);
				this.playCardTimer = 0.0f;
			}

			if(this.description.useHeroPower)
			{
				this.playHeroPowerTimer += timeSinceLastDecision;
				// The timer keeps growing while the ability is not ready, so the power is cast on
				// the first decision after it becomes castable.
				if(this.playHeroPowerTimer > this.description.secondsBetweenHeroPowerPlays)
				{
					var faction = gameState.GetFaction(this.faction);
					if (faction.CanCastHeroAbility())
					{
						var target = this.FindClosestEnemyTower(gameState);
						this.game.RequestHeroPower(this.faction, target);
						this.playHeroPowerTimer = 0.0f;
					}
				}
			}
		}

		// Update timers
		this.previousDecisionDateTime = DateTime.UtcNow;
	}

	/// <summary>
	/// The bot's own castle must exist. With waitUntilFirstTowerDestoyed, fewer than 4 own towers
	/// must also be counted, and with doNotKillPlayer the enemy must also still have a tower.
	/// </summary>
	private bool IsActive(ZeusGameState gameState)
	{
		if(description.waitUntilFirstTowerDestoyed)
		{
			if(description.doNotKillPlayer)
			{
				/** 
				 * If we don't want to kill the player because of the fact that we start the logic of 
				 * playing cards when one of the *PLAYERS* units is destroyed.
				 * */
				var playerTowers = CountFactionTowers(gameState, this.faction.Enemy());
				if(playerTowers < 1)
				{
					return false;
				}
			}

			var botTowers = CountFactionTowers(gameState, this.faction);
			return (botTowers < 4) && (gameState.GetFactionCastle(this.faction) != null);
		}
		else
		{
			return (gameState.GetFactionCastle(this.faction) != null);
		}
	}

	public override int HeroCardId 		{ get { return this.description.heroCardId; } }
	public override int HeroLevel 		{ get { return this.description.heroLevel; } }
	public override int FrontTowerId 	{ get { return this.description.frontTowerId; } }
	public override int FrontTowerLevel { get { return this.description.frontTowerLevel; } }
	public override int BackTowerId 	{ get { return this.description.backTowerId; } }
	public override int BackTowerLevel 	{ get { return this.description.backTowerLevel; } }
}
