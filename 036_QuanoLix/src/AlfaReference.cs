using System;
using System.Globalization;
using System.IO;

namespace QuanoLix
{
    /// <summary>
    /// Identifies one instance of the meta-model by class id, instance id and company id. The text
    /// form is "classId-instanceId-companyId", e.g. class 42 with instance 7 gives "42-7-0"; the
    /// empty reference is "0-0-0". Two references are equal when the three ids are equal.
    /// </summary>
    [Serializable]
    public class AlfaReference : IComparable, IComparable<AlfaReference>, IEquatable<AlfaReference>
    {
        internal int classId;
        internal int instanceId;
        internal int companyId;

        #region Constructors

        public AlfaReference()
        {
        }

        public AlfaReference(int aClassId, int anInstanceId)
        {
            classId = aClassId;
            instanceId = anInstanceId;
        }

        public AlfaReference(int aClassId, int anInstanceId, int aCompanyId)
        {
            classId = aClassId;
            instanceId = anInstanceId;
            companyId = aCompanyId;
        }

        /// <summary>
        /// Copy constructor. A null reference gives the empty reference.
        /// </summary>
        public AlfaReference(AlfaReference aRef)
        {
            Set(aRef);
        }

        /// <summary>
        /// Parses "classId-instanceId[-companyId]". A null or blank string gives the empty
        /// reference; any other string that is not in that form throws a FormatException.
        /// </summary>
        public AlfaReference(string aRefStr)
        {
            Set(aRefStr);
        }

        #endregion Constructors

        #region Static members

        /// <summary>
        /// A new empty reference ("0-0-0") on every call, so a caller that changes it changes
        /// nobody else's.
        /// </summary>
        public static AlfaReference Empty
        {
            get
            {
                return new AlfaReference();
            }
        }

        public static bool IsNullOrEmpty(AlfaReference aRef)
        {
            return aRef == null || aRef.IsEmpty;
        }

        /// <summary>
        /// For reference strings: true for a null or blank string and for the string of the empty
        /// reference ("0-0-0"). A string that is not a reference counts as not empty.
        /// </summary>
        public static bool IsNullOrEmpty(string aRefStr)
        {
            if (string.IsNullOrWhiteSpace(aRefStr))
            {
                return true;
            }
            int aClassId, anInstanceId, aCompanyId;
            return TryParseIds(aRefStr, out aClassId, out anInstanceId, out aCompanyId) && aClassId == 0 && anInstanceId == 0;
        }

        /// <summary>
        /// On failure aRef is null, so the caller can treat it like a missing reference. A null
        /// or blank string fails.
        /// </summary>
        public static bool TryParse(string aRefStr, out AlfaReference aRef)
        {
            int aClassId, anInstanceId, aCompanyId;
            if (TryParseIds(aRefStr, out aClassId, out anInstanceId, out aCompanyId))
            {
                aRef = new AlfaReference(aClassId, anInstanceId, aCompanyId);
                return true;
            }
            aRef = null;
            return false;
        }

        /// <summary>
        /// Reads two or three integers separated by '-'. Each id may carry its own minus sign, so
        /// "-1-5-0" is class -1, instance 5 and "3--2-0" is class 3, instance -2. A missing
        /// company id is 0.
        /// </summary>
        private static bool TryParseIds(string aRefStr, out int aClassId, out int anInstanceId, out int aCompanyId)
        {
            aClassId = 0;
            anInstanceId = 0;
            aCompanyId = 0;
            if (aRefStr == null)
            {
                return false;
            }
            string s = aRefStr.Trim();
            int[] ids = new int[3];
            int count = 0;
            int pos = 0;
            while (count < 3)
            {
                int start = pos;
                if (pos < s.Length && s[pos] == '-')
                {
                    pos++;
                }
                int digitsStart = pos;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9')
                {
                    pos++;
                }
                if (pos == digitsStart)
                {
                    return false;
                }
                if (!int.TryParse(s.Substring(start, pos - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ids[count]))
                {
                    return false;
                }
                count++;
                if (pos == s.Length)
                {
                    break;
                }
                if (s[pos] != '-')
                {
                    return false;
                }
                pos++;
            }
            if (pos != s.Length || count < 2)
            {
                return false;
            }
            aClassId = ids[0];
            anInstanceId = ids[1];
            aCompanyId = ids[2];
            return true;
        }

        #endregion Static members

        #region Properties

        public int ClassId
        {
            get
            {
                return classId;
            }
            set
            {
                classId = value;
            }
        }

        public int InstanceId
        {
            get
            {
                return instanceId;
            }
            set
            {
                instanceId = value;
            }
        }

        public int CompanyId
        {
            get
            {
                return companyId;
            }
            set
            {
                companyId = value;
            }
        }

        /// <summary>
        /// True when neither a class nor an instance is set. Temporary instances have negative
        /// ids and are not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return classId == 0 && instanceId == 0;
            }
        }

        #endregion Properties

        #region Setters

        /// <summary>
        /// Copies the three ids; null clears them.
        /// </summary>
        public void Set(AlfaReference aRef)
        {
            if (aRef == null)
            {
                Clear();
                return;
            }
            classId = aRef.classId;
            instanceId = aRef.instanceId;
            companyId = aRef.companyId;
        }

        /// <summary>
        /// A null or blank string clears the reference; a string not in the form
        /// "classId-instanceId[-companyId]" throws a FormatException and leaves it unchanged.
        /// </summary>
        public void Set(string aRefStr)
        {
            if (string.IsNullOrWhiteSpace(aRefStr))
            {
                Clear();
                return;
            }
            int aClassId, anInstanceId, aCompanyId;
            if (!TryParseIds(aRefStr, out aClassId, out anInstanceId, out aCompanyId))
            {
                throw new FormatException("'" + aRefStr + "' is not a reference of the form classId-instanceId-companyId.");
            }
            classId = aClassId;
            instanceId = anInstanceId;
            companyId = aCompanyId;
        }

        private void Clear()
        {
            classId = 0;
            instanceId = 0;
            companyId = 0;
        }

        #endregion Setters

        #region Conversions

        /// <summary>
        /// "classId-instanceId-companyId", e.g. "42-7-0".
        /// </summary>
        public override string ToString()
        {
            return classId.ToString(CultureInfo.InvariantCulture) + "-" + instanceId.ToString(CultureInfo.InvariantCulture) + "-" + companyId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The reference string as it is stored in REFSTR columns and reference lists.
        /// </summary>
        public string ToRefString()
        {
            return ToString();
        }

        /// <summary>
        /// The reference string as an SQL literal, e.g. "'42-7-0'".
        /// </summary>
        public string ToSqlString()
        {
            return "'" + ToString() + "'";
        }

        #endregion Conversions

        #region Equality and order

        public override bool Equals(object anObj)
        {
            AlfaReference aRef = anObj as AlfaReference;
            if (aRef == null)
            {
                return false;
            }
            return Equals(aRef);
        }

        public bool Equals(AlfaReference aRef)
        {
            if ((object)aRef == null)
            {
                return false;
            }
            return classId == aRef.classId && instanceId == aRef.instanceId && companyId == aRef.companyId;
        }

        /// <summary>
        /// Compares the ids, not the objects: two separately built references to the same
        /// instance are equal. Two nulls are equal; null never equals a reference.
        /// </summary>
        public static bool operator ==(AlfaReference aLeft, AlfaReference aRight)
        {
            if (ReferenceEquals(aLeft, aRight))
            {
                return true;
            }
            if ((object)aLeft == null || (object)aRight == null)
            {
                return false;
            }
            return aLeft.Equals(aRight);
        }

        public static bool operator !=(AlfaReference aLeft, AlfaReference aRight)
        {
            return !(aLeft == aRight);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (classId * 397 ^ instanceId) * 397 ^ companyId;
            }
        }

        /// <summary>
        /// Orders by class id, then instance id, then company id; null sorts first.
        /// </summary>
        public int CompareTo(AlfaReference aRef)
        {
            if ((object)aRef == null)
            {
                return 1;
            }
            int result = classId.CompareTo(aRef.classId);
            if (result == 0)
            {
                result = instanceId.CompareTo(aRef.instanceId);
            }
            if (result == 0)
            {
                result = companyId.CompareTo(aRef.companyId);
            }
            return result;
        }

        public int CompareTo(object anObj)
        {
            if (anObj == null)
            {
                return 1;
            }
            AlfaReference aRef = anObj as AlfaReference;
            if (aRef == null)
            {
                throw new ArgumentException("The object is not an AlfaReference.", "anObj");
            }
            return CompareTo(aRef);
        }

        #endregion Equality and order

        #region Buffer

        /// <summary>
        /// Writes class id, instance id and company id; GetFromBuffer reads them in this order.
        /// </summary>
        public virtual void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(classId);
            aBuffer.Put(instanceId);
            aBuffer.Put(companyId);
        }

        public virtual void GetFromBuffer(AlfaBuffer aBuffer)
        {
            classId = aBuffer.GetInt();
            instanceId = aBuffer.GetInt();
            companyId = aBuffer.GetInt();
        }

        /// <summary>
        /// Writes the same three ids as PutIntoBuffer, as 32-bit integers; GetFromStream reads
        /// them back in this order.
        /// </summary>
        public virtual void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(classId);
            aWriter.Write(instanceId);
            aWriter.Write(companyId);
        }

        public virtual void GetFromStream(BinaryReader aReader)
        {
            classId = aReader.ReadInt32();
            instanceId = aReader.ReadInt32();
            companyId = aReader.ReadInt32();
        }

        #endregion Buffer
    }
}
