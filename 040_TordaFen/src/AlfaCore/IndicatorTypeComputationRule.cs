/*
 * Holds one indicator computation rule and applies its scaling. A rule is filled either from one
 * data set row or, for property computation, from explicit arguments. Its search queries come from
 * an XML text and are kept only if CheckQuery accepts them. Its scaling text becomes a list of
 * IndicatorTypeScaleValue entries that GetScaledValue searches in order. Two static helpers turn
 * scaling text into an editable three-column data set and turn that data set back into text. The
 * array type at the end adds typed access and a lookup by base class.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

namespace AlfaCore {
    public class IndicatorTypeComputationRule {
        /// <summary>
        /// Column names of a rule row, in one comma-separated string. SetAttributes reads every
        /// name here except BaseIndicatorType and Description.
        /// </summary>
        public const string SqlAttributes = "BaseIndicatorType,Name,BaseClass," +
            "BaseProperty,Scaling,Queries,ObjectComputationMethod,IndicatorTypeComputationMethod,"
            + "Assembly,AssemblyClass,AssemblyMethod,Description";

        /// <summary>
        /// Format string. {0} and {1} are the prefixes placed before the '-' in FROMREF and TOREF,
        /// and only relations whose PROPERTY is IndicatorTypes are selected.
        /// </summary>
        public const string AllRuleTypesSql = "SELECT FROMREF,TOREF FROM RELATIONS WHERE "
            +"(FROMREF like '{0}-%' AND PROPERTY = N'IndicatorTypes' AND TOREF like '{1}-%')";
        
        /// <summary>
        /// Set only by the second SetAttributes overload or by IsPropertyComputation. The data set
        /// overload leaves it unchanged.
        /// </summary>
        private bool bPropertyComputation = false;
        
        public AlfaReference Refstr { get; set; } = AlfaReference.Empty;
        private string name = "";
        
        //For class computation: BaseClass is the name of the class (ObjetType.GetName())
        //Ex: BaseClass = Job
        //For property computation: BaseClass is the name of the sub classes (ObjetType.GetSubClassNames())
        //Ex: BaseClass = Building
        private string baseClass = "";

        //For property computation: BaseProperty is the name of the property
        //Ex: BaseProperty = ElectricityConsumption
        private string baseProp = "";

        /// <summary>
        /// Raw Queries text from the last data set row, trimmed of spaces, tabs and line breaks.
        /// </summary>
        private string queriesStr = "";
        private AlfaObjectArray queries = new AlfaObjectArray();
        /// <summary>
        /// Query strings of the entries accepted by CheckQuery, in the order they were accepted.
        /// </summary>
        private AlfaStrArray parsedQueries = new AlfaStrArray();
        
        /// <summary>
        /// Both computation names default to "Average". An empty column in SetAttributes keeps
        /// whatever value is already set.
        /// </summary>
        private string indComputation = "Average";
        private string objComputation = "Average";
        private AlfaRefArray anIndTypeRefs = new AlfaRefArray();
        IndicatorTypeArray indTypes = new IndicatorTypeArray();
        /// <summary>
        /// IndicatorTypeScaleValue entries from GetScaleValuesFromText. GetScaledValue walks them
        /// in list order.
        /// </summary>
        private ArrayList scaleValues = new ArrayList();

        private string assembly = "";
        private string assemblyClass = "";
        private string assemblyMethod = "";

        public IndicatorTypeComputationRule() {
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public string BaseClass { get { return baseClass; } set { baseClass = value; } }

        public string BaseProperty { get { return baseProp; } set { baseProp = value; } }

        public AlfaObjectArray Queries { get { return queries; } set { queries = value; } }

        public AlfaStrArray ParsedQueries { get { return parsedQueries; } set { parsedQueries = value; } }

        public string IndicatorsComputation {
            get { return indComputation; }
            set { indComputation = value; }
        }

        public string ObjectComputation {
            get { return objComputation; }
            set { objComputation = value; }
        }

        public IndicatorTypeArray IndicatorTypes { get { return indTypes; } }

        public bool IsPropertyComputation { get { return bPropertyComputation; } set { bPropertyComputation = value; } }

        public AlfaRefArray IndicatorTypeRefs { get { return anIndTypeRefs; } }

        public string Assembly { get { return assembly; } set { assembly = value; } }

        public string AssemblyClass { get { return assemblyClass; } set { assemblyClass = value; } }

        public string AssemblyMethod { get { return assemblyMethod; } set { assemblyMethod = value; } }

        /// <summary>
        /// Copies one row of ds into this rule. Queries and the validated query strings are
        /// appended to the existing lists and are not cleared, so loading two rows into one object
        /// adds both rows' queries. Scaling is replaced on every call.
        /// </summary>
        public void SetAttributes(IAlfaContext aCntx, AlfaDataSet ds, int iRow) {
            Refstr = ds[iRow].Reference;
            name = ds.GetString(iRow, "Name");
            baseClass = ds.GetString(iRow, "BaseClass");
            baseProp = ds.GetString(iRow, "BaseProperty");
            assembly = ds.GetString(iRow, "Assembly");
            assemblyClass = ds.GetString(iRow, "AssemblyClass");
            assemblyMethod = ds.GetString(iRow, "AssemblyMethod");

            // "Avg" is stored as "Average", so later code sees only one name for the average
            // method.
            string text = ds.GetString(iRow, "IndicatorTypeComputationMethod");
            if (text != "") {
                if (text == "Avg") {
                    text = "Average";
                }
                indComputation = text;
            }
            text = ds.GetString(iRow, "ObjectComputationMethod");
            if (text != "") {
                if (text == "Avg") {
                    text = "Average";
                }
                objComputation = text;
            }
            
            // Whitespace-only text counts as empty, which skips XML parsing.
            queriesStr = ds.GetString(iRow, "Queries");
            queriesStr = queriesStr.Trim(new char[] {' ', '\r', '\n', '\t'});
            if (queriesStr != "") {
                ReadSearchQueriesFromXml(aCntx, queriesStr);
            }

            string scaling = ds.GetString(iRow, "Scaling");
      
            // An empty or unparsable Scaling column gives an empty list, and GetScaledValue then
            // returns values unchanged.
            scaleValues = GetScaleValuesFromText(scaling);
        }

        public void ReadSearchQueriesFromXml(IAlfaContext aCntx, string anXmlDef) {
            ReadSearchQueriesFromXml(aCntx, anXmlDef, false);
        }

        /// <summary>
        /// Parses anXmlDef and adds each Query element that CheckQuery accepts to Queries. Elements
        /// of any other name are passed over. An error stops the read, but entries already added
        /// stay in the lists.
        /// </summary>
        public void ReadSearchQueriesFromXml(IAlfaContext aCntx, string anXmlDef, bool bThrowExeption) {
            MemoryStream mem = null;
            Exception exc = null;
            try {
                mem = new MemoryStream();
                // The text goes through a UTF-8 memory stream because the reader here is built on
                // a stream.
                StreamWriter writer = new StreamWriter(mem, Encoding.UTF8);
                writer.Write(anXmlDef);
                writer.Flush();
                mem.Position = 0;
                XmlTextReader xr = new XmlTextReader(mem);
                // With no resolver, the reader fetches no external DTDs or entities.
                xr.XmlResolver = null;
                while (xr.Read()) {
                    if (xr.NodeType == XmlNodeType.Element) {
                        //entry
                        if (xr.Name == "Query") {
                            AlfaSearchEntry se = new AlfaSearchEntry();
                            se.ReadXml(xr);
                            // Entries that fail validation are dropped without stopping the loop.
                            if (CheckQuery(aCntx, se)) {
                                queries.Add(se);
                            }
                        }    
                    } else if (xr.NodeType == XmlNodeType.EndElement) {
                    }
                }
            } catch (Exception ex) {
                // The exception is only stored here so the stream can be closed in finally before
                // it is rethrown.
                exc = ex;
            } finally {
                if (mem != null) {
                    mem.Close();
                }
            }
            // With the two-argument overload, parse errors are swallowed and the caller sees only
            // fewer queries.
            if (exc != null && bThrowExeption) {
                throw exc;
            }
        }

        /// <summary>
        /// Accepts a search entry and records its query string in ParsedQueries. An AQL query must
        /// build through its parser, and a failure is logged when a log writer exists and then
        /// returns false. A query that is not AQL is accepted without any check.
        /// </summary>
        public bool CheckQuery(IAlfaContext aCntx, AlfaSearchEntry anEntry) {
            try {
                if (AlfaSqlParser.IsAQL(anEntry.Query)) {
                    AlfaSqlParser.GetParser(anEntry.Query, aCntx.ModelSource).CreateQuery(anEntry.Query);
                    parsedQueries.Add(anEntry.Query); //If it raises NO exception, the query is OK
                    return true;

                } else {
                    parsedQueries.Add(anEntry.Query); //If it raises NO exception, the query is OK
                    return true;
                }
            } catch (Exception exc) {
                if (aCntx.LogWriter != null) {
                    aCntx.LogWriter.WriteError(exc);
                }
                return false;
            }
        }


        //For property computation
        public void SetAttributes(IAlfaContext aCntx, string aRuleName, string aBaseClass, string aBaseProperty,
            string aScaling, bool bPropComputation, AlfaReference aRuleRef) {

            // Property-computation setup. Queries, assembly fields and both computation names keep
            // their current values.
            Refstr = aRuleRef;
            name = aRuleName;
            baseClass = aBaseClass;
            baseProp = aBaseProperty;
            scaleValues = GetScaleValuesFromText(aScaling);
            bPropertyComputation = bPropComputation;
        }

        /// <summary>
        /// Builds a new list from the references of the current IndicatorTypes. It does not read or
        /// change IndicatorTypeRefs.
        /// </summary>
        public AlfaRefArray GetIndicatorTypeRefs() {
            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < indTypes.Count; i++) {
                refs.Add(indTypes[i].Reference);
            }
            return refs;
        }

        //result1:min1:max1
        public static ArrayList GetScaleValuesFromText(string aDef) {
            // Each list item must split on ':' into exactly three parts. Any other count drops the
            // item. An empty or unparsable part keeps its default: no result, or an open bound.
            // Example: "5:0:10" gives result 5 for 0..10, "7::" gives result 7 with both bounds
            // open, and "5:0" is dropped.
            ArrayList lst = new ArrayList();
            AlfaStrArray arr = new AlfaStrArray();
            // AlfaStrArray.Set splits aDef into items. The parsing below only deals with the ':'
            // parts of each item.
            arr.Set(aDef);
            for (int i = 0; i < arr.Count; i++) {
                AlfaStrArray values = new AlfaStrArray(arr[i], ':');
                if (values.Count == 3) {
                    IndicatorTypeScaleValue icon = new IndicatorTypeScaleValue();
                    double val;
                    // Invariant culture with only a decimal point and a sign allowed, so "1.5"
                    // parses but "1,5", "1e3" or thousands separators fail and leave the default.
                    if (values[0] != "" && Double.TryParse(values[0], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out val)) {
                        icon.result = val;
                    }
                    if (values[1] != "" && Double.TryParse(values[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out val)) {
                        icon.minVal = val;
                    }
                    if (values[2] != "" && Double.TryParse(values[2], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out val)) {
                        icon.maxVal = val;
                    }
                    lst.Add(icon);
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns the result of the first scale entry that matches aVal, or aVal itself. With no
        /// entries, the value passes through unchanged.
        /// </summary>
        public double GetScaledValue(double aVal) {
            if (scaleValues.Count == 0) {
                return aVal;
            }

            for (int i = 0; i < scaleValues.Count; i++) {
                IndicatorTypeScaleValue icon = (IndicatorTypeScaleValue)scaleValues[i];
                // double.MinValue stands for no value. It matches only an entry with both bounds
                // open.
                if (aVal == double.MinValue) { //case val is null: should be handled on upper  
                    if (icon.minVal == double.MinValue && icon.maxVal == double.MaxValue) {
                        return icon.result;
                    }
                } else if (aVal >= icon.minVal && aVal <= icon.maxVal) {
                    return icon.result;
                }
            }
            // A value outside every range comes back unscaled.
            return aVal;
        }
        


        /// <summary>
        /// Builds an editing grid from scaling text: one Result/Min/Max row per parsed entry,
        /// followed by blank rows. GetScalingDataSetText turns the edited grid back into text.
        /// </summary>
        public static AlfaDataSet GetScalingDataSet(IAlfaContext aCntx, string aValDef) {
            ArrayList scalings = IndicatorTypeComputationRule.GetScaleValuesFromText(aValDef);
            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.AddColumn("Result", AlfaValueType.Real, false);
            ds.AddColumn("Min", AlfaValueType.Real, false);
            ds.AddColumn("Max", AlfaValueType.Real, false);
            for (int i = 0; i < scalings.Count; i++) {
                IndicatorTypeScaleValue icon = (IndicatorTypeScaleValue)scalings[i];
                AlfaDataSetRow row = ds.AddEmptyRow();
                // The default values that mark a missing result or an open bound are left as empty
                // cells, not written as numbers.
                if (icon.result != double.MinValue) {
                    ds.SetValue(row, "Result", icon.result);
                }
                if (icon.minVal != double.MinValue) {
                    ds.SetValue(row, "Min", icon.minVal);
                }
                if (icon.maxVal != double.MaxValue) {
                    ds.SetValue(row, "Max", icon.maxVal);
                }
            }
            // Twenty blank rows always follow the parsed entries, so even empty text gives a grid
            // with 20 rows.
            for (int i = 0; i < 20; i++) {
                ds.AddEmptyRow();
            }
            ds.Info = new AlfaDataSetInfo();
            ds.Info.RowHeight = 23;
            ds.Info.ShowRowNumbers = false;
            ds.Info.CreateColInfo(Tr.Translate("Result"), ds.Columns.IndexOf("Result"), 40, false);
            ds.Info.CreateColInfo(Tr.Translate("Min. Value"), ds.Columns.IndexOf("Min"), 40, false);
            ds.Info.CreateColInfo(Tr.Translate("Max. Value"), ds.Columns.IndexOf("Max"), 40, false);
            return ds;
        }

        /// <summary>
        /// Turns a grid back into scaling text, one "result:min:max" item per row, with
        /// invariant-culture numbers.
        /// </summary>
        public static string GetScalingDataSetText(IAlfaContext aCntx, AlfaDataSet ds) {
            if (ds == null || ds.Count == 0) {
                return "";
            }
            AlfaStrArray arr = new AlfaStrArray();
            for (int i = 0; i < ds.Count; i++) {
                double res = ds.GetReal(i, "Result");
                double minv = ds.GetReal(i, "Min");
                double maxv = ds.GetReal(i, "Max");
                // A row whose Result reads as double.MinValue is skipped, whatever its Min and Max
                // hold.
                if (res != double.MinValue) {
                    string val = "";
                    if (res != double.MinValue) {
                        val = res.ToString(CultureInfo.InvariantCulture);
                    }
                    // The colons are always written, so a missing bound leaves an empty part, for
                    // example "5:0:". GetScaleValuesFromText reads an empty part as an open bound.
                    val += ":";
                    if (minv != double.MinValue) {
                        val += minv.ToString(CultureInfo.InvariantCulture);
                    }
                    val += ":";
                    if (maxv != double.MinValue) {
                        val += maxv.ToString(CultureInfo.InvariantCulture);
                    }
                    arr.Add(val);
                }
            }
            // The items are joined by AlfaStrArray.ToString, the same type that Set splits when
            // the text is read back.
            return arr.ToString();
        }
    }

    /// <summary>
    /// ArrayList of rules with a typed indexer. The default capacity is 2.
    /// </summary>
    public class IndicatorTypeComputationRuleArray : ArrayList {
        public IndicatorTypeComputationRuleArray() : base(2) {
        }

        public IndicatorTypeComputationRuleArray(int aSize)
            : base(aSize) {
        }

        public new IndicatorTypeComputationRule this[int index] {
            get { return (IndicatorTypeComputationRule)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Returns the first rule whose BaseClass equals aClassName exactly (case-sensitive), or
        /// null if none does.
        /// </summary>
        public IndicatorTypeComputationRule FindByBaseClass(string aClassName) {
            for (int i = 0; i < Count; i++) {
                if (this[i].BaseClass == aClassName) {
                    return this[i];
                }
            }
            return null;
        }
    }
}
