namespace AlfaCore
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using QuanoLix;


    /// <summary>
    /// Unknown is zero, so a column that was never set reads as Unknown.
    /// </summary>
    public enum AlfaDbColumnType
    {
        Unknown = 0,
        Short, Integer, Long, Double, Money, String, UnicodeString, Bool, Blob, Binary, Date, Timestamp, Text,
        /// Kinds of their own that the callers keep apart from Double and from Date/Timestamp in one switch (new values).
        Float = 14, DateTime = 15,
        /// Names that the callers use for Short (16-bit integer).
        SMALLINT = Short, Int16 = Short, ShortInteger = Short, eShort = Short,
        /// Names that the callers use for Integer (32-bit integer).
        INT = Integer, eInteger = Integer, Int = Integer, Int32 = Integer, DBCT_INT = Integer,
        /// Names that the callers use for Long (64-bit integer).
        LONG = Long, INT64 = Long, Int64 = Long, eBigInt = Long, LongInteger = Long,
        /// Names that the callers use for Double.
        DOUBLE = Double, eDouble = Double, DoubleFloat = Double, Numeric = Double,
        /// Names that the callers use for Float (single precision, the new member).
        FLOAT = Float, eFloat = Float,
        /// Names that the callers use for Money (currency).
        CURRENCY = Money, Currency = Money,
        /// Names that the callers use for String (bounded varchar).
        TEXT = String, DBCT_STRING = String, eVarchar = String, Varchar = String, VARCHAR = String, Char = String,
        /// Names that the callers use for UnicodeString (bounded nvarchar).
        TEXTUNI = UnicodeString, eVarcharUnicode = UnicodeString, NVarchar = UnicodeString, NVARCHAR = UnicodeString,
        Nchar = UnicodeString, NChar = UnicodeString,
        /// Names that the callers use for Text (unbounded unicode text).
        MEMOTEXT = Text, eTextBig = Text, BigText = Text, UnicodeMemo = Text, Memo = Text,
        /// Names that the callers use for Bool.
        BOOL = Bool, BOOLEAN = Bool, Boolean = Bool, eBoolean = Bool, Yesno = Bool, Logical = Bool, Bit = Bool,
        /// Names that the callers use for Blob (unbounded binary / image).
        OBJECT = Blob, BLOB = Blob, eImage = Blob, Image = Blob, BinaryMemo = Blob,
        /// Names that the callers use for Binary (bounded varbinary).
        BINARY = Binary, eBinary = Binary, BLOB_FILE = Binary, ImageFile = Binary, ByteaString = Binary,
        /// Names that the callers use for Date.
        DATE = Date, SmallDateTime = Date,
        /// Names that the callers use for Timestamp.
        eTimestamp = Timestamp, DBCT_TIMESTAMP = Timestamp, TimeStamp = Timestamp, ALFADATETIME = Timestamp,
        /// Names that the callers use for DateTime (the new member).
        DATETIME = DateTime, eDateTime = DateTime,
        /// No meaning readable from the callers (stored as INTEGER next to INT in one switch): the neutral Unknown.
        BOR = Unknown,
    }

    public enum AlfaDbExceptionType
    {
        KeyViolation,
        KeyExist,
        KeyNotFound,
        ObjectExist,
        AccessDenied,
        Unknown
    }

    public enum AlfaDbIndexType
    {
        Primary, Unique, Foreign, Ordinary
    }

    /// <summary>
    /// The Description texts are for display; the member order sets the stored numeric values.
    /// </summary>
    public enum AlfaDbDriverType
    {
        [System.ComponentModel.Description("SQL Server")]
        SqlServer,
        [System.ComponentModel.Description("Oracle")]
        Oracle,
        [System.ComponentModel.Description("Access")]
        Access,
        [System.ComponentModel.Description("ODBC")]
        ODBC,
        [System.ComponentModel.Description("Hadoop")]
        Hadoop,
        MSSql = SqlServer,
        MS_SQL_SERVER = SqlServer,
        Sqlite = 7,
        Oracle_Odp = 8,
        ADT_SQLSERVER = SqlServer,
        Sqlserver = SqlServer,
        MSSQL = MSSql,
        MsSql = MSSql,
        /// Drivers of their own that no member stands for (new values).
        AlfaMySql = 9, PostgreSQL = 10,
        /// Names that the callers use for SqlServer (Microsoft SQL Server); Briritor, the product's own database, too.
        Sql = SqlServer, MicrosoftSQLServer = SqlServer, SQLServer = SqlServer, SQL_SERVER = SqlServer,
        Microsot_SQLServer = SqlServer, MsSqlDbDriver = SqlServer, MicrosoftSqlServer = SqlServer,
        SqlServerDriver = SqlServer, Briritor = SqlServer,
        /// Names that the callers use for Oracle.
        ORACLEDRIVER = Oracle, ORACLE = Oracle, Orcl9 = Oracle, OracleDriver = Oracle, OracleDbDriver = Oracle,
        Oracle9 = Oracle, OracleDatabase = Oracle,
        /// Names that the callers use for Oracle_Odp, Access and ODBC.
        OracleOdp = Oracle_Odp, MSACCESSDRIVER = Access, Odbc = ODBC,
        /// Names that the callers use for MySql and PostgreSQL (the new members).
        MySql_MariaDB = AlfaMySql, aladrvPostgreSQL = PostgreSQL,
    }

    /// <summary>
    /// Unspecified comes last, so it is not the zero default; a new subtype inserted before it
    /// shifts its value.
    /// </summary>
    public enum AlfaDbDriverSubType
    {
        [System.ComponentModel.Description("Microsoft Sql Client")]
        MSSqlClient,
        [System.ComponentModel.Description("Oracle DevArt")]
        OracleDevArt,
        Unspecified
    }

    /// <summary>
    /// Undefined is zero and stands for an ordinary, unrestricted connection.
    /// </summary>
    public enum AlfaDbRestrictedUserType
    {
        Undefined,
        Report,
        ParallelMS,
        REST,
        adrNone = 4,
        System = 5,
        ReadOnly = 6,
        None = 7,
        OBJECTTYPE = 8,
        CurrentUser = 9,
        ApplicationUser = 10,
        /// Names that the callers use for Report: they run a report or query through CustomReportExecutor / GeneralQueryExecutor.
        LIST = Report, StepServer = Report, DbUser = Report, Content = Report, Designer = Report, Consumer = Report,
        Aura = Report, CustomReportUser = Report, Predefined = Report, eFromOwner = Report, UserInClass = Report,
        ShowWindow = Report, ResitrictedWhereApplicable = Report, View = Report,
        DbRestrictedUserTypeInstance = Report, Gantt = Report, StoryBoardUser = Report, DiagramRuleHandler = Report,
        Historical = Report, ReportSystem = Report, Query = Report, Text = Report, External = Report,
        Public = Report, CustomReport = Report, WorkflowUserClass = Report,
        /// Names that the callers use for CurrentUser, REST, System and ReadOnly.
        User = CurrentUser, Self = CurrentUser, UserBased = CurrentUser, ApiUser = REST, Admin = System,
        Read = ReadOnly,
        /// Names for an ordinary connection, and names with no meaning readable from the callers: the neutral Undefined.
        Normal = Undefined, Restricted = Undefined, DbRestrictedSolverOrIdentity = Undefined,
    }
}
