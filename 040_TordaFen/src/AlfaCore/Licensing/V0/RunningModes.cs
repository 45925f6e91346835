using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.Serialization;

namespace AlfaCore.Licensing.V0
{
    /// <summary>
    /// Modes that a license can run in.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RunningModes
    {
        private bool _developerAllowed;
        private bool _expandAllowed;
        private bool _fullAllowed;
        private bool _designerAllowed;

        //BitVector32 has a limitation that is can handle up to 32 simultaneous
        //settings. This is sufficient for our case...
        private BitVector32 _runnigModesBitVector;

        /// <summary>
        /// Default Constructor of RunningModes. Everything is set to false.
        /// </summary>

        public RunningModes() { }

        /// <summary>
        /// Constructor based on the internal hashcode integer.
        /// </summary>
        /// <param name="settings">License integer hash.</param>
        public RunningModes(int settings)
        {
            FromInt(settings);
        }

        /// <summary>
        /// Constructor based on string hash
        /// </summary>
        /// <param name="settings">License string hash</param>
        public RunningModes(String settings)
        {
            var val = FromHex(settings);
            FromInt(val);
        }

        /// <summary>
        /// Indicates whether this is a Briritor Developer copy of the license.
        /// </summary>
        public bool DeveloperAllowed
        {
            get { return _developerAllowed; }
            set
            {
                _developerAllowed = value;
                // GetHashCode is called here for its side effect of rebuilding
                // _runnigModesBitVector. Without it, ToString and Options would still show the
                // previous modes.
                GetHashCode();
            }
        }

        /// <summary>
        /// Indicates whether this is a Briritor Expand copy of the license.
        /// </summary>
        public bool ExpandAllowed
        {
            get { return _expandAllowed; }
            set
            {
                _expandAllowed = value;
                GetHashCode();
            }
        }

        /// <summary>
        /// Indicates whether this is a Briritor full copy of the license.
        /// </summary>
        public bool FullAllowed
        {
            get { return _fullAllowed; }
            set
            {
                _fullAllowed = value;
                GetHashCode();
            }
        }

        /// <summary>
        /// Indicates whether this is a Briritor designer copy of the license.
        /// </summary>
        public bool DesignerAllowed
        {
            get { return _designerAllowed; }
            set
            {
                _designerAllowed = value;
                GetHashCode();
            }
        }
     
        /// <summary>
        /// Running modes that can be serialized.
        /// </summary>
        [DataMember]
        public String Options
        {
            get { return this.ToString(); }
            set
            {
                int val = FromHex(value);
                FromInt(val);
            }
        }

        /// <summary>
        /// Returns the hash code for these running modes.
        /// </summary>
        /// <returns>The hash of the running modes.</returns>
        public override Int32 GetHashCode()
        {
            // Rebuilt from zero, so bits above bit 3 read in through FromInt are lost at the next
            // setter or hash call.
            _runnigModesBitVector = new BitVector32(0);

            // Mask creation order fixes the layout: developer 0x1, expand 0x2, full 0x4, designer
            // 0x8. Example: developer and full allowed give "0x00000005". New modes must be
            // appended after designerAllowedMask.
            Int32 developerAllowedMask = BitVector32.CreateMask();
            Int32 expandAllowedMask = BitVector32.CreateMask(developerAllowedMask);
            Int32 fullAllowedMask = BitVector32.CreateMask(expandAllowedMask);
            Int32 designerAllowedMask = BitVector32.CreateMask(fullAllowedMask);

            _runnigModesBitVector[developerAllowedMask] = _developerAllowed;
            _runnigModesBitVector[expandAllowedMask] = _expandAllowed;
            _runnigModesBitVector[fullAllowedMask] = _fullAllowed;
            _runnigModesBitVector[designerAllowedMask] = _designerAllowed;

            return _runnigModesBitVector.Data.GetHashCode();
        }

        /// <summary>
        /// The vector keeps every bit of settings, so ToString reproduces the input number until a
        /// setter runs.
        /// </summary>
        private void FromInt(int settings)
        {
            _runnigModesBitVector = new BitVector32(settings);
            // These masks must follow the same order as in GetHashCode, or the flags would be read
            // from the wrong bits.
            Int32 developerAllowedMask = BitVector32.CreateMask();
            Int32 expandAllowedMask = BitVector32.CreateMask(developerAllowedMask);
            Int32 fullAllowedMask = BitVector32.CreateMask(expandAllowedMask);
            Int32 designerAllowedMask = BitVector32.CreateMask(fullAllowedMask);

            _developerAllowed = _runnigModesBitVector[developerAllowedMask];
            _expandAllowed = _runnigModesBitVector[expandAllowedMask];
            _fullAllowed = _runnigModesBitVector[fullAllowedMask];
            _designerAllowed = _runnigModesBitVector[designerAllowedMask];
        }

        /// <summary>
        /// Compares this instance with another RunningModes object.
        /// </summary>
        /// <param name="obj">RunningModes to compare with.</param>
        /// <returns>Is the same or not</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (Object.ReferenceEquals(this, obj)) return true;

            RunningModes mode = obj as RunningModes;
            if (mode == null)
            {
                return false;
            }

            // Compares the four flags, not the stored number, so extra unmapped bits do not affect
            // equality.
            return _developerAllowed == mode.DeveloperAllowed &&
                _expandAllowed == mode.ExpandAllowed &&
                _fullAllowed == mode.FullAllowed &&
                _designerAllowed == mode.DesignerAllowed;
        }

        public bool Equals(RunningModes mode)
        {
            if (mode == null)
            {
                return false;
            }

            return _developerAllowed.Equals(mode.DeveloperAllowed) &&
                   _expandAllowed.Equals(mode.ExpandAllowed) &&
                   _fullAllowed.Equals(mode.FullAllowed) &&
                   _designerAllowed.Equals(mode.DesignerAllowed);
        }

        /// <summary>
        /// Returns a hashed string based on the options.
        /// </summary>
        /// <returns>string hash</returns>
        public override String ToString()
        {
            // The vector is only refreshed by the setters and FromInt. A default instance
            // therefore gives "0x00000000".
            var val = _runnigModesBitVector.Data;
            return ToHex(val);
        }

        internal static String ToHex(int value)
        {
            return String.Format("0x{0:X8}", value);
        }

        internal static int FromHex(String value)
        {
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(2);
            }
            // White space around the digits is accepted. An empty string or more than eight
            // significant digits throws, and eight digits with the top bit set produce a negative
            // int.
            return Int32.Parse(value, System.Globalization.NumberStyles.HexNumber);
        }
    }
}
