/*
 * Holds read-only Unity colors for interface elements, mostly as matched background and text
 * pairs. The class has no methods and no state beyond these static fields.
 */
using UnityEngine;

namespace Theme
{
  /// <summary>
  ///   Constant theme-related internal member values for the ST3 UI.
  /// </summary>
  public static class Interface
  {
    /// <summary>
    /// These are static readonly rather than const because Color is a struct, and C# cannot declare
    /// a struct value const.
    /// </summary>
    public static readonly Color InternalTextNormal = Color.black;
    public static readonly Color InternalTextHighlight = Color.green;

    public static readonly Color InternalButtonNormalBG = Color.white;
    public static readonly Color InternalButtonNormalText = Color.black;

    public static readonly Color InternalButtonInvertedBG = Color.black;
    public static readonly Color InternalButtonInvertedText = Color.white;

    /// <summary>
    /// Color32 takes 0–255 bytes per channel and converts implicitly to Color. This one becomes
    /// about (0.098, 0, 0.282, 1) in Color's 0–1 range.
    /// </summary>
    public static readonly Color InternalButtonSpecialBG = new Color32( 25, 0, 72, 255 );
    public static readonly Color InternalButtonSpecialText = Color.white;

    public static readonly Color DeleteButtonBG = Color.red;
    public static readonly Color DeleteButtonText = Color.black;

    public static readonly Color PropertyGroupDropdownNormalBG = Color.white;
    public static readonly Color PropertyGroupDropdownNormalText = Color.black;
    /// <summary>
    /// This uses the same dark value as the special button and input list backgrounds, each paired
    /// with white text.
    /// </summary>
    public static readonly Color PropertyGroupDropdownControlledBG = new Color32( 25, 0, 72, 255 );
    public static readonly Color PropertyGroupDropdownControlledText = Color.white;

    public static readonly Color InputNormalBG = Color.white;
    public static readonly Color InputNormalText = Color.black;

    public static readonly Color InputKeyBG = Color.black;
    public static readonly Color InputKeyText = Color.white;

    public static readonly Color InputListBG = new Color32( 25, 0, 72, 255 );
    public static readonly Color InputListText = Color.white;

    /// <summary>
    /// This is near black rather than pure black: 16/255 is about 0.063 per channel.
    /// </summary>
    public static readonly Color InfoTextNormal = new Color32( 16, 16, 16, 255 );
  }
}
