/*
 * FromJson walks the cached property list of the runtime type. It skips data for components this
 * entry does not use, reads each key, converts it with ReadValue, and falls back to the attribute
 * default when the value is absent or fails to convert. ReadValue recurses into nested data and
 * arrays, which repeat the same path. Order matters: GetPropertyEntries puts Type properties
 * before the rest. A component data property can then read the component chosen for this same
 * entry in IsLinkedComponentPresent, and ReadValue can pick that component's data class. The
 * per-type cache is shared across threads under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WyrmTale;

namespace Zeus.Simulation
{
    /// <summary>
    /// Base of every piece of design data. <see cref="FromJson"/> fills each property that carries a
    /// [ShowUnityProperty] attribute (or one of its subclasses) from the entry's key of that attribute, and falls back
    /// to the attribute's default value when the key is absent.
    /// </summary>
    public abstract class JsonData
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(JsonData));

        /// <summary>
        /// Filled lazily by GetPropertyEntries, one entry per concrete data class, and never
        /// cleared.
        /// </summary>
        private static readonly Dictionary<Type, PropertyEntry[]> propertiesByType = new Dictionary<Type, PropertyEntry[]>();

        #region Properties

        [ShowUnityProperty("id", 0, "The id of this entry, unique within its table.")]
        public int Id { get; set; }

        [ShowUnityProperty("name", "", "The name of this entry.")]
        public string Name { get; set; }

        #endregion
        #region Methods

        public void FromJson(JSON json)
        {
            // GetType() is the runtime subclass, so the subclass's own properties are included
            // along with Id and Name.
            foreach (PropertyEntry entry in GetPropertyEntries(GetType()))
            {
                ShowComponentDataAttribute componentData = entry.Attribute as ShowComponentDataAttribute;
                Type component = null;
                // The component returned here is passed on to ReadValue, where GetDataType uses it
                // to choose the nested data class.
                if (componentData != null && !IsLinkedComponentPresent(componentData, out component))
                {
                    // The data of a component that this entry doesn't use: its key may be shared with the data of another.
                    continue;
                }

                object value;
                object raw = json[entry.Attribute.jsonKey];
                // A null from the indexer is treated as a missing key and takes the attribute's
                // default.
                if (raw == null)
                {
                    value = entry.Attribute.GetDefaultValue(entry.Property, GetType());
                }
                else
                {
                    // A bad value is logged and replaced by its default, so one failing key does
                    // not stop the rest of the entry from loading.
                    try
                    {
                        value = ReadValue(raw, entry.Property.PropertyType, entry.Attribute, component);
                    }
                    catch (Exception e)
                    {
                        logger.ErrorFormat("Failed to read json key '{0}' of {1} {2} ({3}) as {4}: {5}", entry.Attribute.jsonKey, GetType().Name, Id, Name, entry.Property.PropertyType.Name, e.Message);
                        value = entry.Attribute.GetDefaultValue(entry.Property, GetType());
                    }
                }

                // A null default cannot go into a value-type property, so the property keeps
                // whatever value it already had.
                if (value == null && entry.Property.PropertyType.IsValueType)
                {
                    continue;
                }
                entry.Property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Whether the component property that the data attribute links to holds the attribute's component type. Data
        /// that is linked to no component property (a null or a missing one) is always read.
        /// </summary>
        private bool IsLinkedComponentPresent(ShowComponentDataAttribute attribute, out Type component)
        {
            component = null;
            if (attribute.linkedProperty == null)
            {
                return true;
            }

            PropertyInfo linked = GetType().GetProperty(attribute.linkedProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (linked == null || linked.PropertyType != typeof(Type))
            {
                return true;
            }

            // This holds the value that FromJson has just read for this entry. Type properties are
            // ordered before data properties.
            component = (Type)linked.GetValue(this, null);
            if (attribute.RequiredType == null)
            {
                return true;
            }
            // A RequiredType written as an array type also matches its element type. A
            // RequiredType of Foo[] accepts a component of Foo.
            return component == attribute.RequiredType
                   || (attribute.RequiredType.IsArray && component == attribute.RequiredType.GetElementType());
        }

        private static object ReadValue(object raw, Type type, ShowUnityPropertyAttribute attribute, Type component)
        {
            if (raw == null)
            {
                // FromJson never passes null here, but a null item inside an array does arrive
                // here. It becomes 0 or a zero vector for value types, and null otherwise.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(Type))
            {
                return ReadType(Convert.ToString(raw, CultureInfo.InvariantCulture), attribute);
            }
            if (type == typeof(string))
            {
                return Convert.ToString(raw, CultureInfo.InvariantCulture);
            }
            // Names are matched ignoring case, and numbers are converted directly. For
            // LightningEffectType, both "parabolic" and 1 give Parabolic.
            if (type.IsEnum)
            {
                string name = raw as string;
                return name != null ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            }
            if (type == typeof(GridVector))
            {
                // Accepts "1.5, 2" or [1.5, 2], giving (1.5, 2).
                float[] coords = ReadNumbers(raw, 2);
                return new GridVector(coords[0], coords[1]);
            }
            if (type == typeof(GridRect))
            {
                float[] coords = ReadNumbers(raw, 4);
                // The casts truncate toward zero, so 2.7 becomes 2.
                return new GridRect {Left = (int)coords[0], Bottom = (int)coords[1], Right = (int)coords[2], Top = (int)coords[3]};
            }
            if (type == typeof(TagSet))
            {
                IEnumerable tags = raw as IEnumerable;
                // A string is also IEnumerable of its characters, so strings are tested first. A
                // list ["a","b"] is joined into "a b".
                return new TagSet(raw is string || tags == null
                    ? Convert.ToString(raw, CultureInfo.InvariantCulture)
                    : string.Join(" ", tags.Cast<object>().Select(t => Convert.ToString(t, CultureInfo.InvariantCulture))));
            }
            if (type == typeof(Dictionary<string, string>))
            {
                var dictionary = new Dictionary<string, string>();
                // A raw value that is not a JSON object makes this cast throw. FromJson catches
                // the error and uses the default.
                foreach (KeyValuePair<string, object> field in ((JSON)raw).fields)
                {
                    dictionary[field.Key] = Convert.ToString(field.Value, CultureInfo.InvariantCulture);
                }
                return dictionary;
            }
            if (typeof(JsonData).IsAssignableFrom(type))
            {
                Type dataType = GetDataType(type, component);
                // Passing true lets data classes keep a non-public parameterless constructor.
                JsonData data = (JsonData)Activator.CreateInstance(dataType, true);
                data.FromJson((JSON)raw);
                return data;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // A single value is wrapped as a one-element array, and a string stays one item
                // rather than being split into characters.
                object[] items = raw is string || !(raw is IEnumerable) ? new[] {raw} : ((IEnumerable)raw).Cast<object>().ToArray();
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(ReadValue(items[i], elementType, attribute, component), i);
                }
                return array;
            }
            // Handles the remaining primitive types. A JSON 3.0 becomes the int 3, while "abc" for
            // an int throws and is caught in FromJson.
            return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A component type by its full name ("null" or empty for none).</summary>
        private static Type ReadType(string name, ShowUnityPropertyAttribute attribute)
        {
            if (string.IsNullOrEmpty(name) || name == "null")
            {
                return null;
            }

            ShowComponentAttribute componentAttribute = attribute as ShowComponentAttribute;
            ShowTypeAttribute typeAttribute = attribute as ShowTypeAttribute;
            Type baseType = componentAttribute != null ? componentAttribute.baseInterface : typeAttribute != null ? typeAttribute.baseType : null;

            // Searches the base type's assembly first, or JsonData's when there is no base type,
            // then every loaded assembly. The first match wins.
            Type type = (baseType ?? typeof(JsonData)).Assembly.GetType(name)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new FormatException("unknown type " + name);
            }
            // A type outside the attribute's base type is rejected, so FromJson logs it and uses
            // the default.
            if (baseType != null && !baseType.IsAssignableFrom(type))
            {
                throw new FormatException(name + " is not a " + baseType.FullName);
            }
            return type;
        }

        /// <summary>
        /// The class to create for a data property: the component's own "&lt;Component&gt;Data" class when there is
        /// one that fits the property (e.g. MeleeCombat's MeleeCombatData), else the property's type.
        /// </summary>
        private static Type GetDataType(Type declaredType, Type component)
        {
            if (component != null)
            {
                // The lookup uses the component's full name plus "Data", in the component's own
                // assembly.
                Type named = component.Assembly.GetType(component.FullName + "Data");
                if (named != null && !named.IsAbstract && declaredType.IsAssignableFrom(named))
                {
                    return named;
                }
            }
            // An abstract declared type with no matching component class cannot be instantiated,
            // so this is reported as a format error.
            if (declaredType.IsAbstract)
            {
                throw new FormatException("no data class for " + declaredType.Name + (component == null ? "" : " of " + component.Name));
            }
            return declaredType;
        }

        /// <summary>Numbers written as "x,y,..." or as a JSON array of numbers.</summary>
        private static float[] ReadNumbers(object raw, int count)
        {
            string text = raw as string;
            object[] parts = text != null ? text.Split(',') : ((IEnumerable)raw).Cast<object>().ToArray();
            // "1,2,3" read as a GridVector throws here. The exception reaches FromJson's catch.
            if (parts.Length != count)
            {
                throw new FormatException(string.Format("expected {0} numbers, got '{1}'", count, raw));
            }

            float[] numbers = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Strings are trimmed and parsed with the invariant culture, so "0.5" reads the
                // same on every machine. JSON numbers are converted directly.
                numbers[i] = parts[i] is string
                    ? float.Parse(((string)parts[i]).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)
                    : Convert.ToSingle(parts[i], CultureInfo.InvariantCulture);
            }
            return numbers;
        }

        /// <summary>
        /// The properties of a data class that carry a [ShowUnityProperty] attribute: id and name first, then the
        /// component types, so that the data of a component can be matched with its component.
        /// </summary>
        private static PropertyEntry[] GetPropertyEntries(Type type)
        {
            // The lock lets concurrent FromJson calls share the cache. The reflection work runs
            // once per type.
            lock (propertiesByType)
            {
                PropertyEntry[] entries;
                if (!propertiesByType.TryGetValue(type, out entries))
                {
                    // Indexers are excluded. Inherited attributes count, so overridden properties
                    // that inherit the attribute are included.
                    entries = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                        .Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(ShowUnityPropertyAttribute), true))
                        .Select(p => new PropertyEntry(p.DeclaringType.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly) ?? p))
                        .Where(e => e.Property.CanWrite)
                        .OrderBy(e => e.Property.DeclaringType == typeof(JsonData) ? 0 : e.Property.PropertyType == typeof(Type) ? 1 : 2)
                        .ToArray();
                    propertiesByType[type] = entries;
                }
                return entries;
            }
        }

        #endregion
        #region Nested types

        private class PropertyEntry
        {
            public readonly PropertyInfo Property;
            public readonly ShowUnityPropertyAttribute Attribute;

            public PropertyEntry(PropertyInfo property)
            {
                Property = property;
                // Inherit is true, and subclasses such as ShowComponentDataAttribute also match.
                // FromJson tells them apart with as.
                Attribute = property.GetCustomAttribute<ShowUnityPropertyAttribute>(true);
            }
        }

        #endregion
    }
}
