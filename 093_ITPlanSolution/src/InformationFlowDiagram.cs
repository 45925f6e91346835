/*
 * Two presentation handlers for information-flow diagrams. InformationFlowDiagram extends
 * ObjectNavigationDiagram: Init copies node and link thresholds and display parameters from the
 * context reference into fields. OnGetData then adds a one-time threshold warning and a
 * "SaveObjectLayout" button, and OnExecuteAction handles that button by storing the layout
 * parameters for the current user and base object. InformationFlowStaticDiagram reloads its
 * diagram through DiagramViewManager on every data request, using an aggregation flag that an
 * "ActivateAggregation" action sets and the next load clears. Static CreateDiagramContext helpers
 * build an InformationFlowDiagramContext and attach it to a diagram engine.
 */
using QuanoLix.Cryptography;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class InformationFlowDiagram : ObjectNavigationDiagram
    {

        /// <summary>
        /// Settings key shared by WriteObjectLayout, ReadObjectLayout and
        /// ReadObjectLayoutToContext, so changing it makes layouts saved under the old key
        /// unreachable.
        /// </summary>
        private const string LayoutSettingsKey = "IFDigramLayout";

        protected InformationFlowDiagramContext ifdContext;
        protected UserItemSizeDef itemSizeDef;
        protected int maxNodeCount;
        protected int maxLinkCount;
        /// <summary>
        /// When true, the next OnGetData shows the warning caption and clears the flag, so each set
        /// of the flag yields exactly one warning.
        /// </summary>
        protected bool bShowThresholdWarning;
        /// <summary>
        /// Maps a class id, as returned by Cntx.GetClassId, to the toolbox source used for that
        /// connection class; filled by CreateSourceDictionary.
        /// </summary>
        protected Dictionary<int, string> sourceDict;
        protected bool bProposedEnabled;

        // Diagram params
        protected string diagramFormat = "";
        protected bool bLandscape = true;
        protected string itemSizeDefName = "";
        // View definition
        protected string viewType = "";
        protected bool bCheckViewOptionsMenu = true;
        protected QuanoLix.AlfaReference diagramViewRef = QuanoLix.AlfaReference.Empty;

        /// <summary>
        /// Toolbox source used for every node when the item size definition is Tiny; the node's own
        /// source then only lends its colours through SetTinyAttributes.
        /// </summary>
        protected string tinySource = "ReportItems:TinyItem";
        protected bool bActiveObjectLayout = true;

        protected string defConSource = "ConnectionItem:ConnectionDot";


        public InformationFlowDiagram()
        {
        }

        /// <summary>
        /// Placeholder {0} takes the node count and {1} the link count, so (200, 500) reads "more
        /// than 200 nodes or more than 500 links".
        /// </summary>
        public static string GetThresholdWarningMessage(int aNodeCount, int aLinkCount)
        {
            return String.Format(SolTr.Translate("The diagram you requested contains more than {0} nodes or more than {1} links. The number of objects in the diagram has been reduced accordingly to provide for a timely response."),
                aNodeCount, aLinkCount);
        }

        /// <summary>
        /// Order matters: ifdContext must be initialised before the thresholds and GetItemSizeDef
        /// are read from its IFDef. Every call overwrites the layout fields from the context
        /// reference.
        /// </summary>
        protected virtual void Init(AlfaPresentationDiagram anObject)
        {
            QuanoLix.AlfaReference contextRef = anObject.ContextReference;
            ifdContext = new InformationFlowDiagramContext(this.Cntx);
            ifdContext.Init(contextRef);
            maxNodeCount = ifdContext.IFDef.NodeNumberThreshold;
            maxLinkCount = ifdContext.IFDef.LinkNumberThreshold;

            anObject.LayouterDefName = this.Cntx.GetStrValue(contextRef, "LayoutType");
            this.diagramFormat = this.Cntx.GetStrValue(contextRef, "DiagramFormat");
            this.bLandscape = this.Cntx.GetBoolValue(contextRef, "Landscape");
            this.itemSizeDefName = this.Cntx.GetStrValue(contextRef, "ItemSize");
            // May leave itemSizeDef null; CreateDiagramNode checks for null and then uses the
            // caller's source unchanged.
            this.itemSizeDef = ifdContext.IFDef.GetItemSizeDef(itemSizeDefName);
            this.viewType = this.Cntx.GetStrValue(contextRef, "ViewType");
            this.diagramViewRef = this.Cntx.GetRefValue(contextRef, "DiagramView");

            this.bProposedEnabled = AlfaCore.SolutionOptionsManager.GetOptions(Cntx).EnableProposedObjectHandling;
            CreateSourceDictionary();
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDiagram anObject)
        {
            // The base handler runs first, so the caption and button are added to the data it
            // produced.
            base.OnGetData(anObject);

            try
            {
                if (this.bShowThresholdWarning)
                {
                    anObject.CaptionBarString = GetThresholdWarningMessage(this.maxNodeCount, this.maxLinkCount);
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    this.bShowThresholdWarning = false;
                }

                // The button is only offered with a selected base object, because saved layouts
                // are keyed by BaseReference.
                if (this.bActiveObjectLayout && !anObject.BaseReference.IsEmpty)
                {
                    CreateSaveObjectLayoutButton(anObject);
                }
            }
            catch (System.Exception exc)
            {
                // Failures are recorded on the presentation object's error state instead of
                // propagating to the caller.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationDiagram anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Must match the button name set in CreateSaveObjectLayoutButton; any other action
                // goes to the base handler.
                if (anInfo.Name == "SaveObjectLayout")
                {
                    WriteObjectLayout(anObject);
                    anInfo.Message = SolTr.Translate("Layout data has been saved.");
                    // Refresh makes the presentation request data again, which runs OnGetData.
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        protected QuanoLix.AlfaDiagramUserItem CreateDiagramNode(QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaReference aRef, string aSource, QuanoLix.AlfaDRect aRect)
        {
            QuanoLix.AlfaDiagramUserItem uItem = null;
            if (this.itemSizeDef != null && this.itemSizeDef.Tiny)
            {
                uItem = aDiagram.CreateNode(aRef, this.tinySource, aRect);
                SetTinyAttributes(uItem, aSource);
            }
            else
            {
                uItem = aDiagram.CreateNode(aRef, aSource, aRect);
            }
            return uItem;
        }

        protected void SetTinyAttributes(QuanoLix.AlfaDiagramUserItem anObj, string aSource)
        {
            // Uses the toolbox diagram of the original source; if it is missing or has no
            // background shape, the tiny node keeps the look of tinySource.
            QuanoLix.AlfaDiagram originalDiag = this.Cntx.ModelSource.DiagramManager.GetToolboxItem(aSource);
            if(originalDiag != null && originalDiag.BackgroundShape != null)
            {
                anObj.PenAttr.Set(originalDiag.BackgroundShape.PenAttr);
                anObj.BackColor = originalDiag.BackgroundShape.BackColor;
                anObj.Shape.BackBrushType = originalDiag.BackgroundShape.BackBrushType;
                anObj.Shape.BackBrushDef.Set(originalDiag.BackgroundShape.BackBrushDef);
                anObj.VisibleBackgroundShape = true;
            }
        }

        protected void CreateSaveObjectLayoutButton(PrideRen.AlfaPresentationObject anObject)
        {
            // OnGetData runs on every refresh, so this check keeps the button from being added
            // more than once.
            if (anObject.FindButtonByName("SaveObjectLayout") == null)
            {
                QuanoLix.AlfaButton button = anObject.RootButton.CreateChildButton();
                button.Name = "SaveObjectLayout";
                button.Caption = SolTr.Translate("Save Layout");
                button.DisableInShowMode = false;
                button.Operation = ButtonOperation.Action;
                button.ApplyTo = "BaseInstance";
                button.Enabled = true;
                button.Picture = "Save";
                button.Hint = SolTr.Translate("Save the current layout settings for the selected object.");
                button.Transaction = false;
            }
        }

        protected void ReadObjectLayout(AlfaPresentationDiagram anObject)
        {
            // Reads the values saved for the current user and the selected object; an empty
            // collection leaves the values set by Init untouched.
            AlfaNameValueCollection vc = new AlfaCore.ArtifactSettingsManager(Cntx.ModelSource).ReadContentCollection(Cntx.ModelSource.User.Reference, anObject.BaseReference, LayoutSettingsKey);
            if (vc.Count > 0)
            {
                anObject.LayouterDefName = vc["LayoutType"];
                this.diagramFormat = vc["DiagramFormat"];
                // A Landscape value that XmlConvert cannot parse leaves bLandscape at its previous
                // value instead of failing the read.
                try
                {
                    this.bLandscape = System.Xml.XmlConvert.ToBoolean(vc["Landscape"]);
                }
                catch
                {
                }
                this.itemSizeDefName = vc["ItemSize"];
                this.itemSizeDef = ifdContext.IFDef.GetItemSizeDef(itemSizeDefName);
            }
        }

        protected void WriteObjectLayout(AlfaPresentationDiagram anObject)
        {
            AlfaNameValueCollection vc = new AlfaNameValueCollection();
            vc["LayoutType"] = anObject.LayouterDefName;
            vc["DiagramFormat"] = this.diagramFormat;
            // Written with XmlConvert so that the ToBoolean call in ReadObjectLayout parses it
            // back, e.g. true becomes "true".
            vc["Landscape"] = System.Xml.XmlConvert.ToString(this.bLandscape);
            vc["ItemSize"] = this.itemSizeDefName;
            new AlfaCore.ArtifactSettingsManager(Cntx.ModelSource).WriteContentCollection(Cntx.ModelSource.User.Reference, anObject.BaseReference, LayoutSettingsKey, vc);
        }

        /// <summary>
        /// Copies the saved values as raw strings into the given context reference, so a later Init
        /// that reads that reference picks up the stored layout; nothing is written when no layout
        /// was saved.
        /// </summary>
        public static void ReadObjectLayoutToContext(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aBaseReference, QuanoLix.AlfaReference aContextRef)
        {
            AlfaNameValueCollection vc = new AlfaCore.ArtifactSettingsManager(aCntx.ModelSource).ReadContentCollection(aCntx.ModelSource.User.Reference, aBaseReference, LayoutSettingsKey);
            if (vc.Count > 0)
            {
                aCntx.PutValue(aContextRef, "LayoutType", vc["LayoutType"]);
                aCntx.PutValue(aContextRef, "DiagramFormat", vc["DiagramFormat"]);
                aCntx.PutValue(aContextRef, "Landscape", vc["Landscape"]);
                aCntx.PutValue(aContextRef, "ItemSize", vc["ItemSize"]);
            }
        }

        /// <summary>
        /// Virtual so derived handlers can register further classes; Dictionary.Add throws if both
        /// class names yield the same id.
        /// </summary>
        protected virtual void CreateSourceDictionary()
        {
            this.sourceDict = new Dictionary<int, string>();
            this.sourceDict.Add(Cntx.GetClassId("InformationFlow"), "ConnectionItem:ConnectionDot");
            this.sourceDict.Add(Cntx.GetClassId("ProposedInformationFlow"), "ConnectionItem:IFP_Connection");
        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class InformationFlowStaticDiagram : AlfaExecutable
    {
        /// <summary>
        /// Set by the "ActivateAggregation" action and consumed by the next GetDiagram call.
        /// </summary>
        protected bool bAggregate;
        protected QuanoLix.AlfaReference diagramViewRef = QuanoLix.AlfaReference.Empty;

        public InformationFlowStaticDiagram()
        {
        }

        protected virtual void Init(AlfaPresentationDiagram anObject)
        {
            diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
        }

        protected virtual QuanoLix.AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject)
        {
            DiagramViewManager DVmanager = new DiagramViewManager(Cntx);

            AlfaDiagram diagram = DVmanager.LoadInformationFlowDiagram(anObject, anObject.BaseReference, anObject.ContextReference, diagramViewRef, bAggregate);
            // Cleared right after loading, so aggregation applies to one load only and the next
            // refresh shows the plain diagram.
            bAggregate = false;
            return diagram;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                // The diagram is cleared first, so if Init or loading throws, the object shows no
                // diagram rather than the previous one.
                anObject.Diagram = null;
                Init(anObject);
                QuanoLix.AlfaDiagram diagram = GetDiagram(anObject);
                anObject.Diagram = diagram;
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ActivateAggregation")
                {
                    // Only sets the flag; the aggregated diagram appears when OnGetData next runs
                    // GetDiagram.
                    bAggregate = true;
                }
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Both overloads build and initialise a context, install it as the engine's
        /// SemanticContext and return it; they differ only in whether Init also receives the
        /// presentation object.
        /// </summary>
        public static InformationFlowDiagramContext CreateDiagramContext(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaReference aContextRef)
        {
            InformationFlowDiagramContext ifdContext = new InformationFlowDiagramContext(aCntx);
            ifdContext.Init(aContextRef);
            aDiagram.Engine.SemanticContext = ifdContext;
            return ifdContext;
        }

        public static InformationFlowDiagramContext CreateDiagramContext(AlfaCore.IAlfaContext aCntx, PrideRen.AlfaPresentationObject anObject, QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaReference aContextRef)
        {
            InformationFlowDiagramContext ifdContext = new InformationFlowDiagramContext(aCntx);
            ifdContext.Init(anObject, aContextRef);
            aDiagram.Engine.SemanticContext = ifdContext;
            return ifdContext;
        }
    }

}
