using BGC.UI.Panels;

/// <summary>
/// The management screen; nothing in the program opens it.
/// </summary>
public class ManagePanelUI : ModePanel
{
}
