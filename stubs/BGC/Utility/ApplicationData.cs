// Replacement for the maker's tools library (BGC.Utility): facts about the running application.
using System.Reflection;

namespace BGC.Utility
{
    public static class ApplicationData
    {
        /// <summary>The application's (product) name, as the study server knows it.</summary>
        public static string Name =>
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product
            ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "";

        /// <summary>The application's version, checked by the study server.</summary>
        public static string Version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";
    }
}
