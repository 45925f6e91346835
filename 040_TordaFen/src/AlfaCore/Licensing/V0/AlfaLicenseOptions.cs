using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.Serialization;
using AlfaExpandModule = AlfaCore.Design.ExpandModule;

namespace AlfaCore.Licensing.V0
{
    /// <summary>
    /// This class is used by Briritor Server embracing licensing Expand or Developer version.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AlfaLicenseOptions
    {
        private bool _expand;
        private bool _developer;

        private bool _classDesigner;
        private bool _pmDesigner;
        private bool _reportDesigner;
        private bool _adminDesigner;
        private bool _workflowDesigner;
        private bool _surveysDesigner;
        private bool _dmDesigner;
        private bool _adifDesigner;
        private bool _guidePageDesigner;
        private bool _utilDesigner;
        private bool _iconDesigner;
        private bool _pubDesigner;
        private bool _funDesigner;
        private bool _sysAdmin;
        private bool _dataWorkbenchDesigner;

        //BitVector32 has a limitation that is can handle up to 32 simultaneous
        //settings. This is sufficient for our case...
        private BitVector32 _alfaExpandLicenseBitVector;

        /// <summary>
        /// Default Constructor of the license options.
        /// </summary>
        public AlfaLicenseOptions() { }

        /// <summary>
        /// Constructor requires a list of selected Briritor Expand modules.
        /// </summary>
        /// <param name="selected">An array of selected Briritor Expand modules.</param>
        public AlfaLicenseOptions(AlfaExpandModule.Types[] selected)
        {
            // Each listed module sets its flag through the property setter, which rebuilds the bit
            // vector. Repeated entries have no further effect, and enum values without a case are
            // ignored. A null array throws.
            for (int i = 0; i < selected.Length; i++)
            {
                switch (selected[i])
                {
                    case AlfaExpandModule.Types.ADIFDesigner:
                        ADIF_Designer = true;
                        break;
                    case AlfaExpandModule.Types.AdminDesigner:
                        AdminDesigner = true;
                        break;
                    case AlfaExpandModule.Types.ClassDesigner:
                        ClassDesigner = true;
                        break;
                    case AlfaExpandModule.Types.DiagramDesigner:
                        DiagramDesgner = true;
                        break;
                    case AlfaExpandModule.Types.FunctionDesinger:
                        FunctionDesinger = true;
                        break;
                    case AlfaExpandModule.Types.GPDesigner:
                        GuidePageDesigner = true;
                        break;
                    case AlfaExpandModule.Types.IconDesigner:
                        IconDesigner = true;
                        break;
                    case AlfaExpandModule.Types.PMDesigner:
                        PresentationModelDesigner = true;
                        break;
                    case AlfaExpandModule.Types.PublicationDesigner:
                        PublicationDesigner = true;
                        break;
                    case AlfaExpandModule.Types.ReportDesigner:
                        ReportDesigner = true;
                        break;
                    case AlfaExpandModule.Types.SRVDesigner:
                        SurveysDesigner = true;
                        break;
                    case AlfaExpandModule.Types.UtilDesigner:
                        UtilDesigner = true;
                        break;
                    case AlfaExpandModule.Types.WFDesigner:
                        WorkflowDesigner = true;
                        break;
                    case AlfaExpandModule.Types.SystemAdministrator:
                        SystemAdministrator = true;
                        break;
                    case AlfaExpandModule.Types.DataWorkbenchDesigner:
                        DataWorkbenchDesigner = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Constructor based on the internal hashcode integer.
        /// </summary>
        /// <param name="settings">License integer hash.</param>
        public AlfaLicenseOptions(int settings)
        {
            // Every bit of settings is kept in the vector, so ToString returns this same value
            // formatted as hex.
            FromInt(settings);
        }

        /// <summary>
        /// Constructor based on string hash
        /// </summary>
        /// <param name="settings">License string hash</param>
        public AlfaLicenseOptions(string settings)
        {
            // Accepts the text with or without a leading "0x". Parse errors from FromHex propagate
            // out of the constructor.
            var val = FromHex(settings);
            FromInt(val);
        }

        /// <summary>
        /// Indicates whether this is a Briritor Developer copy of the license.
        /// </summary>
        public bool Developer
        {
            get { return _developer; }
            set
            {
                _developer = value;
                // Every flag setter rebuilds the whole vector, so ToString and LicenseOptions
                // reflect the change at once.
                RefreshHash();
            }
        }

        /// <summary>
        /// Indicates whether this is a Briritor Expand copy of the license.
        /// </summary>
        public bool Expand
        {
            get { return _expand; }
            set
            {
                _expand = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the class model (Expand Version).
        /// </summary>
        public bool ClassDesigner
        {
            get { return _classDesigner; }
            set
            {
                _classDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the presentation model (Expand Version).
        /// </summary>
        public bool PresentationModelDesigner
        {
            get { return _pmDesigner; }
            set
            {
                _pmDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the report designer model (Expand Version).
        /// </summary>
        public bool ReportDesigner
        {
            get { return _reportDesigner; }
            set
            {
                _reportDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the publication designer model (Expand Version).
        /// </summary>
        public bool PublicationDesigner
        {
            get { return _pubDesigner; }
            set
            {
                _pubDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the administration designer model (Expand Version).
        /// </summary>
        public bool AdminDesigner
        {
            get { return _adminDesigner; }
            set
            {
                _adminDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the workflow designer model (Expand Version).
        /// </summary>
        public bool WorkflowDesigner
        {
            get { return _workflowDesigner; }
            set
            {
                _workflowDesigner = value;
                RefreshHash();
            }
        }

        public bool DataWorkbenchDesigner
        {
            get { return _dataWorkbenchDesigner; }
            set
            {
                _dataWorkbenchDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the surveys designer model (Expand Version).
        /// </summary>
        public bool SurveysDesigner
        {
            get { return _surveysDesigner; }
            set
            {
                _surveysDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the diagram designer model (Expand Version).
        /// </summary>
        public bool DiagramDesgner
        {
            get { return _dmDesigner; }
            set
            {
                _dmDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the ADIF designer model (Expand Version).
        /// </summary>
        public bool ADIF_Designer
        {
            get { return _adifDesigner; }
            set
            {
                _adifDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the guide page designer model (Expand Version).
        /// </summary>
        public bool GuidePageDesigner
        {
            get { return _guidePageDesigner; }
            set
            {
                _guidePageDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the icon designer model (Expand Version).
        /// </summary>
        public bool IconDesigner
        {
            get { return _iconDesigner; }
            set
            {
                _iconDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the utilitity designer model (Expand Version).
        /// </summary>
        public bool UtilDesigner
        {
            get { return _utilDesigner; }
            set
            {
                _utilDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the function designer model (Expand Version).
        /// </summary>
        public bool FunctionDesinger
        {
            get { return _funDesigner; }
            set
            {
                _funDesigner = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Turn the display on or off for the SysAdmin model (Expand Version).
        /// </summary>
        public bool SystemAdministrator
        {
            get { return _sysAdmin; }
            set
            {
                _sysAdmin = value;
                RefreshHash();
            }
        }

        /// <summary>
        /// Briritor license options that can be serialized.
        /// </summary>
        [DataMember]
        public String LicenseOptions
        {
            // ToString reads the vector without rebuilding it. This works only because every
            // setter and FromInt keep the vector up to date.
            get { return this.ToString(); }
            set
            {
                // Deserialisation calls this setter, so the serialized hex text replaces all flags
                // at once.
                int val = FromHex(value);
                FromInt(val);
            }
        }

        /// <summary>
        /// Returns the hash code for these license options.
        /// </summary>
        /// <returns>The hash of the options.</returns>
        public override Int32 GetHashCode()
        {
            // Rebuilding before hashing keeps equal flag sets at equal hash codes, even when one
            // instance was read from a number with extra bits set.
            RefreshHash();

            return _alfaExpandLicenseBitVector.Data.GetHashCode();
        }

        private void RefreshHash()
        {
            // Rebuilding from zero means any bit not mapped below is dropped. A value read through
            // FromInt keeps such bits in its text form only until the next setter or GetHashCode
            // call.
            _alfaExpandLicenseBitVector = new BitVector32(0);

            // Each CreateMask call takes the next bit up from the previous mask, so the order of
            // these lines fixes the bit layout of the stored hex text. Inserting or reordering a
            // line shifts every later flag and breaks existing licence strings. New flags must be
            // appended after dataWorkbenchMask.
            Int32 classDesignerMask = BitVector32.CreateMask();
            Int32 pmDesignerMask = BitVector32.CreateMask(classDesignerMask);
            Int32 reportDesignerMask = BitVector32.CreateMask(pmDesignerMask);
            Int32 adminDesignerMask = BitVector32.CreateMask(reportDesignerMask);
            Int32 workflowDesignerMask = BitVector32.CreateMask(adminDesignerMask);
            Int32 surveysDesignerMask = BitVector32.CreateMask(workflowDesignerMask);
            Int32 dmDesignerMask = BitVector32.CreateMask(surveysDesignerMask);
            Int32 adifDesignerMask = BitVector32.CreateMask(dmDesignerMask);
            Int32 guidePageDesignerMask = BitVector32.CreateMask(adifDesignerMask);
            // This mask is bit 9 (0x200). It carries the presentation model flag a second time, so
            // _pmDesigner is stored in both bit 1 and bit 9.
            Int32 pmDesignerMask2 = BitVector32.CreateMask(guidePageDesignerMask);
            Int32 utilDesignerMask = BitVector32.CreateMask(pmDesignerMask2);           
            Int32 iconDesignerMask = BitVector32.CreateMask(utilDesignerMask);

            // Bit 12 (0x1000). Example: class designer, developer and expand give 0x1 + 0x1000 +
            // 0x2000 = 0x00003001.
            Int32 developerMask = BitVector32.CreateMask(iconDesignerMask);
            Int32 expandMask = BitVector32.CreateMask(developerMask);
            Int32 pubDesignerMask = BitVector32.CreateMask(expandMask);
            Int32 funDesignerMask = BitVector32.CreateMask(pubDesignerMask);
            // Bit 16 (0x10000). It carries the diagram designer flag a second time, alongside bit
            // 6.
            Int32 dmDesignerMask2 = BitVector32.CreateMask(funDesignerMask);
            Int32 sysAdminMask = BitVector32.CreateMask(dmDesignerMask2);
            // Bit 18 (0x40000) is the highest bit in use. Bits 19 to 31 stay free of the 32 that
            // BitVector32 offers.
            Int32 dataWorkbenchMask = BitVector32.CreateMask(sysAdminMask);

            _alfaExpandLicenseBitVector[classDesignerMask] = _classDesigner;
            _alfaExpandLicenseBitVector[pmDesignerMask] = _pmDesigner;
            _alfaExpandLicenseBitVector[reportDesignerMask] = _reportDesigner;
            _alfaExpandLicenseBitVector[adminDesignerMask] = _adminDesigner;
            _alfaExpandLicenseBitVector[workflowDesignerMask] = _workflowDesigner;
            _alfaExpandLicenseBitVector[surveysDesignerMask] = _surveysDesigner;
            _alfaExpandLicenseBitVector[dmDesignerMask] = _dmDesigner;
            _alfaExpandLicenseBitVector[adifDesignerMask] = _adifDesigner;
            _alfaExpandLicenseBitVector[guidePageDesignerMask] = _guidePageDesigner;
            _alfaExpandLicenseBitVector[pmDesignerMask2] = _pmDesigner;
            _alfaExpandLicenseBitVector[utilDesignerMask] = _utilDesigner;            
            _alfaExpandLicenseBitVector[iconDesignerMask] = _iconDesigner;

            _alfaExpandLicenseBitVector[developerMask] = _developer;
            _alfaExpandLicenseBitVector[expandMask] = _expand;
            _alfaExpandLicenseBitVector[pubDesignerMask] = _pubDesigner;
            _alfaExpandLicenseBitVector[funDesignerMask] = _funDesigner;
            _alfaExpandLicenseBitVector[dmDesignerMask2] = _dmDesigner;
            _alfaExpandLicenseBitVector[sysAdminMask] = _sysAdmin;
            _alfaExpandLicenseBitVector[dataWorkbenchMask] = _dataWorkbenchDesigner;
        }

        private void FromInt(int settings)
        {
            // The vector keeps every bit of settings, including ones no flag maps to. ToString
            // therefore returns the same number until a setter rebuilds the vector.
            _alfaExpandLicenseBitVector = new BitVector32(settings);
            // These masks must be created in exactly the same order as in RefreshHash, or reading
            // back would put bits into the wrong flags.
            Int32 classDesignerMask = BitVector32.CreateMask();
            Int32 pmDesignerMask = BitVector32.CreateMask(classDesignerMask);
            Int32 reportDesignerMask = BitVector32.CreateMask(pmDesignerMask);
            Int32 adminDesignerMask = BitVector32.CreateMask(reportDesignerMask);
            Int32 workflowDesignerMask = BitVector32.CreateMask(adminDesignerMask);
            Int32 surveysDesignerMask = BitVector32.CreateMask(workflowDesignerMask);
            Int32 dmDesignerMask = BitVector32.CreateMask(surveysDesignerMask);
            Int32 adifDesignerMask = BitVector32.CreateMask(dmDesignerMask);
            Int32 guidePageDesignerMask = BitVector32.CreateMask(adifDesignerMask);
            Int32 pmDesignerMask2 = BitVector32.CreateMask(guidePageDesignerMask);
            Int32 utilDesignerMask = BitVector32.CreateMask(pmDesignerMask2);            
            Int32 iconDesignerMask = BitVector32.CreateMask(utilDesignerMask);

            Int32 developerMask = BitVector32.CreateMask(iconDesignerMask);
            Int32 expandMask = BitVector32.CreateMask(developerMask);
            Int32 pubDesignerMask = BitVector32.CreateMask(expandMask);
            Int32 funDesignerMask = BitVector32.CreateMask(pubDesignerMask);
            Int32 dmDesignerMask2 = BitVector32.CreateMask(funDesignerMask);
            Int32 sysAdminMask = BitVector32.CreateMask(dmDesignerMask2);
            Int32 dataWorkbenchMask = BitVector32.CreateMask(sysAdminMask);

            _classDesigner = _alfaExpandLicenseBitVector[classDesignerMask];
            _pmDesigner = _alfaExpandLicenseBitVector[pmDesignerMask];
            _reportDesigner = _alfaExpandLicenseBitVector[reportDesignerMask];
            _adminDesigner = _alfaExpandLicenseBitVector[adminDesignerMask];
            _workflowDesigner = _alfaExpandLicenseBitVector[workflowDesignerMask];
            _surveysDesigner = _alfaExpandLicenseBitVector[surveysDesignerMask];
            _dmDesigner = _alfaExpandLicenseBitVector[dmDesignerMask];
            _adifDesigner = _alfaExpandLicenseBitVector[adifDesignerMask];
            _guidePageDesigner = _alfaExpandLicenseBitVector[guidePageDesignerMask];
            // _pmDesigner is assigned twice, and this read of bit 9 overrides the value read from
            // bit 1 above. A number with only one of the two bits set reads back from bit 9 alone.
            _pmDesigner = _alfaExpandLicenseBitVector[pmDesignerMask2];
            _utilDesigner = _alfaExpandLicenseBitVector[utilDesignerMask];            
            _iconDesigner = _alfaExpandLicenseBitVector[iconDesignerMask];
            _developer = _alfaExpandLicenseBitVector[developerMask];
            _expand = _alfaExpandLicenseBitVector[expandMask];
            _pubDesigner = _alfaExpandLicenseBitVector[pubDesignerMask];
            _funDesigner = _alfaExpandLicenseBitVector[funDesignerMask];
            // Like bit 9 for the presentation model, this read of bit 16 decides _dmDesigner over
            // the bit 6 value read above.
            _dmDesigner = _alfaExpandLicenseBitVector[dmDesignerMask2];
            _sysAdmin = _alfaExpandLicenseBitVector[sysAdminMask];
            _dataWorkbenchDesigner = _alfaExpandLicenseBitVector[dataWorkbenchMask];
        }

        /// <summary>
        /// Compares this instance with another AlfaLicenseOptions object.
        /// </summary>
        /// <param name="obj">AlfaLicenseOption to compare with.</param>
        /// <returns>Is the same or not</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (Object.ReferenceEquals(this, obj)) return true;

            var lico = obj as AlfaLicenseOptions;
            return lico != null && Equals(lico);
        }

        /// <summary>
        /// Compares the flag fields rather than the stored number, so two instances read from
        /// numbers that differ only in unmapped bits compare equal.
        /// </summary>
        public bool Equals(AlfaLicenseOptions lic)
        {
            if (lic == null)
            {
                return false;
            }

            return
                _classDesigner == lic.ClassDesigner &&
                    _pmDesigner == lic.PresentationModelDesigner &&
                  _dataWorkbenchDesigner == lic.DataWorkbenchDesigner &&
                    _reportDesigner == lic.ReportDesigner &&
                    _adminDesigner == lic.AdminDesigner &&
                    _workflowDesigner == lic.WorkflowDesigner &&
                    _surveysDesigner == lic.SurveysDesigner &&
                    _dmDesigner == lic.DiagramDesgner &&
                    _adifDesigner == lic.ADIF_Designer &&
                    _guidePageDesigner == lic.GuidePageDesigner &&
                    _utilDesigner == lic.UtilDesigner &&                    
                    _iconDesigner == lic.IconDesigner &&

                    _developer == lic._developer &&
                   _expand == lic._expand &&
                   _pubDesigner == lic._pubDesigner &&
                   _funDesigner == lic._funDesigner &&
                   _sysAdmin == lic._sysAdmin;
        }

        /// <summary>
        /// Returns a hashed string based on the options.
        /// </summary>
        /// <returns>string hash</returns>
        public override String ToString()
        {
            // Data is the raw 32-bit value. Setting bit 31 makes it negative, and X8 prints it in
            // two's complement, for example -1 as 0xFFFFFFFF.
            var val = _alfaExpandLicenseBitVector.Data;
            return ToHex(val);
        }

        internal static String ToHex(int value)
        {
            // X8 pads to eight upper-case digits, for example 1 as "0x00000001". This keeps every
            // value the same length and round-trips through FromHex.
            return String.Format("0x{0:X8}", value);
        }

        internal static int FromHex(String value)
        {
            // The prefix is optional and matched without regard to case. A null value throws at
            // this call.
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(2);
            }
            // HexNumber allows surrounding white space but not a sign. An empty string fails, and
            // more than eight significant digits overflow. Eight digits with the top bit set, such
            // as "FFFFFFFF", give a negative int (-1), matching what ToHex writes.
            return Int32.Parse(value, System.Globalization.NumberStyles.HexNumber);
        }
    }
}
