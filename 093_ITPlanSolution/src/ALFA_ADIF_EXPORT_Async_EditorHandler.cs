/*
 * Builds the folder picker for an asynchronous ADIF export and turns the confirmed dialog into a
 * registered export event. OnGetPresentationData fills the picker through JSDocManager_UI and
 * keeps the result in dsIdoc, so the directory is read at most once per handler instance. When the
 * dialog is confirmed, OnExitView does several things in order. It reads the selected folder and
 * the view's scheme name, checks or generates the target file name, and builds ADIF_Arguments.
 * From these it creates an AEMF_AdifExportEventTemplate and registers it with the model's event
 * manager, which runs it later.
 */
using System;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ALFA_ADIF_EXPORT_Async_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Passed by ref to LoadDirectory, which resets it to 1 and raises it to the deepest row
        /// depth it creates.
        /// </summary>
        int TreeLevel = 1;
        /// <summary>
        /// Cached picker tree; once set, later OnGetPresentationData calls reuse it instead of
        /// reading the directory again.
        /// </summary>
        AlfaDataSet dsIdoc;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The cases compare against the display-string constants of FileLocationType_UI.
            switch (FileLocationType_UI.IDOCFolder)
            {
                // System file and folder modes show no tree: any existing dataset is emptied and
                // none is loaded.
                case FileLocationType_UI.SystemFile:
                case FileLocationType_UI.SystemFolder:
                    {
                        var ds = anObject.DataSet;
                        if (ds != null)
                        {
                            ds.Clear();
                        }
                    }
                    break;

                // loadFile true: documents are listed as leaf rows alongside folders.
                case FileLocationType_UI.IDOCFile:
                    {
                        if (dsIdoc != null)
                        {
                            anObject.DataSet = dsIdoc;
                        }
                        else
                        {
                            IDocManagerConfig config = new IDocManagerConfig(Cntx.ModelSource);
                            config.Init();
                            // If the model has a use case named ADIFJobAsyncExport, only its
                            // folders become top-level nodes. Otherwise the whole folder tree is
                            // shown. If several use cases share the name, the first one is used.
                            IDocUseCase oUseCase = config.UseCases.FirstOrDefault(s => s.Name.Equals("ADIFJobAsyncExport"));
                            if (oUseCase == null)
                            {
                                dsIdoc = JSDocManager_UI.LoadDirectory(Cntx, ref TreeLevel, true);
                            }
                            else
                            {
                                dsIdoc = JSDocManager_UI.LoadDirectory(Cntx, ref TreeLevel, true, oUseCase);
                            }
                            anObject.DataSet = dsIdoc;
                        }
                    }
                    break;

                // Same loading as the IDOCFile case, but with loadFile false, so only folders
                // appear.
                case FileLocationType_UI.IDOCFolder:
                    {
                        if (dsIdoc != null)
                        {
                            anObject.DataSet = dsIdoc;
                        }
                        else
                        {
                            IDocManagerConfig config = new IDocManagerConfig(Cntx.ModelSource);
                            config.Init();
                            IDocUseCase oUseCase = config.UseCases.FirstOrDefault(s => s.Name.Equals("ADIFJobAsyncExport"));
                            if (oUseCase == null)
                            {
                                dsIdoc = JSDocManager_UI.LoadDirectory(Cntx, ref TreeLevel, false);
                            }
                            else
                            {
                                dsIdoc = JSDocManager_UI.LoadDirectory(Cntx, ref TreeLevel, false, oUseCase);
                            }
                            anObject.DataSet = dsIdoc;
                        }
                    }
                    break;

                default:
                    break;
            }
            // Single selection in the UI, because OnExitView uses only the first selected row.
            anObject.MultiSelect = false;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is validated or registered unless the dialog was confirmed; base.OnExitView
            // also runs only in that case.
            if (bRes)
            {
                base.OnExitView(aView, bRes);

                // The view must contain a control named PresentationIdoc whose presentation object
                // is an AlfaPresentationDataSet, or this cast throws.
                AlfaPresentationDataSet presIdoc = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("PresentationIdoc")).PresentationObject;
                AlfaRefArray refIdocs = new AlfaRefArray();
                if (presIdoc.DataSet != null)
                {
                    refIdocs = presIdoc.DataSet.GetSelection();
                }
                AlfaReference refIdoc = null;
                // An empty selection leaves refIdoc null, and adifArgs.IDocFolder is then never
                // set.
                if (refIdocs.Count > 0)
                {
                    refIdoc = refIdocs[0];
                }

                string schemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");

                // An unknown scheme aborts here, before any file name is checked or event built.
                ADIF_Scheme oAdifScheme = ADIF_SchemeManager.ReadScheme(Cntx, schemeName);
                if (oAdifScheme == null)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The ADIF scheme '{0}' was not found."), schemeName));
                }

                string fileNameBase = Cntx.GetStrValue(aView.BaseReference, "FileNameBase");

                // check
                if (!string.IsNullOrEmpty(fileNameBase))
                {
                    // Only a name without a dot passes both checks. "export" passes and becomes
                    // "export.zip". "export.txt" fails the extension check. "export.zip" passes
                    // the extension check, but its Name still contains a dot, so it is rejected
                    // too.
                    FileInfo fi = new FileInfo(fileNameBase);
                    if (!string.IsNullOrEmpty(fi.Extension) && fi.Extension.Trim().ToLower() != ".zip")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Invalid file name: '{0}'."), fileNameBase));
                    }

                    if (fi.Name.Contains("."))
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Invalid file name: '{0}'."), fileNameBase));
                    }

                    // The allowlist is checked on the final name with ".zip" appended, so the zip
                    // extension itself must be allowed.
                    fileNameBase += ".zip";

                    if (!DownloadManager.GetFileExtensionList(Cntx.ModelSource).IsExtensionAllowed(fileNameBase))
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("File type not allowed: '{0}'."), fileNameBase));
                    }
                }
                else
                {
                    // With no name given, the name is built from the scheme, a yyyyMMddHHmmss
                    // local timestamp and a new AlfaGuid, so repeated exports of one scheme get
                    // distinct names.
                    fileNameBase = schemeName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + AlfaGuid.New() + ".zip";
                }

                // These arguments feed CreateAdifExportEventTemplate; IDocFile carries only the
                // file name and IDocFolder the PATH of the selected node.
                ADIF_Arguments adifArgs = new ADIF_Arguments();
                adifArgs.Scheme = schemeName;
                adifArgs.Verbose = Cntx.GetBoolValue(aView.BaseReference, "Verbose");
                adifArgs.IDocFile = fileNameBase;
                if (!AlfaReference.IsNullOrEmpty(refIdoc))
                {
                    adifArgs.IDocFolder = Cntx.GetStrValue(refIdoc, "PATH");
                }

                // create adif export event
                AEMF_AdifExportEventTemplate _oExportEvent = ADIF_SchemeManager.CreateAdifExportEventTemplate(oAdifScheme, adifArgs);
                // Properties set after creation take the values from the view, over whatever the
                // template factory put there.
                _oExportEvent.Scheme = schemeName;
                _oExportEvent.Verbose = Cntx.GetBoolValue(aView.BaseReference, "Verbose");
                _oExportEvent.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
                _oExportEvent.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
                // The event is not executed by this handler. It is registered as active with
                // ExecuteImmediately false, and FinishExternally leaves its completion to be
                // signalled outside this code.
                _oExportEvent.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishExternally;
                _oExportEvent.WithoutCommit = Cntx.GetBoolValue(aView.BaseReference, "WithoutCommit");
                _oExportEvent.ExecuteImmediately = false;
                _oExportEvent.State = DefStates.Active;
                _oExportEvent.SupportResulFeedback = true;

                if (oAdifScheme != null)
                {
                    // Priority and exclusive database access come from the scheme definition, not
                    // from the view.
                    _oExportEvent.Priority = oAdifScheme.Priority;
                    _oExportEvent.ExclusiveDbAccess = oAdifScheme.ExclusiveDbAccess;
                }
                // Registration comes last, so the event is registered only after every property
                // above is set.
                Cntx.ModelSource.EventManager.RegisterEvent(new EventRegisterInfo(_oExportEvent));
            }
        }
    }
}
