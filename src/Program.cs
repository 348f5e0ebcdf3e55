using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;
using BGC.Audio;
using BGC.UI.Panels;
using Study;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;

/// <summary>
/// The start: builds the scene the way the engine would load it, then hands it to the player.
/// </summary>
public static class Program
{
    public static int Main()
    {
        BuildScene();
        return Player.Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Creates MenuManager with every screen, engine and dialog it references, each on its own
    /// GameObject with its serialized fields set.
    /// </summary>
    public static MenuManager BuildScene()
    {
        Player.BeginLoad();

        prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);

        var root = new GameObject("MenuManager");
        root.AddComponent<RectMask2D>();
        root.AddComponent<ModePanelManager>();
        MenuManager menuManager = root.AddComponent<MenuManager>();

        var sceneComponents = new List<Component> { root.GetComponent<ModePanelManager>(), menuManager };
        foreach (FieldInfo field in SerializedFields(typeof(MenuManager)))
        {
            if (field.FieldType == typeof(ModePanelManager))
            {
                continue;
            }

            var child = new GameObject(field.Name);
            child.transform.SetParent(root.transform, false);
            // Panels are shown by ModePanelManager, dialogs by their own calls.
            child.SetActive(false);
            sceneComponents.Add(child.AddComponent(field.FieldType));
        }

        foreach (Type type in new[] { typeof(BGCClipPlayer), typeof(BatteryRunner), typeof(BGC.UI.CreateUserMenu) })
        {
            var child = new GameObject(char.ToLower(type.Name[0]) + type.Name.Substring(1));
            child.transform.SetParent(root.transform, false);
            sceneComponents.Add(child.AddComponent(type));
        }

        foreach (Component component in sceneComponents.ToArray())
        {
            FillSerializedFields(component, sceneComponents);
        }

        // The continuous noise plays on a clip player of its own, beside the stimuli's.
        var continuousClipPlayer = new GameObject("continuousClipPlayer");
        continuousClipPlayer.transform.SetParent(root.transform, false);
        typeof(ContinuousClipPlayer).GetField("clipPlayer", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(continuousClipPlayer.AddComponent<ContinuousClipPlayer>(), continuousClipPlayer.AddComponent<BGCClipPlayer>());

        DigitSequenceLibrary.Initialize();
        DichoticSentencesLibrary.Initialize();
        SpatialReleaseLibrary.Initialize();
        PreBuiltNoiseLibrary.Initialize();

        Player.EndLoad();
        return menuManager;
    }

    /// <summary>
    /// Inactive holder of the templates the code instantiates.
    /// </summary>
    private static GameObject prefabs;

    /// <summary>
    /// Templates instantiated by the code, with the component each one needs.
    /// </summary>
    private static readonly Dictionary<string, Type> templateComponents = new Dictionary<string, Type>
    {
        ["userButtonTemplate"] = typeof(BGC.UI.OnlineUserButton)
    };

    private static void FillSerializedFields(Component component, List<Component> sceneComponents)
    {
        foreach (FieldInfo field in SerializedFields(component.GetType()))
        {
            if (field.GetValue(component) is UnityEngine.Object existing && existing != null)
            {
                continue;
            }

            Type type = field.FieldType;
            if (type == typeof(GameObject))
            {
                GameObject child = NewChild(component, field.Name);
                if (field.Name.EndsWith("Template") || field.Name.EndsWith("Prefab"))
                {
                    // Kept like a prefab asset: under the inactive prefab holder, so it is not on
                    // screen, while its copies are active.
                    child.transform.SetParent(prefabs.transform, false);
                    if (templateComponents.TryGetValue(field.Name, out Type templateType))
                    {
                        Component templateComponent = child.AddComponent(templateType);
                        FillSerializedFields(templateComponent, sceneComponents);
                    }
                }
                else if (field.Name.EndsWith("Text"))
                {
                    // A fixed label of the screen, e.g. deviceUnlockedText reads "Device Unlocked".
                    string words = System.Text.RegularExpressions.Regex.Replace(
                        field.Name.Substring(0, field.Name.Length - 4), "(?<!^)([A-Z])", " $1");
                    child.AddComponent<Text>().text = char.ToUpper(words[0]) + words.Substring(1);
                }

                field.SetValue(component, child);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                Component target = sceneComponents.FirstOrDefault(type.IsInstanceOfType);
                if (target == null)
                {
                    GameObject child = NewChild(component, field.Name);
                    target = child.GetComponent(type) ?? child.AddComponent(type);
                    if (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine"))
                    {
                        FillSerializedFields(target, sceneComponents);
                    }
                }

                field.SetValue(component, target);
            }
        }
    }

    private static GameObject NewChild(Component parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsDefined(typeof(SerializeField)) || field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute)))
                {
                    yield return field;
                }
            }
        }
    }
}
