using System;
using System.Collections.Generic;
using System.Linq;
using BGC.IO;
using BGC.UI.Panels;
using LightJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Common part of the screens that run a task: actions scheduled on the frame loop, the
/// participant's log, and the hand-back to the battery when the task ends.
/// </summary>
public abstract class EngineScreen : ModePanel
{
    [Header("Engine References")]
    [SerializeField] protected Study.BatteryRunner batteryRunner = null;

    private readonly List<(float time, Action action)> scheduled = new List<(float time, Action action)>();

    protected readonly System.Random random = new System.Random();

    /// <summary>
    /// Name the task is logged under.
    /// </summary>
    protected abstract string LogName { get; }

    /// <summary>
    /// Runs the action on the frame loop once the given number of seconds has passed.
    /// </summary>
    protected void After(double seconds, Action action)
    {
        scheduled.Add((Time.time + (float)seconds, action));
    }

    /// <summary>
    /// Drops every pending action, e.g. the end of a playback the participant interrupted.
    /// </summary>
    protected void CancelScheduled()
    {
        scheduled.Clear();
    }

    protected virtual void Update()
    {
        // One due action per frame, earliest first; an action may schedule or cancel others.
        int next = -1;
        for (int i = 0; i < scheduled.Count; i++)
        {
            if (scheduled[i].time <= Time.time && (next == -1 || scheduled[i].time < scheduled[next].time))
            {
                next = i;
            }
        }

        if (next != -1)
        {
            Action action = scheduled[next].action;
            scheduled.RemoveAt(next);
            action();
        }
    }

    /// <summary>
    /// Writes one entry (an event name and its values) to the participant's log of this task.
    /// </summary>
    protected void WriteLog(string eventName, JsonObject values)
    {
        values["Event"] = eventName;
        values["Time"] = DateTime.Now.ToString("o");
        LogManager.WriteEntry(LogName, values);
    }

    /// <summary>
    /// The single point where a finished task hands control back to the battery.
    /// </summary>
    protected void HandBack()
    {
        CancelScheduled();
        batteryRunner.StageFinished();
    }

    /// <summary>
    /// Colours the button's image, adding the image the first time.
    /// </summary>
    protected static void SetColor(Button button, Color color)
    {
        Image image = button.GetComponent<Image>();
        if (image == null)
        {
            image = button.gameObject.AddComponent<Image>();
        }

        image.color = color;
    }

    /// <summary>
    /// Creates a labelled button under the container, named after its label.
    /// </summary>
    protected static Button AddButton(GameObject container, string label, Action onClick)
    {
        var buttonObject = new GameObject(label);
        buttonObject.transform.SetParent(container.transform, false);
        Button button = buttonObject.AddComponent<Button>();
        var textObject = new GameObject("Text");
        textObject.transform.SetParent(buttonObject.transform, false);
        textObject.AddComponent<Text>().text = label;
        button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>
    /// Removes the controls created under the container.
    /// </summary>
    protected static void ClearContainer(GameObject container)
    {
        foreach (Transform child in container.transform.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);
        }
    }
}
