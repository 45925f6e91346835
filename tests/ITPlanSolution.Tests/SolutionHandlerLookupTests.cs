using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Collections.Generic;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using PrideRen.Infrastructure;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The engine finds the solution's handlers by name: the assembly "ITPlan" (ITPlan.dll beside
    /// the program), the class by its full name, the method by its [AlfaMethod] type or, for the
    /// server jobs, by its name; a model source without a repository gives the context.
    /// </summary>
    public class SolutionHandlerLookupTests
    {
        private static AlfaModelSource CreateModelSource()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            return new AlfaModelSource(true);
        }

        /// <summary>
        /// 099 and 100 run their jobs as 081's ExecuteJobLocal does: class and method by name,
        /// a new instance, its context set through SetContext.
        /// </summary>
        [Theory]
        [InlineData("ITPlanSolution.RescanColorRulesJob")]
        [InlineData("ITPlanSolution.RescanIndicatorsJob")]
        public void TheConsolesFindTheirJobByName(string aClass)
        {
            AlfaModelSource ms = CreateModelSource();

            Type jobType = ms.AssemblyManager.GetClass("ITPlan", aClass);

            Assert.NotNull(jobType);
            Assert.NotNull(jobType.GetMethod("Execute"));
            object job = jobType.InvokeMember("", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
            MethodInfo setContext = job.GetType().GetMethod("SetContext", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            setContext.Invoke(job, new object[] { ms.Context });
        }

        /// <summary>
        /// A solution manager's default definition, asked for through the code handler that
        /// collects the methods of a handler type: the ValueManager element its Init reads.
        /// </summary>
        [Fact]
        public void ASolutionManagerGivesItsDefaultDefinitionThroughTheCodeHandler()
        {
            AlfaModelSource ms = CreateModelSource();
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("SolutionManagerHandler", "OnGetDefaultXmlDef")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.ValueManager"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);

            string xmlDef = handler.Execute<string>(ms.Context, "OnGetDefaultXmlDef", new object[0]);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlDef);
            Assert.Equal("ValueManager", doc.DocumentElement.Name);
        }

        /// <summary>
        /// A custom report handler asked for by its method type through the code handler that
        /// collects the methods of a handler type: it writes its result into the call object.
        /// </summary>
        [Fact]
        public void ACustomReportHandlerWritesItsResultIntoTheCallObject()
        {
            AlfaModelSource ms = CreateModelSource();
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("CustomReportHandler", "CreateCustomReport")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.CustomReportExample"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            AlfaRPCObject call = new AlfaRPCObject("ITPlan", "ITPlanSolution.CustomReportExample", "CreateCustomReport");

            handler.Execute(ms.Context, "CreateCustomReport", new object[] { call });

            Assert.Equal("Job is done!", call.Result);
        }

        /// <summary>
        /// The OpenAPI import button's handler, found by its method type through the code handler
        /// that collects a handler type's methods: an uploaded file that is no JSON description is
        /// refused, and the refusal stands in the presentation object's error state.
        /// </summary>
        [Fact]
        public void TheOpenApiImportRefusesAnUploadThatIsNoJsonFile()
        {
            AlfaModelSource ms = CreateModelSource();
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ButtonCodeHandler", "OnCreateInstance")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.OpenAPICodeHandler"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            AlfaPresentationDataSet catalogue = new AlfaPresentationDataSet();
            AlfaActionInfo info = new AlfaActionInfo();
            info.ResultFiles.Add("services.yaml");

            handler.Execute(ms.Context, "OnCreateInstance", new object[] { catalogue, info });

            Assert.Contains("JSON", catalogue.ErrorState.Message);
            Assert.Equal(AppError.Error, catalogue.ErrorState.Error);
        }

        /// <summary>
        /// An event handler run as the event bus runs a task's OnExecute stage (EventCodeExecutor:
        /// assembly, class and method by name): the SQL executor refuses parameters without the
        /// query it runs, and a task without parameters is processed with nothing to run.
        /// </summary>
        [Fact]
        public void TheEventBusRunsTheSqlExecutorHandlerOnTheTaskParameters()
        {
            AlfaModelSource ms = CreateModelSource();
            EventManager manager = new EventManager(ms);
            AlfaMethod onExecute = new AlfaMethod("OnExecute", EventCodeExecutor.ONEXECUTE);

            ErrorState noQuery = EventCodeExecutor.RunMethod(manager, "ITPlan", "ITPlanSolution.SqlExecutor_EventScriptHandler",
                new Dictionary<string, string> { { "@Table", "X" } }, onExecute);
            ErrorState nothingToRun = EventCodeExecutor.RunMethod(manager, "ITPlan", "ITPlanSolution.SqlExecutor_EventScriptHandler",
                new Dictionary<string, string>(), onExecute);

            Assert.Contains("@Query", noQuery.Message);
            Assert.NotEqual(AppError.Ok, noQuery.Error);
            Assert.Equal(AppError.Ok, nothingToRun.Error);
        }

        /// <summary>
        /// A data-table report's view, built by its handler found by name as the engine finds a
        /// template's handler: the data-table control is bound to PO1; for a capture template the
        /// view is handed to the capture handler, and a model without the template's predefined
        /// presentation object refuses the view.
        /// </summary>
        [Fact]
        public void ADataTableReportBuildsItsViewAndACaptureTemplateNeedsItsPresentationObject()
        {
            AlfaModelSource ms = CreateModelSource();
            Type handlerType = ms.AssemblyManager.GetClass("ITPlan", "ITPlanSolution.DataTableReport");
            MethodInfo createView = handlerType.GetMethod("CreateView", BindingFlags.Public | BindingFlags.Static);
            AlfaReport report = new AlfaReport("Applications");
            AlfaReport capture = new AlfaReport("Capture") { Template = "CaptureApplications" };

            createView.Invoke(null, new object[] { ms, report });
            TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => createView.Invoke(null, new object[] { ms, capture }));

            AlfaControlDef table = report.ViewDef.Controls.FindByName("DataSet");
            Assert.Equal("DataTable", table.SubType);
            Assert.Equal("PO1", table.Source);
            Assert.Equal("PO1", report.ViewDef.PresentationObjects[0].Name);
            Assert.Equal("ITPlanSolution.CaptureApplicationsReport", capture.ViewDef.AssemblyClass);
            Assert.Contains("APP_UserApplications", refused.InnerException.Message);
        }

        /// <summary>
        /// A user management report's view, built by its handler found by name from the view
        /// ADMIN_UsersOverview: PO1 holds each of that view's presentation items once.
        /// </summary>
        [Fact]
        public void AUserManagementReportCopiesEachItemOfTheOverviewOnce()
        {
            AlfaModelSource ms = CreateModelSource();
            AlfaPresentationItemDef first = new AlfaPresentationItemDef("User");
            AlfaPresentationItemDef second = new AlfaPresentationItemDef("User");
            AlfaPresentationDef overviewPO = new AlfaPresentationDef { Name = "UsersPO" };
            overviewPO.Items.AddRange(new[] { first, second });
            AlfaControlDef panel = new AlfaControlDef { Name = "Panel1", Type = "Panel" };
            panel.Controls.Add(new AlfaControlDef { Name = "edtSearch", Type = "Edit" });
            AlfaViewDef overview = new AlfaViewDef { Name = "ADMIN_UsersOverview" };
            overview.Controls.Add(panel);
            overview.Controls.Add(new AlfaControlDef { Name = "Presentation1", Type = "Presentation", SubType = "DataSet" });
            overview.PresentationObjects.Add(overviewPO);
            ms.ViewManager.Views.Add(overview);
            ms.ViewManager.Presentations.Add(new AlfaPresentationDef { Name = "ADMIN_UsersOverviewDataSet_ReportView" });
            Type handlerType = ms.AssemblyManager.GetClass("PelleTro", "ITPlanSolution.UserManagement_ReportView");
            AlfaReport report = new AlfaReport("Users") { Template = "UserManagementReport" };

            handlerType.GetMethod("CreateView", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { ms, report });

            Assert.NotNull(report.ViewDef.FindControl("Panel1"));
            Assert.Equal("ADMIN_UsersOverviewDataSet_ReportView", report.ViewDef.FindControl("Presentation1").Source);
            AlfaPresentationDef po1 = report.ViewDef.PresentationObjects[0];
            Assert.Equal("PO1", po1.Name);
            Assert.Single(po1.Items, i => i == first);
            Assert.Single(po1.Items, i => i == second);
        }

        /// <summary>
        /// A contact management report's view, built by its handler found by name from the view
        /// ADMIN_ContactsOverview: PO1 holds each of that view's presentation items once, and the
        /// build ends (it runs on its own thread, stopped once the items grow past the two given).
        /// </summary>
        [Fact]
        public void AContactManagementReportCopiesEachItemOfTheOverviewOnce()
        {
            AlfaModelSource ms = CreateModelSource();
            AlfaPresentationItemDef first = new AlfaPresentationItemDef("Person");
            AlfaPresentationItemDef second = new AlfaPresentationItemDef("Person");
            AlfaPresentationDef overviewPO = new AlfaPresentationDef { Name = "ContactsPO" };
            overviewPO.Items.AddRange(new[] { first, second });
            AlfaViewDef overview = new AlfaViewDef { Name = "ADMIN_ContactsOverview" };
            overview.Controls.Add(new AlfaControlDef { Name = "Panel1", Type = "Panel" });
            overview.Controls.Add(new AlfaControlDef { Name = "Presentation1", Type = "Presentation", SubType = "DataSet" });
            overview.PresentationObjects.Add(overviewPO);
            ms.ViewManager.Views.Add(overview);
            ms.ViewManager.Presentations.Add(new AlfaPresentationDef { Name = "ADMIN_ContactsOverviewDataSet" });
            Type handlerType = ms.AssemblyManager.GetClass("ITPlan", "ITPlanSolution.ContactManagement_ReportView");
            AlfaReport report = new AlfaReport("Contacts") { Template = "ContactManagementReport" };
            Exception failure = null;
            Thread build = new Thread(() =>
            {
                try { handlerType.GetMethod("CreateView", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { ms, report }); }
                catch (Exception e) { failure = e; }
            });

            build.Start();
            SpinWait.SpinUntil(() => !build.IsAlive || overviewPO.Items.Count > 2, 10000);
            bool ended = !build.IsAlive;
            if (!ended)
                build.Abort();

            Assert.True(ended, $"CreateView still running with {overviewPO.Items.Count} items in the overview's presentation object");
            Assert.Null(failure);
            Assert.NotNull(report.ViewDef.FindControl("Panel1"));
            Assert.Equal("ADMIN_ContactsOverviewDataSet", report.ViewDef.FindControl("Presentation1").Source);
            AlfaPresentationDef po1 = report.ViewDef.PresentationObjects[0];
            Assert.Equal("PO1", po1.Name);
            Assert.Single(po1.Items, i => i == first);
            Assert.Single(po1.Items, i => i == second);
        }

        /// <summary>
        /// The runtime editor of a class (its default editor is Runtime): the solution's standard
        /// class handler builds the view definition and names the editor's handler by the
        /// assembly "PrideRen", built into the core; the view made from it binds that handler's
        /// methods and runs its OnEnterView on the edited instance.
        /// </summary>
        [Fact]
        public void TheRuntimeEditorViewGetsTheEditorHandlerOfTheCore()
        {
            ServiceCollection services = new ServiceCollection();
            PresentationServicesBuilder.BuildPresentationServices(services, new ConfigurationBuilder().Build());
            services.AddSingleton<MibeNor.Factories.IBriritorLoggerFactory, LogHelperLoggerFactoryImpl>();
            using ServiceProvider provider = services.BuildServiceProvider();
            using IServiceScope scope = provider.CreateScope();
            AlfaModelSource ms = CreateModelSource();
            ms.ServiceProvider = scope.ServiceProvider;
            scope.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>().UserModelSource = ms;
            scope.ServiceProvider.GetRequiredService<IAlfaPresentationManagerAccessor>().PresentationManager = new AlfaPresentationManager(ms, new AlfaPresentationApp(ms));
            AlfaClass appClass = new AlfaClass("Application", 3001);
            appClass.AddProperty(new AlfaProperty("Name", AlfaValueType.String, false));
            appClass.CreateGlobalProperties();
            ms.Classes.Add(appClass);
            ms.SourceManager.AddClassInHash(appClass);
            ms.ViewManager.ClassSettingsArray.Add(new AlfaClassSettings("Application") { PreviewProperties = "Name" });
            AlfaInstance app = ms.CreateTmpInstance(appClass);
            app.PutValue("Name", "CRM");

            AlfaViewDef editorDef = ms.Solution.CreateClassHandler(appClass).GenerateRuntimeEditor(null, app);
            AlfaView editor = new AlfaView(ms, editorDef, "1");
            editor.SetBaseReference(app.Reference);
            editor.CodeHandler.InitCodeExecutor(ms.AssemblyManager);
            editor.OnEnterMethod();

            object handler = editor.CodeHandler.CodeExecutor.Executable;
            Assert.IsType<RuntimeEditorHandler>(handler);
            Assert.NotNull(editor.CodeHandler.FindMethodByType("OnExitView").MethodInfo);
            Assert.Same(app, typeof(RuntimeEditorHandler).GetField("baseInst", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler));
        }
    }
}
