using System;
using System.Threading;

namespace Stimuli
{
    /// <summary>
    /// A group that draws random values. Randomizer is the source the renderer hands over through
    /// StimulusCollection.InitializeAllRandomizers (one System.Random per thread); until then the
    /// thread-safe shared generator.
    /// </summary>
    public abstract class RandomizingStimulusPropertyGroup : StimulusPropertyGroup
    {
        private Func<Random> randomizerSource = () => Random.Shared;

        protected Random Randomizer => randomizerSource();

        public void InitializeRandomizer(Func<Random> randomizerSource)
        {
            this.randomizerSource = randomizerSource;
        }
    }

    /// <summary>
    /// A value redrawn at its GenerationFrequency: Instance draws on every read, Interval keeps one
    /// value per thread, Trial and Task share one. A Task phase always draws.
    /// </summary>
    public abstract class RandomizingValueProperty<T> : RandomizingStimulusPropertyGroup
    {
        private readonly ThreadLocal<T> threadLocalValue = new ThreadLocal<T>();
        private T sharedValue;

        [DisplayInputField(nameof(GenerationFrequency))]
        public GenerationPhase GenerationFrequency { get; set; }

        protected abstract T DrawValue();

        protected T CurrentValue
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return DrawValue();
                    case GenerationPhase.Interval:
                        return threadLocalValue.Value;
                    default:
                        return sharedValue;
                }
            }
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            bool redraw = phase == GenerationPhase.Task ||
                ((phase == GenerationPhase.Interval || phase == GenerationPhase.Trial) && phase == GenerationFrequency);

            if (redraw)
            {
                T value = DrawValue();
                if (GenerationFrequency == GenerationPhase.Interval)
                {
                    threadLocalValue.Value = value;
                }
                else
                {
                    sharedValue = value;
                }
            }

            base.InitiatePhase(phase);
        }
    }

    /// <summary>
    /// Roves within CentralValue ± RovingRadius, held within LowerBound and UpperBound. The
    /// distance from the centre is RovingRadius * u^(1 / RovingRadialFactor) for uniform u, so a
    /// factor of 1 roves uniformly and larger factors favour the edges.
    /// </summary>
    public abstract class RandomizingDoubleProperty : RandomizingValueProperty<double>
    {
        [DisplayInputField(nameof(LowerBound))]
        public double LowerBound { get; set; }

        [DisplayInputField(nameof(UpperBound))]
        public double UpperBound { get; set; }

        [DisplayInputField(nameof(CentralValue))]
        public double CentralValue { get; set; }

        [DisplayInputField(nameof(RovingRadius))]
        public double RovingRadius { get; set; }

        [DisplayInputField(nameof(RovingRadialFactor))]
        public double RovingRadialFactor { get; set; } = 1.0;

        public double DoubleValue => CurrentValue;

        protected override double DrawValue()
        {
            double distance = RovingRadius * Math.Pow(Randomizer.NextDouble(), 1.0 / RovingRadialFactor);
            double value = Randomizer.NextDouble() < 0.5 ? CentralValue - distance : CentralValue + distance;
            return Math.Min(UpperBound, Math.Max(LowerBound, value));
        }
    }

    /// <summary>Roves uniformly within CentralValue ± RovingRadius, held within the bounds.</summary>
    public abstract class RandomizingLinearDoubleProperty : RandomizingValueProperty<double>
    {
        [DisplayInputField(nameof(LowerBound))]
        public double LowerBound { get; set; }

        [DisplayInputField(nameof(UpperBound))]
        public double UpperBound { get; set; }

        [DisplayInputField(nameof(CentralValue))]
        public double CentralValue { get; set; }

        [DisplayInputField(nameof(RovingRadius))]
        public double RovingRadius { get; set; }

        public double DoubleValue => CurrentValue;

        protected override double DrawValue()
        {
            double value = CentralValue + RovingRadius * (2.0 * Randomizer.NextDouble() - 1.0);
            return Math.Min(UpperBound, Math.Max(LowerBound, value));
        }
    }

    /// <summary>Roves uniformly over the integers CentralValue ± RovingRadius, held within the bounds.</summary>
    public abstract class RandomizingIntProperty : RandomizingValueProperty<int>
    {
        [DisplayInputField(nameof(LowerBound))]
        public int LowerBound { get; set; }

        [DisplayInputField(nameof(UpperBound))]
        public int UpperBound { get; set; }

        [DisplayInputField(nameof(CentralValue))]
        public int CentralValue { get; set; }

        [DisplayInputField(nameof(RovingRadius))]
        public int RovingRadius { get; set; }

        public int IntValue => CurrentValue;

        protected override int DrawValue()
        {
            int value = CentralValue + Randomizer.Next(-RovingRadius, RovingRadius + 1);
            return Math.Min(UpperBound, Math.Max(LowerBound, value));
        }
    }
}
