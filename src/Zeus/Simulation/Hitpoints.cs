/*
 * Tracks a combatant's current health against the fixed maximum in HitpointsData. TakeDamage and
 * Heal both shift currentHP, hand zero or below to Kill, cap at the maximum, notify the listener
 * and record a DamageContext flag. Kill runs the combatant's DeathAction once. GetMessage later
 * hands out the accumulated flags with the current health and clears them, so all changes between
 * two calls are reported together.
 */
using System;
using System.Collections.Generic;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class Hitpoints : IHitpoints, IEquatable<IHitpoints>, ITickable
	{
		/// <summary>
		/// Values are distinct bits so several contexts can be OR-ed into messageFlags.
		/// </summary>
		public enum DamageContext {
			Damage = 1,
			DamageDecay = 2,
			Heal = 4,
		}

		protected readonly SimCombatant combatant;
		protected readonly HitpointsData hitpointsData;
		protected int currentHP;

		//Message Flags
		protected bool noChangeHandled;

		protected int messageFlags;

		protected List<IDamageListener> damageListeners = new List<IDamageListener>();

		public Hitpoints(SimCombatant combatant, HitpointsData data)
		{
			this.combatant = combatant;
			this.hitpointsData = data;
			this.currentHP = data.Hitpoints;
		}

		public Hitpoints(SimCombatant combatant, HitpointsData data, List<IDamageListener> damageListeners) : this(combatant, data) {
			this.damageListeners = damageListeners;
		}

		public bool IsDead { get; private set; }

		public int GetCurrentHealth()
		{
			return this.currentHP;
		}

		public int GetMaxHealth()
		{
			return this.hitpointsData.Hitpoints;
		}

		/// <summary>
		/// Returns the HP actually lost. Example: 30 HP and 50 damage reach -20, Kill sets 0 and 30
		/// is returned. Negative damage raises HP and is capped at the maximum.
		/// </summary>
		public int TakeDamage(ZeusGameState state, ICombatEventListener listener, int damage)
		{
			if(this.IsDead)
			{
				return 0;
			}

			var prevHealth = currentHP;
			this.currentHP -= damage;
			if(this.currentHP <= 0)
			{
				this.Kill(state, listener);
			}

			if (this.currentHP > this.hitpointsData.Hitpoints)
			{
				this.currentHP = this.hitpointsData.Hitpoints;
			}

			var newDamage = prevHealth - currentHP;

			if (listener != null) {
				listener.OnCombatantHealthChanged(this.combatant.id, true, this.currentHP);
				// Damage listeners run only when an event listener is supplied.
				foreach (var listen in damageListeners) {
					listen.OnDamageTaken (listener, newDamage);
				}
			}

			RegisterChange(DamageContext.Damage);

			return newDamage;
		}

		protected virtual void RegisterChange(DamageContext context) {
			noChangeHandled = true;
			messageFlags |= (int)context;
		}

		public static bool IsMessageFlagOn(int flags, DamageContext context) {
			return (flags & (int)context) > 0;
		}

		public int Heal(ZeusGameState state, ICombatEventListener listener, int healAdd, int healMul)
		{
			if(this.IsDead)
			{
				return 0;
			}

			// healMul is a percent of max health with integer division: max 200, healMul 10 and
			// healAdd 5 add 25.
			healAdd += healMul * GetMaxHealth() / 100;

			var prevHealth = currentHP;
			this.currentHP += healAdd;
			if(this.currentHP <= 0)
			{
				this.Kill(state, listener);
			}

			if (this.currentHP > this.hitpointsData.Hitpoints)
			{
				this.currentHP = this.hitpointsData.Hitpoints;
			}

			var actualHealthIncrease = currentHP - prevHealth;
			if (listener != null) {
				listener.OnCombatantHealthChanged(this.combatant.id, false, this.currentHP);
			}

			RegisterChange(DamageContext.Heal);

			return actualHealthIncrease;
		}

		/// <summary>
		/// Copies only current health; IsDead keeps its own value.
		/// </summary>
		public IHitpoints Set(IHitpoints oldValue)
		{
			this.currentHP = oldValue.GetCurrentHealth();
			return this;
		}

		public bool Kill(ZeusGameState state, ICombatEventListener listener)
		{
			if(this.IsDead)
			{
				return false;
			}

			// Zeroing here keeps overkill from leaving negative health, which the return value of
			// TakeDamage depends on.
			this.currentHP = 0;
			this.IsDead = true;

			if(this.combatant.DeathAction != null)
			{
				this.combatant.DeathAction.Perform(listener, state);
			}

			return true;
		}

		public virtual bool Equals(IHitpoints other)
		{
			if (!this.GetType().Equals(other.GetType()))
				return false;

			return this.currentHP == other.GetCurrentHealth();
		}

		public virtual void Tick(ZeusGameState state, ICombatEventListener listener) {

		}

		public HitpointsChangedMessage? GetMessage()
		{
			if (noChangeHandled) {
				var tmpFlags = messageFlags;
				this.messageFlags = 0;
				noChangeHandled = false;
				return new HitpointsChangedMessage () {
					currentHealth = this.GetCurrentHealth (),
					effectFlags = tmpFlags
				};
			}

			return null;
		}
	}
}
