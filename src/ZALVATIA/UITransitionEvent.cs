namespace ZALVATIA
{
	/// <summary>
	/// The events a UI transition graph sends and listens for (by name, as GraphEventPacket.EventName).
	/// </summary>
	public enum UITransitionEvent
	{
		Initialise,
		Update,
		TransitionIn,
		TransitionOut,
		Complete
	}
}
