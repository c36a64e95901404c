/*
 * Marks each spell as a row of the "spells" table in the "design" data and holds its per-level
 * data along with asset and audio names to preload. Each SpellLevelData names a spell class in
 * Type and carries one data object per spell class. GetRangeForLevel reads the object that matches
 * Type to give a level's range ellipse, and the indexer returns a level by position.
 */
using System;

namespace Zeus.Simulation
{
	[RegisterUnityTable(typeof(SpellData), "design", "spells")]
	public class SpellData : JsonDataConfiguration
	{
		/// <summary>
		/// GetRangeForLevel and the indexer both index this array directly, so a level number must
		/// lie between 0 and Levels.Length - 1.
		/// </summary>
		[ShowComponentData(null, "levels", null, "level data")]
		public SpellLevelData[] Levels { get; protected set; }

		[ShowUnityProperty("projectileAssetName", "", "Used to set which asset to be used for projectiles and preloaded.")]
		public string ProjectileAssetName { get; protected set; }

		[ShowUnityProperty("activatedAssetName", "", "Used to set which asset to be used for activated effects and preloaded.")]
		public string ActivatedAssetName { get; protected set; }

		[ShowUnityProperty("audioPrefabName", "", "Used to set which audio asset should be loaded for the spell")]
		public string AudioPrefabName { get; protected set; }

		[ShowUnityProperty("showAoeMarker", true, "Whether to show the area of effect for this spell")]
		public bool ShowAoeMarker { get; protected set; }

		public SpellData()
		{
		}

		/// <summary>
		/// Checks the level's Type for exact equality against eleven spell classes in turn and
		/// returns the ellipse from that class's data. A subclass of a listed spell does not match
		/// and falls through, as does a null Type.
		/// </summary>
		public GridVector GetRangeForLevel(int level)
		{
			if (this.Levels[level].Type == typeof(TargetedProjectileSpell))
			{
				return this.Levels[level].CometSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(HealSpell))
			{
				return this.Levels[level].HealSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(FreezeSpell))
			{
				return this.Levels[level].FreezeSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(SummonSpell))
			{
				// Summon and payload data give a single IndicatorSize, so the ellipse is built
				// with that width and 0.8 of it as height; for example, IndicatorSize 50 gives
				// (50, 40).
				return new GridVector(this.Levels[level].SummonSpellData.IndicatorSize, this.Levels[level].SummonSpellData.IndicatorSize * 0.8f);
			}

			if (this.Levels[level].Type == typeof(PayloadSpell))
			{
				return new GridVector(this.Levels[level].PayloadSpellData.IndicatorSize, this.Levels[level].PayloadSpellData.IndicatorSize * 0.8f);
			}

			if (this.Levels[level].Type == typeof(FireArrowSpell))
			{
				return this.Levels[level].FireArrowsSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(PoisonAreaSpell))
			{
				return this.Levels[level].PoisonAreaSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(BuffSpell))
			{
				return this.Levels[level].BuffSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(GolemPushSpell))
			{
				return this.Levels[level].GolemPushSpellData.RangeEllipse;
			}

			if (this.Levels[level].Type == typeof(BoomerangSpell))
			{
				return this.Levels[level].BoomerangSpellData.RangeEllipse;
			}
			
			if (this.Levels[level].Type == typeof(ChainLightningSpell))
			{
				// Chain lightning returns its bounce ellipse, the distance a hop can reach, where
				// the other spells return a range ellipse.
				return this.Levels[level].ChainLightningData.BounceEllipse;
			}

			// Reached for a null Type or any class not tested above, giving a 1 by 1 ellipse.
			return new GridVector(1,1);
		}

		/// <summary>
		/// Read-only shorthand for Levels[i], with the same index range.
		/// </summary>
		public SpellLevelData this[int i]
		{
			get
			{
				return Levels[i];
			}
		}
		
		/// <summary>
		/// One level of a spell. Type names the spell class, and each data property's attribute
		/// ties it to Type and to one spell class, so the property whose class equals Type is the
		/// one GetRangeForLevel reads.
		/// </summary>
		public class SpellLevelData : JsonData
		{
			[ShowComponent(typeof(Zeus.Simulation.ISpell), "spellEffect", null, "What kind of Spell Effect the spell should cause")]
			public Type Type { get; protected set; }

			/// <summary>
			/// SimpleBlast is tied to its own key rather than to Type, and BlastType separately
			/// names the blast class used on impact.
			/// </summary>
			[ShowComponentData("SimpleBlast", "simpleBlast", typeof(SimpleBlast), null)]
			public SimpleBlastData SimpleBlast { get; protected set; }

			[ShowComponent(typeof(IBlast), "blast", null, "The type of blast effect used on impact")]
			public Type BlastType { get; protected set; }

			[ShowComponentData("Type", "cometSpellEffect", typeof(TargetedProjectileSpell), null)]
			public TargetedProjectileSpellData CometSpellData { get; protected set; }
			
			[ShowComponentData("Type", "healSpellEffect", typeof(HealSpell), null)]
			public HealSpellData HealSpellData { get; protected set; }
			
			[ShowComponentData("Type", "freezeSpellEffect", typeof(FreezeSpell), null)]
			public FreezeSpellData FreezeSpellData { get; protected set; }		
			
			[ShowComponentData("Type", "summonSpellEffect", typeof(SummonSpell), null)]
			public SummonSpellData SummonSpellData { get; protected set; }		
			
			[ShowComponentData("Type", "payloadSpellEffect", typeof(PayloadSpell), null)]
			public PayloadSpellData PayloadSpellData { get; protected set; }

			[ShowComponentData("Type", "fireArrowSpellEffect", typeof(FireArrowSpell), null)]
			public FireArrowsSpellData FireArrowsSpellData { get; protected set; }
					
			[ShowComponentData("Type", "poisonAreaSpellEffect", typeof(PoisonAreaSpell), null)]
			public PoisonAreaSpellData PoisonAreaSpellData { get; protected set; }

			[ShowComponentData("Type", "buffSpellEffect", typeof(BuffSpell), null)]
			public BuffSpellData BuffSpellData { get; protected set; }
			
			[ShowComponentData("Type", "golemPushSpellEffect", typeof(GolemPushSpell), null)]
			public GolemPushSpellData GolemPushSpellData { get; protected set; }
			
			/// <summary>
			/// Boomerang and dragon flame data share the key "spellData" and differ in the spell
			/// class named in the attribute.
			/// </summary>
			[ShowComponentData("Type", "spellData", typeof(BoomerangSpell), null)]
			public BoomerangSpellData BoomerangSpellData { get; protected set; }
			
			[ShowComponentData("Type", "spellData", typeof(DragonFlameSpell), null)]
			public DragonFlameSpellData DragonSpellData { get; protected set; }
			
			[ShowComponentData("Type", "chainLightningEffect", typeof(ChainLightningSpell), null)]
			public ChainLightningData ChainLightningData { get; protected set; }

		}
	}
}
