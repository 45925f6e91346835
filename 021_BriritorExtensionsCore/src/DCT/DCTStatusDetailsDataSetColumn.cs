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

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Two-column status detail layout. Operation passes false to Translate, while Object passes
    /// true.
    /// </summary>
    public static class DCTStatusDetailsDataSetColumn
    {
        #region Operation
        public static class Operation
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Operation";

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
            public readonly static string Header = ExtensionsTr.Translate("Operation", false);
        }
        #endregion

        #region Object
        /// <summary>
        /// This nested class is named Object. Inside the enclosing class, the system type must be
        /// written as System.Object, or the lowercase keyword object.
        /// </summary>
        public static class Object
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Object";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.STRING;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Object", true);
        }
        #endregion
    }
}
