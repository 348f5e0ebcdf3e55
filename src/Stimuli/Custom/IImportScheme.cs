namespace Stimuli.Custom
{
    [PropertyGroupTitle("Import Scheme", "")]
    public interface IImportScheme : IPropertyGroup
    {
        /// <summary>
        /// Path of the WAV file to play, relative to Modules/Custom.
        /// </summary>
        string GetFilepath(bool target);
    }
}
