using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Stimuli.UI
{
    /// <summary>
    /// The attributes that describe a property group: its choice title, its display fields (keyed,
    /// each with a default), and the types a child property may hold. A display attribute on a
    /// class binds to the property whose DisplayInputField carries the same key.
    /// </summary>
    public static class InputFields
    {
        public enum ChoiceRenderingModifier
        {
            Normal = 0,
            Controlled
        }

        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
        public class PropertyChoiceTitleAttribute : Attribute
        {
            public string Title { get; }
            /// <summary>Short name used where the title does not fit, e.g. file names.</summary>
            public string ShortTitle { get; }
            public ChoiceRenderingModifier Modifier { get; }

            public PropertyChoiceTitleAttribute(string title, string shortTitle = "",
                ChoiceRenderingModifier modifier = ChoiceRenderingModifier.Normal)
            {
                Title = title;
                ShortTitle = shortTitle;
                Modifier = modifier;
            }
        }

        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
        public class PropertyChoiceInfoAttribute : Attribute
        {
            public string Info { get; }

            public PropertyChoiceInfoAttribute(string info) { Info = info; }
        }

        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property)]
        public class PropertyGroupTitleAttribute : Attribute
        {
            public string Title { get; }
            public string Info { get; }

            public PropertyGroupTitleAttribute(string title, string info = "")
            {
                Title = title;
                Info = info;
            }
        }

        /// <summary>
        /// The types a child property (or each entry of a child list) may hold; a new group holds
        /// an instance of the first.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class AppendSelectionAttribute : Attribute
        {
            public Type[] Types { get; }

            public AppendSelectionAttribute(params Type[] types) { Types = types; }
        }

        [AttributeUsage(AttributeTargets.Property)]
        public class DisplayInputFieldAttribute : Attribute
        {
            public string FieldName { get; }

            public DisplayInputFieldAttribute(string fieldName) { FieldName = fieldName; }
        }

        /// <summary>
        /// Marks the string property naming the script variable that may set the field of the
        /// same key (empty: the field keeps its own value).
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class DisplayInputFieldKeyAttribute : Attribute
        {
            public string FieldName { get; }

            public DisplayInputFieldKeyAttribute(string fieldName) { FieldName = fieldName; }
        }

        /// <summary>Base of the display attributes: a keyed field with a title and a default.</summary>
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        public abstract class InputFieldAttribute : Attribute
        {
            public string FieldName { get; }
            public string DisplayTitle { get; }

            protected InputFieldAttribute(string fieldName, string displayTitle)
            {
                FieldName = fieldName;
                DisplayTitle = displayTitle;
            }

            public abstract object DefaultValue { get; }

            /// <summary>Whether the value may be stored in the field.</summary>
            public virtual bool IsAllowed(object value, Type groupType) => true;
        }

        public class DoubleFieldDisplayAttribute : InputFieldAttribute
        {
            public double Default { get; }
            public double Min { get; }
            public double Max { get; }
            public string Units { get; }

            public DoubleFieldDisplayAttribute(string fieldName, string displayTitle, double initial,
                double minimum, double maximum, string units = "")
                : base(fieldName, displayTitle)
            {
                Default = initial;
                Min = minimum;
                Max = maximum;
                Units = units;
            }

            public override object DefaultValue => Default;

            public override bool IsAllowed(object value, Type groupType)
            {
                double d = Convert.ToDouble(value);
                return d >= Min && d <= Max;
            }
        }

        public class IntFieldDisplayAttribute : InputFieldAttribute
        {
            public int Default { get; }
            public int Min { get; }
            public int Max { get; }
            public string Units { get; }

            public IntFieldDisplayAttribute(string fieldName, string displayTitle, int initial,
                int minimum, int maximum, string units = "")
                : base(fieldName, displayTitle)
            {
                Default = initial;
                Min = minimum;
                Max = maximum;
                Units = units;
            }

            public override object DefaultValue => Default;

            public override bool IsAllowed(object value, Type groupType)
            {
                int i = Convert.ToInt32(value);
                return i >= Min && i <= Max;
            }
        }

        public class BoolDisplayAttribute : InputFieldAttribute
        {
            public bool Default { get; }

            public BoolDisplayAttribute(string fieldName, string displayTitle, bool initial = false)
                : base(fieldName, displayTitle)
            {
                Default = initial;
            }

            public override object DefaultValue => Default;
        }

        public class StringFieldDisplayAttribute : InputFieldAttribute
        {
            public string Default { get; }

            public StringFieldDisplayAttribute(string fieldName, string displayTitle, string initial = "")
                : base(fieldName, displayTitle)
            {
                Default = initial;
            }

            public override object DefaultValue => Default;
        }

        public class ScriptFieldDisplayAttribute : StringFieldDisplayAttribute
        {
            public ScriptFieldDisplayAttribute(string fieldName, string displayTitle, string initial = "")
                : base(fieldName, displayTitle, initial) { }
        }

        /// <summary>
        /// A dropdown whose choices come from the static method named ChoiceListMethod, looked up
        /// on the group's class or on StimulusPropertyGroup; the default is the enum's value.
        /// </summary>
        public class EnumDropdownDisplayAttribute : InputFieldAttribute
        {
            public int Default { get; }
            public string ChoiceListMethod { get; }

            public EnumDropdownDisplayAttribute(string fieldName, string displayTitle, int initial, string choiceListMethod)
                : base(fieldName, displayTitle)
            {
                Default = initial;
                ChoiceListMethod = choiceListMethod;
            }

            public override object DefaultValue => Default;

            public List<ValueNamePair> GetChoices(Type groupType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                MethodInfo method = groupType.GetMethod(ChoiceListMethod, flags, Type.EmptyTypes)
                    ?? typeof(StimulusPropertyGroup).GetMethod(ChoiceListMethod, flags, Type.EmptyTypes)
                    ?? throw new MissingMethodException(groupType.Name, ChoiceListMethod);
                return (List<ValueNamePair>)method.Invoke(null, null);
            }

            public override bool IsAllowed(object value, Type groupType)
            {
                int i = Convert.ToInt32(value);
                return GetChoices(groupType).Any(x => x.Value == i);
            }
        }

        /// <summary>
        /// Shows the field FieldName of this group with the display (and default) the enclosing
        /// group gives for MirroredFieldName.
        /// </summary>
        public class FieldMirrorDisplayAttribute : InputFieldAttribute
        {
            public string MirroredFieldName { get; }

            public FieldMirrorDisplayAttribute(string fieldName, string mirroredFieldName, string displayTitle)
                : base(fieldName, displayTitle)
            {
                MirroredFieldName = mirroredFieldName;
            }

            public override object DefaultValue => null;
        }
    }
}
