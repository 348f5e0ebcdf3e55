// Stand-in for the engine's services (UnityEngine): Debug (to stderr), Time, Application, inspector attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine($"Warning: {message}");

        public static void LogError(object message) => Console.Error.WriteLine($"Error: {message}");

        public static void LogException(Exception exception) => Console.Error.WriteLine($"Exception: {exception}");
    }

    /// <summary>Frame time, kept by the player's frame loop.</summary>
    public static class Time
    {
        /// <summary>Seconds since the start (of the scene), at the beginning of this frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Seconds the last frame took.</summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>Folder for the program's data: $APP_DATA_PATH, or ./data under the working directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("APP_DATA_PATH");
                path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "data" : path);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>Marks a private field the engine serializes (and the start sets).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Inspector heading above a group of fields.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
