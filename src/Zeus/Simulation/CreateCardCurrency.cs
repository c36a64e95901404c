/*
 * Adds card currency to the combatant's faction at a fixed tick interval and reports the faction's
 * new total to the listener. The countdown starts at zero, so the first Tick pays out at once.
 * After that, each payment is followed by TickRate idle ticks. Clone keeps the countdown but
 * shares the combatant and data references.
 */
using System;

namespace Zeus.Simulation
{
	public class CreateCardCurrency : ICloneable, ITickable
	{
		private readonly SimCombatant combatant;
		private readonly CreateCardCurrencyData data;
		private int ticksLeft;

		public CreateCardCurrency(SimCombatant combatant, CreateCardCurrencyData data)
		{
			this.combatant = combatant;
			this.data = data;
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (this.ticksLeft > 0)
			{
				this.ticksLeft--;
				return;
			}

			this.ticksLeft = this.data.TickRate;
			state.AddFactionCurrency(this.combatant.faction, this.data.CurrencyPerTick);
			listener.OnCardCurrencyChanged(this.combatant.faction, state.GetFaction(this.combatant.faction).CardCurrency);
		}

		public object Clone()
		{
			CreateCardCurrency instance = new CreateCardCurrency(this.combatant, this.data);
			instance.ticksLeft = this.ticksLeft;
			return instance;
		}
	}
}
