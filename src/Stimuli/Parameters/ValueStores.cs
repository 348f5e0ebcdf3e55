using System;

namespace Stimuli
{
    public interface ISimpleValueBehavior<T> : IPropertyGroup
    {
        T GetValue();
    }

    public interface IValueBehavior<T> : IPropertyGroup
    {
        T GetValue(bool target);
    }

    public interface IRovingDoubleBehavior : IPropertyGroup
    {
        double GetRandomValue(Random Randomizer);
        double LowerBound { get; }
        double UpperBound { get; }
    }

    public interface IStandardBehavior<T> : IPropertyGroup
    {
        T GetStandard(T targetValue);
    }

    /// <summary>A single fixed value, shown under the key "Value".</summary>
    public abstract class SimpleValueStore<T> : StimulusPropertyGroup
    {
        [DisplayInputField(nameof(Value))]
        public T Value { get; set; }
    }

    /// <summary>Value for the target interval, StandardValue for the standard.</summary>
    public abstract class SimpleDoubleValueStore : SimpleValueStore<double>
    {
        [DisplayInputField(nameof(StandardValue))]
        public double StandardValue { get; set; }

        public double GetValue(bool target) => target ? Value : StandardValue;
    }

    /// <summary>Value for the target interval, StandardValue for the standard.</summary>
    public abstract class SimpleIntValueStore : SimpleValueStore<int>
    {
        [DisplayInputField(nameof(StandardValue))]
        public int StandardValue { get; set; }

        public int GetValue(bool target) => target ? Value : StandardValue;
    }
}
