/*
 * Stages of a licence template; Development is zero and so the default.
 */
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    public enum LicenseTemplateStatus
    {
        Development = 0,
        Validation,
        Production
    }
}
