/*
 * Supplies tab button and label colors for each tab state through two parallel lookups,
 * GetButtonColor and GetButtonTextColor. Both use the same state cases, so the button and text
 * colors for a state stay paired. Unknown states log an error and fall back to the Enabled colors.
 */
using UnityEngine;

namespace Theme
{
  /// <summary>
  ///   Constant theme-related internal member values for Tabs.
  /// </summary>
  public static class Tabs
  {
    /// <summary>
    /// MAX marks the end of the list and is not handled by either lookup, so it reaches the default
    /// branch.
    /// </summary>
    public enum TabButtonState
    {
      Selected,
      Enabled,
      Disabled,
      Hidden,
      Flashing,
      MAX
    };

    public static readonly Color SelectedButtonColor = Color.black;
    public static readonly Color SelectedTextColor = new Color32( 231, 231, 231, 255 );
    public static readonly Color EnabledButtonColor = new Color32( 30, 30, 30, 255 );
    public static readonly Color EnabledTextColor = new Color32( 231, 231, 231, 255 );
    /// <summary>
    /// An alpha of 100 out of 255 leaves the disabled button background about 39% opaque, while its
    /// text stays fully opaque.
    /// </summary>
    public static readonly Color DisabledButtonColor = new Color32( 171, 171, 171, 100 );
    public static readonly Color DisabledTextColor = new Color32( 142, 142, 142, 255 );
    public static readonly Color HighlightButtonColor = Color.white;
    public static readonly Color HighlightTextColor = Color.black;

    public static Color GetButtonColor( TabButtonState state )
    {
      switch ( state )
      {
        case TabButtonState.Selected:
          return SelectedButtonColor;
        case TabButtonState.Enabled:
          return EnabledButtonColor;
        case TabButtonState.Disabled:
        // Hidden tabs get the disabled colors here; these lookups do not hide the button itself.
        case TabButtonState.Hidden:
          return DisabledButtonColor;
        case TabButtonState.Flashing:
          return HighlightButtonColor;
        default:
          Debug.LogError( $"Unexpected TabButtonState: {state}" );
          break;
      }

      // This is the fallback for unrecognized states after the error is logged, matching the
      // Enabled text fallback below.
      return EnabledButtonColor;
    }

    public static Color GetButtonTextColor( TabButtonState state )
    {
      switch ( state )
      {
        case TabButtonState.Selected:
          return SelectedTextColor;
        case TabButtonState.Enabled:
          return EnabledTextColor;
        case TabButtonState.Disabled:
        case TabButtonState.Hidden:
          return DisabledTextColor;
        case TabButtonState.Flashing:
          // Flashing inverts the selected look, giving a white button with black text.
          return HighlightTextColor;
        default:
          Debug.LogError( $"Unexpected TabButtonState: {state}" );
          break;
      }

      return EnabledTextColor;
    }
  }
}
