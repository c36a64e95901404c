/*
 * Attributes that tag data properties with a JSON key, an optional default and hints for editor
 * tooling, such as a value range, a table to pick from, a file picker or a component type.
 * GetDefaultValue turns the stored default into a value of the property's type, and subclasses
 * override it where the default is fixed or is a type name. The component-type attributes also
 * list the concrete classes a property may hold. ShowComponentDataAttribute decides from another
 * property's value whether its own property should be shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zeus.Simulation
{
    /// <summary>
    /// Pairs a type with a database name and a table name.
    /// </summary>
    public class RegisterUnityTableAttribute : Attribute
    {
        public Type type;
        public string database;
        public string table;

        public RegisterUnityTableAttribute(Type typeInfo, string databaseName, string tableName)
        {
            type = typeInfo;
            database = databaseName;
            table = tableName;
        }
    }

    public class ShowUnityPropertyAttribute : Attribute
    {
        public enum SpecialFlags
        {
            /// <summary>
            /// Passed as a default value to get a zero-length array of the property's element type
            /// from GetDefaultValue.
            /// </summary>
            emptyArray
        }

        public string comment;
        public string jsonKey;
        public object defaultValue;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ShowUnityPropertyAttribute));

        public ShowUnityPropertyAttribute(string jsonKey, Object defaultValue = null, string description = null)
        {
            this.jsonKey = jsonKey;
            this.defaultValue = defaultValue;
            this.comment = description;
        }

        /// <summary>
        /// With no default, reference-type properties get null, while value-type properties log an
        /// error and get a zeroed instance. With a default, checks run in order: an enum instance
        /// is returned as is; emptyArray gives an empty array; enums and TagSet are parsed from the
        /// string; GridVector and GridRect come from comma-separated numbers; GridRect[] is always
        /// empty; anything else goes through Convert.ChangeType, so "5" on an int property gives 5.
        /// </summary>
        public virtual Object GetDefaultValue(PropertyInfo property, Type contextType)
        {
            Type propertyType = property.PropertyType;
            if (defaultValue == null)
            {
                if (!propertyType.IsValueType)
                {
                    return null;
                }
                logger.ErrorFormat("Value for json key '{0}' in {1} {2}.{3} is not set in configuration and no default value was specified", jsonKey, propertyType, contextType, property.Name);
                if (propertyType.IsValueType)
                {
                    return Activator.CreateInstance(propertyType);
                }
                if (propertyType.IsArray)
                {
                    return Array.CreateInstance(propertyType.GetElementType(), 0);
                }
                if (propertyType.Equals(typeof(TagSet)))
                {
                    return new TagSet(string.Empty);
                }
                if (propertyType.Equals(typeof(GridVector)))
                {
                    return new GridVector(0, 0);
                }
                if (propertyType.Equals(typeof(GridRect[])))
                {
                    return new GridRect[0];
                }
                if (propertyType.Equals(typeof(GridRect)))
                {
                    return new GridRect {Left = 0, Bottom = 0, Right = 0, Top = 0};
                }
                return null;
            }
            // Checked before Enum.Parse, so an enum default given as a value rather than a string
            // is not cast to string.
            if (propertyType.IsEnum && propertyType.IsInstanceOfType(defaultValue))
            {
                return defaultValue;
            }
            if (defaultValue.GetType().Equals(typeof(SpecialFlags)) && (SpecialFlags)defaultValue == SpecialFlags.emptyArray)
            {
                return Array.CreateInstance(propertyType.GetElementType(), 0);
            }
            if (propertyType.IsEnum)
            {
                return Enum.Parse(propertyType, (string)defaultValue);
            }
            if (propertyType.Equals(typeof(TagSet)))
            {
                return new TagSet((string)defaultValue);
            }
            if (propertyType.Equals(typeof(GridVector)))
            {
                if (defaultValue == null)
                {
                    return new GridVector(0, 0);
                }
                try
                {
                    // Expects "x,y": "3,4" gives (3, 4). A missing part or a non-number logs and
                    // falls back to (0, 0).
                    string[] coords = ((String)defaultValue).Split(',');
                    return new GridVector(Int32.Parse(coords[0]), Int32.Parse(coords[1]));
                }
                catch (Exception e)
                {
                    logger.Error("Failed to parse default value", e);
                    return new GridVector(0, 0);
                }
            }
            if (propertyType == typeof(GridRect[]))
            {
                return new GridRect[0];
            }
            if (propertyType == typeof(GridRect))
            {
                if (defaultValue == null)
                {
                    return new GridRect {Left = 0, Bottom = 0, Right = 0, Top = 0};
                }
                try
                {
                    // Expects Left,Bottom,Right,Top in that order, so "0,1,4,5" gives Left 0,
                    // Bottom 1, Right 4, Top 5.
                    string[] coords = ((String)defaultValue).Split(',');
                    return new GridRect {Left = Int32.Parse(coords[0]), Bottom = Int32.Parse(coords[1]), Right = Int32.Parse(coords[2]), Top = Int32.Parse(coords[3])};
                }
                catch (Exception e)
                {
                    logger.Error("Failed to parse default value", e);
                    return new GridRect {Left = 0, Bottom = 0, Right = 0, Top = 0};
                }
            }
            return System.Convert.ChangeType(defaultValue, propertyType);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(GetType().Name);
            builder.Append(": ");
            builder.Append(jsonKey);
            return builder.ToString();
        }
    }

    public class ShowMapEditorAttribute : Attribute
    {
    }

    public class ShowLevelEditorAttribute : Attribute
    {
    }

    public class ShowUnityPropertyRangedIntegerAttribute : ShowUnityPropertyAttribute
    {
        public int min;
        public int max;
        /// <summary>
        /// Hides the base defaultValue with the clamped integer; the base still receives the
        /// unclamped value as a string.
        /// </summary>
        public new int defaultValue;

        public ShowUnityPropertyRangedIntegerAttribute(int minValue, int maxValue, Type type, string jsonKey, int defaultValue, string comment = null) : base(jsonKey, defaultValue.ToString(), comment)
        {
            min = minValue;
            max = maxValue;
            // Clamps into [min, max]: with min 0 and max 10, a default of 15 becomes 10 and -3
            // becomes 0.
            this.defaultValue = defaultValue < min ? min : defaultValue > max ? max : defaultValue;
        }

        /// <summary>
        /// Returns the clamped integer without reading the property or the base default.
        /// </summary>
        public override Object GetDefaultValue(PropertyInfo property, Type refType)
        {
            return defaultValue;
        }
    }

    public class ShowUnityPropertyTableSelectionAttribute : ShowUnityPropertyAttribute
    {
        public string database;
        public string table;

        public ShowUnityPropertyTableSelectionAttribute(string database, string table, string jsonKey, string defaultValue, string comment = null) : base(jsonKey, defaultValue, comment)
        {
            this.database = database;
            this.table = table;
        }
    }

    public class ShowUnityPropertyAudioBankSelectionAttribute : ShowUnityPropertyAttribute
    {
        public ShowUnityPropertyAudioBankSelectionAttribute(string jsonKey, string comment = null) : base(jsonKey, null, comment)
        {
        }

        /// <summary>
        /// Audio bank properties always default to null.
        /// </summary>
        public override Object GetDefaultValue(PropertyInfo property, Type refType)
        {
            return null;
        }
    }

    public class ShowUnityPropertyLinkTableSelectionAttribute : ShowUnityPropertyAttribute
    {
        public string database;
        public string property;
        public string[] tableOptions;

        public ShowUnityPropertyLinkTableSelectionAttribute(string database, string property, string jsonKey, string comment, params string[] tableOptions) : base(jsonKey, null, comment)
        {
            this.database = database;
            this.property = property;
            this.tableOptions = tableOptions;
        }
    }

    public class ShowUnityPropertyFileSelectionAttribute : ShowUnityPropertyAttribute
    {
        public string directory;
        public string allowedExtensions;
        public bool useFullPath;
        public bool useExtension;

        public ShowUnityPropertyFileSelectionAttribute(string directory, string allowedExtensions,
            bool useFullPath, bool useExtension, string jsonKey, string comment = null) : base(jsonKey, null, comment)
        {
            this.directory = directory;
            this.allowedExtensions = allowedExtensions;
            this.useFullPath = useFullPath;
            this.useExtension = useExtension;
        }

        public override Object GetDefaultValue(PropertyInfo property, Type refType)
        {
            return null;
        }
    }

    public class ShowTypeAttribute : ShowUnityPropertyAttribute
    {
        public Type baseType;

        public ShowTypeAttribute(Type baseType, string jsonKey, string defaultValue, string comment)
            : base(jsonKey, defaultValue, comment)
        {
            this.baseType = baseType;
        }

        /// <summary>
        /// Scans every type of every loaded assembly and lists the full names of non-abstract
        /// classes assignable to baseType, with "null" as the first entry.
        /// </summary>
        public List<string> getComponentNames()
        {
            var types = System.AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes());

            var classes = types.Where(p => baseType.IsAssignableFrom(p) && !p.IsAbstract && p.IsClass);

            var classnames = new List<string>(classes.Count() + 2);
            classnames.Add("null");
            foreach (Type type in classes)
            {
                classnames.Add(type.FullName);
            }

            return classnames;
        }

        public override Object GetDefaultValue(PropertyInfo property, Type refType)
        {
            if (defaultValue == null)
            {
                return defaultValue;
            }

            // The default is a full type name, resolved only within baseType's assembly;
            // Assembly.GetType returns null when no such type exists there.
            return baseType.Assembly.GetType((string) defaultValue);
        }
    }

    public class ShowComponentAttribute : ShowUnityPropertyAttribute
    {
        public Type baseInterface;

        public ShowComponentAttribute(Type baseInterface, string jsonKey, string defaultValue = null, string description = null)
            : base(jsonKey, defaultValue, description)
        {
            this.baseInterface = baseInterface;
        }

        /// <summary>
        /// Unlike ShowTypeAttribute, this scans only the assembly that declares baseInterface.
        /// </summary>
        public List<string> getComponentNames()
        {
            Type[] types = baseInterface.Assembly.GetTypes();

            var classes = types.Where(p => baseInterface.IsAssignableFrom(p) && !p.IsAbstract && p.IsClass);

            var classnames = new List<string>(classes.Count() + 2);
            classnames.Add("null");
            foreach (Type type in classes)
            {
                classnames.Add(type.FullName);
            }

            return classnames;
        }

        public override Object GetDefaultValue(PropertyInfo info, Type contextType)
        {
            if (defaultValue == null)
            {
                return defaultValue;
            }

            return baseInterface.Assembly.GetType((string) defaultValue);
        }
    }

    public class ShowComponentDataAttribute : ShowUnityPropertyAttribute, IJSONCondition
    {
        public readonly Type RequiredType;
        public readonly string linkedProperty;

        public ShowComponentDataAttribute(string linkedProperty, string jsonKey,
            Type requiredType, string comment = null) : base(jsonKey, null, comment)
        {
            RequiredType = requiredType;
            this.linkedProperty = linkedProperty;
        }

        public override Object GetDefaultValue(PropertyInfo info, Type refType)
        {
            return null;
        }

        /// <summary>
        /// With no linked property, the data is always shown. Otherwise the linked property's value
        /// is read by reflection and must be exactly RequiredType, or, when RequiredType is an
        /// array, its element type: a RequiredType of Foo[] matches a linked value of Foo.
        /// </summary>
        public bool ShouldRender(Object reflectedObject)
        {
            if (linkedProperty == null)
            {
                return true;
            }
            object linkedValue =
                reflectedObject.GetType()
                    .GetProperty(linkedProperty)
                    .GetValue(reflectedObject, null);

            if (linkedValue as Type == RequiredType)
                return true;

            if (RequiredType.IsArray && (Type) reflectedObject.GetType().GetProperty(linkedProperty).GetValue(
                reflectedObject, null) == RequiredType.GetElementType())
                return true;

            return false;
        }
    }
}
