using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ZALVATIA
{
	/// <summary>
	/// Exposes the default value as object, so code that does not know T can still read and write
	/// it.
	/// </summary>
	public abstract class GraphNodeInputConnectorBase : GraphNodeConnector
	{
		public delegate T RetrieveOutput<T>();

		public abstract object GetDefaultValue();

		public abstract void SetDefaultValue(object o);

		public abstract void SetDefaultValueFromBinding();

		public delegate void DefaultValueChanged<T>(T oldValue, T newValue);

		public delegate T DefaultValueGet<T>();

		public delegate void DefaultValueSet<T>(T value);

		protected GraphNodeInputConnectorBase()
		{

		}

		public object DefaultValue
		{
			get
			{
				return GetDefaultValue();
			}
			set
			{
				SetDefaultValue(value);
			}
		}

		public virtual bool Bind(GraphNodeOutputConnectorBase c)
		{
			return false;
		}

		public virtual void UnBind()
		{

		}

		public virtual bool IsBound()
		{
			return false;
		}

		public override void Initialise(string referenceName, string displayName, string toolTip)
		{
			base.Initialise(referenceName, displayName, toolTip);
		}
		
		public override void Reset()
		{
			base.Reset();
		}
	}

	/// <summary>
	/// Typed input. Value reads through the bound output's delegate while bound, otherwise it falls
	/// back to DefaultValue.
	/// </summary>
	public class GraphNodeInputConnector<T> : GraphNodeInputConnectorBase
	{
		public GraphNodeInputConnector()
		{
			// Array types start as an empty array rather than null. For example, int[] starts with
			// length 0.
			if (typeof(T).IsArray == true)
			{
				this.defaultValue = (T)(System.Object)System.Array.CreateInstance(typeof(T).GetElementType(), 0);
			}
			else
			{
				this.defaultValue = default(T);
			}

			// allow multiple connections for exec and event flows, users can
			// always override this in the custom node if they really want to
			if (IsExecutionFlow() == true)
			{
				WriteFlag(ConnectorFlags.AllowMultipleConnections, true);
			}
			else if (IsEventFlow() == true)
			{
				WriteFlag(ConnectorFlags.AllowMultipleConnections, true);
			}
		}

		public void DefaultValueChangedHandler(DefaultValueChanged<T> changedFunc)
		{
			defaultValueChangedFunc = changedFunc;
		}

		/// <summary>
		/// Once the get and set functions are given, reads and writes go through them instead of
		/// the local field. The getter falls back to the field only while getFunc is null.
		/// </summary>
		public void RedirectDefaultValueHandler(DefaultValueSet<T> setFunc, DefaultValueGet<T> getFunc)
		{
			defaultValueSetFunc = setFunc;
			defaultValueGetFunc = getFunc;
		}

		public override Type GenericType
		{
			get
			{
				return typeof(T);
			}
		}

		public T Value
		{
			get
			{
				// If not bound then return connectors current value
				if (retrieveOutputFunc != null)
				{
					return retrieveOutputFunc();
				}
				else
				{
					return DefaultValue;
				}
			}
		}

		public T DefaultValue
		{
			get
			{
				if (defaultValueGetFunc != null)
				{
					return defaultValueGetFunc();
				}
				return this.defaultValue;
			}
			set
			{
				T oldValue = this.defaultValue;

				// Set new value
				if (defaultValueSetFunc != null)
				{
					defaultValueSetFunc(value);
				}
				else
				{
					this.defaultValue = value;
				}

				// Check if there is a valid function call back for the default value change
				if (defaultValueChangedFunc != null)
				{
					defaultValueChangedFunc(oldValue, value);
				}
			}
		}

		public override object GetDefaultValue()
		{
			return DefaultValue;
		}
		
		/// <summary>
		/// null maps to default(T). Any other object must already be a T, otherwise the cast throws
		/// InvalidCastException. A boxed int does not become a float.
		/// </summary>
		public override void SetDefaultValue(object o)
		{
			if (o == null)
			{
				DefaultValue = default(T);
			}
			else
			{
				DefaultValue = (T)o;
			}
		}
		
		/// <summary>
		/// Copies the current bound value straight into the field, bypassing the redirect and the
		/// change callback. After UnBind the input keeps the last value read.
		/// </summary>
		public override void SetDefaultValueFromBinding()
		{
			defaultValue = Value;
		}

		/// <summary>
		/// BoundTarget resolves which output actually supplies the value. Each delegate reads
		/// outputConnector.Value on every call, so reads stay live rather than fixed at bind time.
		/// A failed bind returns false and leaves any earlier delegate in place.
		/// </summary>
		public override bool Bind(GraphNodeOutputConnectorBase c)
		{
			// resolve the actual output connector this one is bound to
			GraphNodeOutputConnectorBase outputConnector = c.BoundTarget;
			
			// Check if the types match, if they do we can give a pretty simple delegate back
			GraphNodeOutputConnector<T> exactConnectorMatch = outputConnector as GraphNodeOutputConnector<T>;
			if (exactConnectorMatch != null)
			{
				retrieveOutputFunc = delegate()
				{
					return (T)outputConnector.Value;
				};
				return true;
			}

			return BindWithConversion(outputConnector);
		}

		private bool BindWithConversion(GraphNodeOutputConnectorBase outputConnector)
		{
			MethodInfo stringParser;
			GraphHelper.TypeCompatibility compatibility = GraphHelper.IsCompatibleWith(this.GenericType, outputConnector.GenericType, out stringParser);

			switch (compatibility)
			{
				// These are easy to connect
				case GraphHelper.TypeCompatibility.Assignable:
				case GraphHelper.TypeCompatibility.Derived:
				{
					retrieveOutputFunc = delegate()
					{
						return (T)outputConnector.Value;
					};
					return true;
				}
				
				// Basic types can use convert instead of direct casting
				case GraphHelper.TypeCompatibility.Convertable:
				{
					// A failed conversion yields default(T). For example, "abc" read into an int
					// gives 0.
					retrieveOutputFunc = delegate()
					{
						try
						{
							return (T)System.Convert.ChangeType(outputConnector.Value, this.GenericType);
						}
						catch
						{
							return default(T);
						}
					};
					return true;
				}
				
				// Same as assignable except its a ComplexType<T> and we need to access the internal Value
				case GraphHelper.TypeCompatibility.Implicit:
				{
					retrieveOutputFunc = delegate()
					{
						GraphNodeConnector.ComplexType<T> implicitConvert = outputConnector.Value as GraphNodeConnector.ComplexType<T>;
						if (implicitConvert != null)
						{
							return (T)implicitConvert;
						}

						// if this code is hit then there is a problem with GraphHelper.IsCompatibleWith as it thought above this was possible
						return (T)outputConnector.Value;
					};
					return true;
				}
				
				// Anything can ToString
				case GraphHelper.TypeCompatibility.ToString:
				{
					// This route only binds string inputs. A null source reads as "Null".
					if (this.GenericType == typeof(string))
					{
						retrieveOutputFunc = delegate()
						{
							object o = outputConnector.Value;
							if (o == null)
							{
								return (T)(object)"Null";
							}
							return (T)(object)o.ToString();
						};
						return true;
					}
					break;
				}
				
				// The return type has implemented a static Parse method
				case GraphHelper.TypeCompatibility.Parsable:
				{
					if (stringParser != null)
					{
						// stringParser is invoked as a static bool method taking the value and an
						// out result. A false return yields default(T).
						retrieveOutputFunc = delegate()
						{
							T parseResult = default(T);

							object[] args = { outputConnector.Value, null };
							if ((bool)stringParser.Invoke(null, args))
							{
								parseResult = (T)args[1];
							}

							return parseResult;
						};
						return true;
					}
					break;
				}
				
				// The targetType is IList<T> (an array or a list for instance)
				case GraphHelper.TypeCompatibility.Collection:
				{
					// A source that is not an IList yields default(T). Otherwise its items are
					// copied and rebuilt as T.
					retrieveOutputFunc = delegate()
					{
						System.Collections.Generic.List<System.Object> result = new System.Collections.Generic.List<System.Object>();
						
						IList sourceAsIList = outputConnector.Value as IList;
						if (sourceAsIList == null)
						{
							return default(T);
						}
						
						for (int i = 0; i < sourceAsIList.Count; i++)
						{
							result.Add(sourceAsIList[i]);
						}
						
						return ToCollection(result);
					};
					return true;
				}
				
				// The target is IList<T> we need to convert an array
				case GraphHelper.TypeCompatibility.ArrayToCollection:
				{
					retrieveOutputFunc = delegate()
					{
						System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
						
						Array arrayValue = outputConnector.Value as Array;
						if (arrayValue == null)
						{
							return default(T);
						}
						
						for (int i = 0; i < arrayValue.Length; i++)
						{
							result.Add(arrayValue.GetValue(i));
						}
						
						return ToCollection(result);
					};
					return true;
				}
				
				// The target is IList<T> we need to convert a GraphConnectorVariable<L[]>
				case GraphHelper.TypeCompatibility.VariableToCollection:
				{
					// Reads the source's "Value" property by reflection. When the element type
					// taken from the source is itself an array, the items are copied into a
					// List<object>.
					retrieveOutputFunc = delegate()
					{
						T result = default(T);

						object value = outputConnector.Value;
						if (value != null)
						{
							Type realType = value.GetType();
							PropertyInfo property = realType.GetProperty("Value");
							if (property != null)
							{
								Type arrayType = realType.IsArray ? realType.GetElementType() : realType.GetGenericArguments()[0];
								if (arrayType.IsArray)
								{
									Array array = property.GetValue(value, null) as Array;
									if (array != null)
									{
										List<object> converted = new List<object>(array.Length);
										for (int i = 0; i < array.Length; i++)
										{
											converted.Add(array.GetValue(i));
										}
										result = (T)(object)converted;
									}
								}
								else
								{
									result = (T)property.GetValue(value, null);
								}
							}
						}

						return result;
					};
					return true;
				}
				
				// Target can be converted from UnityEngine.Component
				case GraphHelper.TypeCompatibility.Component:
				{
					// A source that is already a T is returned as is. A GameObject is searched
					// with GetComponent<T>. Anything else gives default(T).
					retrieveOutputFunc = delegate()
					{
						if (outputConnector.Value is T)
						{
							return (T)outputConnector.Value;
						}
						
						GameObject go = outputConnector.Value as GameObject;

						if (go != null)
						{
							return go.GetComponent<T>();
						}

						return default(T);
					};
					return true;
				}
				
				// The source is drivable off a container of type T
				case GraphHelper.TypeCompatibility.FromObject:
				{
					retrieveOutputFunc = delegate()
					{
						if (outputConnector.Value is T)
						{
							return (T)outputConnector.Value;
						}
						return default(T);
					};
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An array T gets an array of exactly source.Count elements. Any other T gets a
		/// List&lt;E&gt;, where E is its first generic argument, or object if T is not generic. For
		/// example, 3 boxed ints into int[] give int[3]. Items must be assignable to the element
		/// type, or the IList indexer or Add throws.
		/// </summary>
		private T ToCollection(IList source)
		{
			Type type = this.GenericType;
			IList collection;
			if (type.IsArray)
			{
				collection = System.Array.CreateInstance(type.GetElementType(), source.Count);
				for (int i = 0; i < source.Count; i++)
				{
					collection[i] = source[i];
				}
			}
			else
			{
				Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				collection = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
				for (int i = 0; i < source.Count; i++)
				{
					collection.Add(source[i]);
				}
			}
			return (T)(object)collection;
		}

		public override void UnBind()
		{
			retrieveOutputFunc = null;
		}

		/// <summary>
		/// Bound only means a read delegate is set. It says nothing about whether the source still
		/// holds a value.
		/// </summary>
		public override bool IsBound()
		{
			return retrieveOutputFunc != null;
		}

		public override bool IsExecutionFlow()
		{
			return typeof(T) == typeof(GraphNodeConnector.ExecutionFlow);
		}

		public override bool IsActionButton()
		{
			return typeof(T) == typeof(GraphNodeConnector.ActionButton);
		}

		public override bool IsEventFlow()
		{
			return typeof(T) == typeof(GraphNodeConnector.EventFlow);
		}

		private RetrieveOutput<T> retrieveOutputFunc;	// RetrieveOutput function pointer
		private T defaultValue; // Current default value
		private DefaultValueSet<T> defaultValueSetFunc; // DefaultValueSet function pointer	(redirects the spot the default value is retrieved from)
		private DefaultValueGet<T> defaultValueGetFunc; // DefaultValueGet function pointer	(redirects the spot the default value is retrieved from)
		
		private DefaultValueChanged<T> defaultValueChangedFunc;	// DefaultValueChange function pointer
	}
}
