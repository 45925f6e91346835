/*
 * Enumerates database-level choices: column data types, exception kinds, index kinds, drivers with
 * display names, driver subtypes and restricted-user kinds.
 */
namespace AlfaCore
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using QuanoLix;


    public enum AlfaDbColumnType
    {
        Unknown = 0,
        /// <summary>
        /// The values run from Short 1 to Text 13 in the order listed, with Unknown 0 as the
        /// default.
        /// </summary>
        Short, Integer, Long, Double, Money, String, UnicodeString, Bool, Blob, Binary, Date, Timestamp, Text,
    }

    public enum AlfaDbExceptionType
    {
        KeyViolation,
        KeyExist,
        KeyNotFound,
        ObjectExist,
        AccessDenied,
        Unknown,
    }

    public enum AlfaDbIndexType
    {
        Primary, Unique, Foreign, Ordinary,
    }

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

        /// <summary>
        /// Sqlite is pinned at 7 after Hadoop 4, so 5 and 6 name no driver.
        /// </summary>
        [System.ComponentModel.Description("SQLite")]
        Sqlite = 7,
        [System.ComponentModel.Description("Oracle ODP.NET")]
        Oracle_Odp = 8,

        /// Drivers of their own that no member stands for (new values).
        [System.ComponentModel.Description("MySQL")]
        AlfaMySql = 9,
        [System.ComponentModel.Description("PostgreSQL")]
        PostgreSQL = 10,
    }

    public enum AlfaDbDriverSubType
    {
        [System.ComponentModel.Description("Microsoft Sql Client")]
        MSSqlClient,
        [System.ComponentModel.Description("Oracle DevArt")]
        OracleDevArt,
        /// <summary>
        /// Unspecified comes last at 2, so default(AlfaDbDriverSubType) is MSSqlClient, not
        /// Unspecified.
        /// </summary>
        Unspecified
    }

    public enum AlfaDbRestrictedUserType
    {
        Undefined,
        Report,
        ParallelMS,
        REST,
    }
}
