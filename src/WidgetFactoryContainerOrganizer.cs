/*
 * MonoBehaviour that holds a container widget's slot count, config flags and child count, and
 * tests a config flag through WidgetFactory.CheckFlag.
 */
using AddSpecial;
using UnityEngine;
using UnityEngine.UI;

public class WidgetFactoryContainerOrganizer : MonoBehaviour
{
    [System.NonSerialized] public int slots;
    [System.NonSerialized] public WidgetFactory.ContainerConfig config;
    [System.NonSerialized] public int childCount;

    public bool CheckFlag(WidgetFactory.ContainerConfig flag)
    {
        return WidgetFactory.CheckFlag(config,flag);
    }
}
