using System;
using System.Collections.Generic;
using System.IO;
using BGC.IO;
using Stimuli;

namespace Serialization
{
    /// <summary>
    /// The shared assessments: one file each in the Assessments data folder, named after the
    /// assessment, holding what AssessmentInfo.Serialize writes.
    /// </summary>
    public static class AssessmentSerialization
    {
        private const string AssessmentDirectory = "Assessments";

        private static Dictionary<string, AssessmentInfo> assessments;

        private static Dictionary<string, AssessmentInfo> Assessments
        {
            get
            {
                if (assessments == null)
                {
                    DeserializeAll();
                }
                return assessments;
            }
        }

        public static bool HasAssessment(string assessmentName) => Assessments.ContainsKey(assessmentName);

        public static AssessmentInfo GetAssessment(string assessmentName) =>
            Assessments.TryGetValue(assessmentName, out AssessmentInfo assessment)
                ? assessment
                : throw new KeyNotFoundException($"Missing assessment: {assessmentName}");

        public static string GetSanitizedAssessmentFilename(string assessmentName) =>
            assessmentName.SanitizeForFilename() + ".json";

        /// <summary>(Re)loads every assessment file; unreadable ones are logged and left out.</summary>
        public static void DeserializeAll()
        {
            assessments = new Dictionary<string, AssessmentInfo>();
            foreach (string path in Directory.GetFiles(DataManagement.PathForDataDirectory(AssessmentDirectory), "*.json"))
            {
                FileWriter.ReadJson(path, json =>
                {
                    try
                    {
                        AssessmentInfo assessment = AssessmentInfo.Deserialize(json.AsJsonObject);
                        assessments[assessment.Name ?? Path.GetFileNameWithoutExtension(path)] = assessment;
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError($"Unable to read assessment {path}: {e.Message}");
                    }
                });
            }
        }

        /// <summary>
        /// Fetches the assessment files into the Assessments folder. errorCallback gets each
        /// failure's code and message; completedCallback runs when every file was tried.
        /// </summary>
        public static void DownloadAssessments(IEnumerable<string> fileNames, Action completedCallback, Action<int, string> errorCallback) =>
            Downloads.DownloadFiles(AssessmentDirectory, DataManagement.PathForDataDirectory(AssessmentDirectory),
                fileNames, completedCallback, errorCallback);
    }
}
