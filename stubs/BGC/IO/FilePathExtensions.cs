// Replacement for the maker's tools library (BGC.IO): file name and path helpers on strings.
using System.IO;
using System.Linq;

namespace BGC.IO
{
    public static class FilePathExtensions
    {
        /// <summary>
        /// Removes the characters a file name may not hold (and surrounding blanks);
        /// defaultValue when nothing is left.
        /// </summary>
        public static string SanitizeForFilename(this string name, string defaultValue = "")
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '*', '?', '"', '<', '>', '|', '\\', '/' }).ToArray();
            string sanitized = new string((name ?? "").Where(c => !invalid.Contains(c)).ToArray()).Trim();
            return sanitized.Length == 0 ? defaultValue : sanitized;
        }

        /// <summary>The path itself when free, else the first free "name (n).ext" beside it.</summary>
        public static string NextAvailableFilePath(this string path)
        {
            if (!File.Exists(path))
            {
                return path;
            }

            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
