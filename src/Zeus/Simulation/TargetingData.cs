/*
 * Holds a unit's targeting settings. These are three ranges stored as GridVector pairs, tag
 * filters as TagSet values, and separate filter rules for ranged targeting and for movement or
 * melee targeting. The ranges have public setters, while the filters can only be set from within
 * the class hierarchy.
 */
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation
{
	public class TargetingData : JsonData
    {
    	public TargetingData ()
    	{
    	}

		[ShowUnityProperty("awarenessRange", "100,100", "Awareness range of this unit")]
		public GridVector AwarenessRange { get; set; }

		/// <summary>
		/// Per its description, once the current target is inside this range the unit no longer
		/// switches to other targets.
		/// </summary>
		[ShowUnityProperty("awarenessRangeSticky", "100,100", "Cannot swich targets anymore when current is closer")]
		public GridVector AwarenessRangeSticky { get; set; }

		[ShowUnityProperty("combatRange", "100,100", "Ranged Combat distance of this unit")]
		public GridVector CombatRange { get; set; }

		/// <summary>
		/// Like the spell filters, these fit TagSet.Match(whiteList, blackList): the blacklist
		/// takes precedence, and an empty whitelist admits all.
		/// </summary>
		[ShowUnityProperty("filterTags", "", "Only target units with at least one of these tags")]
		public TagSet Whitelist { get; protected set; }

		[ShowUnityProperty("filterTagsBlacklist", "", "Never target units with at least one of those tags")]
		public TagSet Blacklist { get; protected set; }
		
		[ShowUnityProperty("rangedFilter", "None", "Ranged Filter rules")]
        public Targeting.TargetingFilterType RangedFilter { get; protected set; }
        
        [ShowUnityProperty("movementFilter", "None", "Movement and Melee Filter rules")]
        public Targeting.TargetingFilterType MovementFilter { get; protected set; }
    };
}
