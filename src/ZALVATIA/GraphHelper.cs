/*
 * Provides Type extension helpers for graph connectors. They resolve a type from its name, grade
 * how a value of one type can feed a slot of another, and build short display names.
 * IsCompatibleWith returns at the first rule that applies, so the order of its checks decides a
 * pair's grade.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Collections;

namespace ZALVATIA {
    public static class GraphHelper {
        /// <summary>
        /// Tries the name as given, which searches the calling assembly and mscorlib, then with the
        /// ZALVATIA namespace prefixed, then every loaded assembly. It returns null when none of
        /// them knows the name.
        /// </summary>
        public static Type ToType(this string className) {
            Type type = Type.GetType(className);
            if (type != null)
                return type;
            type = Type.GetType("ZALVATIA."+className);
            if (type != null)
                return type;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                type = assembly.GetType(className);
                if (type != null)
                    return type;
            }
            return null;
        }

        public enum TypeCompatibility {
            Invalid                             = -1,
            Assignable                          = 0,
            Convertable                         = 1,
            Derived                             = 2,
            Parsable                            = 3,
            Implicit                            = 4,
            ToString                            = 5,
            Collection                          = 6,
            ArrayToCollection                   = 7,
            VariableToCollection                = 8,
            Component                           = 9,
            FromObject                          = 10,
        }

        public static TypeCompatibility IsCompatibleWith(this Type lhs, Type rhs)
        {
            MethodInfo foundMethod;
            return lhs.IsCompatibleWith(rhs, out foundMethod);
        }

        /// <summary>
        /// lhs is the receiving type and rhs the supplied one. Equal types and plain assignability
        /// are checked first: int[] into IList is Assignable, and int into object is Convertable.
        /// parseMethodInfo is set only on the Parsable path.
        /// </summary>
        public static TypeCompatibility IsCompatibleWith(this Type lhs, Type rhs, out MethodInfo parseMethodInfo)
        {           
            parseMethodInfo = null;
            if (lhs == rhs)
                return TypeCompatibility.Assignable;
            if (lhs.IsAssignableFrom(rhs)) {
                if (rhs.IsArray)
                    return TypeCompatibility.Assignable;

                if (rhs.IsEnum && lhs == typeof(Enum))
                    return TypeCompatibility.Assignable;
               
                return TypeCompatibility.Convertable;
            }
            // Between two classes: a subclass source is Derived, a string target takes anything as
            // ToString, a Component target gets its own grade, and an object source is FromObject.
            // A non-collection target, or a string source, ends as Invalid here.
            if (lhs.IsClass && rhs.IsClass) {
                if (lhs == rhs) {
                    return TypeCompatibility.Assignable;
                }
                if (rhs.IsSubclassOf(lhs))
                    return TypeCompatibility.Derived;
                if (lhs == typeof(string))
                    return TypeCompatibility.ToString;

                if (typeof(UnityEngine.Component).IsAssignableFrom(lhs))
                    return TypeCompatibility.Component;

                if (rhs == typeof(object))
                    return TypeCompatibility.FromObject;

                if (!typeof(IEnumerable).IsAssignableFrom(lhs) || rhs == typeof(string))
                    return TypeCompatibility.Invalid;
            }
            // Primitive targets accept any primitive source or object, so int into float is
            // Convertable; other sources fall through to the later checks.
            if (lhs.IsValueType && lhs.IsPrimitive) {
                if ((rhs.IsValueType && rhs.IsPrimitive) || rhs == typeof(object))      // only compatible if rhs is derived from object (i.e. not an event)
                    return TypeCompatibility.Convertable;
            }
            // Only conversion operators declared on rhs and returning lhs are searched.
            if (rhs.GetMethods(BindingFlags.Static | BindingFlags.Public).Any(m => m.ReturnType == lhs && (m.Name == "op_Implicit" || m.Name == "op_Explicit")))
                return TypeCompatibility.Implicit;
            if (lhs == typeof(string))
                return TypeCompatibility.ToString;
            if (rhs == typeof(string)) {
                // Every string source that reaches here is graded Parsable. parseMethodInfo holds
                // the first public static two-parameter TryParse found on lhs, or stays null when
                // there is none, so callers must check it.
                MethodInfo[] tryParseMethodInfo = lhs.GetMethods(BindingFlags.Static | BindingFlags.Public).Where(x => x.ReflectedType == lhs && x.Name == "TryParse" && x.GetParameters().Length == 2).ToArray();
                if (tryParseMethodInfo.Length > 0) {
                    parseMethodInfo = tryParseMethodInfo[0];
                }
                return TypeCompatibility.Parsable;
            }
            if (typeof(IEnumerable).IsAssignableFrom(lhs) && typeof(IEnumerable).IsAssignableFrom(rhs)) {    // Collections.
                try {
                    // Element types come from the array element or the first generic argument. On
                    // a non-generic collection, GetGenericArguments()[0] throws, which is caught
                    // as Invalid. List<object> from int[] is Collection because object accepts
                    // int.
                    var lhsType = lhs.IsArray ? lhs.GetElementType() : lhs.GetGenericArguments()[0];
                    var rhsType = rhs.IsArray ? rhs.GetElementType() : rhs.GetGenericArguments()[0];
                    if (lhsType.IsAssignableFrom(rhsType))
                        return TypeCompatibility.Collection;
                }
                catch {
                    return TypeCompatibility.Invalid;
                }
            }
            if (typeof(IEnumerable).IsAssignableFrom(lhs)) {
                if (rhs.IsGenericType) {                    // check through all the generic type properties
                    // A Variable`1 source matches when its argument's element type fits the
                    // target's first generic argument, for example List<int> from Variable<int[]>.
                    // Any other generic source ends as Invalid.
                    if (string.CompareOrdinal(rhs.Name, "Variable`1") == 0) {
                        try {
                            var lhsType = lhs.GetGenericArguments()[0];
                            var rhsType = rhs.GetGenericArguments()[0];
                            var rhsInternalType = rhsType.IsArray ? rhsType.GetElementType() : rhsType.GetGenericArguments()[0];
                            if (lhsType.IsAssignableFrom(rhsInternalType))
                                return TypeCompatibility.VariableToCollection;
                        }
                        catch {
                            return TypeCompatibility.Invalid;
                        }
                    }
                }
                else if (rhs.IsArray) {
                    // An array source gets here only after the element-type check above found no
                    // match.
                    return TypeCompatibility.ArrayToCollection;
                }
            }
            return TypeCompatibility.Invalid;
        }

        /// <summary>
        /// Shortens CLR names by substring replacement and expands one generic argument:
        /// List&lt;Single&gt; gives "List&lt;Float&gt;", and a null type gives "Null".
        /// </summary>
        public static string FriendlyName(this Type t)
        {
            if (t == null)
                return "Null";
            if (t == typeof(UnityEngine.Object))
                return "UnityObject";

            string name = t.Name;
            name = name.Replace("Single", "Float");
            name = name.Replace("Int32", "Int");
            name = name.Replace("Boolean", "Bool");
            if (t.IsGenericType)
                name = name.Replace("`1", "<" + FriendlyName(t.GetGenericArguments()[0]) + ">");
            return name;
        }
    }
}
