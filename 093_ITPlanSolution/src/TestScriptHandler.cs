/*
 * Design-time scripts for the ScriptHandler template. They run the auto-run ADIF jobs, run a
 * full-text search utility, and schedule the wake-up event named by TestEventHandler ten seconds
 * ahead. The largest script scans views and reports for a diagram presentation that also has an
 * OpenDiagram button and writes the matches into one log entry.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution;

[AlfaClass("ScriptHandler")]
public class TestScriptHandler : AlfaExecutable
{

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void TATest(AlfaMMDesignHelper aHelper)  //used in MM - SemanticEventHandlingTest.amm
    {
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void ExecuteAutoRunADIFJobs(AlfaMMDesignHelper aHelper)
    {
        // Passes the fixed name Meta-Model Update to the model source's auto-run ADIF job
        // execution.
        Cntx.ModelSource.ExecuteAutoRunADIFJobs("Meta-Model Update");
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void RegisterWakeUpMethod(AlfaMMDesignHelper aHelper)
    {
        string evt_template = TestEventHandler.WAKEUP_EVENT_TEMPLATE;
        // The due time is local clock time ten seconds from now: run at 12:00:00, it is due at
        // 12:00:10. It is passed as the last argument, with an empty payload string and empty
        // data.
        DateTime time = DateTime.Now.AddSeconds(10);
        Dictionary<string,string> data = new Dictionary<string,string>();

        Cntx.ModelSource.EventManager.RegisterEvent(evt_template, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, data, "", time);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void FullTextSearchUtil(AlfaMMDesignHelper aHelper)
    {
        // The parameters are serialised to XML and handed over as the call's Arg, and the context
        // is set on the utility before Execute.
        AlfaNameValueCollection parameters = new AlfaNameValueCollection();
        parameters.Add("language", "1031");

        RemoteProcedureCall call = new RemoteProcedureCall();
        call.Arg = parameters.GetXml();

        FullTextSearchUtil util = new FullTextSearchUtil();
        util.SetContext(Cntx);
        util.Execute(call);
    }
    
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void GetPresentationDiagrams(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;

        StringBuilder sb = new StringBuilder();
        // One text report is built, with a Views section first and a Reports section after it.
        sb.AppendLine($"\r\nViews\r\n\r\n");
        
        foreach(var view in modelSource.ViewManager.Views)
        {
            // Only the first Presentation control with SubType Diagram is taken; later ones in the
            // same view are ignored.
            AlfaControlDefArray presentationArray = view.GetControlsByType("Presentation");
            AlfaControlDef po = null;
            foreach (AlfaControlDef pres in presentationArray)
            {
                if (pres.SubType == "Diagram")
                {
                    po = pres;
                    break;
                }
            }

            if (po != null)
            {
                // A view is listed only if it also has at least one Button with SubType
                // OpenDiagram; a view with a diagram but no such button produces no line.
                AlfaControlDefArray butArray = view.GetControlsByType("Button");
                bool hasButton = false;
                foreach (AlfaControlDef et in butArray)
                {
                    if (et.SubType == "OpenDiagram")
                    {
                        hasButton = true;
                        break;
                    }
                }

                if (hasButton)
                {
                    sb.AppendLine($"View: {view.Name}\t\t\t\t\t PO: {po.Source}");
                    
                }
            }
        }
     
        sb.AppendLine($"\r\n\r\nReports\r\n\r\n");
        foreach (var report in modelSource.ReportManager.Reports)
        {
            // Reports without a ViewDef are skipped. For the rest, the same diagram-and-button
            // test used for views is applied to the report's view.
            if( report.ViewDef != null)
            {
                AlfaViewDef view = report.ViewDef;
                AlfaControlDefArray presentationArray = view.GetControlsByType("Presentation");
                AlfaControlDef po = null;
                foreach (AlfaControlDef pres in presentationArray)
                {
                    if (pres.SubType == "Diagram")
                    {
                        po = pres;
                        break;
                    }
                }
                
                if (po != null)
                {
                    AlfaControlDefArray butArray = view.GetControlsByType("Button");
                    bool hasButton = false;
                    foreach (AlfaControlDef et in butArray)
                    {
                        if (et.SubType == "OpenDiagram")
                        {
                            hasButton = true;
                            break;
                        }
                    }

                    if (hasButton)
                    {
                        bool found = false;
                        // Checks whether the diagram's Source matches the name of a presentation
                        // object in the report's own view. For example, Source X with a
                        // presentation object named X prints Internal PO: X, and otherwise the
                        // line reads PO: X.
                        foreach (var vpo in view.PresentationObjects)
                        {
                            if (vpo.Name == po.Source)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            sb.AppendLine($"Report: {report.Name}\t\t\t\t\t Internal PO: {po.Source}");
                        }
                        else
                        {
                            sb.AppendLine($"Report: {report.Name}\t\t\t\t\t PO: {po.Source}");
                        }  
                    }
                }
            }          
        }


        // The whole text is written as a single ERROR-level entry through the design manager's
        // tracer.
        aHelper.DesignManager.Tracer.LogWriter.Write(AlfaLogEntryType.ERROR, sb.ToString());
    }
}
