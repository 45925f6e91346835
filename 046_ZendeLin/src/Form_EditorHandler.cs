/*
 * Builds a dialog for adding a publication control to the report selected in a designer. When the
 * view opens it caches every control definition of that report's view definition. Three data
 * callbacks then fill combo lists from that cache: master presentations, pages and a fixed set of
 * dock positions. On confirmed exit the chosen master, page and dock are handed to the report and
 * the designer is told it changed. A second namespace block holds a debugger that pairs a model
 * source with an export/import scheme, plus a helper that ties a table name to an optional class.
 */
using System;
using PrideRen;
using AlfaCore;
using QuanoLix;
using ZendeLin.Expand;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PublicationControlDialogHandler : AlfaExecutable
    {
        /// <summary>
        /// Shared cache filled by OnEnterView and read by OnGetMasterControls and OnGetPages, so
        /// the view must be entered first; while it is null those callbacks disable their control.
        /// </summary>
        private AlfaControlDefArray allControls = null;

        public PublicationControlDialogHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView){
            try
            {
                // The designer comes from a presentation design tree's Designer when that is a
                // ReportDesigner, otherwise from a survey designer's ReportDesigner property.
                ReportDesigner reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                if (reportDesigner == null && aView.Activator is AlfaSurveyDesigner)
                {
                    reportDesigner = (aView.Activator as AlfaSurveyDesigner).ReportDesigner;
                }
                // The report being edited is the Tag of the node currently selected in the
                // designer.
                AlfaReport report = reportDesigner.SelectedNode.Tag as AlfaReport;
                if (report.ViewDef != null)
                {
                    allControls = report.ViewDef.GetAllControls();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded on the view's error state instead of propagating, and
                // the same pattern is used by every handler here.
                aView.ErrorState.Set(ex, AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMasterControls(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (allControls != null)
                {
                    string firstMaster = "";
                    AlfaStrArray ids = new AlfaStrArray();
                    AlfaStrArray texts = new AlfaStrArray();
                    for (int i = 0; i < allControls.Count; i++)
                    {
                        AlfaControlDef ctrlDef = allControls[i];
                        // Masters are controls of type Presentation whose subtype is not
                        // Publication; for example, subtype Chart named p1 yields id p1 and text
                        // "Chart (p1)".
                        if (ctrlDef.Type.Equals("Presentation") && !ctrlDef.SubType.Equals("Publication"))
                        {
                            // Only the name of the first matching presentation is kept.
                            if (firstMaster == "")
                            {
                                firstMaster = ctrlDef.Name;
                            }
                            string txt = ctrlDef.SubType + " (" + ctrlDef.Name +")";
                            AlfaToString x = new AlfaToString(aCtrl.Name, txt);
                            ids.Add(ctrlDef.Name);
                            texts.Add(txt);
                        }
                    }
                    if(ids.Count > 0)
                    {
                        // ids and texts are parallel arrays, so the entry at index i in one
                        // belongs to index i in the other.
                        aCtrl.DataSet = Cntx.CreateStringDataSet(ids, texts, true, true);
                        aCtrl.DataSet.Select(0, true);
                        // With exactly one master, selecting by its name picks the same entry as
                        // row 0 above.
                        if(firstMaster != "" && ids.Count == 1)
                        {
                            aCtrl.DataSet.Select(firstMaster, true);
                        }

                    }
                    else
                    {
                        // No presentation qualified, so the list is disabled rather than left
                        // empty.
                        aCtrl.Enabled = false;
                    }
                    
                }
                else
                {
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPages(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (allControls != null)
                {
                    AlfaStrArray ids = new AlfaStrArray();
                    AlfaStrArray texts = new AlfaStrArray();
                    for (int i = 0; i < allControls.Count; i++)
                    {
                        AlfaControlDef ctrlDef = allControls[i];
                        // Only controls of type Page are listed, shown as caption followed by name
                        // in parentheses.
                        if (ctrlDef.Type.Equals("Page"))
                        {
                            string txt = ctrlDef.Caption + " (" + ctrlDef.Name + ")";
                            ids.Add(ctrlDef.Name);
                            texts.Add(txt);
                        }
                    }
                    if (ids.Count > 0)
                    {
                        aCtrl.DataSet = Cntx.CreateStringDataSet(ids, texts, true, true);
                        aCtrl.DataSet.Select(0, true);
                    }
                    else
                    {
                        aCtrl.Enabled = false;
                    }
                }
                else
                {
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDock(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Five fixed dock names split on commas; Select(0) makes Bottom the default
                // choice.
                AlfaStrArray dockStrs = new AlfaStrArray("Bottom,Top,Left,Right,Fill", ',');
                aCtrl.DataSet = Cntx.CreateStringDataSet(dockStrs, true, true, false);
                aCtrl.DataSet.Select(0, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When bRes is false the dialog was not confirmed and the report is left untouched.
            if (bRes)
            {
                try
                {
                    ReportDesigner reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                    if (reportDesigner == null && aView.Activator is AlfaSurveyDesigner)
                    {
                        reportDesigner = ((AlfaSurveyDesigner)aView.Activator).ReportDesigner;
                    }
                    // The report is located the same way as in OnEnterView, because no reference
                    // to it is kept between the two calls.
                    AlfaReport report = reportDesigner.SelectedNode.Tag as AlfaReport;
                    if (report.ViewDef != null)
                    {
                        // The chosen values are read from the view context under the names
                        // cmbMaster, cmbPage and cmbDock.
                        string master = aView.GetCntxStrValue("cmbMaster");
                        string page = aView.GetCntxStrValue("cmbPage");
                        string dock = aView.GetCntxStrValue("cmbDock");
                        report.AddPublicationcontrol(report.ViewDef, master, page, dock);
                        // The designer is notified only after the control has been added to the
                        // report's view definition.
                        reportDesigner.SetChanges(report);

                    }
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }//class
}//ns
// ####################


namespace ZendeLin
{
    /**
     * Klasa wykonuje debugowanie procesu exportu / importu
     * */
    public class ADIF_Debugger
    {
        /// <summary>
        /// Model source whose context receives the log writer in CreateLogFile.
        /// </summary>
        AlfaModelSource ms;
        ADIF_Arguments args;
        /// <summary>
        /// The scheme's runtime type decides between import and export in CmStartDebug.
        /// </summary>
        ADIF_Scheme scheme;

        /**
         * Kontruktor klasy debuggera
         * @param aMS - referencja na obiekt TorlafenModelSource
         * @param aScheme - referencja na debugowany obiekt schematu klasy ADIF_Scheme
         * */
        public ADIF_Debugger(AlfaModelSource aMS, ADIF_Scheme aScheme)
        {
            ms = aMS;
            scheme = aScheme;
            // Fresh arguments start with Scheme set to the scheme's name; assigning ImportArgs
            // later replaces this object, including that name.
            args = new ADIF_Arguments();
            args.Scheme = aScheme.Name;
        }//ctor

        public ADIF_Arguments ImportArgs
        {
            get { return args; }
            set { args = value; }
        }//prop ImportArgs

        /**
         * Metoda tworzy plik loga w obszarze temp katalogu użytkownika
         * */
        private void CreateLogFile()
        {
            AlfaLogWriter log = new AlfaLogWriter();
            log.IsAppendMode = false;
            log.IsAutoFlush = true;
            // The log goes to a temp file; with append mode off each open starts it afresh, and
            // auto-flush writes every entry as it is made.
            string fName = AlfaRunTimeEnv.GetTmpPhysFileName("ADIF_LOG.log");
            log.Open(fName);
            // Attaching the writer to the model source context lets logging done through that
            // context land in this file.
            ms.Context.LogWriter = log;
        }//void CreateLogFile

        /**
         * Metoda rozpoczyna debugowanie procesu exportu/importu
         * */
        public void CmStartDebug(PresentationEvent ev)
        {
            // Any scheme that is not an ADIF_ImportScheme takes the export path.
            if (scheme is ADIF_ImportScheme)
            {
                StartDebugImport(ev);
            }//if
            else
            {
                StartDebugExport(ev);
            }//else
        }//void StartDebug

        /**
         * Metoda rozpoczyna debugowanie procesu exportu
         * */
        private void StartDebugExport(PresentationEvent ev)
        {
           
        }//void StartDebugExport

        /**
         * Metoda rozpoczyna debugowanie procesu importu
         * */
        private void StartDebugImport(PresentationEvent ev)
        {

        }//void StartDebugImport
    }//class

    /**
     * Klasa pomocnicza, reprezentująca tabelę jako klasę do sprawdzenia w środowisku
     * */ 
    class ADIF_Debug_Table
    {
        /// <summary>
        /// Stays null when the instance is built from a table name alone.
        /// </summary>
        AlfaClass alfaClass = null;
        String name = "";

        /**
         * Konstruktor klasy ADIF_Debug_Table
         * @param aClass - referencja na wskazaną klasę
         * */ 
        internal ADIF_Debug_Table(AlfaClass aClass)
        {
            alfaClass = aClass;
            // The table name is taken from the class's DBTableName.
            name = aClass.DBTableName;
        }//ctor
        
        internal ADIF_Debug_Table(String aName)
        {
            name = aName;
        }

        /**
         * Metoda dostępowa do klasy
         * @return klasa lub null
         * */ 
        internal AlfaClass Class
        {
            get { return alfaClass; }
        }//prop Class

        /**
         * Metoda dostępowa do nazwy tabeli
         * @return nazwa tabeli lub String.Empty
         * */ 
        internal String Name
        {
            get { return name; }
        }//prop Name
    }//class
}//ns
