using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.IO;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.SpatialRelease;
using Study;

namespace Serialization
{
    /// <summary>
    /// The batteries: one file each in the Batteries data folder, named after the battery
    /// (see Study.Battery for the format).
    /// </summary>
    public static class BatterySerialization
    {
        private const string BatteryDirectory = "Batteries";

        private static Dictionary<string, Battery> batteries;
        /// <summary>Modules a battery file names itself, for sounds no stimulus of it holds.</summary>
        private static Dictionary<string, ModuleType[]> declaredModules;

        private static Dictionary<string, Battery> Batteries
        {
            get
            {
                if (batteries == null)
                {
                    DeserializeAll();
                }
                return batteries;
            }
        }

        public static bool HasBattery(string batteryName) => Batteries.ContainsKey(batteryName);

        public static Battery GetBattery(string batteryName) =>
            Batteries.TryGetValue(batteryName, out Battery battery)
                ? battery
                : throw new KeyNotFoundException($"Missing battery: {batteryName}");

        public static string GetSanitizedBatteryFilename(string batteryName) =>
            batteryName.SanitizeForFilename() + ".json";

        /// <summary>(Re)loads every battery file; unreadable ones are logged and left out.</summary>
        public static void DeserializeAll()
        {
            batteries = new Dictionary<string, Battery>();
            declaredModules = new Dictionary<string, ModuleType[]>();
            foreach (string path in Directory.GetFiles(DataManagement.PathForDataDirectory(BatteryDirectory), "*.json"))
            {
                FileWriter.ReadJson(path, json =>
                {
                    try
                    {
                        Battery battery = Battery.Parse(json.AsJsonObject);
                        battery.Name ??= Path.GetFileNameWithoutExtension(path);
                        batteries[battery.Name] = battery;
                        declaredModules[battery.Name] = (json["Modules"].AsJsonArray ?? new LightJson.JsonArray())
                            .Select(x => Enum.Parse<ModuleType>(x.AsString))
                            .ToArray();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError($"Unable to read battery {path}: {e.Message}");
                    }
                });
            }
        }

        /// <summary>
        /// Fetches the battery files into the Batteries folder. errorCallback gets each failure's
        /// code and message; completedCallback runs when every file was tried.
        /// </summary>
        public static void DownloadBatteries(IEnumerable<string> fileNames, Action completedCallback, Action<int, string> errorCallback) =>
            Downloads.DownloadFiles(BatteryDirectory, DataManagement.PathForDataDirectory(BatteryDirectory),
                fileNames, completedCallback, errorCallback);

        /// <summary>The batteries this battery runs as stages (not theirs).</summary>
        public static string[] GetSubBatteries(string batteryName) =>
            GetBattery(batteryName).Stages.OfType<SubBatteryStageInfo>().Select(x => x.BatteryName).ToArray();

        /// <summary>The shared assessments this battery runs as stages (not its sub-batteries').</summary>
        public static string[] GetSharedAssessments(string batteryName) =>
            GetBattery(batteryName).Stages.OfType<SharedAssessmentStageInfo>().Select(x => x.AssessmentName).ToArray();

        /// <summary>
        /// Adds the modules the battery's own assessments need, and those its file names, to the set.
        /// Shared assessments must be loaded.
        /// </summary>
        public static void GetBatteryDependencies(string batteryName, HashSet<ModuleType> modules)
        {
            modules.UnionWith(declaredModules[batteryName]);
            foreach (BatteryStage stage in GetBattery(batteryName).Stages)
            {
                AssessmentInfo assessment = stage switch
                {
                    SharedAssessmentStageInfo shared => AssessmentSerialization.GetAssessment(shared.AssessmentName),
                    LocalAssessmentStageInfo local => local.Assessment,
                    _ => null
                };

                foreach (Stimuli.StimulusBase stimulus in assessment?.StimulusCollection.Stimuli ?? Enumerable.Empty<Stimuli.StimulusBase>())
                {
                    switch (stimulus)
                    {
                        case DigitSequenceStimulus _:
                            modules.Add(ModuleType.Digits);
                            break;
                        case DichoticSentencesStimulus _:
                            modules.Add(ModuleType.DichoticSentences);
                            break;
                        case SpatialReleaseStimulus _:
                            // The maskers are the other talkers, so every talker is needed.
                            foreach (Talker talker in Enum.GetValues(typeof(Talker)))
                            {
                                modules.Add(ModuleType.CoordinateResponse_0 + (int)talker);
                            }
                            break;
                    }
                }
            }
        }
    }
}
