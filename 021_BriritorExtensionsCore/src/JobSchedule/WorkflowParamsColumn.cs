using System;
using System.Data;

using ITPlan;
using ITPlanXML;
using ITPlanResource;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Data;
using QuanoLix.Business;
using QuanoLix.Math;
using QuanoLix.Properties;
using QuanoLix.Exceptions;
using ITPlanResource.Business;
using ITPlanResource.Properties;

using AlfaCore;
using AlfaCore.Data;
using ITPlanCore;
using ITPlanCore.Business;
using ITPlanCore.Data;
using ITPlanCore.Exceptions;
using ITPlanCore.Business.MOImpl;
using ITPlanCore.Properties;
using ITPlanCore.Configuration;
using ITPlanCore.Localization;
using AlfaCore.Pipeline;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// A single-column parameter layout. The internal name starts with "@", unlike the plain names
    /// of the grid columns.
    /// </summary>
    public static class WorkflowParamsColumn
    {

        #region RescanResponsibilityMode
        /// <summary>
        /// The "@" prefix belongs to the column name. Lookups by name must include it.
        /// </summary>
        public static class RescanResponsibilityMode
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "@RescanResponsibilityMode";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.STRING;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 0;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Rescan Responsibility Mode", true);
        }
        #endregion
    }
}
