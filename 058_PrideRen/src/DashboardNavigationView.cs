/*
 * Reads two view definitions from XML files embedded in this assembly, registers them with a model
 * source's view manager, and supplies the diagram for the navigation view. Each load is skipped
 * when the view name is already registered, so repeated calls add nothing twice.
 * OnGetPresentationData records the selected diagram reference in the context, then loads and
 * rescans that diagram. It attaches the diagram only when the rescan reports no error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace PrideRen
    {
    [AlfaClass("ViewHandler")]
    public class DashboardNavigationView: AlfaExecutable
    {
        public static string ViewName = "DashboardNavigationView_4F02E07745F045B8AFD5F0CDBBE7D335";

        public static void DownloadResources(AlfaModelSource aMainMS)
        {
            LoadDynamicDef(aMainMS, "DashboardStartView.xml", DashboardStartView.ViewName);
            LoadDynamicDef(aMainMS, "DashboardNavigationView.xml", ViewName);
        }

        private static void LoadDynamicDef(AlfaModelSource aMainMS, string anXmlName, string aViewName)
        {
            var vObjDef = aMainMS.ViewManager.GetDynamicObject(aViewName, "Views");
            if (vObjDef != null)
                return;
            var vAssembly = typeof(DashboardNavigationView).Assembly;

            // The resource name is the assembly name plus a folder path, for example the assembly
            // name followed by ".Resources.DynamicDefs.DashboardStartView.xml".
            var vResourceName = vAssembly.GetName().Name + ".Resources.DynamicDefs." + anXmlName;
            var vStream = vAssembly.GetManifestResourceStream(vResourceName);
            if (vStream != null)
                {
                XmlTextReader vXmlReader = null;
                var vViewManager = new AlfaViewManager();
                try
                    {
                    vXmlReader = new XmlTextReader(new StreamReader(vStream, Encoding.UTF8));
                    // A parse failure is only logged, so the lookup below finds no view and
                    // nothing is registered.
                    vViewManager.ReadXml(vXmlReader);
                    } catch (Exception vE) { LogHelper.WriteDebug(LogSubjects.Import, vE.Message, vE); }
                finally
                    {
                    vXmlReader?.Close();
                    }
                // Only the view whose name matches aViewName is taken from the file.
                var vViewDef = vViewManager.Views.FindByName(aViewName);
                if (vViewDef != null)
                    {
                    aMainMS.ViewManager.AddDynamicObject(vViewDef);
                    }
                }
        }

      [AlfaMethod("ViewHandler", "OnGetPresentationData")]
      public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
        try
            {
            // Cleared first, so an early return or an exception leaves no stale diagram attached.
            anObject.Diagram = null;
            Cntx.PutValue(anObject.ContextReference, "SelectedDiagram", anObject.BaseReference);
            var vDiagram = anObject.LoadStaticDiagram(anObject.BaseReference);
            if (null == vDiagram)
                    return;
            vDiagram.Dirty = true;
            vDiagram.Rescan();
            if (vDiagram.ErrorState.IsError)
                {
                anObject.ErrorState.SetError(vDiagram.ErrorState.Message);
                // A diagram with errors is disposed here because it is never handed to anObject.
                vDiagram.Dispose();
                return;
                }
            anObject.Diagram = vDiagram;
            }
        catch (Exception vE) { anObject.ErrorState.Set(vE, AppError.Error); }
        }
   
      }
   }
