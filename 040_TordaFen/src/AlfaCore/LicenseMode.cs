using System.Xml.Serialization;

namespace AlfaCore
{
    /// <summary>
    /// None is 0 and therefore the default; values are implicit, so reordering the members
    /// renumbers them.
    /// </summary>
    public enum LicenseMode
    {
        None,
        Custom,
        Developer,
        PLM, // hides all the buttons of the normal PLM operation.      
        QA,
        Support,
        Evaluation,

    }
}
