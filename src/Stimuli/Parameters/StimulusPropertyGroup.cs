using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BGC.Audio;
using LightJson;

namespace Stimuli
{
    /// <summary>
    /// When a value is generated anew: for every read (Instance), for every built interval, for
    /// every trial, or once per task. Calibration and Practice name the phases before a task.
    /// </summary>
    public enum GenerationPhase
    {
        Instance = 0,
        Interval,
        Trial,
        Task,
        Calibration,
        Practice
    }

    /// <summary>One dropdown choice: the stored (enum) value and its shown name.</summary>
    public readonly struct ValueNamePair
    {
        public int Value { get; }
        public string Name { get; }

        public ValueNamePair(int value, string name)
        {
            Value = value;
            Name = name;
        }
    }

    public interface IPropertyGroup
    {
        void InitiatePhase(GenerationPhase phase);
    }

    /// <summary>
    /// A configurable group. A new group gets the default of every display attribute of its class
    /// (bound by key to the property whose DisplayInputField has that key) and, for every
    /// AppendSelection property, a new group of the first listed type (lists start empty).
    /// </summary>
    public abstract class StimulusPropertyGroup : IPropertyGroup
    {
        private sealed class GroupInfo
        {
            public InputFieldAttribute[] fields;
            public (PropertyInfo property, string key)[] values;
            public (PropertyInfo property, string key)[] keys;
            public (PropertyInfo property, Type[] types)[] children;
            public PropertyChoiceTitleAttribute title;
        }

        private static readonly ConcurrentDictionary<Type, GroupInfo> groupInfos = new ConcurrentDictionary<Type, GroupInfo>();

        private GroupInfo Info => groupInfos.GetOrAdd(GetType(), type => new GroupInfo
        {
            fields = type.GetCustomAttributes<InputFieldAttribute>(true).ToArray(),
            values = type.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<DisplayInputFieldAttribute>()?.FieldName))
                .Where(x => x.Item2 != null).ToArray(),
            keys = type.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<DisplayInputFieldKeyAttribute>()?.FieldName))
                .Where(x => x.Item2 != null).ToArray(),
            children = type.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<AppendSelectionAttribute>()?.Types))
                .Where(x => x.Item2 != null).ToArray(),
            title = type.GetCustomAttribute<PropertyChoiceTitleAttribute>()
        });

        private StimulusPropertyGroup parentGroup;
        private string nameInParent;

        /// <summary>The group holding this one, once known (set on creation and on every walk).</summary>
        protected StimulusPropertyGroup ParentGroup => parentGroup;

        protected StimulusPropertyGroup()
        {
            GroupInfo info = Info;

            foreach ((PropertyInfo property, string key) in info.values)
            {
                InputFieldAttribute field = GetInputField(key);
                if (field?.DefaultValue != null)
                {
                    property.SetValue(this, ConvertTo(field.DefaultValue, property.PropertyType));
                }
            }

            foreach ((PropertyInfo property, Type[] types) in info.children)
            {
                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    property.SetValue(this, Activator.CreateInstance(property.PropertyType));
                }
                else
                {
                    StimulusPropertyGroup child = CreateChild(types[0]);
                    child.nameInParent = property.Name;
                    property.SetValue(this, child);
                }
            }
        }

        #region Titles and paths

        public string GetSelectionTitle() => Info.title?.Title ?? GetType().Name;

        /// <summary>The choice's short title if it has one, else its title.</summary>
        public string ItemTitle => string.IsNullOrEmpty(Info.title?.ShortTitle) ? GetSelectionTitle() : Info.title.ShortTitle;

        /// <summary>Path of property names from the root group, e.g. AssessmentInfo.StimulusCollection.Stimuli[0].</summary>
        public string GetGroupPath() => parentGroup == null ? GetType().Name : $"{parentGroup.GetGroupPath()}.{nameInParent}";

        #endregion

        #region Fields

        public IEnumerable<InputFieldAttribute> GetInputFields() => Info.fields;

        public InputFieldAttribute GetInputField(string key) =>
            Info.fields.FirstOrDefault(x => x.FieldName == key && !(x is FieldMirrorDisplayAttribute))
            ?? Info.fields.FirstOrDefault(x => x.FieldName == key);

        /// <summary>
        /// Stores the value in the field of that key; returns false, leaving the field unchanged,
        /// when there is no such field or its attribute does not allow the value.
        /// </summary>
        public bool SetFieldValue(string key, object value)
        {
            PropertyInfo property = Info.values.FirstOrDefault(x => x.key == key).property;
            if (property == null)
            {
                return false;
            }

            object converted = ConvertTo(value, property.PropertyType);
            InputFieldAttribute field = GetInputField(key);
            if (field != null && !field.IsAllowed(converted, GetType()))
            {
                return false;
            }

            property.SetValue(this, converted);
            return true;
        }

        /// <summary>The script variable bound to the field of that key, or null.</summary>
        public string GetFieldKey(string key) => (string)Info.keys.FirstOrDefault(x => x.key == key).property?.GetValue(this);

        public void SetFieldKey(string key, string variableName) =>
            Info.keys.FirstOrDefault(x => x.key == key).property?.SetValue(this, variableName);

        protected static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Children

        /// <summary>
        /// Creates a group of the type as a child of this one: fields shown through
        /// FieldMirrorDisplay take the default this group gives for the mirrored key.
        /// </summary>
        public StimulusPropertyGroup CreateChild(Type type)
        {
            StimulusPropertyGroup child = (StimulusPropertyGroup)Activator.CreateInstance(type);
            child.parentGroup = this;

            foreach (FieldMirrorDisplayAttribute mirror in child.Info.fields.OfType<FieldMirrorDisplayAttribute>())
            {
                object value = GetInputField(mirror.MirroredFieldName)?.DefaultValue;
                if (value != null)
                {
                    child.SetFieldValue(mirror.FieldName, value);
                }
            }

            return child;
        }

        /// <summary>The groups held by AppendSelection properties, single or in lists.</summary>
        public IEnumerable<StimulusPropertyGroup> GetChildGroups()
        {
            foreach ((PropertyInfo property, Type[] _) in Info.children)
            {
                object value = property.GetValue(this);

                if (value is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] is StimulusPropertyGroup listGroup)
                        {
                            listGroup.Attach(this, $"{property.Name}[{i}]");
                            yield return listGroup;
                        }
                    }
                }
                else if (value is StimulusPropertyGroup group)
                {
                    group.Attach(this, property.Name);
                    yield return group;
                }
            }
        }

        private void Attach(StimulusPropertyGroup parent, string name)
        {
            parentGroup = parent;
            nameInParent = name;
        }

        /// <summary>This group and every group below it.</summary>
        public IEnumerable<StimulusPropertyGroup> GetAllGroups() =>
            GetChildGroups().SelectMany(x => x.GetAllGroups()).Prepend(this);

        public IEnumerable<T> GetAll<T>() => GetAllGroups().OfType<T>();

        /// <summary>
        /// Starts a generation phase here and in every group below. Overrides that redraw values
        /// call the base to reach their children.
        /// </summary>
        public virtual void InitiatePhase(GenerationPhase phase)
        {
            foreach (StimulusPropertyGroup child in GetChildGroups())
            {
                child.InitiatePhase(phase);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The group as JSON: its type, the value of each display field by key, the script
        /// variables bound to fields ("Keys"), and each child group by property name (lists as
        /// arrays).
        /// </summary>
        public virtual JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            data.Add("Type", TypeKey(GetType()));

            foreach ((PropertyInfo property, string key) in Info.values)
            {
                data.Add(key, ToJson(property.GetValue(this)));
            }

            JsonObject keys = new JsonObject();
            foreach ((PropertyInfo property, string key) in Info.keys)
            {
                if (property.GetValue(this) is string variable && variable.Length > 0)
                {
                    keys.Add(key, variable);
                }
            }

            if (keys.Count > 0)
            {
                data.Add("Keys", keys);
            }

            foreach ((PropertyInfo property, Type[] _) in Info.children)
            {
                object value = property.GetValue(this);
                if (value is IList list)
                {
                    JsonArray array = new JsonArray();
                    foreach (StimulusPropertyGroup item in list)
                    {
                        array.Add(item.Serialize());
                    }

                    data.Add(property.Name, array);
                }
                else if (value is StimulusPropertyGroup group)
                {
                    data.Add(property.Name, group.Serialize());
                }
            }

            return data;
        }

        /// <summary>Reads back what Serialize wrote; absent entries keep their defaults.</summary>
        public virtual void ReadValues(JsonObject data)
        {
            foreach ((PropertyInfo property, string key) in Info.values)
            {
                if (data.ContainsKey(key))
                {
                    SetFieldValue(key, FromJson(data[key], property.PropertyType));
                }
            }

            if (data.ContainsKey("Keys"))
            {
                foreach (KeyValuePair<string, JsonValue> pair in data["Keys"].AsJsonObject)
                {
                    SetFieldKey(pair.Key, pair.Value.AsString);
                }
            }

            foreach ((PropertyInfo property, Type[] types) in Info.children)
            {
                if (!data.ContainsKey(property.Name) || data[property.Name].IsNull)
                {
                    continue;
                }

                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    IList list = (IList)Activator.CreateInstance(property.PropertyType);
                    foreach (JsonValue item in data[property.Name].AsJsonArray)
                    {
                        list.Add(DeserializeChild(item.AsJsonObject, types, $"{property.Name}[{list.Count}]"));
                    }

                    property.SetValue(this, list);
                }
                else
                {
                    property.SetValue(this, DeserializeChild(data[property.Name].AsJsonObject, types, property.Name));
                }
            }
        }

        private StimulusPropertyGroup DeserializeChild(JsonObject data, Type[] allowedTypes, string name)
        {
            string typeKey = data["Type"].AsString;
            Type type = allowedTypes.FirstOrDefault(x => TypeKey(x) == typeKey)
                ?? throw new FormatException($"{typeKey} is not a choice of {GetGroupPath()}");

            StimulusPropertyGroup child = CreateChild(type);
            child.nameInParent = name;
            child.ReadValues(data);
            return child;
        }

        /// <summary>Type name as stored, e.g. FixedImportScheme or SplitStandardBehavior&lt;String&gt;.</summary>
        public static string TypeKey(Type type) => type.IsGenericType
            ? $"{type.Name.Split('`')[0]}<{string.Join(",", type.GetGenericArguments().Select(TypeKey))}>"
            : type.Name;

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null: return JsonValue.Null;
                case string s: return s;
                case bool b: return b;
                case int i: return i;
                case double d: return d;
                case Enum e: return Convert.ToInt32(e, CultureInfo.InvariantCulture);
                default: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        private static object FromJson(JsonValue value, Type type)
        {
            if (value.IsNull)
            {
                return null;
            }

            if (type == typeof(string))
            {
                return value.AsString;
            }

            if (type == typeof(bool))
            {
                return value.AsBoolean;
            }

            if (type == typeof(int) || type.IsEnum)
            {
                return value.AsInteger;
            }

            return value.AsNumber;
        }

        #endregion

        #region Choice Lists

        private static ValueNamePair Phase(GenerationPhase phase, string name = null) =>
            new ValueNamePair((int)phase, name ?? phase.ToString());

        public static List<ValueNamePair> GenFreq123() => new List<ValueNamePair>
        {
            Phase(GenerationPhase.Interval), Phase(GenerationPhase.Trial), Phase(GenerationPhase.Task)
        };

        public static List<ValueNamePair> GenFreq23() => new List<ValueNamePair>
        {
            Phase(GenerationPhase.Trial), Phase(GenerationPhase.Task)
        };

        public static List<ValueNamePair> GenFreq023() => new List<ValueNamePair>
        {
            Phase(GenerationPhase.Instance), Phase(GenerationPhase.Trial), Phase(GenerationPhase.Task)
        };

        public static List<ValueNamePair> GenFreq0123() => new List<ValueNamePair>
        {
            Phase(GenerationPhase.Instance), Phase(GenerationPhase.Interval), Phase(GenerationPhase.Trial), Phase(GenerationPhase.Task)
        };

        /// <summary>Interval, Trial and Task, the Task phase shown as a block of trials.</summary>
        public static List<ValueNamePair> GenFreqBlock123() => new List<ValueNamePair>
        {
            Phase(GenerationPhase.Interval), Phase(GenerationPhase.Trial), Phase(GenerationPhase.Task, "Block")
        };

        public static List<ValueNamePair> AudioChannelPresentationNames() => new List<ValueNamePair>
        {
            new ValueNamePair((int)AudioChannel.Left, AudioChannel.Left.ToPresentationName()),
            new ValueNamePair((int)AudioChannel.Right, AudioChannel.Right.ToPresentationName()),
            new ValueNamePair((int)AudioChannel.Both, AudioChannel.Both.ToPresentationName())
        };

        #endregion
    }
}
