/*
 * Holds one data quality rule record and moves it between three storage forms: a dataset row, a
 * model instance and a sequential buffer. Target classes and target properties are kept as single
 * strings with entries separated by CRLF. They are split into arrays lazily and only for the
 * relevance checks. PutIntoBuffer and GetFromBuffer must write and read fields in the same order,
 * because the buffer carries no field names.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace AlfaCore.DataQualityRules
{
    public class DataQualityRule
    {
        /// <summary>
        /// Column list for the rule query. SetAttributes(AlfaDataSet, int) reads these same column
        /// names, so a column added here needs a matching read there.
        /// </summary>
        public const string SqlAttributes = "Name,Description,Resolution,Severity,IsActive,ValidFrom,ValidTo,TargetClasses,TargetProperties,RuleType,RuleDefinition,ResolutionView,ComplexSQL";

        public string Name { get; set; } = "";
        public string NameTr { get; set; } = "";

        public string Description { get; set; } = "";

        public string Resolution { get; set; } = "";

        public string Severity { get; set; } = "";

        public bool IsActive { get; set; } = false;

        /// <summary>
        /// When ValidFrom or ValidTo is left at DateTime.MinValue, the rules cache treats that side
        /// as having no limit.
        /// </summary>
        public DateTime ValidFrom { get; set; } = new DateTime();

        public DateTime ValidTo { get; set; } = new DateTime();

        public string TargetClasses { get; set; } = "";

        public string TargetProperties { get; set; } = "";

        public string RuleType { get; set; } = "";

        public string RuleDefinition { get; set; } = "";

        public bool ComplexSQL { get; set; } = false;

        public string  ResolutionView { get; set; } = "";

        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// Each array is computed once, on the first relevance check, from the TargetClasses or
        /// TargetProperties text at that moment. Setting those properties afterwards does not
        /// change the arrays.
        /// </summary>
        private Lazy<string[]> parsedTargetClasses;
        private Lazy<string[]> parsedTargetProperties;

        public DataQualityRule()
        {
            this.parsedTargetClasses = new Lazy<string[]>(() => CreateParsedStringArray(this.TargetClasses));
            this.parsedTargetProperties = new Lazy<string[]>(() => CreateParsedStringArray(this.TargetProperties));
        }


        /// <summary>
        /// Writes the fields in a fixed order, which GetFromBuffer reads back one for one; NameTr
        /// is not written.
        /// </summary>
        internal void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(Reference.ToString());
            aBuffer.Put(Name);
            aBuffer.Put(IsActive);
            aBuffer.Put(Severity);
            aBuffer.Put(Description);
            aBuffer.Put(Resolution);
            aBuffer.Put(this.TargetProperties);
            aBuffer.Put(this.TargetClasses);
            aBuffer.Put(this.RuleDefinition);
            aBuffer.Put(this.RuleType);
            aBuffer.Put(this.ResolutionView);
            // With format "HH" the hour is always two digits, giving a 14-character string. Example:
            // 2024-01-05 09:30:00 becomes "2024010509" + "3000". ParseExact in GetFromBuffer reads
            // the two-digit hour.
            aBuffer.Put(this.ValidTo.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            aBuffer.Put(this.ValidFrom.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            aBuffer.Put(this.ComplexSQL);

        }

        /// <summary>
        /// Reads values in the exact order PutIntoBuffer wrote them. Reordering either method
        /// without the other shifts every later field.
        /// </summary>
        internal void GetFromBuffer(AlfaBuffer aBuffer)
        {
            string dtsStr;
            DateTime dateTime;
            string refStr = aBuffer.GetString();
            // An empty reference string leaves Reference unchanged, which on a new rule is
            // AlfaReference.Empty.
            if (!string.IsNullOrEmpty(refStr))
            {
                Reference = new AlfaReference(refStr);
            }

            this.Name = aBuffer.GetString();
            this.IsActive = aBuffer.GetBoolean();
            this.Severity = aBuffer.GetString();
            this.Description = aBuffer.GetString();
            this.Resolution = aBuffer.GetString();
            this.TargetProperties = aBuffer.GetString();
            this.TargetClasses = aBuffer.GetString();
            this.RuleDefinition = aBuffer.GetString();
            this.RuleType = aBuffer.GetString();
            this.ResolutionView = aBuffer.GetString();
            dtsStr = aBuffer.GetString();
            // ParseExact throws on text that does not fit the pattern, so a malformed date stops
            // the read before ValidTo and the later fields are set.
            dateTime = DateTime.ParseExact(dtsStr, "yyyyMMddHmmss", CultureInfo.InvariantCulture);
            this.ValidTo = dateTime;
            dtsStr = aBuffer.GetString();
            dateTime = DateTime.ParseExact(dtsStr, "yyyyMMddHmmss", CultureInfo.InvariantCulture);
            this.ValidFrom = dateTime;
            this.ComplexSQL = aBuffer.GetBoolean();
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the cached
        /// array.
        /// </summary>
        public List<string> GetTargetProperties() => new List<string>(this.parsedTargetProperties.Value);

        /// <summary>
        /// Null or empty input gives an empty array, so every relevance check then returns false.
        /// Otherwise the text is split on CRLF, e.g. "Customer\r\nOrder" gives ["Customer",
        /// "Order"], and empty entries between separators are kept.
        /// </summary>
        internal static string[] CreateParsedStringArray(string target)
        {
            return string.IsNullOrEmpty(target)
                ? Array.Empty<string>()
                : target.Split("\r\n");
        }

        /// <summary>
        /// Copies one dataset row, reading the columns named in SqlAttributes. Every listed field
        /// is overwritten, and the row's Reference becomes the rule's Reference.
        /// </summary>
        public void SetAttributes(AlfaDataSet ds, int iRow)
        {
            Reference = ds[iRow].Reference;
            this.Name = ds.GetString(iRow, "Name");
            this.IsActive = ds.GetBool(iRow, "IsActive");
            this.Severity = ds.GetString(iRow, "Severity");
            this.Description = ds.GetString(iRow, "Description");
            this.Resolution = ds.GetString(iRow, "Resolution");
            this.TargetProperties = ds.GetString(iRow, "TargetProperties");
            this.TargetClasses = ds.GetString(iRow, "TargetClasses");
            this.RuleDefinition = ds.GetString(iRow, "RuleDefinition");
            this.RuleType = ds.GetString(iRow, "RuleType");
            this.ResolutionView = ds.GetString(iRow, "ResolutionView");
            this.ValidTo = ds.GetDate(iRow, "ValidTo");
            this.ValidFrom = ds.GetDate(iRow, "ValidFrom");
            this.ComplexSQL = ds.GetBool(iRow, "ComplexSQL");
        }

        /// <summary>
        /// Copies from a model instance, overwriting a field only when its value object exists and
        /// is defined. Absent or undefined values keep whatever the rule held before.
        /// </summary>
        public void SetAttributes(AlfaInstance anInstance)
        {
            this.Reference = anInstance.Reference;
            AlfaStrValue strValue = anInstance.GetStrValue("Name");
            if (strValue != null && strValue.Defined())
            {
                this.Name = strValue.Datum;
            }
            AlfaBoolValue boolValue = anInstance.GetBoolValue("IsActive");
            if (boolValue != null && boolValue.Defined())
            {
                this.IsActive = boolValue.Datum;
            }
            strValue = anInstance.GetStrValue("Severity");
            if (strValue != null && strValue.Defined())
            {
                this.Severity = strValue.Datum;
            }
            strValue = anInstance.GetStrValue("Description");
            if (strValue != null && strValue.Defined())
            {
                this.Description = strValue.Datum;
            }
            strValue = anInstance.GetStrValue("Resolution");
            if (strValue != null && strValue.Defined())
            {
                this.Resolution = strValue.Datum;
            }
            AlfaStrCValue cValue = anInstance.GetStrCValue("TargetProperties");
            if (cValue != null && cValue.Defined())
            {
                // The collection is joined with CRLF, the same separator CreateParsedStringArray
                // splits on.
                this.TargetProperties = cValue.Datum.ToDelimeterString("\r\n");
            }
            cValue = anInstance.GetStrCValue("TargetClasses");
            if (cValue != null && cValue.Defined())
            {
                this.TargetClasses = cValue.Datum.ToDelimeterString("\r\n");
            }
            strValue = anInstance.GetStrValue("RuleDefinition");
            if (strValue != null && strValue.Defined())
            {
                this.RuleDefinition = strValue.Datum;
            }
            strValue = anInstance.GetStrValue("RuleType");
            if (strValue != null && strValue.Defined())
            {
                this.RuleType = strValue.Datum;
            }
            strValue = anInstance.GetStrValue("ResolutionView");
            if (strValue != null && strValue.Defined())
            {
                this.ResolutionView = strValue.Datum;
            }
            AlfaBoolValue boolValue1 = anInstance.GetBoolValue("ComplexSQL");
            if (boolValue1 != null && boolValue1.Defined())
            {
                this.ComplexSQL = boolValue1.Datum;
            }
            AlfaDateTimeValue dateTimeValue = anInstance.GetDateTimeValue("ValidTo");
            if (dateTimeValue != null && dateTimeValue.Defined())
            {
                this.ValidTo = dateTimeValue.Datum;
            }
            dateTimeValue = anInstance.GetDateTimeValue("ValidFrom");
            if (dateTimeValue != null && dateTimeValue.Defined())
            {
                this.ValidFrom = dateTimeValue.Datum;
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive string matching: a rule targeting class Customer and property
        /// Email matches ("Customer", "Email") but not ("customer", "Email"). Class and property
        /// are checked independently, not as pairs.
        /// </summary>
        public bool IsRelevantToClassProperty(string className, string propertyName)
        {
            return parsedTargetClasses.Value.Contains(className)
                && parsedTargetProperties.Value.Contains(propertyName);
        }

        public bool IsRelevantToClass(string className)
        {
            return parsedTargetClasses.Value.Contains(className);
        }

        public bool IsRelevantToProperty(string propertyName)
        {
            return parsedTargetProperties.Value.Contains(propertyName);
        }
    }
}
