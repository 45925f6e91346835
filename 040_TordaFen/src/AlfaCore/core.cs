using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Data;
using System.Xml;
using AlfaValueType = QuanoLix.AlfaValueType;

namespace AlfaCore
{

    /// <summary>
    /// AlfaDeleteSql performs an SQL Delete statement on the specified class.
    /// It is really a "view delete", because it will delete only the records
    /// that are visible in an Briritor window. Also, it will delete only the
    /// specified table. For example, if you execute a Delete Sql of a class that
    /// has sub-classes, it will delete the private properties from the specified
    /// class table only.
    /// </summary>
    ///
    public class AlfaDeleteSql : AlfaSql
    {
        /// <summary>
        /// The default true deletes private and shared relations; false deletes private relations
        /// only.
        /// </summary>
        private bool bDeleteRelations = true;


        internal AlfaDeleteSql()
        {
            // Delete statements run at transaction begin, while object updates and native SQL
            // default to the end.
            executionType = AQLExecutionType.OnTransactionBegin;
            type = SqlObjectType.Delete;
        }

        public AlfaDeleteSql(string aClassName)
        {
            executionType = AQLExecutionType.OnTransactionBegin;
            type = SqlObjectType.Delete;
            findClass = aClassName;
        }


        ///<summary>
        // True (default) to delete private and shared relations, 
        // false to delete private relations only.
        ///</summary>
        ///
        public bool DeleteRelations
        {
            get
            {
                return bDeleteRelations;
            }
            set
            {
                bDeleteRelations = value;
            }
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            base.PutIntoStream(aWriter);
            // The flag follows the base fields, and every reader must take it in this same
            // position.
            aWriter.Write(bDeleteRelations);
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            base.GetFromStream(aReader);
            bDeleteRelations = aReader.ReadBoolean();
        }

        ///<summary>
        /// Put all data structure (objects and references) in an AlfaBuffer. 
        /// AlfaBuffer is a high performance alternative to BinaryStream,
        /// used for sqls.
        ///</summary>
        public override void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            // Same position rule as the stream form: the flag comes after the base fields.
            aBuffer.Put(bDeleteRelations);
        }

        ///<summary>
        /// Get all data structure (objects and references) from an AlfaBuffer. 
        /// AlfaBuffer is a high performance alternative to BinaryStream,
        /// used for sqls.
        ///</summary>
        public override void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            bDeleteRelations = aBuffer.GetBoolean();
        }
    }



    
    


    public class AlfaFromTreeFilter : AlfaPropPickerFilter
    {
        public override bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            AlfaClass cls = aMS.FindClassByName(qp.ClassName);
            if (cls == null)
                return false;
            AlfaProperty p = cls.GetProperty(qp.Name);
            if (p == null)
                return false;
            // Document properties are hidden. An unknown class or property is hidden as well
            // rather than raising an error.
            if (p.Type == AlfaValueType.Document)
                return false; // do not allow docs here

            return true; // default
        }

        public override bool CanShow(AlfaClass aClass)
        {
            // No class entries can be shown or selected here. Property-level CanSelect keeps the
            // base default of true.
            return false;
        }

        public override bool CanSelect(AlfaClass aClass)
        {
            return false;
        }
    }


    //----------------------------------------------------------------------------------
    //                                 NativeSql                                       |
    //----------------------------------------------------------------------------------

    /// <summary>
    /// When a native SQL statement is executed, briritor needs to know what are the classes
    /// affected before it executes it, in order to issue the proper notifications. For that
    /// reason, Briritor parses the SQL statement, depending on the type of the database.
    /// Sometimes the Briritor SQL parser cannot parse the DB-specific syntax. In this case,
    /// special header instruction can be added to help the Briritor Sql parser "understand"
    /// the statement.
    /// Also, in this object you may optionally specify only the SQL without the need to know
    /// mode details of the object internal structure. In this case you can simply use the following constructor:
    /// <code>
    ///   NativeSql new_market = new NativeSql("INSERT INTO ALF_M_Market (MarketId) VALUES ('Europe')");
    /// </code>
    /// </summary>
    ///

    [Serializable]
    public class AlfaNativeSql : DrabeDexObject, IAlfaOrNativeQuery
    {
        private bool bStoredProcedure = false;
        private const string BriritorInstructionsHeader = "/* Briritor Instructions */";

        public AlfaNativeSql() { }

        public bool HasTmpBases { get; set; }
        /// <summary>
        /// Defaults to true, so bases are passed through a temporary table unless this is turned
        /// off.
        /// </summary>
        public bool UseTmpForBasesParam { get; set; } = true; // use tmp table to pass bases as params

        public DataTable DataTableRefs { get; set; } = null;
        public void CreateDataTable(AlfaRefCValue val)
        {
            // The table is replaced on every call and always has the REFSTR column. A null or
            // undefined value leaves it empty rather than null.
            DataTableRefs = new DataTable();
            DataTableRefs.Columns.Add(new DataColumn("REFSTR"));
            if (val == null || !val.Defined())
                return;

            AlfaRefArray refs = val.Datum;
            for (int i = 0; i < refs.Count; i++)
                DataTableRefs.Rows.Add(new object[] { refs[i] });
        }

        ///<summary>
        /// Create an Briritor Sql object from a native Sql execution.
        /// A native sql may contain Briritor specific instructions at the end
        /// of the statement, to let Briritor know what it is doing. The default
        /// behavior is to forget those instructions (comments gor the native DBMS)
        /// and assume nothing.
        ///</summary>
        public AlfaNativeSql(String aStatement)
        {
            SetText(aStatement);
        }

        ///<summary>
        /// Create an Briritor Sql object from a native Sql execution.
        /// Specify a custom string as header instructions to help Briritor identify
        /// the classes that should be affected by this update.
        ///</summary>
        ///
        public AlfaNativeSql(String aStatement, String anInstructions)
        {
            // Unlike the one-argument constructor, the statement is stored as given and any header
            // inside it is not split out.
            statement = aStatement;
            instructions = anInstructions;
        }

        protected SqlObjectType type = SqlObjectType.NativeSql;


        ///<summary>
        /// The object type
        ///</summary>
        ///
        public SqlObjectType Type
        {
            get
            {
                return type;
            }
        }

        ///<summary>
        /// Defines if the NativeSql should be executed at the begining or at the
        /// end of the transaction that contains it. Default is OnTransactionEnd.
        ///</summary>
        private AQLExecutionType executionType = AQLExecutionType.OnTransactionEnd;
        public AQLExecutionType ExecutionType
        {
            get
            {
                return executionType;
            }
            set
            {
                executionType = value;
            }
        }


        private String statement = "";

        ///<summary>
        /// The native SQL statement. You can include special Briritor-specific
        /// instructions at the header comments. This statement will be executed
        /// on the active tenant. If you want to execute this statement on a different
        /// tenant, use the ApplicationInterface object, specifically, its method
        /// IAlfaLLKernelInterface.ExecuteSql.
        ///</summary>
        ///
        public String Statement
        {
            get
            {
                return statement;
            }
            set
            {
                statement = value;
            }
        }


        private String parameters = "";

        public String Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }


        ///<summary>
        /// If a native SQL statement DOES NOT include any instructions and Briritor
        /// cannot parse it, Briritor cannot identify what classes this sql affects.
        /// In that case, it uses the Instructions field to identify the affected classes.
        ///</summary>
        ///
        private String instructions = "";
        public String Instructions
        {
            get
            {
                return instructions;
            }
            set
            {
                instructions = value;
            }
        }

        private bool bExecuteInstructions = true;
        public bool ExecuteInstructions
        {
            get
            {
                return bExecuteInstructions;
            }
            set
            {
                bExecuteInstructions = value;
            }
        }

        private bool bAutoDSInfo = true;
        public bool AutoDSInfo
        {
            get
            {
                return bAutoDSInfo;
            }
            set
            {
                bAutoDSInfo = value;
            }
        }

        public bool IsStoredProcedure
        {
            get
            {
                return bStoredProcedure;
            }
            set
            {
                bStoredProcedure = value;
            }
        }

        ///<summary>
        /// Returns the native statement together with the Briritor Instructions
        ///</summary>
        ///
        public String GetText()
        {
            return CombineStatementAndInstructions(statement, instructions);
        }

        ///<summary>
        /// Sets the native statement, also parsing the header Briritor Instructions
        ///</summary>

        public void SetText(string aStr)
        {
            var results = DeconstructStatementAndInstructions(aStr);
            statement = results.statement;
            instructions = results.instruction;
        }

        public static string CombineStatementAndInstructions(string aStatement, string anInstructions)
        {
            var combined = aStatement;
            // With no instructions no header is added, so a plain statement comes back unchanged
            // from DeconstructStatementAndInstructions.
            if (!string.IsNullOrEmpty(anInstructions))
                combined += "\r\n" + BriritorInstructionsHeader + "\r\n" + anInstructions;

            return combined;
        }
        public static (string statement, string instruction) DeconstructStatementAndInstructions(string aStr)
        {
            string statement, instructions;
            // A null string throws here. Without the header, the whole text is the statement and
            // the instructions are empty.
            var idx = aStr.IndexOf(BriritorInstructionsHeader);
            if (idx == -1)
            {
                statement = aStr;
                instructions = string.Empty;
            }
            else
            {
                statement = aStr.Substring(0, idx);
                instructions = aStr.Substring(idx).Replace("/* Briritor Instructions */\r\n","");
            }

            return (statement, instructions);
        }


        ///<summary>
        /// Put all data structure (objects and references) in an AlfaBuffer. 
        /// AlfaBuffer is a high performance alternative to BinaryStream,
        /// used for sqls.
        ///</summary>
        public void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            aBuffer.Put((int)type);
            aBuffer.Put((int)executionType);
            aBuffer.Put(statement);
            aBuffer.Put(instructions);
            aBuffer.Put(parameters);
            aBuffer.Put(bAutoDSInfo);
            aBuffer.Put(bStoredProcedure);
        }

        ///<summary>
        /// Get all data structure (objects and references) from an AlfaBuffer. 
        /// AlfaBuffer is a high performance alternative to BinaryStream,
        /// used for sqls.
        ///</summary>
        public void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            // PutIntoBuffer writes the type int first, but this read begins at the execution type.
            // The remaining fields must keep exactly the order in which they are written.
            executionType = (AQLExecutionType)aBuffer.GetInt();
            statement = aBuffer.GetString();
            instructions = aBuffer.GetString();
            parameters = aBuffer.GetString();
            bAutoDSInfo = aBuffer.GetBoolean();
            bStoredProcedure = aBuffer.GetBoolean();
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write((int)type);
            aWriter.Write((int)executionType);
            aWriter.Write(statement);
            aWriter.Write(instructions);
            aWriter.Write(parameters);
            aWriter.Write(bAutoDSInfo);
            aWriter.Write(bStoredProcedure);
        }

        public void GetFromStream(BinaryReader aReader)
        {
            // Same layout as the buffer form: the type int is written first and reading begins at
            // the execution type. Later fields must match the write order.
            executionType = (AQLExecutionType)aReader.ReadInt32();
            statement = aReader.ReadString();
            instructions = aReader.ReadString();
            parameters = aReader.ReadString();
            bAutoDSInfo = aReader.ReadBoolean();
            bStoredProcedure = aReader.ReadBoolean();
        }

        public NativeSqlParamArray GetParametersAsCollection()
        {
            var prms = new NativeSqlParamArray();
            if (!string.IsNullOrEmpty(parameters))
            {
                var parmList = new QuanoLix.AlfaStrArray();
                parmList.Set(parameters);
                for (int p = 0; p < parmList.Count; p++)
                {
                    var parrSplit = new QuanoLix.AlfaStrArray(parmList[p], '|');
                    // Each entry must be exactly "name|value". Entries with no bar or with more
                    // than one bar are dropped without notice, so a value cannot contain '|'.
                    if (parrSplit.Count == 2)
                    {
                        NativeSqlParam param = new NativeSqlParam(parrSplit[0], "", "") { Value = parrSplit[1] };
                        prms.Add(param);
                    }
                }
            }
            return prms;
        }


        public static String CreateObjectSql(AlfaModelSource ms, String aClassName, QuanoLix.AlfaNameValueCollection aPropData)
        {
            AlfaClass cl = ms.FindClassByName(aClassName);
            // An unknown class gives an empty string, not an exception.
            if (cl == null)
                return "";

            // Each key becomes an equality condition, and the conditions are joined with AND. Name
            // "A'B" and Id "7" give "... WHERE <field> = N'A''B' AND <field> = 7". With null or
            // empty aPropData nothing is appended after WHERE.
            String sqlRes = "SELECT REFSTR FROM " + cl.DBTableName + " WHERE ";
            String names = "";

            if (aPropData != null)
            {
                foreach (String ss in aPropData.Keys)
                {
                    String valS = aPropData[ss];    // property value in string format
                    AlfaProperty prop = cl.GetProperty(ss);

                    // An unknown property name gives a null AlfaProperty, so GetSqlValue returns
                    // "" and this throws instead of building a condition on a missing field.
                    String propValS = GetSqlValue(prop, valS, ms.DatabaseDriver);
                    if (propValS == "")
                        throw new QuanoLix.AlfaSolutionException(String.Format(Tr.Translate("Cannot convert the class key value {0} to the value for the property {1} of the class {2}."), valS, ss, aClassName));

                    if (names != "")
                        names += " AND ";

                    names += cl.DBFieldName(prop) + " = " + propValS;
                }
            }

            sqlRes += names;
            return sqlRes;
        }

        public static String GetSqlValue(AlfaProperty aProp, String aVal, AlfaDbDriverType aDatabaseDriver)
        {
            if (aProp == null)
                return "";

            // An empty result means "cannot convert". A null property, empty input, a failed parse
            // or an unlisted type all give "", and CreateObjectSql throws on it.
            if (String.IsNullOrEmpty(aVal))
                return "";

            String sqlRes = "";

            switch (aProp.Type)
            {
                case AlfaValueType.Boolean:
                    {
                        if (GetBoolValue(aVal))
                        {
                            sqlRes = "1";
                        }
                        else
                        {
                            sqlRes = "0";
                        }
                    }
                    break;
                case AlfaValueType.Date:
                    {
                        DateTime dt = GetDateValue(aVal);
                        if (dt != DateTime.MinValue)
                            sqlRes = AlfaSql.GetDateSql(dt, aDatabaseDriver);
                        else
                        {
                            // default return ""
                        }
                    }
                    break;
                case AlfaValueType.DateTime:
                    {
                        DateTime dt = GetDateTimeValue(aVal);
                        if (dt != DateTime.MinValue)
                            sqlRes = AlfaSql.GetDateTimeSql(dt, aDatabaseDriver);
                        else
                        {
                            // default return ""
                        }
                    }
                    break;
                case AlfaValueType.Integer:
                    {
                        int value = GetIntValue(aVal);
                        if (value != int.MinValue)
                            sqlRes = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    break;
                case AlfaValueType.Real:
                    {
                        var value = GetRealValue(aVal);
                        if (value != double.MinValue)
                            sqlRes = AlfaSql.GetRealNumberSql(value);
                    }
                    break;
                case AlfaValueType.Reference:
                    {
                        // Double the ' characters of the string
                        sqlRes = aVal.Replace("'", "''");

                        sqlRes = "'" + sqlRes + "'";
                    }
                    break;
                case AlfaValueType.String:
                case AlfaValueType.MLString:
                case AlfaValueType.Document:
                    {
                        // Double the ' characters of the string
                        sqlRes = aVal.Replace("'", "''");
                        // The N prefix marks a national (Unicode) string literal, e.g. N'O''Neil'.
                        sqlRes = "N'" + sqlRes + "'";
                    }
                    break;
                default:
                    break;
            }

            return sqlRes;
        }

        public static String GetSqlValue(AlfaProperty aProp, AlfaValue aValue, AlfaDbDriverType aDatabaseDriver)
        {
            if (aProp == null)
                return "";

            if (aValue == null || !aValue.Defined())
                return "";

            String sqlRes = "";

            // to avoid confusions with other strings conevrsions
            if (aProp.Type != aValue.Type)
                return GetSqlValue(aProp, aValue.ToString(), aDatabaseDriver);

            switch (aProp.Type)
            {
                case AlfaValueType.Boolean:
                    {
                        var val = (AlfaBoolValue)aValue;
                        if (val.Datum)
                        {
                            sqlRes = "1";
                        }
                        else
                        {
                            sqlRes = "0";
                        }
                    }
                    break;
                case AlfaValueType.Date:
                    {
                        var val = (AlfaDateTimeValue)aValue;
                        DateTime dt = val.Datum;
                        // DateTime.MinValue counts as no date here too, so an undefined-looking
                        // date gives "".
                        if (dt != DateTime.MinValue)
                            sqlRes = AlfaSql.GetDateSql(dt, aDatabaseDriver);
                        else
                        {
                            // default return ""
                        }
                    }
                    break;
                case AlfaValueType.DateTime:
                    {
                        var val = (AlfaDateTimeValue)aValue;
                        DateTime dt = val.Datum;
                        if (dt != DateTime.MinValue)
                            sqlRes = AlfaSql.GetDateTimeSql(dt, aDatabaseDriver);
                        else
                        {
                            // default return ""
                        }
                    }
                    break;
                case AlfaValueType.Integer:
                    {
                        var val = (AlfaIntValue)aValue;
                        int value = val.Datum;
                        // int.MinValue is treated as no value, matching the string overload.
                        if (value != int.MinValue)
                            sqlRes = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    break;
                case AlfaValueType.Real:
                    {
                        var val = (AlfaRealValue)aValue;
                        double value = val.Datum;
                        if (value != Double.MinValue)
                            sqlRes = AlfaSql.GetRealNumberSql(value);
                    }
                    break;
                case AlfaValueType.Reference:
                    {
                        AlfaRefValue val = (AlfaRefValue)aValue;

                        sqlRes = val.Datum.ToRefString();
                        sqlRes = "'" + sqlRes + "'";
                    }
                    break;

                case AlfaValueType.String:
                case AlfaValueType.MLString:
                case AlfaValueType.Document:
                    {
                        // Double the ' characters of the string
                        sqlRes = aValue.ToString().Replace("'", "''");
                        sqlRes = "N'" + sqlRes + "'";
                    }
                    break;
                default:
                    break;
            }
            return sqlRes;
        }

        private static int GetIntValue(String aStr)
        {
            // int.MinValue marks a failed parse, so the text "-2147483648" is treated like
            // unparsable input and yields "". The current culture is used for parsing.
            return int.TryParse(aStr, out int value) ? value : int.MinValue;
        }

        private static double GetRealValue(String aStr)
        {
            // double.MinValue marks a failed parse. Parsing uses the invariant culture, so "1.5" is
            // read as one and a half under any thread culture.
            return double.TryParse(aStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value) ? value : double.MinValue;
        }

        private static bool GetBoolValue(String aStr)
        {
            bool bRes = false;

            // Only YES, Y, true and 1 (in any case) count as true. Any other non-empty text
            // becomes false, so a Bool value never fails conversion.
            if (aStr.Equals("YES", StringComparison.InvariantCultureIgnoreCase) ||
                   aStr.Equals("Y", StringComparison.InvariantCultureIgnoreCase) ||
                   aStr.Equals("true", StringComparison.InvariantCultureIgnoreCase) ||
                   aStr.Equals("1", StringComparison.InvariantCultureIgnoreCase))
            {
                bRes = true;
            }

            return bRes;
        }

        public static DateTime GetDateValue(String aVal)
        {
            // en-GB puts the day before the month, so "03/04" is the 3rd of April. A failed parse
            // returns DateTime.MinValue, which GetSqlValue turns into "".
            return DateTime.TryParse(aVal, new CultureInfo("en-GB"), DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
        }

        public static DateTime GetDateTimeValue(String aVal)
        {
            return DateTime.TryParse(aVal, new CultureInfo("en-GB"), DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
        }

        public string GetSqlText()
        {
            return GetText();
        }
        public static string BasesTmpTableName = "@TmpBasesParam";
    }

    public partial class AlfaObjectUpdateSql : AlfaUpdateSql
    {
        private QuanoLix.AlfaReference objRef = QuanoLix.AlfaReference.Empty;

        internal AlfaObjectUpdateSql()
        {
            type = SqlObjectType.ObjectUpdate;
            executionType = AQLExecutionType.OnTransactionEnd;
        }

        public AlfaObjectUpdateSql(string aClassName, QuanoLix.AlfaReference aRef)
        {
            executionType = AQLExecutionType.OnTransactionEnd;
            type = SqlObjectType.ObjectUpdate;
            findClass = aClassName;
            objRef = aRef;
        }

        public QuanoLix.AlfaReference ObjectRef
        {
            get
            {
                return objRef;
            }
            set
            {
                objRef = value;
            }
        }

        public override void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            // The reference is read after the base fields, mirroring PutIntoBuffer.
            objRef.GetFromBuffer(aBuffer);
        }

        public override void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            objRef.PutIntoBuffer(aBuffer);
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            base.PutIntoStream(aWriter);
            // The reference follows the base fields, matching GetFromStream.
            objRef.PutIntoStream(aWriter);
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            base.GetFromStream(aReader);
            objRef.GetFromStream(aReader);
        }

        public static void UpdateProperty(IAlfaContext aCntx, QuanoLix.AlfaReference aRef, string aProperty, string aSqlValue)
        {
            AlfaClass cls = aCntx.ModelSource.FindClassById(aRef.ClassId);
            // If the class or the property is unknown, this returns without executing anything.
            if (cls != null && cls.GetProperty(aProperty) != null)
            {
                // An empty value is written as SQL NULL, so an empty result from GetSqlValue
                // clears the property. A non-empty aSqlValue is inserted as given, so it must
                // already be a SQL literal.
                if (String.IsNullOrEmpty(aSqlValue))
                {
                    aSqlValue = "NULL";
                }
                var sql = new AlfaObjectUpdateSql(cls.Name, aRef);
                sql.Update = aProperty + " = " + aSqlValue;
                aCntx.ModelSource.ExecuteCommandSql(sql);
            }
        }
    }


    public class AlfaPropPickerFilter
    {
        public AlfaPropPickerFilter()
        {

        }

        // determines if can show the property in the list, e.g. only strings can be sho in Top selection

        // return true if class can be shown in the property picker
        public virtual bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            // The base filter allows everything; subclasses narrow it by overriding.
            return true;
        }

        public virtual bool CanShow(AlfaClass aClass)
        {
            return true;
        }

        // return true if class can be selected
        public virtual bool CanSelect(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            return true;
        }

        public virtual bool CanSelect(AlfaClass aClass)
        {
            return true;
        }

        // return the additional entires of the class, e.g. for 'Propj-view' it is 'Propk views'
        public virtual AlfaQueryPropArray GetAdditionalEntries(AlfaModelSource aMS, AlfaClass aClass, string aClassAlias, string stereotype = null)
        {
            return new AlfaQueryPropArray();
        }

        /// <summary>
        /// With the default false, GetEligibleClassProperties returns an empty list.
        /// </summary>
        public virtual bool CanProvideProperetiesList { get { return false; } }

        /// <summary>
        /// Returen eligible class properties (from properties, after removing the properties defined in current node
        /// so their children can be avoided
        /// </summary>
        /// <param name="aMS"></param>
        /// <param name="aClass"></param>
        /// <param name="aClassAlias"></param>
        /// <returns></returns>
        public virtual SortedList<string, AlfaQueryProperty> GetEligibleClassProperties(AlfaModelSource aMS, AlfaClass aClass, string aClassAlias)
        {
            return new SortedList<string, AlfaQueryProperty>();
        }
    }

    //--------------------------------------------------------------
    //                        AlfaQueryInstruction                      |
    //--------------------------------------------------------------
    public class AlfaQueryInstruction : IComparable
    {
        private String function = "";
        private String arg1 = "";
        private String arg2 = "";
        private String arg3 = "";

        public AlfaQueryInstruction() { }


        ///<summary>
        /// Deep copy constructor. From another AlfaQueryInstruction, creates a copy.
        ///</summary>
        ///
        public AlfaQueryInstruction(AlfaQueryInstruction anInstraction)
        {
            // All fields are strings, so copying the references gives an independent copy.
            function = anInstraction.function;
            arg1 = anInstraction.arg1;
            arg2 = anInstraction.arg2;
            arg3 = anInstraction.arg3;
        }


        public String Function
        {
            get
            {
                return function;
            }
            set
            {
                function = value;
            }
        }

        public String Arg1
        {
            get
            {
                return arg1;
            }
            set
            {
                arg1 = value;
            }
        }

        public String Arg2
        {
            get
            {
                return arg2;
            }
            set
            {
                arg2 = value;
            }
        }

        public String Arg3
        {
            get
            {
                return arg3;
            }
            set
            {
                arg3 = value;
            }
        }

        public int CompareTo(object anObj)
        {
            AlfaQueryInstruction qi = (AlfaQueryInstruction)anObj;
            // Order, equality and hash all use the ToString text, so they agree with each other.
            // Two instructions that print the same are equal even when their fields differ: args
            // ("a","b","") and ("a","","b") both print "F(a, b)". A non-instruction argument
            // throws on the cast.
            String s = this.ToString();
            String s1 = qi.ToString();

            return s.CompareTo(s1);
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override String ToString()
        {
            // Empty arguments are skipped: with only Arg2 set to x the text is "F(, x)".
            String s = function + "(";
            if (arg1 != "")
            {
                s += arg1;
            }
            if (arg2 != "")
            {
                s += ", " + arg2;
            }
            if (arg3 != "")
            {
                s += ", " + arg3;
            }
            s += ")";

            return s;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is AlfaQueryInstruction)
            {
                AlfaQueryInstruction pr = (AlfaQueryInstruction)obj;

                return this.ToString().Equals(pr.ToString());
            }

            return false;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Unknown attributes are ignored and missing ones keep their current values, so
            // reading into an instance that is already in use can keep old arguments.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Function":
                        function = reader.Value;
                        break;
                    case "Arg1":
                        arg1 = reader.Value;
                        break;
                    case "Arg2":
                        arg2 = reader.Value;
                        break;
                    case "Arg3":
                        arg3 = reader.Value;
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;

            // Advances to the first end element and stops there. For an empty element the reader
            // stays on the start element instead.
            while (true)
            {
                if (reader.NodeType == XmlNodeType.EndElement) break;
                if (!reader.Read()) break;
            }

        }

        public void WriteXml(QuanoLix.AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Instruction");

            writer.WriteAttributeString("Function", function);
            // Empty arguments are not written, so they read back as empty only into a fresh
            // instance.
            if (arg1 != "")
            {
                writer.WriteAttributeString("Arg1", arg1);
            }
            if (arg2 != "")
            {
                writer.WriteAttributeString("Arg2", arg2);
            }
            if (arg3 != "")
            {
                writer.WriteAttributeString("Arg3", arg3);
            }

            writer.WriteEndElement();
        }

    }

    //--------------------------------------------------------------
    //                 AlfaQueryInstructionArray                     |
    //--------------------------------------------------------------
    public class AlfaQueryInstructionArray : ArrayList
    {
        public AlfaQueryInstructionArray() { }
        public AlfaQueryInstructionArray(int aSize) : base(aSize) { }

        /// <summary>
        /// The cast throws if something other than an AlfaQueryInstruction was stored through the
        /// base ArrayList members.
        /// </summary>
        public AlfaQueryInstruction this[int index]
        {
            get
            {
                return (AlfaQueryInstruction)base[index];
            }
            set
            {
                base[index] = value;
            }
        }


        public AlfaQueryInstruction FindEqual(AlfaQueryInstruction anEntry)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Matches by printed text, the same rule as Equals. A null anEntry throws.
                if (this[i].ToString() == anEntry.ToString())
                {
                    return this[i];
                }
            }

            return null;
        }
    }

    //--------------------------------------------------------------
    //                        AlfaQueryParam                         |
    //--------------------------------------------------------------
    public class AlfaQueryParam
    {
        private AlfaClass alfaClass;
        private AlfaProperty property;

        private QuanoLix.AlfaStrArray parameters = new QuanoLix.AlfaStrArray();
        private String operation = "";

        public AlfaQueryParam(QuanoLix.AlfaStrArray prms, AlfaClass aClass, AlfaProperty aProperty, string anOper)
        {
            alfaClass = aClass;
            parameters = prms;
            property = aProperty;
            operation = anOper;
        }

        public QuanoLix.AlfaStrArray Parameters
        {
            get
            {
                return parameters;
            }
        }

        public AlfaClass Class
        {
            get
            {
                return alfaClass;
            }
        }
        public AlfaProperty Property
        {
            get
            {
                return property;
            }
        }
        public String Operation
        {
            get
            {
                return operation;
            }
        }
        public bool IsMandateMask
        {
            get
            {
                if(property != null)
                {
                    // The name is matched ignoring case.
                    return "MANDATEMASK".Equals(property.Name, StringComparison.InvariantCultureIgnoreCase);
                }
                return false;

            }
        }
    }

    //--------------------------------------------------------------
    //                   AlfaQueryParamArray                         |
    //--------------------------------------------------------------
    public class AlfaQueryParamArray : ArrayList, IEnumerable<AlfaQueryParam>
    {
        public AlfaQueryParamArray()
        {
        }

        /// <summary>
        /// The cast throws if something other than an AlfaQueryParam was added through the base
        /// ArrayList Add.
        /// </summary>
        public new AlfaQueryParam this[int index]
        {
            get
            {
                return (AlfaQueryParam)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        public int Add(AlfaQueryParam param)
        {
            return base.Add(param);
        }

        public QuanoLix.AlfaStrArray GetParamNames()
        {
            QuanoLix.AlfaStrArray ret = new QuanoLix.AlfaStrArray();
            for (int i = 0; i < this.Count; i++)
            {
                AlfaQueryParam qp = ((AlfaQueryParam)this[i]);
                ret.Adjoin(qp.Parameters);
            }
            return ret;
        }

        IEnumerator<AlfaQueryParam> IEnumerable<AlfaQueryParam>.GetEnumerator()
        {
            // Each item is cast during enumeration, so a foreign item in the list throws here
            // rather than when it was added.
            foreach (AlfaQueryParam item in this)
                yield return item;
        }
    }

    //--------------------------------------------------------------
    //                   AlfaQueryPropArray                          |
    //--------------------------------------------------------------
    public class AlfaQueryPropArray : List<AlfaQueryProperty>
    {
        public AlfaQueryPropArray() { }
        public AlfaQueryPropArray(int aSize) : base(aSize) { }

        public AlfaQueryPropArray(AlfaQueryPropArray other) : base(other) { }
        public AlfaQueryPropArray(IEnumerable<AlfaQueryProperty> collection) : base(collection) { }

        public AlfaQueryProperty FindEqual(AlfaQueryProperty anEntry)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Matches by printed text. A null anEntry throws.
                if (this[i].ToString() == anEntry.ToString())
                {
                    return this[i];
                }
            }

            return null;
        }

        public AlfaQueryProperty FindByName(string aName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == aName)
                {
                    return this[i];
                }
            }

            return null;
        }
        public AlfaQueryProperty FindByClassAliasAndName(string aClassAlias, string aName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == aName)
                {
                    // A property with an alias must match that alias exactly. One without an alias
                    // matches when its class name equals aClassAlias, so a class name serves as
                    // the alias there.
                    if(!string.IsNullOrEmpty(this[i].ClassAlias))
                    {
                        if (this[i].ClassAlias == aClassAlias)
                        {
                            return this[i];
                        }
                    }
                    else if(this[i].ClassName == aClassAlias)
                    {
                        return this[i];
                    }
                }
            }

            return null;
        }

        public void CopyTo(AlfaQueryPropArray tmp)
        {
            // The target is cleared first, so passing this list itself empties it. Each item goes
            // through the AlfaQueryProperty copy constructor. The collection constructors above
            // instead share the same item objects.
            tmp.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                tmp.Add(new AlfaQueryProperty(this[i]));
            }
        }
        public AlfaQueryPropArray GetCopy()
        {
            AlfaQueryPropArray ret = new AlfaQueryPropArray();
            CopyTo(ret);
            return ret;
        }
    }
}
