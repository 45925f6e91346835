using AlfaCore.Design;

namespace EvlaVex
{
    /// <summary>
    /// The Developer Studio's start options, handed to AlfaDeveloperMainForm as
    /// IOptions&lt;AlfaDeveloperMainFormOptions&gt;: Mode picks the caption and icon (Expand: "Briritor
    /// Expand", otherwise the Developer Studio with its version) and whether the run-time debug mode
    /// is on (Developer).
    /// </summary>
    public class AlfaDeveloperMainFormOptions
    {
        public DeveloperMode Mode { get; set; }
    }
}
