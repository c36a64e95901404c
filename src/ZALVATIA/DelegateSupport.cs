using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVATIA
{
	/// <summary>
	/// Fast calls of reflected methods: a setter registered for a type and member name (RegisterSetMethod), or a method
	/// whose (target, value) shape has a registered caller (RegisterActionType/RegisterFunctionType), is called through a
	/// typed delegate instead of MethodInfo.Invoke. Anything else falls back to MethodInfo.Invoke.
	/// </summary>
	public static class DelegateSupport
	{
		private static readonly Dictionary<Type, Func<object, object[], Delegate, object>> actionCallers = new Dictionary<Type, Func<object, object[], Delegate, object>>();
		private static readonly Dictionary<Type, Func<object, object[], Delegate, object>> functionCallers = new Dictionary<Type, Func<object, object[], Delegate, object>>();
		private static readonly Dictionary<string, Func<object, object[], object>> setMethods = new Dictionary<string, Func<object, object[], object>>(StringComparer.Ordinal);
		private static readonly Dictionary<MethodInfo, Func<object, object[], object>> cache = new Dictionary<MethodInfo, Func<object, object[], object>>();

		/// <summary>
		/// Registers how to call an Action&lt;T, V&gt; made from a method of T taking a V.
		/// </summary>
		public static void RegisterActionType<T, V>(Func<object, object[], Delegate, object> caller)
		{
			actionCallers[typeof(Action<T, V>)] = caller;
		}

		/// <summary>
		/// Registers how to call a Func&lt;T, V&gt; made from a method of T returning a V.
		/// </summary>
		public static void RegisterFunctionType<T, V>(Func<object, object[], Delegate, object> caller)
		{
			functionCallers[typeof(Func<T, V>)] = caller;
		}

		/// <summary>
		/// Registers the setter of the member of T (for properties the engine implements natively).
		/// </summary>
		public static void RegisterSetMethod<T>(string memberName, Func<object, object[], object> setter)
		{
			setMethods[SetKey(typeof(T), memberName)] = setter;
		}

		/// <summary>
		/// A caller of the method taking (target, arguments).
		/// </summary>
		public static Func<object, object[], object> FastInvokeFunc(MethodInfo method)
		{
			if (method == null)
			{
				return null;
			}

			Func<object, object[], object> result;
			if (cache.TryGetValue(method, out result))
			{
				return result;
			}

			result = MakeCaller(method);
			cache[method] = result;
			return result;
		}

		/// <summary>
		/// Calls the method on the target through its fast caller.
		/// </summary>
		public static object FastInvoke(this MethodInfo method, object target, object[] parameters)
		{
			Func<object, object[], object> caller = FastInvokeFunc(method);
			return caller != null ? caller(target, parameters) : null;
		}

		private static Func<object, object[], object> MakeCaller(MethodInfo method)
		{
			Type declaringType = method.DeclaringType;
			ParameterInfo[] parameters = method.GetParameters();

			if (!method.IsStatic && declaringType != null)
			{
				// a registered setter of this type or a base type
				if (method.Name.StartsWith("set_", StringComparison.Ordinal) && parameters.Length == 1)
				{
					string member = method.Name.Substring(4);
					for (Type t = declaringType; t != null; t = t.BaseType)
					{
						Func<object, object[], object> setter;
						if (setMethods.TryGetValue(SetKey(t, member), out setter))
						{
							return setter;
						}
					}
				}

				try
				{
					if (parameters.Length == 1 && method.ReturnType == typeof(void))
					{
						Type actionType = typeof(Action<,>).MakeGenericType(declaringType, parameters[0].ParameterType);
						Func<object, object[], Delegate, object> caller;
						if (actionCallers.TryGetValue(actionType, out caller))
						{
							Delegate d = Delegate.CreateDelegate(actionType, method);
							return (target, args) => caller(target, args, d);
						}
					}
					else if (parameters.Length == 0 && method.ReturnType != typeof(void))
					{
						Type funcType = typeof(Func<,>).MakeGenericType(declaringType, method.ReturnType);
						Func<object, object[], Delegate, object> caller;
						if (functionCallers.TryGetValue(funcType, out caller))
						{
							Delegate d = Delegate.CreateDelegate(funcType, method);
							return (target, args) => caller(target, args, d);
						}
					}
				}
				catch (ArgumentException)
				{
					// not bindable as an open delegate: fall back to reflection
				}
			}

			return (target, args) => method.Invoke(target, args);
		}

		private static string SetKey(Type type, string memberName)
		{
			return type.FullName + "." + memberName;
		}
	}
}
