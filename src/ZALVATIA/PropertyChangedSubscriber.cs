using System;

namespace ZALVATIA
{
	/// <summary>
	/// Subscribes an action to a named property of every object of type T:
	/// <c>new PropertyChangedSubscriber&lt;UIRoot&gt;("Layer").Do(x => ...)</c> runs the action on the object
	/// whenever it (or an object of a derived type) reports that property changed (PropertyChangedRegistry.Notify).
	/// </summary>
	public sealed class PropertyChangedSubscriber<T> where T : class
	{
		private readonly string propertyName;

		public PropertyChangedSubscriber(string propertyName)
		{
			this.propertyName = propertyName;
		}

		public string PropertyName
		{
			get { return propertyName; }
		}

		public PropertyChangedSubscriber<T> Do(Action<T> action)
		{
			if (action != null)
			{
				PropertyChangedRegistry.Subscribe(typeof(T), propertyName, source => action((T)source));
			}
			return this;
		}
	}
}
