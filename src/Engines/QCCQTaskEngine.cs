using BGC.UI.Panels;

/// <summary>
/// Screen of the four-interval choice task (4I2C); nothing opens it, since that task type
/// shows a not-implemented break instead.
/// </summary>
public class QCCQTaskEngine : ModePanel
{
}
