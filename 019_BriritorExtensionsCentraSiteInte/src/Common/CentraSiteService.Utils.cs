/*
 * Holds shared constants for the CentraSite integration: configuration keys, a page size and query
 * fragment for paging, translated error messages, and the data set and class names used on the
 * Briritor side. It also declares a plain counter record for synchronization results. The readonly
 * and static messages are translated when the class is first initialized, not on each use.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Extensions;
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.Helpers;
using ITPlan;
using ITPlanSolution;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace Briritor.Extensions.CentraSiteInterface.Common
{
    public static class AlfaCSConstants
    {        
        public const string DBConnection = "CentraSite_DBConnection";
        public const string BRIRITORGUID = "BRIRITOR_GUID";
        public const string INSTGUID = "INSTGUID";
        /// <summary>
        /// Page size meant to fill the second placeholder of the page fragment below.
        /// </summary>
        public const int Limit = 1000;           
        /// <summary>
        /// Starts with "&amp;", so it extends a URL that already has a query string;
        /// string.Format(page, 2000, Limit) yields "&amp;offSet=2000&amp;limit=1000".
        /// </summary>
        public static string page = "&offSet={0}&limit={1}";
        public static readonly string EMSG_NOSERVICESFETCH
          = ExtensionsTr.Translate("Technical services cannot currently be fetched from CentraSite.", true);
        public static readonly string EMSG_OrgMap
            = ExtensionsTr.Translate("You must define the XML element 'OrganizationMapping' in the XML object CentraSiteManager.", true);

        public static readonly string EMSG_OrgAtrrMap
            = ExtensionsTr.Translate("Define a valid organization attribute mapping.", true);

        /// <summary>
        /// Shown when the user attribute mapping is invalid.
        /// </summary>
        public static readonly string EMSG_UserAtrrMap
            = ExtensionsTr.Translate("Define a valid user attribute mapping.", true);
        public static readonly string EMSG_UserMap
            = ExtensionsTr.Translate("You must define the XML element 'UserMapping' in the XML object CentraSiteManager.", true);

        public static readonly List<string> DataSets =
            new List<string> { "COMSR_ServicesDataSet", "COMSR_ServicesExtDataSet" };

        public const string SeiviceClassName = "Service";
        public const string OperationClassName = "ServiceOperation";
        public const string SeiviceClassTechName = "SERVICE";
        public const string OrgClassName = "OrgaUnit";
        public const string OrgClassTechName = "ORGAUNIT";
        public const string PersonClassName = "Person";
        public const string PersonClassTechName = "PERSON";


        /// <summary>
        /// Format string whose {0} placeholder takes the BriritorProperty value being reported.
        /// </summary>
        public static string EMSG_BriritorProperty = ExtensionsTr.Translate("XML attribute BriritorProperty '{0}' specified in the XML object CentraSiteConfig is invalid.", true);

        /// <summary>
        /// Uses the "{namespace}localName" form: the CentraSite schema namespace in braces,
        /// followed by the local name Operation.
        /// </summary>
        public static string csOperationType = "{http://namespaces.CentraSite.com/Schema}Operation";
        /// <summary>
        /// Holds the same value as SeiviceClassName, "Service".
        /// </summary>
        public static string csServiceType = SeiviceClassName;
    }
    /// <summary>
    /// Counters for one synchronization run. Each field starts at zero, and nothing in this class
    /// updates them.
    /// </summary>
    public class SynRes
    {
        public int SynServiceCount;
        public int SynOrgCount;
        public int CreatedOrgInCentraSiteCount;
        public int CreatedOrgInBriritorCount;
        public int SynUserCount;
        public int CreatedUserInCentraSiteCount;
        public int CreatedUserInBriritorCount;
    }
}
