/*
 * Defines the four swipe target directions and the two swipe orientations, an interface through
 * which a property group reports its target direction, and extension methods that turn each enum
 * value into the label shown to the user.
 */
using UnityEngine;

namespace Stimuli
{
    public enum SwipeTargetDirection
    {
        Right,
        Left,
        Up,
        Down
    }

    public enum SwipeOrientation
    {
        LeftRight,
        UpDown
    }

    [PropertyGroupTitle("Target Direction", "")]
    public interface ISwipeTargetDirection : IPropertyGroup
    {
        SwipeTargetDirection GetTargetSwipeDirection();
    }

    public static class SwipeExtensions
    {
        public static string ToDisplayName(this SwipeTargetDirection direction)
        {
            switch (direction)
            {
                case SwipeTargetDirection.Right: return "Right";
                case SwipeTargetDirection.Left: return "Left";
                case SwipeTargetDirection.Up: return "Up";
                case SwipeTargetDirection.Down: return "Down";
                // This branch is reached only by a value outside the enum, such as an integer cast
                // to it. The error is logged and an empty label is returned instead of throwing.
                default:
                    Debug.LogError($"Unexpected SwipeTargetDirection: {direction}");
                    return "";
            }
        }

        public static string ToDisplayName(this SwipeOrientation orientation)
        {
            switch (orientation)
            {
                case SwipeOrientation.LeftRight: return "Left-Right";
                case SwipeOrientation.UpDown: return "Up-Down";
                default:
                    Debug.LogError($"Unexpected SwipeOrientation: {orientation}");
                    return "";
            }
        }
    }
}
