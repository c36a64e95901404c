using Zeus.Messaging;
using Zeus.Simulation;

/// <summary>
/// A bot the tutorial's local game plays against: besides its deck it names its own hero and towers, which the
/// tutorial connection hands to the game with the deck (TutorialServerConnection.InjectBot).
/// </summary>
public abstract class ATutorialBot : ABot
{
	protected ATutorialBot(AZeusGame game, Faction faction) : base(game, faction)
	{
	}

	public abstract int HeroCardId { get; }
	public abstract int HeroLevel { get; }
	public abstract int FrontTowerId { get; }
	public abstract int FrontTowerLevel { get; }
	public abstract int BackTowerId { get; }
	public abstract int BackTowerLevel { get; }
}
