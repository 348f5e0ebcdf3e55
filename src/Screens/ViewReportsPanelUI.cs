using BGC.UI.Panels;

/// <summary>
/// The report viewing screen; nothing in the program opens it.
/// </summary>
public class ViewReportsPanelUI : ModePanel
{
}
