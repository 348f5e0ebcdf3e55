/*
 * Maps each interval-button state to a fill color. GetStateColor is the single lookup, and callers
 * pass the button's current state.
 */
using UnityEngine;

namespace Theme
{
  /// <summary>
  ///   Constant theme-related internal member values for Interval Tasks.
  /// </summary>
  public static class IntervalTasks
  {
    /// <summary>
    /// MAX is not a real state. GetStateColor has no case for it, so it reaches the default branch.
    /// </summary>
    public enum IntervalButtonState
    {
      Clickable,
      Pressed,
      Disabled,
      Cued,
      NonCued,
      FlashingCorrect,
      FlashingIncorrect,
      MAX
    };

    public static readonly Color NormalButtonColor = Color.white;
    public static readonly Color PressedButtonColor = new Color32( 190, 190, 190, 255 );
    /// <summary>
    /// An alpha of 128 out of 255 makes disabled and non-cued buttons roughly half-transparent
    /// white.
    /// </summary>
    public static readonly Color DisabledButtonColor = new Color32( 255, 255, 255, 128 );
    public static readonly Color CuedButtonColor = Color.blue;
    public static readonly Color CorrectFeedbackColor = Color.green;
    public static readonly Color IncorrectFeedbackColor = Color.red;

    public static Color GetStateColor( IntervalButtonState state )
    {
      switch ( state )
      {
        case IntervalButtonState.Clickable:
          return NormalButtonColor;
        case IntervalButtonState.Pressed:
          return PressedButtonColor;
        case IntervalButtonState.Disabled:
        // NonCued shares the disabled color, so a button that is not cued looks the same as a
        // disabled one.
        case IntervalButtonState.NonCued:
          return DisabledButtonColor;
        case IntervalButtonState.Cued:
          return CuedButtonColor;
        case IntervalButtonState.FlashingCorrect:
          return CorrectFeedbackColor;
        case IntervalButtonState.FlashingIncorrect:
          return IncorrectFeedbackColor;
        default:
          // Unmatched values, such as MAX or an integer cast to the enum, log an error and fall
          // through to the normal white color below.
          Debug.LogError( $"Unsupported state: {state}" );
          break;
      }

      return NormalButtonColor;
    }
  }
}
