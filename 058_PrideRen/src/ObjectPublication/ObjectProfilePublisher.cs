/*
 * Publishes one model object into an exported document. After the base class prepares the context,
 * a header and an attribute table come first. Then each view, report or workspace linked from the
 * object's content menu is rendered into the exporter, and the saved file is stored against the
 * object. PPTX output is handed to PowerPointPublisher instead. Page orientation and section
 * headings depend on instance fields shared by the helpers, so the order in which entries are
 * published decides where page breaks and headings appear. A parallel path only initializes the
 * same views to record which database tables they would use.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaBinaryExport;
using AlfaCore.DatabaseTableUsageModel;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using PrideRen;
using ObdaLix;


namespace PrideRen.ObjectPublication
{
    public class ObjectProfilePublisher : ObjectPublisherBase, IObjectPublisher
    {
        /// <summary>
        /// Set when an item uses an orientation other than Landscape or Portrait.
        /// ProcessCustomOrientation then puts the next item on a new page and clears the flag.
        /// </summary>
        protected bool binsertPage = false;

        /// <summary>
        /// Orientation of the previously published item, compared with currCstmOrient to decide on
        /// a page break. PublishGeneralContent also uses it to check that the listed attributes
        /// share one orientation.
        /// </summary>
        protected string prevCstmOrient = "";
        protected string currCstmOrient = "";
        /// <summary>
        /// True until the first nested item of a workspace section is exported, so that item gets
        /// the button hint as a section heading. PublishObject sets it back to true after each
        /// top-level entry.
        /// </summary>
        protected bool bFirstItemOnSection = true;
        /// <summary>
        /// Cleared once any table or picture has been appended. While it is true, an orientation
        /// change does not force a page break. Nothing in this class sets it back to true.
        /// </summary>
        protected bool bVeryFirstItem = true;

        public ObjectProfilePublisher(IAlfaContext aCntx) : base(aCntx) { }

        /// <summary>
        /// Writes the header line and the attribute table. Returns false when the object's header
        /// query yields no rows, which makes the publish methods stop with an empty result. It
        /// reads objInst and docInfo from the base class and updates the orientation fields, so it
        /// must run before any entry is published.
        /// </summary>
        private bool PublishGeneralContent(IBinaryExporter export, AlfaReference anObjRef, AlfaPresentationProfile aPresProfile)
        {
            QuanoLix.ObjectProfileDef profileDef = aPresProfile.ObjectView.ObjectViewDef.GetProfileDef();

            if (profileDef != null)
            {
                AlfaProfileView alfaPView = new AlfaProfileView(cntx.ModelSource, objInst, profileDef);

                AlfaViewCstm alfaVECstm = alfaPView.ProfileCstm;
            }

            String aHeaderString = "";

            String aDescr = cntx.ModelSource.Solution.GetClassFormatString(objInst.ClassAndStereotypeName);

            AlfaStrArray Aparams = new AlfaStrArray();

            // The class format string becomes a parameter list: element 0 is the query passed to
            // GetDataSet, and element 1, if present, is a translated header template.
            Aparams.Set(aDescr);

            if (Aparams.Count > 0)
            {
                if (Aparams.Count > 1)
                {
                    aHeaderString = Aparams[1];
                    aHeaderString = Tr.TranslateMM(aHeaderString);
                }


                // An empty result ends publication here, before anything has been appended to the
                // exporter.
                AlfaDataSet res = cntx.GetDataSet(anObjRef, Aparams[0], "");

                if (res.Count == 0)
                {
                    return false;
                }

                // GetFormatImage fills the template from the first row's columns. With a single
                // parameter, the template passed is the empty string.
                aHeaderString = res.GetFormatImage(0, res.Columns, aHeaderString);

                aHeaderString = aHeaderString.Trim();
            }


            // A blank header, including the case where the format string yields no parameters,
            // writes nothing.
            if (aHeaderString != "")
            {
                export.AppendText(aHeaderString);
                export.AddParagraph();
            }

            // The attribute table is built only when the document customization returns a profile
            // entry.
            AlfaViewEntryCstm alfaVEC = docInfo.DocCstm.GetProfileCstm();


            // picture section

            if (alfaVEC != null)
            {
                // Two string columns, with translated captions in the column info, hold one row
                // per published property.
                AlfaDataSet attrDS = cntx.CreateDataSet("", "");

                attrDS.AddColumn("Attribute", AlfaValueType.String, false);
                attrDS.AddColumn("Value", AlfaValueType.String, false);

                attrDS.Info = new AlfaDataSetInfo();
                attrDS.Info.CreateColInfo(Tr.TranslateMM("Attribute"), attrDS.GetColIndex("Attribute"));
                attrDS.Info.CreateColInfo(Tr.TranslateMM("Value"), attrDS.GetColIndex("Value"));


                AlfaProfileView alfaPView = new AlfaProfileView(cntx.ModelSource, cntx.GetInstance(anObjRef));

                // The block above allows profileDef to be null, so the loop checks it before
                // dereferencing it.
                for (int i = 0; profileDef != null && i < profileDef.Entries.Count; i++)
                {
                    // A group entry is expanded into its properties visible in the Profile view. A
                    // group that is not custom is checked under the name Attributes instead of its
                    // own name.
                    if (profileDef.Entries[i] is QuanoLix.ProfileGroupDef profGroupDef)
                    {
                        QuanoLix.ProfileGroupDef pd = (QuanoLix.ProfileGroupDef)profileDef.Entries[i];
                        string pname = pd.Name;
                        if (pd.IsCustom == false)
                        {
                            pname = "Attributes";
                        }

                        // The group's properties are considered only when the group name is in
                        // ExcludedControls, and each property only when its own name is there too.
                        if (alfaVEC == null || alfaVEC.ExcludedControls.Contains(pname))
                        {
                            ArrayList props = pd.GetProperties(AlfaShowType.Profile);
                            for (int j = 0; j < props.Count; j++)
                            {
                                ProfilePropertyDef profDef = (QuanoLix.ProfilePropertyDef)props[j];
                                if (alfaVEC != null && alfaVEC.ExcludedControls.Contains(profDef.Name))
                                {

                                    // A property with no orientation of its own inherits the
                                    // previous one. A different explicit orientation after the
                                    // first property of the group aborts publication with an
                                    // AlfaSolutionException; for example, captions set to Portrait
                                    // then Landscape throw on the second.
                                    currCstmOrient = docInfo.GetOrientation(profDef.Caption);

                                    if (currCstmOrient == "")
                                        currCstmOrient = prevCstmOrient;

                                    if (j != 0 && prevCstmOrient != currCstmOrient)
                                        throw new AlfaSolutionException(Tr.Translate("You have set up a different orientation for some attributes." + "\r\n" +
                                            " Attributes can be published only in a continuous data set." + "\r\n" + "Please correct your input and try again."));

                                    prevCstmOrient = currCstmOrient;

                                    AlfaDataSetRow attrRow = attrDS.AddEmptyRow();

                                    // The value comes from the profile view built for the
                                    // referenced instance, already formatted as a string.
                                    string aValue = alfaPView.GetPropertyStringValue(objInst, profDef);

                                    attrRow.Values[attrDS.GetColIndex("Attribute")].Set(Tr.TranslateMM(profDef.Caption));
                                    attrRow.Values[attrDS.GetColIndex("Value")].Set(aValue);
                                }
                            }
                        }

                    }
                    else
                    {
                        // An entry that is not a group is cast directly to a property definition
                        // and follows the same orientation rule, counted against the top-level
                        // index i.
                        QuanoLix.ProfilePropertyDef profDef = (QuanoLix.ProfilePropertyDef)profileDef.Entries[i];
                        if (alfaVEC != null && alfaVEC.ExcludedControls.Contains(profDef.Name))
                        {

                            currCstmOrient = docInfo.GetOrientation(profDef.Caption);

                            if (currCstmOrient == "")
                                currCstmOrient = prevCstmOrient;

                            if (i != 0 && prevCstmOrient != currCstmOrient)
                                throw new AlfaSolutionException(Tr.Translate("You have set up a different orientation for some attributes." + "\r\n" +
                                    " Attributes can be published only in a continuous data set." + "\r\n" + "Please correct your input and try again."));

                            prevCstmOrient = currCstmOrient;
                            AlfaDataSetRow attrRow = attrDS.AddEmptyRow();

                            string aValue = alfaPView.GetPropertyStringValue(objInst, profDef);

                            attrRow.Values[attrDS.GetColIndex("Attribute")].Set(Tr.TranslateMM(profDef.Caption));
                            attrRow.Values[attrDS.GetColIndex("Value")].Set(aValue);
                        }
                    }

                }

                // For a non-blank Attributes setting, prev gets the same value that
                // ProcessCustomOrientation will compute, so the table itself does not trigger an
                // orientation page break. A pending binsertPage still does.
                prevCstmOrient = docInfo.GetOrientation("Attributes");

                if (prevCstmOrient == "")
                    prevCstmOrient = docInfo.PageOrientation;

                ProcessCustomOrientation("Attributes", export);

                export.AppendText(Tr.Translate("Attributes"), docInfo.PageViewNameFont);
                export.AppendTable(attrDS);

                // From here on, orientation changes between items insert page breaks.
                bVeryFirstItem = false;
            }

            return true;
        }

        /// <summary>
        /// Adds page numbers and saves to the publication path. The path returned by SaveExporter
        /// is the one stored against the object.
        /// </summary>
        private AlfaCore.AlfaRefImage CompletePublication(IBinaryExporter export, QuanoLix.AlfaReference anObjRef)
        {
            export.AddPageNumbers();

            string aFileName = GetPublicationFilePath(export.DefaultFileExtension);

            aFileName = SaveExporter(export, aFileName);

            return StoreIDOC(aFileName, anObjRef);
        }

        /// <summary>
        /// This maps a menu button tag to its document customization entry. Workspaces map to
        /// workspaces, view definitions to graphic views, and reports to reports. Any other tag, including
        /// null, gives null.
        /// </summary>
        AlfaViewEntryCstm GetViewEntryCastomizationForButtonTag(object aTag)
        {
            var thisDocReport = docInfo.DocCstm.Entries;

            if (aTag is QuanoLix.AlfaWorkSpaceDef workSpaceDef)
                return thisDocReport.Find(workSpaceDef.Name, AlfaViewEntry.Types.Workspace);
            if (aTag is QuanoLix.AlfaViewDef viewDef)
                return thisDocReport.Find(viewDef.Name, AlfaViewEntry.Types.GraphicView);
            if (aTag is AlfaCore.AlfaReport report)
                return thisDocReport.Find(report.Name, AlfaViewEntry.Types.Report);

            return null;
        }

        /// <summary>
        /// Returns an empty AlfaRefImage when preparation fails or the object has no header data.
        /// Otherwise it publishes the general content, then each menu entry in menu order, and
        /// returns the stored document.
        /// </summary>
        public virtual AlfaRefImage PublishObject(QuanoLix.AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aSerializedDocInfo)
        {
            if (!PreparePublishing(anObjRef, aPresProfile, aSerializedDocInfo))
                return new AlfaRefImage();
            
            // PPTX documents are produced by PowerPointPublisher from this publisher's prepared
            // state, bypassing the binary exporter.
            if (docInfo.DocumentType == "PPTX")
            { 
                var pptxPublisher = new PowerPointPublisher(this);
                return pptxPublisher.PublishCurrentObject(aPresProfile);
            }

            // The exporter is disposed on every exit from this block, including the early return.
            using (IBinaryExporter export = GetExporter(aPresProfile))
            {
                if (!PublishGeneralContent(export, anObjRef, aPresProfile))
                    return new AlfaRefImage();

                AlfaButton rootBtn = aPresProfile.View.ObjectView.ContentRoot;

                for (int i = 0; i < rootBtn.MenuItems.Count; i++)
                {
                    AlfaButton wsBtn = rootBtn.MenuItems[i];

                    QuanoLix.AlfaViewEntryCstm docEntryCstm = GetViewEntryCastomizationForButtonTag(wsBtn.Tag);

                    if (docEntryCstm != null)
                    {
                        // The top-level entry is published as flat. For a workspace,
                        // CreateViewForEntry gives null, so nothing is written for it; its child
                        // entries follow with bFlatEntry false.
                        PublishEntry(docEntryCstm, wsBtn, export, true);
                        // Resetting here means the first child of this workspace that exports
                        // content gets the button hint as its heading.
                        bFirstItemOnSection = true;

                        if (docEntryCstm.EntryType == AlfaViewEntry.Types.Workspace)
                            for (int j = 0; j < docEntryCstm.Entries.Count; j++)
                            {
                                QuanoLix.AlfaViewEntryCstm cstm = docEntryCstm.Entries[j];

                                PublishEntry(cstm, wsBtn, export, false);
                            }
                    }
                }

                return CompletePublication(export, anObjRef);
            }
        }

        /// <summary>
        /// Runs the same preparation as publishing and returns an empty usage object if it fails.
        /// Nothing is exported.
        /// </summary>
        public DatabaseTablesUsage GetPublishingObjectDatabaseTablesUsage(QuanoLix.AlfaReference anObjRef,
            AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings)
        {
            var res = new DatabaseTablesUsage();
            if (!PreparePublishing(anObjRef, aPresProfile, aXmlSerializedPublicationSettings))
                return res;
            CollectTablesUsage(aPresProfile, res);

            return res;
        }

        /// <summary>
        /// Initializes each menu entry's view, and for workspaces each child's view, without
        /// fetching data while AlfaReport collects table usage into aTableUsage. The finally block
        /// stops collection even if a view initialization throws.
        /// </summary>
        protected virtual void CollectTablesUsage(AlfaPresentationProfile aPresProfile, DatabaseTablesUsage aTableUsage)
        {
            AlfaCore.AlfaReport.StartCollectingTableUsage(aTableUsage);
            try
            {
                var viewCstms = aPresProfile.View.ObjectView.ContentRoot.MenuItems.Cast<AlfaButton>()
                    .Select(btn => GetViewEntryCastomizationForButtonTag(btn.Tag)).Where(ent => ent != null);
                foreach (var docEntryCstm in viewCstms)
                {
                    var entryView = CreateViewForEntry(docEntryCstm);
                    // Each view is disposed right after its initialization.
                    if (entryView != null)
                        using (entryView)
                            InitViewWithoutGetData(entryView);

                    if (docEntryCstm.EntryType != AlfaViewEntry.Types.Workspace) 
                        continue;

                    var entryViews = docEntryCstm.Entries.Cast<QuanoLix.AlfaViewEntryCstm>().Select(CreateViewForEntry)
                        .Where(v => v != null);
                    foreach (var viewEntryCstm  in entryViews)
                    {
                        using (viewEntryCstm)
                            InitViewWithoutGetData(viewEntryCstm);
                    }
                }
            }
            finally
            {
                AlfaCore.AlfaReport.StopCollectingTableUsage();
            }
        }       

        /// <summary>
        /// Async counterpart of PublishObject with the same order and early returns. Entries are
        /// awaited one at a time, so the shared orientation and heading fields are updated in
        /// sequence.
        /// </summary>
        public virtual async Task<AlfaRefImage> PublishObjectAsync(QuanoLix.AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aSerializedDocInfo)
        {
            if (!PreparePublishing(anObjRef, aPresProfile, aSerializedDocInfo))
                return new AlfaRefImage();
            
            if (docInfo.DocumentType == "PPTX")
            { 
                var pptxPublisher = new PowerPointPublisher(this);
                return await pptxPublisher.PublishCurrentObjectAsync(aPresProfile);
            }

            using (IBinaryExporter export = GetExporter(aPresProfile))
            {
                if (!PublishGeneralContent(export, anObjRef, aPresProfile))
                    return new AlfaRefImage();

                AlfaButton rootBtn = aPresProfile.View.ObjectView.ContentRoot;

                for (int i = 0; i < rootBtn.MenuItems.Count; i++)
                {
                    AlfaButton wsBtn = rootBtn.MenuItems[i];

                    QuanoLix.AlfaViewEntryCstm docEntryCstm = null;

                    // Same tag-to-entry mapping as GetViewEntryCastomizationForButtonTag.
                    if (wsBtn.Tag is QuanoLix.AlfaWorkSpaceDef)
                        docEntryCstm = docInfo.DocCstm.Entries.Find(((QuanoLix.AlfaWorkSpaceDef)wsBtn.Tag).Name, AlfaViewEntry.Types.Workspace);
                    else
                        if (wsBtn.Tag is QuanoLix.AlfaViewDef)
                        docEntryCstm = docInfo.DocCstm.Entries.Find(((QuanoLix.AlfaViewDef)wsBtn.Tag).Name, AlfaViewEntry.Types.GraphicView);
                    else
                        if (wsBtn.Tag is AlfaReport)
                        docEntryCstm = docInfo.DocCstm.Entries.Find(((AlfaReport)wsBtn.Tag).Name, AlfaViewEntry.Types.Report);

                    if (docEntryCstm != null)
                    {
                        await PublishEntryAsync(docEntryCstm, wsBtn, export, true);
                        bFirstItemOnSection = true;

                        if (docEntryCstm.EntryType == AlfaViewEntry.Types.Workspace)
                            for (int j = 0; j < docEntryCstm.Entries.Count; j++)
                            {
                                QuanoLix.AlfaViewEntryCstm cstm = docEntryCstm.Entries[j];

                                await PublishEntryAsync(cstm, wsBtn, export, false);
                            }
                    }
                }

                return CompletePublication(export, anObjRef);
            }
        }

        /// <summary>
        /// This returns null for excluded entries, unknown reports, entry types other than GraphicView
        /// or Report (workspaces included), missing definitions and invisible views. Callers treat
        /// null as "nothing to publish".
        /// </summary>
        protected AlfaView CreateViewForEntry(QuanoLix.AlfaViewEntryCstm entry)
        {
            // Excluded entries are checked first, so no manager lookup is made for them.
            if (entry.IsExcluded)
                return null;

            AlfaViewDef generalViewDef = null;

            switch (entry.EntryType)
            {
                case QuanoLix.AlfaViewEntry.Types.GraphicView:
                    generalViewDef = cntx.ModelSource.ViewManager.GetGraphicViewDef(entry.Name);
                    break;

                case QuanoLix.AlfaViewEntry.Types.Report:
                    AlfaReport aReport = cntx.ModelSource.ReportManager.GetReport(entry.Name);

                    if (aReport == null)
                        return null;

                    // Reports are published through a temporary view definition built from the
                    // report, and Visible is checked on that definition.
                    generalViewDef = aReport.CreateTmpView(cntx.ModelSource);
                    break;
            }

            if (generalViewDef == null || !generalViewDef.Visible) 
                return null;
            
            return new AlfaView(cntx.ModelSource, generalViewDef, generalViewDef.RunTimeIdStr);

        }

        /// <summary>
        /// Gives the view a GraphicView globals set and the object being published as its base
        /// reference, then initializes it without data. Both publishing and table-usage collection
        /// use it.
        /// </summary>
        protected void InitViewWithoutGetData(AlfaView aView)
        {
            aView.Globals = new QuanoLix.AlfaGlobalVars("GraphicView");
            aView.SetBaseReference(objRef);
            aView.InitWithoutGetData();
        }

        /// <summary>
        /// Initializes the view, finds the first control holding an AlfaPresentationObject, and
        /// switches it to publishing render settings with the legend kept inside before
        /// CompleteInit runs. Returns null without completing initialization when no control has
        /// one; otherwise returns the view's first presentation object after initialization.
        /// </summary>
        private AlfaPresentationObject GetPresentationObjectFromView(AlfaView aView)
        {
            InitViewWithoutGetData(aView);

            AlfaPresentationObject aPresObj = null;

            AlfaControlArray ctrlArr = aView.GetAllControls();
            for (int j = 0; j < ctrlArr.Count; j++)
            {
                IPresentationObject aPO = ctrlArr[j].PresentationObject;
                if (aPO != null && aPO is AlfaPresentationObject)
                {
                    aPresObj = (AlfaPresentationObject)aPO;
                    aPresObj.RenderSettings.ExportType = AlfaExportType.Publishing;
                    aPresObj.RenderSettings.ExternalLegend = false;
                    break;
                }
            }

            if (aPresObj == null)
                return null;

            aView.CompleteInit();

            aPresObj = aView.GetFirstPresentationObject();

            return aPresObj;
        }

        private void ExportPresentationObjectContent(QuanoLix.AlfaViewEntryCstm entry, AlfaButton wsBtn, IBinaryExporter export, bool bFlatEntry, object aContentObj,  AlfaPresentationObject po, AlfaViewDef aViewDef)
        {
            // Orientation is handled first, so any page break comes before the heading, caption
            // and content.
            ProcessCustomOrientation(entry.Name, export);

            // The hint heading is written only for the first non-flat item of a section and only
            // when the button has a hint. The flag is cleared whatever the outcome.
            if (bFirstItemOnSection && !bFlatEntry && wsBtn != null && wsBtn.Hint != "")
            {
                export.AddParagraph();
                export.AppendText(Tr.TranslateMM(wsBtn.Hint), docInfo.PageViewNameFont);
                export.AddParagraph();
            }
            bFirstItemOnSection = false;

            string viewCaption = aViewDef.Caption;

            // Views built from a report take the report's caption instead of the view's.
            if (aViewDef.OwnerTag != null && aViewDef.OwnerTag is AlfaCore.AlfaReportBase reportBase)
            {
                viewCaption = reportBase.Caption;
            }

            if (viewCaption != "")
            {
                export.AppendText(Tr.TranslateMM(viewCaption), docInfo.PageViewNameFont);
                // The comment is written only with a non-empty caption and only when
                // IncludeComments is set.
                if (docInfo.IncludeComments && aViewDef.Comment != "")
                    export.AppendText(Tr.TranslateMM(aViewDef.Comment), docInfo.PageViewCommentFont);
            }

            // The first matching case wins, so a type derived from a later case's type must stay
            // above it. A presentation object matching no case gets its caption but no content.
            switch (po)
            {
                case AlfaPresentationDataSet presentationDataSet:
                    PublishPresentationDataSet(export, po, aContentObj);
                    break;

                case AlfaPresentationGanttDiagram alfaPresentationGanttDiagram:
                    PublishPresentationGanttDiagram(export, po, aContentObj);
                    break;

                case AlfaMatrix alfaMatrix:
                    PublishMatrix(export, po, aContentObj);
                    break;

                case AlfaPresentationDiagram alfaPresentationDiagram:
                    PublishPresentationDiagram(export, po, aContentObj);
                    break;

                case AlfaPresentationBusinessGraphics businessGraphics:
                    PublishPresentationBusinessGraphics(export, po, aContentObj);
                    break;

                case AlfaPresentationWidget alfaPresentationWidget:
                    // Widget content is used directly as an Image, while diagram, matrix, Gantt
                    // and tree content arrives wrapped in AlfaPOImage.
                    PublishImage(export, (Image)aContentObj);
                    break;

                case AlfaPresentationTreeDiagram presentationTreeDiagram:
                    PublishPresentationTreeDiagram(export, po, aContentObj);
                    break;
            }
        }
        
        /// <summary>
        /// Publishes one entry and skips it silently when it has no view, no presentation object or
        /// no content. Exceptions are logged at debug level and swallowed, so one failing entry
        /// does not stop the document. The view is disposed in every case, including the early
        /// returns inside try.
        /// </summary>
        protected void PublishEntry(QuanoLix.AlfaViewEntryCstm entry, AlfaButton wsBtn, IBinaryExporter export, bool bFlatEntry)
        {
            var entryView = CreateViewForEntry(entry);
            if (entryView == null)
                return;

            try
            {
                var po = GetPresentationObjectFromView(entryView);
                if (po == null)
                    return;

                var aContentObj = GetPresentationObjectContent(po);
                if (aContentObj == null)
                    return;
                
                ExportPresentationObjectContent(entry, wsBtn, export, bFlatEntry, aContentObj, po, entryView.ViewDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, e.Message, e);
            }
            finally
            {
                entryView.Dispose();
            }
        }

        /// <summary>
        /// Async counterpart of PublishEntry in which only content retrieval is awaited.
        /// </summary>
        protected async Task PublishEntryAsync(QuanoLix.AlfaViewEntryCstm entry, AlfaButton wsBtn, IBinaryExporter export, bool bFlatEntry)
        {
            var entryView = CreateViewForEntry(entry);
            if (entryView == null)
                return;
            try
            {
                var po = GetPresentationObjectFromView(entryView);
                if (po == null)
                    return;

                var aContentObj = await GetPresentationObjectContentAsync(po);
                if (aContentObj == null)
                    return;

                ExportPresentationObjectContent(entry, wsBtn, export, bFlatEntry, aContentObj, po, entryView.ViewDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, e.Message, e);
            }
            finally
            {
                entryView.Dispose();
            }
        }

        protected void PublishPresentationBusinessGraphics(IBinaryExporter export, AlfaPresentationObject po, object aContentObj)
        {
            // Business graphics content is a plain Image, and the legend, when present, follows
            // the chart.
            Image aBusinessGraphicsImage = (Image)aContentObj;
            PublishImage(export, aBusinessGraphicsImage);

            if (po.Legend != null)
                PublishPOLegend(export, po.Legend);
        }

        protected void PublishPresentationTreeDiagram(IBinaryExporter export, AlfaPresentationObject po, object aContentObj)
        {
            PublishImage(export, ((AlfaPOImage)aContentObj).Image);
            if (po.Legend != null)
                PublishPOLegend(export, po.Legend);
        }

        /// <summary>
        /// Renders the legend through a Graphics for the desktop handle and inserts it at 80% of
        /// its pixel size, with fractions truncated: a 500 x 200 legend is placed at 400 x 160. A
        /// null image writes nothing.
        /// </summary>
        protected void PublishPOLegend(IBinaryExporter export, AlfaPOLegend poLegend)
        {
            using Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            var legendImage = poLegend.GetImage(g, cntx.ModelSource);
            if (legendImage != null)
            {
                Size aSize = new Size((int)(legendImage.Width * 0.8), (int)(legendImage.Height * 0.8));

                PublishImage(export, legendImage, aSize);
            }
        }

        protected void PublishPresentationDiagram(IBinaryExporter export, AlfaPresentationObject po, object aContentObj)
        {
            var presentationDiagram = (AlfaPOImage)aContentObj;
            PublishImage(export, presentationDiagram.Image);

            if (po.Legend != null)
                PublishPOLegend(export, po.Legend);            
        }

        protected void PublishMatrix(IBinaryExporter export, AlfaPresentationObject po, object aContentObj)
        {
            var presentationMatrix = (AlfaPOImage)aContentObj;
            PublishImage(export, presentationMatrix.Image);

            if (po.Legend != null)
                PublishPOLegend(export, po.Legend);
        }

        protected void PublishPresentationGanttDiagram(IBinaryExporter export, AlfaPresentationObject po, object aContentObj)
        {
            AlfaPOImage presGntDgm = (AlfaPOImage)aContentObj;
            PublishImage(export, presGntDgm.Image);

            if (po.Legend != null)
                PublishPOLegend(export, po.Legend);
        }

        /// <summary>
        /// Every picture starts a new paragraph. When size is given it replaces the picture's own
        /// size, and the PictureInfo is disposed right after appending.
        /// </summary>
        private void PublishImage(IBinaryExporter export, Image anImage, Size? size = null)
        {
            export.AddParagraph();

            using (PictureInfo aPictureInfo = new PictureInfo(anImage))
            {
                if (size.HasValue)
                    aPictureInfo.Size = size.Value;
                export.AppendPicture(aPictureInfo);
                bVeryFirstItem = false;
            }
        }
        
        protected void PublishPresentationDataSet(IBinaryExporter export, AlfaPresentationObject po, object aDataSet)
        {
            var ds = (AlfaDataSet)aDataSet;

            // A dataset whose child rows reference USERPROJECT-derived classes is published as
            // those objects' diagrams instead of as a table.
            if (IsDiagramDataSet(ds))   // check if diagrams inside params dataset
            {
                PublishDiagramDataSet(export, ds);
            }
            else
            {
                export.AppendTable(ds);
                bVeryFirstItem = false;
                export.AddParagraph();
            }
        }

        /// <summary>
        /// Returns true at the first child row, across all rows, whose class has USERPROJECT as a
        /// parent. A dataset with more than 100 rows, for example 101, returns false without being
        /// scanned and so is published as a table.
        /// </summary>
        protected bool IsDiagramDataSet(AlfaDataSet ds)
        {
            const int diagramRowsLimit = 100;
            if (ds.Count > diagramRowsLimit)
                return false;

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                ds[i].GetAllChildRows(rows);

                for (int j = 0; j < rows.Count; j++)
                {
                    var rowRef = rows[j].Reference;
                    var rowRefClass = cntx.FindClassById(rowRef.ClassId);

                    if (rowRefClass != null && rowRefClass.HasParent("USERPROJECT"))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every USERPROJECT-derived reference from the child rows. For each one, it opens
        /// the graphic view named in its class settings, based on that reference, and publishes the
        /// first diagram the view contains. Classes with no configured graphic view, or with an
        /// unknown view name, are skipped.
        /// </summary>
        protected void PublishDiagramDataSet(IBinaryExporter export, AlfaDataSet ds)
        {
            AlfaRefArray aRefArr = new AlfaRefArray();

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                ds[i].GetAllChildRows(rows);

                for (int j = 0; j < rows.Count; j++)
                {
                    var rowRef = rows[j].Reference;
                    var rowRefClass = cntx.FindClassById(rowRef.ClassId);
                    
                    if (rowRefClass != null && rowRefClass.HasParent("USERPROJECT"))
                        aRefArr.Add(rowRef);
                }
            }

            if (aRefArr.Count == 0)
                return;


            for (int i = 0; i < aRefArr.Count; i++)
            {
                AlfaClass rootClass = cntx.FindClassById(aRefArr[i].ClassId);

                QuanoLix.AlfaClassSettings cs = cntx.ModelSource.Solution.GetClassSettings(rootClass.Name, false);

                if (cs != null && cs.GraphicView != "")
                {
                    var viewDef = cntx.ModelSource.ViewManager.GetGraphicViewDef(cs.GraphicView);

                    if (viewDef != null)
                    {
                        using AlfaView aView = new AlfaView(cntx.ModelSource, viewDef, viewDef.RunTimeIdStr);

                        try
                        {
                            aView.Globals = new QuanoLix.AlfaGlobalVars("GraphicView");
                            aView.SetBaseReference(aRefArr[i]);
                            aView.InitWithoutGetData();

                            AlfaPresentationObject po = null;

                            AlfaControlArray ctrlArr = aView.GetAllControls();
                            for (int j = 0; j < ctrlArr.Count; j++)
                            {
                                IPresentationObject aPO = ctrlArr[j].PresentationObject;
                                if (aPO != null && aPO is AlfaPresentationDiagram)
                                {
                                    po = (AlfaPresentationObject)aPO;
                                    po.RenderSettings.ExportType = AlfaExportType.Publishing;
                                    po.RenderSettings.ExternalLegend = false;
                                    break;
                                }

                            }

                            // break leaves the loop over references, so a view without a diagram,
                            // or one without content, ends publishing for the remaining
                            // references.
                            if (po == null)
                                break;

                            aView.CompleteInit();

                            po = aView.GetFirstPresentationObject();
                            object aContentObj = GetPresentationObjectContent(po);

                            if (aContentObj == null)
                                break;

                            // Clearing the flag keeps a later nested item in the section from
                            // adding the hint heading.
                            bFirstItemOnSection = false;
                            if (po is AlfaPresentationDiagram)
                                PublishPresentationDiagram(export, po, aContentObj);
                        }
                        catch (Exception e)
                        {
                            // A failure for one reference is logged, and the loop continues with
                            // the next reference.
                            LogHelper.WriteDebug(LogSubjects.Settings, e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same tag-to-entry mapping as GetViewEntryCastomizationForButtonTag, except that wsBtn is
        /// dereferenced directly and must not be null.
        /// </summary>
        protected QuanoLix.AlfaViewEntryCstm GetViewEntryCstm(QuanoLix.AlfaButton wsBtn, bool bFlatEntry)
        {
            QuanoLix.AlfaViewEntryCstm docEntryCstm = null;

            if (wsBtn.Tag is QuanoLix.AlfaWorkSpaceDef)
                docEntryCstm = docInfo.DocCstm.Entries.Find(((QuanoLix.AlfaWorkSpaceDef)wsBtn.Tag).Name, AlfaViewEntry.Types.Workspace);
            else
                if (wsBtn.Tag is QuanoLix.AlfaViewDef)
                docEntryCstm = docInfo.DocCstm.Entries.Find(((QuanoLix.AlfaViewDef)wsBtn.Tag).Name, AlfaViewEntry.Types.GraphicView);
            else
                if (wsBtn.Tag is AlfaReport)
                docEntryCstm = docInfo.DocCstm.Entries.Find(((AlfaReport)wsBtn.Tag).Name, AlfaViewEntry.Types.Report);

            return docEntryCstm;
        }

        /// <summary>
        /// Decides page breaks and sets the exporter's orientation for the next item, falling back
        /// to the page orientation for a blank setting. A break is inserted when one is pending, or
        /// when after the first item the orientation differs from the previous one: Portrait then
        /// Landscape breaks, while Portrait then Portrait does not.
        /// </summary>
        protected void ProcessCustomOrientation(string itemName, IBinaryExporter export)
        {
            currCstmOrient = docInfo.GetOrientation(itemName);

            if (string.IsNullOrWhiteSpace(currCstmOrient))
                currCstmOrient = docInfo.PageOrientation;

            if (binsertPage || (!bVeryFirstItem && prevCstmOrient != currCstmOrient))
            {
                export.AppendBreak(BreakType.PageBreak);
                binsertPage = false;
            }

            // Any value other than Landscape or Portrait is still applied, but it forces the next
            // item onto a new page.
            if (currCstmOrient != "Landscape" && currCstmOrient != "Portrait")
                binsertPage = true;
            
            SetCurrentPageOrientation(currCstmOrient, export);

            prevCstmOrient = currCstmOrient;
        }
    }
}
