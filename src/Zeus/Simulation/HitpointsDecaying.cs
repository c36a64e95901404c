/*
 * Hitpoints that also lose HitpointsDecay every TickFrequency + 1 ticks, killing the combatant at
 * zero or below and flagging each loss as DamageDecay.
 */
using System;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class HitpointsDecaying : Hitpoints
	{
		private readonly HitpointsDecayingData data;

		private int tickCounter = 0;


		public HitpointsDecaying(SimCombatant combatant, HitpointsDecayingData data) : base(combatant, data)
		{
			this.data = data;
		}

		public override void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			// The counter starts at 0, so the first tick already decays; with TickFrequency 2
			// decay hits on ticks 1, 4 and 7.
			if(this.tickCounter > 0)
			{
				this.tickCounter--;

				return;
			}
			this.tickCounter = this.data.TickFrequency;

			this.currentHP -= this.data.HitpointsDecay;
			if(this.currentHP <= 0)
			{
				this.Kill(state, listener);
			}

			if (listener != null)
			{
				listener.OnCombatantHealthChanged(this.combatant.id, false, this.currentHP);
			}
			RegisterChange(Hitpoints.DamageContext.DamageDecay);
		}

		public override bool Equals(IHitpoints other)
		{
			if (!this.GetType().Equals(other.GetType()))
				return false;

			return this.currentHP == other.GetCurrentHealth();
		}
	}
}
