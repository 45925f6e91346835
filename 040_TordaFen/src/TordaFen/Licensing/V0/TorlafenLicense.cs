/*
 * Holds a version-V0 license as a data contract. Its key fields are serialized; ExpandLicense also
 * feeds equality, hashing and the module checks. Its IAlfaLicense limits are unrestricted: every
 * class set is accepted, maximum counts are Int32.MaxValue and CheckValidity does nothing. Module
 * checks map each ExpandModule type to one flag on ExpandLicense. ShortLicenseKey is generated the
 * first time it is read while blank. Valid checks that the stored key starts with the prefix for
 * the current ApplicationVersion. Equality, hashing and ToString cover the same fifteen fields,
 * leaving the key out.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaExpandModule = AlfaCore.Design.ExpandModule;


namespace AlfaCore.Licensing.V0
{
    [DataContract]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AlfaLicense : IAlfaLicense
    {
        public AlfaLicense()
        {
        }
        /// <summary>
        /// Builds a new instance on every call, so callers may change what they get without
        /// affecting each other.
        /// </summary>
        public static AlfaLicense Empty
        {
            get { return new AlfaLicense(); }
        }

        #region Properties
        [DataMember]
        public string LicenseVersion { get; set; }

        [DataMember]
        public string ApplicationVersion { get; set; }

        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public bool ExpandEnabled { get; set; }

        /// <summary>
        /// The initializer applies to objects built with new. DataContractSerializer runs no
        /// constructors or initializers, so after deserialization this value comes only from the
        /// data.
        /// </summary>
        [DataMember]
        public AlfaLicenseOptions ExpandLicense { get; set; } = new AlfaLicenseOptions();

        [DataMember]
        public int UserCount { get; set; }

        [DataMember]
        public int ExpandUserCount { get; set; }

        [DataMember]
        public int ConcurrentUserCount { get; set; }

        [DataMember]
        public int ConcurrentExpandUser { get; set; }

        [DataMember]
        public RunningModes RunningMode { get; set; }

        [DataMember]
        public int ValidDays { get; set; }

        [DataMember]
        public string Environment { get; set; }

        [DataMember]
        public DateTime ValidFromDay { get; set; }

        [DataMember]
        public string CustomerNumber { get; set; }

        [DataMember]
        public string OrderNumber { get; set; }

        private string _shortLicenseKey;
        /// <summary>
        /// Prefix for generated keys. Valid builds its prefix from the static _appString, which has
        /// the same text, so a freshly generated key passes Valid.
        /// </summary>
        private string _applicationString = "TORLAFEN";
        [DataMember]
        public string ShortLicenseKey
        {
            // Reading the property while the key is blank creates and stores one, so the first
            // read, including a read during serialization, fixes the key for this instance.
            get
            {
                if (string.IsNullOrWhiteSpace(_shortLicenseKey))
                {
                    // A new random GUID per generation, so two blank instances get different keys.
                    var g = System.Guid.NewGuid();
                    // Takes the first run of digits, e.g. "9" from "ALF 9.12"; with no digits it
                    // is empty. Regex.Match throws if ApplicationVersion is null.
                    var a = Regex.Match(ApplicationVersion, @"\d+").Value;
                    var guidArr = g.ToString().Split('-');

                    // GUID groups are 8-4-4-4-12 hex characters, so this yields groups of 8, 8, 8
                    // and 7 characters after the prefix. The fifth character of the last GUID
                    // group is skipped. Example prefix: "TORLAFEN9-".
                    _shortLicenseKey = _applicationString + a + "-" + guidArr[0] + "-" + guidArr[1] + guidArr[2] + "-" +
                                         guidArr[3] + guidArr[4].Substring(0, 4) + "-" + guidArr[4].Substring(5);
                }

                return _shortLicenseKey;
            }
            set
            {
                _shortLicenseKey = value;
            }
        }

        /// <summary>
        /// Reads ExpandLicense directly, so it needs a non-null ExpandLicense.
        /// </summary>
        public bool HasExpand => ExpandLicense.Expand;

        public bool HasDeveloper => ExpandLicense.Developer;

        /// <summary>
        /// Reachable only through ITorlafenLicense. ADIFDesigner and AEMFDesigner share the
        /// ADIF_Designer flag, and types not listed return false.
        /// </summary>
        bool IAlfaLicense.HasExpandModule(AlfaExpandModule.Types aType)
        {
            switch (aType)
            {
                case AlfaExpandModule.Types.ADIFDesigner:
                case AlfaExpandModule.Types.AEMFDesigner:
                    return ExpandLicense.ADIF_Designer;
                case AlfaExpandModule.Types.AdminDesigner:
                    return ExpandLicense.AdminDesigner;
                case AlfaExpandModule.Types.ClassDesigner:
                    return ExpandLicense.ClassDesigner;
                case AlfaExpandModule.Types.DiagramDesigner:
                    return ExpandLicense.DiagramDesgner;
                case AlfaExpandModule.Types.FunctionDesinger:
                    return ExpandLicense.FunctionDesinger;
                case AlfaExpandModule.Types.GPDesigner:
                    return ExpandLicense.GuidePageDesigner;
                case AlfaExpandModule.Types.IconDesigner:
                    return ExpandLicense.IconDesigner;
                case AlfaExpandModule.Types.PMDesigner:
                    return ExpandLicense.PresentationModelDesigner;
                case AlfaExpandModule.Types.PublicationDesigner:
                    return ExpandLicense.PublicationDesigner;
                case AlfaExpandModule.Types.ReportDesigner:
                    return ExpandLicense.ReportDesigner;
                case AlfaExpandModule.Types.SRVDesigner:
                    return ExpandLicense.SurveysDesigner;
                case AlfaExpandModule.Types.UtilDesigner:
                    return ExpandLicense.UtilDesigner;
                case AlfaExpandModule.Types.WFDesigner:
                    return ExpandLicense.WorkflowDesigner;
                case AlfaExpandModule.Types.SystemAdministrator:
                    return ExpandLicense.SystemAdministrator;
                case AlfaExpandModule.Types.DataWorkbenchDesigner:
                    return ExpandLicense.DataWorkbenchDesigner;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Constant: every instance of this class reports key version V0.
        /// </summary>
        public KeyVersion LicVersion => KeyVersion.V0;

        #endregion

        #region Methods

        /// <summary>
        /// Multiplies and adds over the same fields Equals compares, with null strings adding 0.
        /// The arithmetic wraps in the default unchecked context. ShortLicenseKey is not included,
        /// so licenses differing only in key hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            int seed = 124429;
            int hashCode = 5433151;

            hashCode = hashCode * seed + (LicenseVersion != null ? LicenseVersion.GetHashCode() : 0);
            hashCode = hashCode * seed + (ApplicationVersion != null ? ApplicationVersion.GetHashCode() : 0);
            hashCode = hashCode * seed + (Customer != null ? Customer.GetHashCode() : 0);
            hashCode = hashCode * seed + ExpandEnabled.GetHashCode();
            hashCode = hashCode * seed + (ExpandLicense != null ? ExpandLicense.GetHashCode() : 0);
            hashCode = hashCode * seed + UserCount.GetHashCode();
            hashCode = hashCode * seed + ExpandUserCount.GetHashCode();
            hashCode = hashCode * seed + ConcurrentUserCount.GetHashCode();
            hashCode = hashCode * seed + ConcurrentExpandUser.GetHashCode();
            hashCode = hashCode * seed + (RunningMode != null ? RunningMode.GetHashCode() : 0);
            hashCode = hashCode * seed + ValidDays.GetHashCode();
            hashCode = hashCode * seed + (Environment != null ? Environment.GetHashCode() : 0);
            hashCode = hashCode * seed + ValidFromDay.GetHashCode();
            hashCode = hashCode * seed + (CustomerNumber != null ? CustomerNumber.GetHashCode() : 0);
            hashCode = hashCode * seed + (OrderNumber != null ? OrderNumber.GetHashCode() : 0);
            return hashCode;
        }

        /// <summary>
        /// Compares strings with ==, which is null-safe and ordinal, and calls Equals on
        /// ExpandLicense. Two licenses that differ only in ShortLicenseKey are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            else if ((object)this == obj)
                return true;

            var lic = obj as AlfaLicense;

            // Do not throw ArgumentException since not critical and someone may pass
            // non License object.
            if (lic == null)
            {
                return false;
            }

            return (LicenseVersion == lic.LicenseVersion &&
                   ApplicationVersion == lic.ApplicationVersion &&
                   Customer == lic.Customer &&
                   ExpandEnabled == lic.ExpandEnabled &&
                   ExpandLicense.Equals(lic.ExpandLicense) &&
                   UserCount == lic.UserCount &&
                   ExpandUserCount == lic.ExpandUserCount &&
                   ConcurrentUserCount == lic.ConcurrentUserCount &&
                   ConcurrentExpandUser == lic.ConcurrentExpandUser &&
                   RunningMode == lic.RunningMode &&
                   ValidDays == lic.ValidDays &&
                   Environment == lic.Environment &&
                   ValidFromDay == lic.ValidFromDay &&
                   CustomerNumber == lic.CustomerNumber &&
                   OrderNumber == lic.OrderNumber);
        }

        /// <summary>
        /// Calls Equals on this instance's own string properties and ExpandLicense, so those must
        /// be non-null here. A null on lic's side only makes the result false.
        /// </summary>
        public bool Equals(AlfaLicense lic)
        {
            if (lic == null)
                return false;

            if ((object)this == (object)lic)
                return true;

            return (LicenseVersion.Equals(lic.LicenseVersion) &&
                    ApplicationVersion.Equals(lic.ApplicationVersion) &&
                    Customer.Equals(lic.Customer) &&
                    ExpandEnabled.Equals(lic.ExpandEnabled) &&
                    ExpandLicense.Equals(lic.ExpandLicense) &&
                    UserCount.Equals(lic.UserCount) &&
                    ExpandUserCount.Equals(lic.ExpandUserCount) &&
                    ConcurrentUserCount.Equals(lic.ConcurrentUserCount) &&
                    ConcurrentExpandUser.Equals(lic.ConcurrentExpandUser) &&
                    RunningMode.Equals(lic.RunningMode) &&
                    ValidDays.Equals(lic.ValidDays) &&
                    Environment.Equals(lic.Environment) &&
                    ValidFromDay.Equals(lic.ValidFromDay) &&
                    CustomerNumber.Equals(lic.CustomerNumber) &&
                    OrderNumber.Equals(lic.OrderNumber));
        }

        /// <summary>
        /// Writes one line per field in Equals order. A null string gives an empty line.
        /// ValidFromDay uses the invariant culture, so the text does not depend on locale.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(LicenseVersion);
            sb.AppendLine(ApplicationVersion);
            sb.AppendLine(Customer);
            sb.AppendLine(ExpandEnabled.ToString());
            sb.AppendLine(ExpandLicense.ToString());
            sb.AppendLine(UserCount.ToString());
            sb.AppendLine(ExpandUserCount.ToString());
            sb.AppendLine(ConcurrentUserCount.ToString());
            sb.AppendLine(ConcurrentExpandUser.ToString());
            sb.AppendLine(RunningMode.ToString());
            sb.AppendLine(ValidDays.ToString());
            sb.AppendLine(Environment);
            sb.AppendLine(ValidFromDay.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine(CustomerNumber);
            sb.AppendLine(OrderNumber);
            return sb.ToString();
        }

        #endregion

        #region ITorlafenLicense Members

        /// <summary>
        /// Reads the field, not the property, so this never generates a key. It is valid only when
        /// a key is present and starts with "TORLAFEN" plus the first digits of ApplicationVersion,
        /// e.g. "TORLAFEN9" for "ALF 9.12".
        /// </summary>
        public bool Valid()
        {
            var a = Regex.Match(ApplicationVersion, @"\d+").Value;
            var appString = _appString + a;

            // Example: ApplicationVersion "ALF 9.12" gives prefix "TORLAFEN9". A key generated
            // under that version passes, but after a change to "ALF 10.1" the prefix becomes
            // "TORLAFEN10" and the same key fails.
            return !String.IsNullOrWhiteSpace(_shortLicenseKey) && _shortLicenseKey.StartsWith(appString);
        }

        /// <summary>
        /// Accepts any class set, including null, without inspecting it.
        /// </summary>
        public bool HasClasses(AlfaStrArray classes)
        {
            return true;
        }

        /// <summary>
        /// Int32.MaxValue for every class name, i.e. no instance cap from this license.
        /// </summary>
        public int GetMaxClassInstancesCount(string aClassName)
        {
            return Int32.MaxValue;
        }

        /// <summary>
        /// No concurrent-user cap; ConcurrentUserCount is not consulted here.
        /// </summary>
        public int GetMaxConcurrentUserCount()
        {
            return Int32.MaxValue;
        }

        /// <summary>
        /// Does not check aDate against ValidFromDay or ValidDays.
        /// </summary>
        public void CheckValidity(DateTime aDate)
        {
        }

        #endregion

        /// <summary>
        /// Read only by Valid, which appends the digits from ApplicationVersion.
        /// </summary>
        private static string _appString = "TORLAFEN";
   
    }
}
