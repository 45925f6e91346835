using System.Reflection;
using AlfaCore;
using Briritor.Extensions.Core;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021 AugmentedReportWebDesigner: the refresh button, clicked after a rescan that failed (the
    /// designer holds the report's query and no layout data set), builds the layout of the query's class.
    /// </summary>
    public class AugmentedReportsTests
    {
        [Fact]
        public void RefreshAfterAFailedRescanBuildsTheLayoutOfTheQuerysClass()
        {
            var host = new ExtensionHost();
            AlfaClass app = new AlfaClass("Application", 3001);
            app.AddProperty(new AlfaProperty("Name", AlfaValueType.String, false));
            app.AddProperty(new AlfaProperty("Rating", AlfaValueType.Integer, false));
            app.CreateGlobalProperties();
            host.MS.Classes.Add(app);
            host.MS.SourceManager.AddClassInHash(app);

            var designer = new AugmentedReportWebDesigner();
            // the state OnEnterView and the failed rescan leave: the model, the query, no layout
            const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(AugmentedReportWebDesigner).GetField("ms", field).SetValue(designer, host.MS);
            typeof(AugmentedReportWebDesigner).GetField("reportDef", field).SetValue(designer,
                new AugmentedReportDef { Query = "BRIRITOR_QUERY_400 FIND Application" });

            designer.OnRefreshProperties(null, null);

            var layout = (AlfaDataSet)typeof(AugmentedReportWebDesigner).GetField("layoutDs", field).GetValue(designer);
            Assert.Equal("Rating", layout.GetString(0, "Property", false));
        }
    }
}
