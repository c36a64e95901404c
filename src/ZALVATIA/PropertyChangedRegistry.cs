/*
 * Keeps a static table from type to property name to a list of callbacks. Subscribe adds to it and
 * creates the inner levels on first use. Notify walks from the source's runtime type up through
 * each base class and runs the callbacks filed under that name at every level.
 */
using System;
using System.Collections.Generic;

namespace ZALVATIA
{
	/// <summary>
	/// The per-type table of property-changed subscribers (PropertyChangedSubscriber&lt;T&gt;). Notify runs the
	/// subscribers registered for the property on the object's type and on each of its base types.
	/// </summary>
	public static class PropertyChangedRegistry
	{
		private static readonly Dictionary<Type, Dictionary<string, List<Action<object>>>> subscribers = new Dictionary<Type, Dictionary<string, List<Action<object>>>>();

		public static void Subscribe(Type type, string propertyName, Action<object> action)
		{
			Dictionary<string, List<Action<object>>> properties;
			if (!subscribers.TryGetValue(type, out properties))
			{
				// The ordinal comparer makes property names match exactly and case-sensitively.
				properties = new Dictionary<string, List<Action<object>>>(StringComparer.Ordinal);
				subscribers.Add(type, properties);
			}
			List<Action<object>> actions;
			if (!properties.TryGetValue(propertyName, out actions))
			{
				actions = new List<Action<object>>();
				properties.Add(propertyName, actions);
			}
			// Nothing removes or de-duplicates entries, so an action subscribed twice runs twice
			// on each Notify.
			actions.Add(action);
		}

		public static void Notify(object source, string propertyName)
		{
			if (source == null || propertyName == null)
			{
				return;
			}
			// The derived type's callbacks run before its bases'. BaseType follows only classes,
			// so callbacks registered under an interface type are never reached.
			for (Type t = source.GetType(); t != null; t = t.BaseType)
			{
				Dictionary<string, List<Action<object>>> properties;
				List<Action<object>> actions;
				if (subscribers.TryGetValue(t, out properties) && properties.TryGetValue(propertyName, out actions))
				{
					for (int i = 0; i < actions.Count; i++)
					{
						actions[i](source);
					}
				}
			}
		}
	}
}
