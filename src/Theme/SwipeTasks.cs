using UnityEngine;

namespace Theme
{
  /// <summary>
  ///   Constant theme-related internal member values for Swipe Tasks.
  /// </summary>
  public static class SwipeTasks
  {
    /// <summary>
    /// Alpha defaults to 1, so this light grey is fully opaque.
    /// </summary>
    public static readonly Color Shading = new Color( 0.9f, 0.9f, 0.9f );

    public static readonly Color TargetColor = Color.green;
    public static readonly Color NonTargetColor = Color.blue;
    public static readonly Color StandardColor = Color.white;
  }
}
