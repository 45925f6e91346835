/*
 * An obsolete set of execution modes; Unspecified is zero and so the default.
 */
using System;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    [Obsolete]
    public enum ExecutionModes
    {
        Unspecified,
        Service,
        File,
    }
}
