using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlfaCore;
using QuanoLix;
using aDIFTest;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 084: the sample import handler, found as ADIF finds a scheme's code (the scheme's assembly
    /// and class), writes one row into the staging table of the entry it processes.
    /// </summary>
    public class ADIFTestHandlerTests
    {
        /// <summary>A SQL Server database that records the statements instead of sending them.</summary>
        private class RecordingDatabase : EvdeLio.AlfaSqlDatabase
        {
            public readonly List<string> Statements = new List<string>();

            public override IDbCommand CreateCommandObject(string sql)
            {
                return new SqlCommand(sql);
            }

            public override int ExecuteNonQuery(IDbCommand cmd)
            {
                Statements.Add(cmd.CommandText);
                return 1;
            }
        }

        /// <summary>An import that runs on the given database, as the ADIF run opens it.</summary>
        private class DatabaseImport : ADIF_Import
        {
            public DatabaseImport(AlfaDatabase aDB)
            {
                db = aDB;
            }
        }

        [Fact]
        public void ProcessStepWritesOneRowIntoTheEntrysStagingTable()
        {
            var host = new ExtensionHost();
            host.MS.AssemblyManager.AddAssembly(typeof(aDIFHandlerTest).Assembly);
            var scheme = new ADIF_ImportScheme { Name = "aDIF test", AssemblyName = typeof(aDIFHandlerTest).Assembly.GetName().Name, AssemblyClass = typeof(aDIFHandlerTest).FullName };
            scheme.InitCodeExecution(host.MS);
            var entry = new ADIF_ImportEntry(scheme) { TempDBTable = "ADIF_TMP_PERSON" };
            var database = new RecordingDatabase();

            new DatabaseImport(database).ExecuteMethod(entry, new AlfaMethod("OnProcess", "OnProcess"));

            Assert.Equal("INSERT INTO ADIF_TMP_PERSON (NAME) VALUES( 'TEST' )", Assert.Single(database.Statements));
        }
    }
}
