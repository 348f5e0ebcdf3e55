/*
 * Picks a random swipe target along the axis chosen by Orientation, redrawing at a pace set by
 * GenerationFrequency. InitiatePhase refreshes a cached direction at task start and, with Trial
 * frequency, at each trial start. With Interval frequency, the Direction getter ignores the cache
 * and draws on every read. Any other frequency value reaching the getter is logged, and the cache
 * is returned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Stimuli
{
    /// <summary>
    /// Generation Frequency defaults to Task from GenFreqBlock123; the allowed phases are those
    /// that the Direction getter handles.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Task, nameof(GenFreqBlock123))]
    [EnumDropdownDisplay(nameof(Orientation), "Orientation", 1, nameof(OrientationChoices))]
    public class RandomSwipeDirection : RandomizingStimulusPropertyGroup, ISwipeTargetDirection
    {
        /// <summary>
        /// Cache read for the Task and Trial frequencies; only InitiatePhase sets it.
        /// </summary>
        private SwipeTargetDirection _direction;

        [DisplayInputField(nameof(GenerationFrequency))]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField(nameof(Orientation))]
        public SwipeOrientation Orientation { get; set; }

        private SwipeTargetDirection Direction
        {
            get
            {
                switch (GenerationFrequency)
                {
                    // Interval frequency draws on every read, so repeated requests can return
                    // different directions.
                    case GenerationPhase.Interval:
                        return GetRandomValue();

                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _direction;

                    default:
                        Debug.LogError($"Unexpected GenerationPhase value: {GenerationFrequency}");
                        return _direction;
                }
            }
        }

        /// <summary>
        /// Each branch is a 50/50 choice between the two directions of the axis. An unrecognized
        /// orientation is logged and falls back to Left.
        /// </summary>
        private SwipeTargetDirection GetRandomValue()
        {
            switch (Orientation)
            {
                case SwipeOrientation.UpDown:
                    {
                        return (Randomizer.NextDouble() < 0.5) ? SwipeTargetDirection.Up : SwipeTargetDirection.Down;
                    }
                case SwipeOrientation.LeftRight:
                    {
                        return (Randomizer.NextDouble() < 0.5) ? SwipeTargetDirection.Left : SwipeTargetDirection.Right;
                    }
                default:
                    {
                        Debug.LogError($"Unexpected SwipeOrientation: {Orientation}");
                        return SwipeTargetDirection.Left;
                    }
            }
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                // This guarded case has to come before the unguarded Trial case below. In reverse
                // order the guarded case would be unreachable, and C# rejects it as subsumed.
                case GenerationPhase.Trial when (phase == GenerationFrequency):
                    _direction = GetRandomValue();
                    break;

                // Task redraws whatever the frequency, so the Task and Trial frequencies both
                // start each task with a fresh direction.
                case GenerationPhase.Task:
                    _direction = GetRandomValue();
                    break;

                // Trial without a frequency match, Instance and Interval change nothing here;
                // Interval draws happen in the getter instead.
                case GenerationPhase.Trial:
                case GenerationPhase.Instance:
                case GenerationPhase.Interval:
                    break;

                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        public static List<ValueNamePair> OrientationChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)SwipeOrientation.LeftRight, SwipeOrientation.LeftRight.ToDisplayName()),
                new ValueNamePair((int)SwipeOrientation.UpDown,    SwipeOrientation.UpDown.ToDisplayName())
            };

        SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection()
            => Direction;
    }
}
