namespace Study
{
    using UnityEngine;
    using TMPro;
    using BGC.File;
    using BGC.IO;
    using BGC.IO.Callbacks;
    using BGC.MePO;
    using BGC.Scripting;
    using BGC.UI.Selection;

    public enum SessionElementType
    {
        Battery,
        Message,
        Script,
        End,
        ScriptedEnd,
        /// <summary>
        /// MAX counts the real values above, so it is never a step itself.
        /// </summary>
        MAX
    }
}
