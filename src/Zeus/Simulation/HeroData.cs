namespace Zeus.Simulation
{
	/// <summary>
	/// Marks each hero as a row of the "heroes" table in the "design" data and holds its settings.
	/// These are the spell it enables, picked from the "cards" table, the front and back tower ids,
	/// picked from the "towers" table, the view, audio and tower view prefab names, and values for
	/// the starting power and spell recharge. Ids set here point into those tables, so they have to
	/// match rows there.
	/// </summary>
	[RegisterUnityTable(typeof(HeroData), "design", "heroes")]
	public class HeroData : JsonDataConfiguration
	{
		#region Public
		[ShowUnityPropertyTableSelection("design", "cards", "enableSpell", null, "The Spell available for this Hero")]
		public int EnableSpell { get; set; }

		[ShowUnityProperty("view", "", "The associated view, this will be combined with the faction colour before loading.")]
		public string ViewPrefab { get; set; }

		[ShowUnityProperty("audio", "", "The associated audio prefab name")]
		public string AudioPrefab { get; set; }

		[ShowUnityPropertyTableSelection("design", "towers", "frontTowerId", null, "The front tower.")]
		public int FrontTowerId { get; set; }

		[ShowUnityPropertyTableSelection("design", "towers", "backTowerId", null, "The back tower.")]
		public int BackTowerId { get; set; }

		[ShowUnityProperty("frontTowerView", "", "The front tower(s) view - front.")]
		public string FrontTowerViewPrefab { get; set; }

		[ShowUnityProperty("backTowerViewTop", "", "The back tower(s) view - back top.")]
		public string BackTowerTopViewPrefab { get; set; }

		[ShowUnityProperty("backTowerViewBottom", "", "The back tower(s) view - back bottom.")]
		public string BackTowerBottomViewPrefab { get; set; }

		[ShowUnityProperty("startingPowerPercent", "0", "how far in to the hero power should the game start with per hero.")]
		public int StartingPowerPercent { get; set; }
		
		/// <summary>
		/// Counted in seconds, while most other data classes here count time in ticks or
		/// milliseconds; the default is 60.
		/// </summary>
		[ShowUnityProperty("spellCooldown", "60", "How many seconds it takes to recharge a Spell")]
		public int PowerCooldownSeconds {get;set;}
		
		/// <summary>
		/// A plain number with default 81, not picked from a table like EnableSpell and the tower
		/// ids.
		/// </summary>
		[ShowUnityProperty("spawnHeroCardId", "81")]
		public int SpawnHeroCardId { get; set; }

		[ShowUnityProperty("projectileSpawnBone", "")]
		public string ProjectileSpawnBone { get; set; }
		#endregion
	}
}
