/*
 * Builds the experiment configurator views for an assessment: the task's name, description and
 * main property groups, a single stimulus, the transform collection, and the algorithm with its
 * controlled parameters. Each public method takes a parent Transform and creates its widgets and
 * group containers beneath it. The methods share no state beyond the inherited widget factory and
 * spawning helpers.
 */
using UnityEngine; // for Debug, Object, Transform
using BGC.Parameters.View;
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli
{

// Define how our StimulusCollection will be visualized in the experiment configurator
public class PARTStimulusView : StimulusView {
    public void VisualizeTask(AssessmentInfo taskInfo, Transform parentTransform)
    {
        // Called before any widget reads from taskInfo's properties, so the groups spawned below
        // see the prepared property group.
        taskInfo.BuildPartialPropertyGroup();

        // Build the name widget
        GameObject nameFrame = widgetFactory.GetContainerWidget((WidgetFactory.ContainerConfig)32832, 2, parentTransform.gameObject);
        nameFrame.AddComponent<UnityEngine.UI.LayoutElement>().minHeight = 60;
        // The Name property is found by reflection, so renaming it on AssessmentInfo makes
        // GetProperty return null here.
        SpawnPropertyWidget(taskInfo, taskInfo.GetType().GetProperty("Name"), nameFrame);

        // Build the description widget
        var descriptionGroupContainer = SpawnPropertyGroupContainer();
        descriptionGroupContainer.transform.SetParent(parentTransform, false);
        descriptionGroupContainer.label.text = "Task Description";
        
        // The description group holds only a free-text field, so its options control is hidden.
        descriptionGroupContainer.options.gameObject.SetActive(false);
        GameObject descriptionFrame = widgetFactory.GetContainerWidget((WidgetFactory.ContainerConfig)32832, 1, descriptionGroupContainer.propertyFrame);
        descriptionFrame.AddComponent<UnityEngine.UI.LayoutElement>().minHeight = 300;
        // The delegate writes each edit straight back to taskInfo.Description, so no separate save
        // step is needed.
        widgetFactory.CreateLargeInputFieldWidget(descriptionFrame, taskInfo.Description, delegate (string input) { taskInfo.Description = input; });

        // Build basic group views
        SpawnPropertyGroup(taskInfo.TaskConfiguration, taskInfo.GetType().GetProperty("TaskConfiguration"), taskInfo, parentTransform, SpawningBehavior.Auto);
        SpawnPropertyGroup(taskInfo.TestingFeatures, taskInfo.GetType().GetProperty("TestingFeatures"), taskInfo, parentTransform, SpawningBehavior.Auto);

        // Unlike the two groups above, no SpawningBehavior is passed, so whatever default
        // SpawnPropertyGroup declares applies.
        SpawnPropertyGroup(taskInfo.StimulusCollection, taskInfo.GetType().GetProperty("StimulusCollection"), taskInfo, parentTransform);
    }

    // Build stimulus visualization
    public void VisualizeStimulus(StimulusCollection stimulusCollection, int index, Transform parentTransform)
    {
        // With 3 stimuli the valid indices are 0 to 2; an index of 3 or -1 logs an error and
        // builds nothing.
        if (index < 0 || index >= stimulusCollection.Stimuli.Count)
        {
            Debug.LogError(string.Format("Stimulus requested out of bounds: {0}", index));
            return;
        }

        var currentStimulus = stimulusCollection.Stimuli[index];
        VisualizePropertyGroup(currentStimulus, parentTransform);
    }

    // Build collection of transforms
    public void VisualizeTransforms(StimulusCollection stimulusCollection, Transform parentTransform)
    {
        SpawnPropertyGroup(stimulusCollection.TransformCollection, stimulusCollection.GetType().GetProperty("TransformCollection"), stimulusCollection, parentTransform);
    }

    // Build view for algorithm and controlled parameters
    public void VisualizeAlgorithm(AssessmentInfo assessmentInfo, Transform parentTransform)
    {
        // === Generator ===
        var algorithmContainer = SpawnPropertyGroupContainer();
        IAlgorithm currentGenerator = assessmentInfo.TaskConfiguration.GetAlgorithm();

        algorithmContainer.transform.SetParent(parentTransform, false);
        algorithmContainer.label.text = currentGenerator.GetSelectionTitle();
        algorithmContainer.options.gameObject.SetActive(false);

        SpawnPropertyWidgets(currentGenerator, algorithmContainer);

        // === Control Signals ===
        List<string> controlTargetDisplayNames = new List<string> { "Unassigned" };
        // Both lists are parallel, so entry k of the display names describes entry k of the pairs.
        // Entry 0 is the "Unassigned" choice with an empty path. A source with 2 signals adds two
        // entries that share its group path, with signal indices 0 and 1.
        List<(string path, int signalIndex)> controlTargetPathIndexPairs = new List<(string, int)> { ("", 0) };
        foreach (IControlSource controlSource in assessmentInfo.GetAll<IControlSource>())
        {
            for (int i = 0; i < controlSource.GetSourceCount(); i++)
            {
                controlTargetDisplayNames.Add(controlSource.GetSourcePathDisplayName(i));
                controlTargetPathIndexPairs.Add((controlSource.GetGroupPath(), i));
            }
        }
        // Each template gets its own container, and every template receives the same two option
        // lists.
        foreach (ControlledParameterTemplate template in assessmentInfo.GetTemplates())
        {
            PropertyGroupContainer currentContainer = SpawnPropertyGroupContainer();
            currentContainer.transform.SetParent(parentTransform, false);
            currentContainer.label.text = template.GetAdaptiveTemplateTitle();
            currentContainer.options.gameObject.SetActive(false);

            SpawnParameterTemplateWidgets(template, controlTargetDisplayNames, controlTargetPathIndexPairs, currentContainer);
        }

    }
    
    /// <summary>
    /// Names SetupMethods as the fallback class that the base view uses for setup methods.
    /// </summary>
    protected override System.Type FallbackSetupMethodsClass { get; } = typeof(SetupMethods);
}
}
