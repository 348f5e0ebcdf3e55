/*
 * Mirrors the stored device lock in a toggle, writes changes back and tells the title screen.
 * Pressing continue moves on to the title state, and FocusAcquired reloads the toggle each time
 * the panel gets focus.
 */
using UnityEngine;
using UnityEngine.UI;
using BGC.Users;
using BGC.UI.Panels;

/// <summary>
/// The screen the program starts on: holds the device lock and leads on to the participant login.
/// </summary>
public class SettingsInnerPanel : ModePanel
{
    [SerializeField] private MenuManager menuManager = null;
    [SerializeField] private RALNOFENScienceUserIDMenu titleScreen = null;

    [Header("Settings Elements")]
    [SerializeField] private Toggle deviceLockedToggle = null;
    [SerializeField] private Button continueButton = null;

    private void Awake()
    {
        deviceLockedToggle.onValueChanged.AddListener(LockToggled);
        continueButton.onClick.AddListener(() => menuManager.SetWindowState(MenuManager.WindowState.Title));
    }

    public override void FocusAcquired()
    {
        deviceLockedToggle.isOn = PlayerData.GlobalData.IsLocked;
    }

    private void LockToggled(bool locked)
    {
        // Setting the toggle in FocusAcquired can call back here with the stored value; this check
        // turns that into a no-op.
        if (PlayerData.GlobalData.IsLocked != locked)
        {
            PlayerData.GlobalData.IsLocked = locked;
            titleScreen.LockStateChanged();
        }
    }
}
