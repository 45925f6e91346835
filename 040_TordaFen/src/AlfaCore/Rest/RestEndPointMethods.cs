/*
 * Access rights to REST endpoint methods, one bit per method, combined into a single ulong mask.
 * The Description text gives each right a readable label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Rest
{
    /// <summary>
    /// Flags makes combined values print as member lists; for example CreateObjects | UpdateObjects
    /// is 8 | 16 = 24, and (mask &amp; UpdateObjects) != 0 tests one right.
    /// </summary>
    [Flags]
    public enum RestEndPointMethods : ulong
    {
        /// <summary>
        /// None has no bits set and means no access; HasFlag(None) is always true, so test it with
        /// equality instead.
        /// </summary>
        None = 0,
        [Description("Has Meta-Model Access")]
        MMAccess = 1,
        [Description("Has GetObjectsByRefs Access")]
        GetObjectsByRefs = 2,
        [Description("Has GetObjectsByReport Access")]
        GetObjectsByReport = 4,
        [Description("Has CreateObjects Access")]
        CreateObjects = 8,
        [Description("Has UpdateObjects Access")]
        UpdateObjects = 16,
        [Description("Has DeleteObjects Access")]
        DeleteObjects = 32,
        [Description("Has AnonymizeUser Access")]
        AnonymizeUser = 64,
        [Description("Has ADIFAPIInvocation Access")]
        ADIFAPI = 128,
        [Description("Has WorkflowAPIInvocation Access")]
        WorkflowAPI = 256,
        [Description("Has MonitoringAPI Access")]
        MonitoringAPI = 512,
        [Description("Has PasswordAPI Access")]
        PasswordAPI = 1024,
        [Description("Has IDoc Upload Access")]
        IDocUpload = 2048,
        [Description("Has IDoc Download Access")]
        IDocDownload = 4096,
        [Description("Has IDoc File List Access")]
        IDocFileList = 8192,
        [Description("Has Batch Utilities API Access")]
        BatchUtilities = 16384,
        [Description("Has Update Meta-Model Access")]
        UpdateMM = 32768,
        [Description("Has Server Variables Editor Access")]
        VarAccess = 65536,
        [Description("Has View Snapshot Access")]
        ViewSnapshot = 131072,
        /// <summary>
        /// The 19 flags use bits 0 to 18 of the 64 in a ulong; a new member takes the next power of
        /// two, 524288.
        /// </summary>
        [Description("Has GetObjectsByFilter Access")]
        GetObjectsByFilter = 262144
    }
}
