/*
 * Gives a host a class-to-group mapping object and points the global model source and runtime
 * paths at it. It checks that the data quality getter reads the mapping and that its factor
 * analysis writes a data set to a CSV file. A second test checks the property layout built for a
 * null class.
 */
using System.IO;
using System.Linq;
using AlfaCore;
using AlfaCore.Infrastructure;
using Briritor.Extensions.Core;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the data quality assessment reads the class-to-group mapping object, and its factor
    /// analysis writes the clustering input (ids first, an empty value as the definition's default
    /// string) as the comma-separated file the clustering loads.
    /// </summary>
    public class DataQualityTests
    {
        [Fact]
        public void TheAssessmentReadsTheGroupMappingAndWritesTheClusteringInput()
        {
            var host = new ExtensionHost();
            host.AddXmlObject("AugmentedAIClassGroupMapping",
                "<ClassGroupMapping><ClassGroup ClassName=\"Application\" ClassGroupName=\"ApplicationGroup\"/></ClassGroupMapping>");
            AlfaModelSource previous = AlfaRunTimeEnv.ModelSource;
            AlfaRunTimeEnv.ModelSource = host.MS;
            // the runtime folder as the web host sets it at its start
            var presentation = new BriritorPresentationSessionServiceOptions { runtimeFolderPhysicalPath = Path.Combine(Path.GetTempPath(), "ext021") };
            // Initialising from these options sets the paths that AlfaRunTimeEnv gives out,
            // including TmpPhysicalPath, the folder the CSV file is written to.
            AlfaRunTimeEnv.InitFromRuntimeConfiguration(
                new DefaultRuntimePathManager(Options.Create(presentation), Options.Create(new BriritorRuntimeOptions())), null);
            // the runtime folder's tmp folder, as a deployed web client has it
            Directory.CreateDirectory(AlfaRunTimeEnv.TmpPhysicalPath);
            try
            {
                var getter = new DataQualityDataGetter();
                ClassGroup group = getter.ClassGroupMapping().ClassGroupMapping.Single();
                Assert.Equal("Application", group.ClassName);
                Assert.Equal("ApplicationGroup", group.ClassGroupName);

                var ds = new AlfaDataSet();
                ds.AddColumn("Application.ID", AlfaValueType.String);
                ds.AddColumn("Application.Status", AlfaValueType.String);
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set("A1");
                // The comma in this value is replaced by a space in the CSV, giving two spaces in
                // Active  in use, so the value stays one field.
                row[1].Set("Active, in use");
                row = ds.AddEmptyRow();
                // Status is left unset in this row, and the CSV writes it as the definition's
                // defaultString, NA.
                row[0].Set("A2");

                string file = "dq" + System.Guid.NewGuid().ToString("N");
                AlfaDataSet result = getter.DoFactorAnalysis(ds, null, host.MS.Context, new DataQualityXMLDef { defaultString = "NA" }, file);

                string path = AlfaRunTimeEnv.TmpPhysicalPath + file + ".csv";
                string[] lines = File.ReadAllLines(path);
                File.Delete(path);
                Assert.Same(ds, result);
                // The ID column's header becomes ClassID while the other columns keep their names,
                // and the analysis returns the same data set instance it was given.
                Assert.Equal(new[] { "ClassID,Application.Status", "A1,Active  in use", "A2,NA" }, lines);
            }
            finally
            {
                AlfaRunTimeEnv.ModelSource = previous;
            }
        }

        [Fact]
        public void TheLayoutOfNoClassIsTheColumnsWithoutRows()
        {
            var host = new ExtensionHost();

            // The null is cast to AlfaClass to pick that overload of CreatePropsDataSet.
            AlfaDataSet layout = new DataQualityReportDef().CreatePropsDataSet(host.MS, (AlfaClass)null);

            Assert.Equal(10, layout.Columns.Count);
            Assert.Equal(0, layout.Count);
        }
    }
}
