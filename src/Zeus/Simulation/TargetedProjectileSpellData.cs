/*
 * Holds the settings for a targeted projectile spell. These are an elliptic range, separate damage
 * for ordinary units and for structures, projectile speed and type, and tag filters stored as
 * TagSet values.
 */
namespace Zeus.Simulation
{
	using Zeus.Messaging;

	public class TargetedProjectileSpellData : JsonData
	{
		[ShowUnityProperty("rangeEllipse", "100,100", "Effect radius of this spell")]
		public GridVector RangeEllipse { get; set; }

		[ShowUnityProperty("damage", null, null)]
		public int Damage{ get; protected set; }

		[ShowUnityProperty("damageStructures", null, null)]
		public int DamageStructures{ get; protected set; }

		[ShowUnityProperty("projectileSpeed", null, null)]
		public int ProjectileSpeed{ get; protected set; }

		[ShowUnityProperty("projectileType", "Fireball", null)]
		public SpellProjectileType ProjectileType{ get; protected set; }

		/// <summary>
		/// With TagSet.Match(whiteList, blackList), an empty whitelist admits every unit, and a
		/// blacklist overlap rejects a unit even when the whitelist also matches.
		/// </summary>
		[ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
		public TagSet Whitelist{ get; protected set; }

		[ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags will be hit")]
		public TagSet Blacklist{ get; protected set; }
	}
}
