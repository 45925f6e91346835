using System;
using System.Reflection;
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A grid report view asked for a bookmark before it has loaded its settings (no OnGetData
    /// yet) gives the bookmark without them.
    /// </summary>
    public class CustomGridReportTests
    {
        [Fact]
        public void ABookmarkBeforeAnyDataIsMadeWithoutSettings()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ViewHandler", "OnCreateBookmark")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.CustomGridReport"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            AppBookMark bm = new AppBookMark();

            Exception thrown = Record.Exception(() => handler.Execute(ms.Context, "OnCreateBookmark", new object[] { new AlfaView(ms, "1"), bm }));
            while (thrown is TargetInvocationException && thrown.InnerException != null)
                thrown = thrown.InnerException;

            Assert.Null(thrown);
            Assert.True(string.IsNullOrEmpty(bm.ContextArgs));
        }
    }
}
