using System;
using AlfaCore;
using AlfaCore.Design;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// The PM designer (046's AlfaPMDesigner) as the web client drives it (033's
    /// PMDesignerContentProvider: a click selects a node, a menu command is preprocessed, which
    /// opens the single-selection dialog PM_Single_Selector, and runs on the designer once the
    /// dialog is confirmed): a selector's new class entry gets a search view whose handler, named by
    /// the assembly "PelleTro" and its class, is the solution's CustomSelector_ViewHandler (093's
    /// ITPlan.dll, which 034's build puts into its solutions folder).
    /// </summary>
    public class PMDesignerSelectorTests
    {
        [Fact]
        public void A_new_selector_class_entry_gets_the_solutions_custom_selector_view_handler()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);

            // the repository's single-selection dialog: an editor of a class with the chosen String
            AlfaClass selection = new AlfaClass("PM_Selection", 3001);
            selection.AddProperty(new AlfaProperty("String", AlfaValueType.String, false));
            selection.CreateGlobalProperties();
            ms.Classes.Add(selection);
            ms.SourceManager.AddClassInHash(selection);
            ms.ViewManager.EditViews.Add(new AlfaViewDef { Name = "PM_Single_Selector", ClassName = "PM_Selection" });

            // as AlfaExpandDesktop.CreatePMDesigner makes it
            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "PMDesigner", "PMDesigner", "PMDesigner_1");
            AlfaPMDesigner designer = new AlfaPMDesigner(control.View, control);
            designer.Id = control.Id + "_po1";
            designer.Init();
            control.PresentationObject = designer;

            // a click on the Selectors folder and its New Selector..., which selects the new selector
            PresentationEvent click = new PresentationEvent(designer, PresentationEventType.Explorer_SelectNode);
            click.Arg = designer.Explorer.rootNode.FindNode("Selectors").Id;
            designer.ExecuteEvent(click);
            designer.ExecuteMenuCommand("CmNewSelector", click);
            AlfaSelectorDef selector = (AlfaSelectorDef)designer.SelectedNode.Tag;
            // its New Class Entry...: the dialog opens, a class is chosen in it, the command runs
            PresentationEvent ev = new PresentationEvent(designer, PresentationEventType.Explorer_MenuCmd);
            ev.XmlAttributes["cmd"] = "CmNewSelectorClassEntry";
            designer.PreprocessEvent(ev);
            ms.PutValue(ev.PendingEvent.ActionInfo.Instance, "String", "PM_Selection");
            designer.ExecuteMenuCommand("CmNewSelectorClassEntry", ev);
            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            AlfaSelectorClassEntry classEntry = Assert.Single(selector.ClassEntries);

            // the view made from the entry's view definition binds the solution's handler
            string oldPath = AlfaAssemblyManager.SolutionAssemblyPath;
            AlfaAssemblyManager.SolutionAssemblyPath = SolutionAssemblyTests.FindWebClientSolutionsFolder();
            try
            {
                AlfaView selectorView = new AlfaView(ms, classEntry.ViewDef, "1");
                selectorView.CodeHandler.InitCodeExecutor(ms.AssemblyManager);

                Assert.Equal("ITPlanSolution.CustomSelector_ViewHandler", selectorView.CodeHandler.CodeExecutor.Executable?.GetType().FullName);
                Assert.NotNull(selectorView.CodeHandler.FindMethodByType("OnEnterView").MethodInfo);
            }
            finally
            {
                AlfaAssemblyManager.SolutionAssemblyPath = oldPath;
            }
        }
    }
}
