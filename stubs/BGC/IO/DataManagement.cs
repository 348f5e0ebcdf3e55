// Replacement for the maker's tools library (BGC.IO): the program's data folders under the persistent data path.
using System.IO;
using UnityEngine;

namespace BGC.IO
{
    public static class DataManagement
    {
        /// <summary>Full path of the data directory, created when missing.</summary>
        public static string PathForDataDirectory(string directoryName)
        {
            string path = Path.Combine(Application.persistentDataPath, directoryName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Full path of a file in the data directory (the directory is created when missing).</summary>
        public static string PathForDataFile(string directoryName, string fileName) =>
            Path.Combine(PathForDataDirectory(directoryName), fileName);

        /// <summary>Full path of a nested data directory, e.g. ("Modules", "Digits"), created when missing.</summary>
        public static string PathForDataSubDirectory(params string[] directories) =>
            PathForDataDirectory(Path.Combine(directories));
    }
}
