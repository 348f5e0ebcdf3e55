// Replacement for the maker's tools library (BGC.IO.Compression): unpacks zip archives with System.IO.Compression.
using System;
using System.IO.Compression;

namespace BGC.IO.Compression
{
    public static class Zip
    {
        /// <summary>Extracts the archive into the directory, overwriting files. False (and logged) on failure.</summary>
        public static bool DecompressFile(string inputFile, string outputDirectory)
        {
            try
            {
                ZipFile.ExtractToDirectory(inputFile, outputDirectory, overwriteFiles: true);
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"Failed to decompress {inputFile}: {e.Message}");
                return false;
            }
        }
    }
}
