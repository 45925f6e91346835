/*
 * Kinds of licence, baseline or amendment; None is zero and so the default.
 */
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    public enum LicenseType
    {
        None = 0,
        BaseLine,
        Amendment
    }
}
