/*
 * Gives a swipe target direction that is chosen once in the settings and returned unchanged on
 * every request. The dropdown writes the choice into SwipeDirection under the key
 * "TargetDirection".
 */
using UnityEngine;
using System.Collections.Generic;

namespace Stimuli
{
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("TargetDirection", "Target Direction", 0, nameof(TargetDirectionChoices))]
    public class FixedSwipeDirection : StimulusPropertyGroup, ISwipeTargetDirection
    {
        [DisplayInputField("TargetDirection")]
        public SwipeTargetDirection SwipeDirection { get; set; }

        /// <summary>
        /// Builds a new list on each call, pairing each direction's integer enum value with its
        /// display name; all four directions are offered.
        /// </summary>
        public static List<ValueNamePair> TargetDirectionChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)SwipeTargetDirection.Right, SwipeTargetDirection.Right.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Left,  SwipeTargetDirection.Left.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Up,    SwipeTargetDirection.Up.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Down,  SwipeTargetDirection.Down.ToDisplayName())
            };

        SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection()
            => SwipeDirection;
    }
}
