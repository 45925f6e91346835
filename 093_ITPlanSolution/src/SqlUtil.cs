/*
 * Builds text fragments for search filters and column updates from property metadata, and reads
 * plan data from XML into item objects held by an import instance. The search builder splits
 * numeric or date input into tokens, checks for an operator, and converts each value through the
 * culture-aware converter. The update builder writes one assignment per column, plus one per data
 * culture for translatable text. The instance reader must be called with the reader on an instance
 * start element. It hands each recognised child element to that item type's reader, which must
 * return with the shared reader on the child's end tag, and it stores items through Add methods
 * that drop duplicates.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using System.Linq;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Stateless static helpers; every method returns an empty string instead of a fragment when
	/// the input cannot be turned into a condition or assignment, so callers can treat "" as
	/// "nothing to add".
	/// </summary>
	class SqlUtil
    {
        /// <summary>
        /// Turns a user search string for one persistent property into a filter fragment, choosing
        /// the form from the property type and the tokens, e.g. for an Integer property Qty, "5"
        /// gives "Qty = 5 " and "&gt; 5" gives "Qty &gt; 5 ". Unknown or non-persistent properties
        /// throw, while values that fail conversion yield "".
        /// </summary>
        public static string CreateSearchItem(AlfaClass aClass, string aPropName, string aSearchStr)
        {
            AlfaProperty lProp = aClass.GetProperty(aPropName);
            if (lProp == null)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("The class {0} does not have the attribute {1}."), aClass.Name, aPropName));
            }
            if (!lProp.IsPersistent)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Class {0} attribute {1} is not persistent"), aClass.Name, aPropName));
            }
            // Numeric and date input is tokenised on single spaces, so an operator must be written
            // apart from its value: ">=5" is one token, goes through the single-value branch,
            // fails conversion and yields "".
            if (lProp.IsNumeric() || lProp.IsDateTime)
            {
                AlfaStrArray lValList = new AlfaStrArray(aSearchStr, ' ');
                // Removing empty tokens lets repeated spaces act as one separator and makes an
                // all-blank string count as zero tokens.
                lValList.RemoveAll("");
                if (lValList.Count == 0)
                {
                    return "";
                }
                // A lone token means equality; any conversion failure drops the whole condition
                // instead of producing a half-formed fragment.
                if (lValList.Count == 1)
                {
                    string lCmpStr1 = SqlCovert(lValList[0], lProp.Type);
                    if (lCmpStr1 == "")
                    {
                        return "";
                    }
                    return aPropName + " = " + lCmpStr1 + " ";
                }
                // The keyword is matched case-insensitively and needs exactly two bounds, e.g.
                // "between 10 20" on Qty gives "(AND Qty >= 10 Qty <= 20) ", an inclusive range in
                // prefix form with the operator first.
                if (lValList[0].ToUpperInvariant() == "BETWEEN")
                {
                    if (lValList.Count != 3)
                    {
                        throw new AlfaSolutionException(String.Format(SolTr.Translate("The search string {0} must have 2 arguments."), aSearchStr));
                    }
                    string lCmpStr1 = SqlCovert(lValList[1], lProp.Type);
                    string lCmpStr2 = SqlCovert(lValList[2], lProp.Type);
                    if (lCmpStr1 == "" || lCmpStr2 == "")
                    {
                        return "";
                    }
                    return "(AND " + aPropName + " >= " + lCmpStr1 + " " + aPropName + " <= " + lCmpStr2 + ") ";
                }
                // Only these four comparison tokens are recognised here; "=" or any other operator
                // word is not, and such input continues to the type switch below.
                if (new AlfaStrArray("<,<=,>,>=", ',').Contains(lValList[0]))
                {
                    if (lValList.Count != 2)
                    {
                        throw new AlfaSolutionException(String.Format(SolTr.Translate("The search string {0} must have 1 argument."), aSearchStr));
                    }
                    // The operator token is copied into the output verbatim, which is safe only
                    // because it was just matched against the fixed list.
                    string lOp = lValList[0];
                    string lCmpStr = SqlCovert(lValList[1], lProp.Type);
                    if (lCmpStr == "")
                    {
                        return "";
                    }
                    return aPropName + " " + lOp + " " + lCmpStr + " ";
                }
            }
            // string or Boolean value
            switch (lProp.Type)
            {
                // Text search uses the whole original string, spaces included: "*" becomes the "%"
                // wildcard and single quotes are doubled, so "O'Br*" on Name gives "Name like
                // 'O''Br%' ".
                case AlfaValueType.String:
                    string lSearchStr;
                    lSearchStr = aSearchStr.Replace("*", "%");
                    lSearchStr = lSearchStr.Replace("'", "''");
                    return aPropName + " like '" + lSearchStr + "' ";
                // Multi-language strings get exactly the same pattern treatment as plain strings.
                case AlfaValueType.MLString:
                    string lSearchStrTr;
                    lSearchStrTr = aSearchStr.Replace("*", "%");
                    lSearchStrTr = lSearchStrTr.Replace("'", "''");
                    return aPropName + " like '" + lSearchStrTr + "' ";
                // Only "true" or "false" in any letter case produce a condition; every other text
                // returns "" and so adds no filter.
                case AlfaValueType.Boolean:
                    bool lVal;
                    switch (aSearchStr.ToUpperInvariant())
                    {
                        case "TRUE":
                            lVal = true;
                            break;
                        case "FALSE":
                            lVal = false;
                            break;
                        default:
                            return "";
                    }
                    if (lVal)
                    {
                        return aPropName + " = 1";
                    }
                    // False matches both 0 and NULL, so records whose flag was never set count as
                    // false; true matches only 1.
                    return "(OR " + aPropName + " = 0" + " " + aPropName + " IS NULL)";
                // Numeric and date properties whose tokens fit none of the forms above also arrive
                // here, and since their types are not handled by this switch they end with "".
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reparses a user-typed value in the current thread culture and writes it back in a fixed
        /// format for the query text. Any parse failure is swallowed and returns "", which the
        /// search builder treats as "omit this condition".
        /// </summary>
        public static string SqlCovert(string aStr, AlfaValueType aType)
        {
            // Input is read in the thread's culture, so under a culture with a comma decimal
            // separator "2,5" for a Real parses to 2.5.
            CultureInfo lSysCulture = Thread.CurrentThread.CurrentCulture;
            string lResult;
            switch (aType)
            {
                case AlfaValueType.Integer:
                    try
                    {
                        int lTmp = int.Parse(aStr, lSysCulture.NumberFormat);
                        // Output uses the en-US format so the decimal separator is always a dot,
                        // e.g. 2.5 becomes "2.5" whatever the user's culture was.
                        lResult = lTmp.ToString(new CultureInfo("en-US"));
                    } catch
                    {
                        lResult = "";
                    }
                    break;
                case AlfaValueType.Real:
                    try
                    {
                        double lTmp = Double.Parse(aStr, lSysCulture.NumberFormat);
                        lResult = lTmp.ToString(new CultureInfo("en-US"));
                    } catch
                    {
                        lResult = "";
                    }
                    break;
                case AlfaValueType.Date:
                case AlfaValueType.DateTime:
                case AlfaValueType.Time:
                    try
                    {
                        DateTime lTmpDate = DateTime.Parse(aStr, lSysCulture.DateTimeFormat);
                        // All three date-like types are written with the en-GB short date pattern
                        // and wrapped in single quotes; the "d" format keeps only the date part,
                        // so any time of day in the input is dropped.
                        lResult = "'" + lTmpDate.ToString("d", new CultureInfo("en-GB")) + "'";
                    } catch
                    {
                        lResult = "";
                    }
                    break;
                // Types other than numbers and dates cannot be converted here and return ""
                // directly.
                default:
                    return "";
            }
            return lResult;
        }

        /// <summary>
        /// Produces the SET-style assignment text for one property value, e.g. for column TITLE
        /// with data cultures 1 and 2 it gives "TITLE = N'x', TITLE_1 = N'y', TITLE_2 = NULL". An
        /// unknown property returns "", and the context is used only to look up the data cultures.
        /// </summary>
        public static string CreateUpdateItem(IAlfaContext aCntx, AlfaClass aClass, string aPropName, AlfaValue aValue)
        {
            AlfaProperty lProp = aClass.GetProperty(aPropName);
            if (lProp == null)
            {
                return "";
            }
            // Assignments use the class's database column name for the property, not the property
            // name passed in.
            string lDBProp = aClass.DBFieldName(lProp);
            AlfaIntArray lDataCultures = aCntx.ModelSource.SourceManager.MultiCultureManager.DataCultures;
            string lResult = "";
            switch (lProp.Type)
            {
                case AlfaValueType.String:
                case AlfaValueType.Memo:
                    string lNewVal;
                    // An undefined value is written as NULL; a defined value becomes a Unicode
                    // N'...' literal with its single quotes doubled.
                    if (!aValue.Defined())
                    {
                        lNewVal = "NULL";
                    }
                    else
                    {
                        string lStrVal = aValue.Datum.ToString().Replace("'", "''");
                        lNewVal = "N'" + lStrVal + "'";
                    }
                    lResult = lResult + lDBProp + " = " + lNewVal;
                    // Extra columns are written only when the property is translatable and the
                    // class has instance translation switched on; otherwise the result is the
                    // single main assignment.
                    if (lProp.IsTranslatable && aClass.EnableInstanceTranslation)
                    {
                        for (int i = 0; i < lDataCultures.Count; i++)
                        {
                            // Each translation column is the main column name plus "_" and the
                            // culture number written in invariant form, and each is appended after
                            // a comma.
                            string lTrDBProp = lDBProp + "_" + lDataCultures[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                            AlfaTrValue lTrValue = aValue.GetTranslation(lDataCultures[i]);
                            // A culture with no translation object, or one whose value is
                            // undefined, gets NULL, so every culture column is always assigned.
                            if (lTrValue == null || !lTrValue.Defined())
                            {
                                lNewVal = "NULL";
                            }
                            else
                            {
                                string lStrVal = lTrValue.Datum;
                                // Only String translations are cut to the property size before
                                // quoting; Memo translations and the main value are not shortened.
                                if (lProp.Type == AlfaValueType.String && lStrVal.Length > lProp.Size)
                                {
                                    lStrVal = lStrVal.Substring(0, lProp.Size);
                                }
                                lStrVal = lStrVal.Replace("'", "''");
                                lNewVal = "N'" + lStrVal + "'";
                            }
                            lResult = lResult + ", " + lTrDBProp + " = " + lNewVal;
                        }
                    }
                    // Property types other than String and Memo fall out of the switch with the
                    // empty result.
                    break;
            }
            return lResult;
        }
    }
	
    /// <summary>
    /// One role assignment read from an XML element's attributes; the Delete flag is carried as
    /// data for whatever later processes the item.
    /// </summary>
    public class ITPlanRole
    {
        /// <summary>
        /// Stays -1 until ReadXml records the source line of the element, which lets messages point
        /// back into the input file.
        /// </summary>
        private int lineNumber = -1;
        private string roleType = "";
        private string respType = "";
        private string responsible = "";
        private bool bDelete = false;

        public ITPlanRole()
        {
        }
        public int LineNumber
        {
            get { return lineNumber; }
        }
        public string RoleType
        {
            get { return roleType; }
            set { roleType = value; }
        }
        public string ResponsibleType
        {
            get { return respType; }
            set { respType = value; }
        }
        public string Responsible
        {
            get { return responsible; }
            set { responsible = value; }
        }
        public bool Delete
        {
            get { return bDelete; }
            set { bDelete = value; }
        }

        /// <summary>
        /// Must be called with the reader on the element start. Recognised attributes are copied,
        /// unknown ones are ignored, and absent ones keep their defaults.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "RoleType")
                {
                    roleType = reader.Value;
                }
                else if (reader.Name == "ResponsibleType")
                {
                    respType = reader.Value;
                }
                else if (reader.Name == "Responsible")
                {
                    responsible = reader.Value;
                }
                else if (reader.Name == "Delete")
                {
                    // This conversion is not wrapped in a try block, so a value that XmlConvert
                    // rejects, anything other than true, false, 1 or 0, throws out of ReadXml.
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                }
            }
            // Returns from the last attribute to the element itself; without this, IsEmptyElement
            // and the caller's depth checks would be read on an attribute node.
            reader.MoveToElement();
            // For a self-closing element the reader is left on the start tag, and the caller's
            // next Read moves past it.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // For an element with content, reading stops at the first end tag met, skipping any
            // text in between, so the caller resumes after this item.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Typed wrapper so callers get ITPlanRole items back without casting.
    /// </summary>
    public class ITPlanRoleArray : AlfaObjectArray
	{
		/// <summary>
		/// The parameterless form passes 4 to the base constructor; the other form passes the
		/// caller's size.
		/// </summary>
		public ITPlanRoleArray() : base(4)
		{
		}

		public ITPlanRoleArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// Hides the base indexer with a cast on read, so an element of another type stored through
		/// the base class throws an InvalidCastException when read here.
		/// </summary>
		public new ITPlanRole this[int index]
		{
			get => ((ITPlanRole)base[index]);
            set => base[index] = value;
        }
	}

    /// <summary>
    /// One indicator record read from XML attributes; the instance uses this type both for plain
    /// indicators and for project indicators.
    /// </summary>
    public class ITPlanIndicator
    {
        private int lineNumber = -1;
        private string evType = "";
        private string indType = "";
        /// <summary>
        /// The three numeric values start at double.MinValue and keep it when the attribute is
        /// missing or does not parse, so consumers can tell "not given" from a real zero.
        /// </summary>
        private double value = double.MinValue;
        private double curValue = double.MinValue;
        private double targetValue = double.MinValue;
        private string comments = "";
        /// <summary>
        /// The default timestamp is taken when the object is constructed and is replaced only by a
        /// parsable DateTime attribute.
        /// </summary>
        private System.DateTime dateTime = System.DateTime.Now;
        private bool bDelete = false;

        public ITPlanIndicator()
        {
        }
        public int LineNumber
        {
            get { return lineNumber; }
        }
        public string EvaluationType
        {
            get { return evType; }
            set { evType = value; }
        }
        public string IndicatorType
        {
            get { return indType; }
            set { indType = value; }
        }
        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public double CurrentValue
        {
            get { return curValue; }
            set { curValue = value; }
        }
        public double TargetValue
        {
            get { return targetValue; }
            set { targetValue = value; }
        }
        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }
        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; }
        }
        public bool Delete
        {
            get { return bDelete; }
            set { bDelete = value; }
        }

        public void ReadXml(XmlTextReader reader)
        {
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "EvaluationType")
                {
                    evType = reader.Value;
                }
                else if (reader.Name == "IndicatorType")
                {
                    indType = reader.Value;
                }
                else if (reader.Name == "Comments")
                {
                    comments = reader.Value;
                }
                else if (reader.Name == "Value")
                {
                    try
                    {
                        // Numbers are parsed with a fixed culture built from 1033, not the thread
                        // culture, so the XML's number format does not depend on the machine; a
                        // parse failure is ignored and leaves the default.
                        value = Double.Parse(reader.Value, new CultureInfo(1033));
                    } catch { }
                }
                else if (reader.Name == "CurrentValue")
                {
                    try
                    {
                        curValue = Double.Parse(reader.Value, new CultureInfo(1033));
                    } catch { }
                }
                else if (reader.Name == "TargetValue")
                {
                    try
                    {
                        targetValue = Double.Parse(reader.Value, new CultureInfo(1033));
                    } catch { }
                }
                else if (reader.Name == "DateTime")
                {
                    try
                    {
                        // Dates use XmlConvert's XML date formats with the kind left unspecified;
                        // an unparsable value is ignored and leaves the construction-time default.
                        dateTime = XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                    } catch { }
                }
                else if (reader.Name == "Delete")
                {
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }

    public class ITPlanIndicatorArray : AlfaObjectArray
    {
        public ITPlanIndicatorArray() : base(4)
        {
        }

        public ITPlanIndicatorArray(int aSize) : base(aSize)
        {
        }

        public new ITPlanIndicator this[int index]
        {
            get => ((ITPlanIndicator)base[index]);
            set => base[index] = value;
        }
    }
    /// <summary>
    /// One milestone read from XML; its date comes from the TargetDate attribute and stays
    /// DateTime.MinValue when that attribute is absent or invalid.
    /// </summary>
    public class ITPlanMilestone
    {
        private int lineNumber = -1;
        private string name = "";
        private DateTime dateTime = DateTime.MinValue;
        private string comment = "";
        private bool bCompleted = false;

        public ITPlanMilestone()
        {
        }
        public int LineNumber
        {
            get { return lineNumber; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public bool Completed
        {
            get { return bCompleted; }
            set { bCompleted = value; }
        }
        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; }
        }
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public void ReadXml(XmlTextReader reader)
        {
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Completed")
                {
                    // Completed uses the same unguarded boolean conversion as Delete elsewhere, so
                    // a bad value throws.
                    bCompleted = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "TargetDate")
                {
                    try
                    {
                        dateTime = XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                    } catch { }
                }
                else if (reader.Name == "Comment")
                {
                    comment = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }

    public class ITPlanMilestoneArray : AlfaObjectArray
    {
        public ITPlanMilestoneArray() : base(4)
        {
        }

        public ITPlanMilestoneArray(int aSize) : base(aSize)
        {
        }

        public new ITPlanMilestone this[int index]
        {
            get => ((ITPlanMilestone)base[index]);
            set => base[index] = value;
        }
    }

    /// <summary>
    /// One staffing or skill request read from XML attributes; the instance later keys these on Id
    /// alone.
    /// </summary>
    public class ITPlanSkillRequest
    {
        private int lineNumber = -1;
        private string id = "";
        private string name = "";
        /// <summary>
        /// Type and the other defaults stay in force unless changed through the properties, since
        /// ReadXml does not read a Type attribute.
        /// </summary>
        private string type = "ManDays";
        private string comment = "";
        private DateTime startDate = DateTime.MinValue;
        private DateTime endDate = DateTime.MinValue;
        /// <summary>
        /// Count starts at 1 and Rate at double.MinValue, so a request without these attributes
        /// means one unit with no rate given.
        /// </summary>
        private double count = 1;
        private double rate = double.MinValue;
        private string skill = "";
        private string orgaUnit = "";
        private string costType = "";
        private bool bDelete = false;

        public ITPlanSkillRequest()
        {
        }
        public int LineNumber
        {
            get { return lineNumber; }
        }
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public bool Delete
        {
            get { return bDelete; }
            set { bDelete = value; }
        }
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
        public double Count
        {
            get { return count; }
            set { count = value; }
        }
        public double Rate
        {
            get { return rate; }
            set { rate = value; }
        }
        public string Skill
        {
            get { return skill; }
            set { skill = value; }
        }
        public string OrgaUnit
        {
            get { return orgaUnit; }
            set { orgaUnit = value; }
        }
        public string CostType
        {
            get { return costType; }
            set { costType = value; }
        }
        public void ReadXml(XmlTextReader reader)
        {
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "ID")
                {
                    id = reader.Value;
                }
                else if (reader.Name == "Delete")
                {
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Comment")
                {
                    comment = reader.Value;
                }
                else if (reader.Name == "StartDate")
                {
                    try
                    {
                        startDate = XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                    } catch { }
                }
                else if (reader.Name == "EndDate")
                {
                    try
                    {
                        endDate = XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                    } catch { }
                }
                else if (reader.Name == "Count")
                {
                    try
                    {
                        count = XmlConvert.ToDouble(reader.Value);
                    } catch { }
                }
                else if (reader.Name == "Rate")
                {
                    try
                    {
                        rate = XmlConvert.ToDouble(reader.Value);
                    } catch { }
                }
                else if (reader.Name == "Skill")
                {
                    skill = reader.Value;
                }
                else if (reader.Name == "OrgaUnit")
                {
                    orgaUnit = reader.Value;
                }
                else if (reader.Name == "CostType")
                {
                    costType = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }

    public class ITPlanSkillRequestArray : AlfaObjectArray
    {
        public ITPlanSkillRequestArray() : base(4)
        {
        }

        public ITPlanSkillRequestArray(int aSize) : base(aSize)
        {
        }

        public new ITPlanSkillRequest this[int index]
        {
            get => ((ITPlanSkillRequest)base[index]);
            set => base[index] = value;
        }
    }

    /// <summary>
    /// One cost line read from XML; the instance treats CostType, Code and Year together as its
    /// identity.
    /// </summary>
    public class ITPlanCost
    {
        private double value = 0;
        private int lineNumber = -1;
        private string costType = "";
        private string code = "";
        /// <summary>
        /// Default unit text used when the element has no Unit attribute.
        /// </summary>
        private string unit = "T€";
        /// <summary>
        /// -1 means no year was given or the Year attribute failed to parse.
        /// </summary>
        private int year = -1;
        private bool bDelete = false;

        public ITPlanCost()
        {
        }
        public int LineNumber
        {
            get { return lineNumber; }
        }
        public string CostType
        {
            get { return costType; }
            set { costType = value; }
        }
        public string Code
        {
            get { return code; }
            set { code = value; }
        }
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }
        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public int Year
        {
            get { return year; }
            set { year = value; }
        }
        public bool Delete
        {
            get { return bDelete; }
            set { bDelete = value; }
        }

        public void ReadXml(XmlTextReader reader)
        {
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "CostType")
                {
                    costType = reader.Value;
                }
                else if (reader.Name == "Code")
                {
                    code = reader.Value;
                }
                else if (reader.Name == "Unit")
                {
                    unit = reader.Value;
                }
                else if (reader.Name == "Value")
                {
                    try
                    {
                        value = Double.Parse(reader.Value, new CultureInfo(1033));
                    } catch { }
                }
                else if (reader.Name == "Year")
                {
                    try
                    {
                        // The year is parsed with the same fixed culture as Value; a failure is
                        // swallowed and the year stays -1.
                        year = Int32.Parse(reader.Value, new CultureInfo(1033));
                    } catch { }
                }
                else if (reader.Name == "Delete")
                {
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }
    
    public class ITPlanCostArray : AlfaObjectArray
    {
        public ITPlanCostArray() : base(4)
        {
        }

        public ITPlanCostArray(int aSize) : base(aSize)
        {
        }

        public new ITPlanCost this[int index]
        {
            get => ((ITPlanCost)base[index]);
            set => base[index] = value;
        }
    }
    /// <summary>
    /// Import instance that adds the plan-specific child collections to the standard instance data,
    /// each filled while its XML element is read.
    /// </summary>
    public class ITPlanInstance : StdImportInstance
    {
        private ITPlanRoleArray roles = new ITPlanRoleArray();
        private ITPlanIndicatorArray indicators = new ITPlanIndicatorArray();
        private ITPlanIndicatorArray prjIndicators = new ITPlanIndicatorArray();
        private ITPlanCostArray costs = new ITPlanCostArray();
        private ITPlanMilestoneArray milestones = new ITPlanMilestoneArray();
        private ITPlanSkillRequestArray skillRequests = new ITPlanSkillRequestArray();

        public ITPlanInstance() { }

        /// <summary>
        /// Reads one instance element and its children. Each ITPlan child reader leaves the reader
        /// on that child's end tag; the instance ends at the end tag found at its own depth.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            // The line number, class name, guid, delete flag, mandates and relations used here are
            // fields inherited from the base import instance.
            lineNumber = reader.LineNumber;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "ClassName")
                {
                    className = reader.Value;
                }
                else if (reader.Name == "Guid")
                {
                    // Guid text passes through the base class's normalising helper before it is
                    // stored.
                    guid = NormalizeGuid(reader.Value);
                }
                else if (reader.Name == "Delete")
                {
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "Mandates")
                {
                    mandates = ReadMandates(reader.Value);
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            // The depth is taken after returning to the element, so the first end tag at this
            // depth is this instance's own closing tag rather than a child's.
            int lDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Property and Relation elements go to the base instance's standard
                        // handling; the named plan elements below get their own item readers.
                        if (reader.Name == "Property")
                        {
                            ReadPropertyXml(reader);
                        }
                        else if (reader.Name == "Relation")
                        {
                            StdImportRelation lRelation = new StdImportRelation();
                            lRelation.ReadXml(reader);
                            relations.Add(lRelation);
                        }
                        else
                        {
                            // Each matching child reader consumes its element, then the Add method
                            // stores the item unless an equal one is already present. Element
                            // names not listed here are skipped, but elements nested inside them
                            // are still checked by this loop.
                            if (reader.Name == "Role")
                            {
                                ITPlanRole lItem = new ITPlanRole();
                                lItem.ReadXml(reader);
                                AddRole(lItem);
                            }
                            if (reader.Name == "Indicator")
                            {
                                ITPlanIndicator lItem = new ITPlanIndicator();
                                lItem.ReadXml(reader);
                                AddIndicator(lItem);
                            }
                            if (reader.Name == "ProjectIndicator")
                            {
                                ITPlanIndicator lItem = new ITPlanIndicator();
                                lItem.ReadXml(reader);
                                AddProjectIndicator(lItem);
                            }
                            if (reader.Name == "Cost")
                            {
                                ITPlanCost lItem = new ITPlanCost();
                                lItem.ReadXml(reader);
                                AddCost(lItem);
                            }
                            if (reader.Name == "Milestone")
                            {
                                ITPlanMilestone lItem = new ITPlanMilestone();
                                lItem.ReadXml(reader);
                                AddMilestone(lItem);
                            }
                            if (reader.Name == "SkillRequest")
                            {
                                ITPlanSkillRequest lItem = new ITPlanSkillRequest();
                                lItem.ReadXml(reader);
                                AddSkillRequest(lItem);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags of deeper elements are passed over; only the instance's own
                        // closing tag ends the read.
                        if (reader.Depth == lDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// These getters return the live collections, so changes made through them alter the
        /// instance directly.
        /// </summary>
        public ITPlanRoleArray Roles
        {
            get { return roles; }
        }
        public ITPlanCostArray Costs
        {
            get { return costs; }
        }
        public ITPlanIndicatorArray Indicators
        {
            get { return indicators; }
        }
        public ITPlanIndicatorArray ProjectIndicators
        {
            get { return prjIndicators; }
        }
        public ITPlanMilestoneArray Milestones
        {
            get { return milestones; }
        }

        public ITPlanSkillRequestArray SkillRequests
        {
            get { return skillRequests; }
        }

        /// <summary>
        /// Keeps the first role for each RoleType, ResponsibleType and Responsible combination; a
        /// later duplicate is dropped whole, including its Delete flag.
        /// </summary>
        public void AddRole(ITPlanRole aRole)
        {
            for (int i = 0; i < roles.Count; i++)
            {
                ITPlanRole lRole = roles[i];
                if (lRole.RoleType == aRole.RoleType && lRole.ResponsibleType == aRole.ResponsibleType && lRole.Responsible == aRole.Responsible)
                {
                    return;
                }
            }
            roles.Add(aRole);
        }
        /// <summary>
        /// Costs are unique by CostType, Code and Year, e.g. two lines with the same type and code
        /// for years 1 and 2 are both kept, while a repeat for year 1 is ignored.
        /// </summary>
        public void AddCost(ITPlanCost aCost)
        {
            for (int i = 0; i < costs.Count; i++)
            {
                ITPlanCost lCost = costs[i];
                if (lCost.CostType == aCost.CostType && lCost.Code == aCost.Code && lCost.Year == aCost.Year)
                {
                    return;
                }
            }
            costs.Add(aCost);
        }
        /// <summary>
        /// Indicators are unique by EvaluationType and IndicatorType; the first one read wins and
        /// its values are kept.
        /// </summary>
        public void AddIndicator(ITPlanIndicator anInd)
        {
            for (int i = 0; i < indicators.Count; i++)
            {
                ITPlanIndicator lCost = indicators[i];
                if (lCost.EvaluationType == anInd.EvaluationType && lCost.IndicatorType == anInd.IndicatorType)
                {
                    return;
                }
            }
            indicators.Add(anInd);
        }
        /// <summary>
        /// Project indicators are deduplicated by the same key but in their own list, so one
        /// indicator type may appear once in each list.
        /// </summary>
        public void AddProjectIndicator(ITPlanIndicator anInd)
        {
            for (int i = 0; i < prjIndicators.Count; i++)
            {
                ITPlanIndicator lCost = prjIndicators[i];
                if (lCost.EvaluationType == anInd.EvaluationType && lCost.IndicatorType == anInd.IndicatorType)
                {
                    return;
                }
            }
            prjIndicators.Add(anInd);
        }
        /// <summary>
        /// Milestones are keyed on Name only, so two milestones with the same name but different
        /// dates keep only the first.
        /// </summary>
        public void AddMilestone(ITPlanMilestone aMilestone)
        {
            for (int i = 0; i < milestones.Count; i++)
            {
                if (milestones[i].Name == aMilestone.Name)
                {
                    return;
                }
            }
            milestones.Add(aMilestone);
        }
        /// <summary>
        /// Requests are keyed on Id only; requests without an ID attribute all share the empty Id,
        /// so only the first of them is kept.
        /// </summary>
        public void AddSkillRequest(ITPlanSkillRequest aSkillRequest)
        {
            for (int i = 0; i < skillRequests.Count; i++)
            {
                if (skillRequests[i].Id == aSkillRequest.Id)
                {
                    return;
                }
            }
            skillRequests.Add(aSkillRequest);
        }
    }
}
