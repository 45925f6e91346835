/*
 * Publishes an object's presentation profile as a PowerPoint .pptx file by walking the menu items
 * of the profile's content root, matching each to an entry of the document customization, building
 * a view for it and inserting slide content chosen by the type of the view's first presentation
 * object. The nested PublishExecutor carries one publication through a fixed order: create the
 * exporter and size the slides, compute the footer texts, insert the attributes table, let the
 * caller publish the entries, then add navigation buttons, slide numbers and footers, save, and
 * store the file. The synchronous and asynchronous paths share the executor and the type dispatch,
 * and they differ only for gallery diagrams. A separate walk over the same entries initializes
 * views without fetching data while database table usage is recorded. Data sets that reference
 * objects of classes under USERPROJECT are replaced by slides built from those objects' graphic
 * views.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen.PowerPoint;

using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace PrideRen.ObjectPublication
{
    public class PowerPointPublisher : ObjectPublisherBase, IObjectPublisher
    {
        /// <summary>
        /// Set by SetFooterTexts during PublishExecutor.Initialize and read by CompletePublication.
        /// The left text holds the object image text and the alias, and the right text holds the
        /// timestamp and the user name.
        /// </summary>
        protected string footerLeftText = "";
        protected string footerRightText = "";

        public PowerPointPublisher(IAlfaContext aCntx) : base(aCntx) { }

        /// <summary>
        /// Reuses the other publisher's context and then hands that publisher to Set.
        /// </summary>
        public PowerPointPublisher(ObjectPublisherBase aPublisher) : base(aPublisher.Cntx) => Set(aPublisher);

        /// <summary>
        /// Enum.TryParse accepts both an enum name and a numeric string, so either form written by
        /// CreatePPTFormatsDataset parses here. An empty or unknown PageSize falls back to
        /// Widescreen_16x9.
        /// </summary>
        private SizeF GetSlideSize()
        {
            if (!Enum.TryParse(docInfo.PageSize, out PowerPointExportFormat pSize))
            {
                pSize = PowerPointExportFormat.Widescreen_16x9; // default
            }
            return AsposeSlidePresentation.GetSlideSize(pSize);
        }

        /// <summary>
        /// Values and captions are added in the same order and matched by position, so a value
        /// added without its caption shifts every caption below it. With bAddDefault false the list
        /// starts at WidescreenX4.
        /// </summary>
        public static AlfaDataSet CreatePPTFormatsDataset(IAlfaContext aCntx, bool bAddDefault, bool bNativeAsNumber)
        {
            AlfaStrArray fValues = new AlfaStrArray();
            AlfaStrArray fCaptions = new AlfaStrArray();

            // With bNativeAsNumber true, the integer value of each enum member is stored as text.
            // Otherwise its name is stored. GetSlideSize can parse either form back.
            if (bNativeAsNumber)
            {
                if (bAddDefault)
                    fValues.Add(((int)PowerPointExportFormat.Default).ToString());
                fValues.Add(((int)PowerPointExportFormat.WidescreenX4).ToString());
                fValues.Add(((int)PowerPointExportFormat.Widescreen_16x9).ToString());
                fValues.Add(((int)PowerPointExportFormat.Standard_4x3).ToString());
            }
            else
            {
                if (bAddDefault)
                    fValues.Add(PowerPointExportFormat.Default.ToString());
                fValues.Add(PowerPointExportFormat.WidescreenX4.ToString());
                fValues.Add(PowerPointExportFormat.Widescreen_16x9.ToString());
                fValues.Add(PowerPointExportFormat.Standard_4x3.ToString());
            }

            if (bAddDefault)
                fCaptions.Add(Tr.Translate("Default"));
            fCaptions.Add(Tr.Translate("Widescreen") + " x4");
            fCaptions.Add(Tr.Translate("Widescreen") + " 16:9");
            fCaptions.Add(Tr.Translate("Standard") + " 4:3");

            AlfaDataSet formatsDs = aCntx.CreateStringDataSet(fValues, false, false, false);
            CommonUtil.TranslateStringDataSet(formatsDs, fCaptions);

            return formatsDs;
        }

        /// <summary>
        /// If PreparePublishing returns false, a default-constructed AlfaRefImage is returned
        /// instead of publishing.
        /// </summary>
        public AlfaRefImage PublishObject(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aSerializedDocInfo)
        {
            if (!PreparePublishing(anObjRef, aPresProfile, aSerializedDocInfo))
                return new AlfaRefImage();
            return PublishCurrentObject(aPresProfile);
        }

        /// <summary>
        /// Reports which database tables the profile's views would use, without building slides.
        /// Each view is only initialized, never given data or rendered, while AlfaReport collects
        /// usage into tablesUsage. The finally block makes sure collecting stops even when a view
        /// throws.
        /// </summary>
        public DatabaseTablesUsage GetPublishingObjectDatabaseTablesUsage(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings)
        {
            var tablesUsage = new DatabaseTablesUsage();
            if (!PreparePublishing(anObjRef, aPresProfile, aXmlSerializedPublicationSettings))
                return tablesUsage;

            AlfaReport.StartCollectingTableUsage(tablesUsage);
            try
            {
                // This is the same traversal as PublishCurrentObject: each top-level entry first,
                // then the children of a workspace entry. Buttons whose tag maps to no entry are
                // filtered out.
                foreach (var entry in aPresProfile.View.ObjectView.ContentRoot.MenuItems.Cast<AlfaButton>().Select(btn => GetViewEntryCstm(btn)).Where(ent => ent != null))
                {
                    // A workspace entry has no view of its own here, because CreateViewForEntry
                    // returns null for that type. Its children are still visited below.
                    AlfaView entryView = CreateViewForEntry(entry);
                    if (entryView != null)
                        using (entryView)
                            InitViewWithoutGetData(entryView);

                    if (entry.EntryType == AlfaViewEntry.Types.Workspace)
                    {
                        // Children that are excluded or invisible, or that have no report or view
                        // definition, come back as null and are filtered out before the using
                        // block.
                        foreach (var view in entry.Entries.Cast<AlfaViewEntryCstm>().Select(CreateViewForEntry).Where(v => v != null))
                            using (view)
                                InitViewWithoutGetData(view);
                    }
                }
            }
            finally
            {
                AlfaReport.StopCollectingTableUsage();
            }

            return tablesUsage;
        }


        /// <summary>
        /// Owns the exporter for one publication. Initialize must run before CompletePublication,
        /// because anExp is only created there. Dispose releases the exporter whether or not saving
        /// happened.
        /// </summary>
        private class PublishExecutor : IDisposable
        {
            private readonly PowerPointPublisher _ppPublisher;
            internal AsposeSlideExporter anExp { get; private set; }

            private string outputFile;

            internal PublishExecutor(PowerPointPublisher aPublisher) { _ppPublisher = aPublisher; }

            internal void Initialize(AlfaPresentationProfile aPresProfile)
            {
                // The output path is requested with the .pptx extension. The exporter's OutputPath
                // is its directory, which is also handed to SetMetafileOptions.
                anExp = AsposeSlideExporter.CreateDefault();

                outputFile = _ppPublisher.GetPublicationFilePath(".pptx");

                // Removes the first slide of the default presentation if it has any, so the first
                // slide of the output comes from the content inserted below.
                if (anExp.Presentation.Slides.Count > 0)
                {
                    anExp.Presentation.Slides.RemoveAt(0);
                }
                anExp.OutputPath = Path.GetDirectoryName(outputFile);
                anExp.SetMetafileOptions(anExp.OutputPath);

                // define proper slide size
                var slideSize = _ppPublisher.GetSlideSize();
                // GetSlideSize is taken as landscape. Any orientation that does not start with
                // "Landscape" (case-insensitive) swaps width and height. For example, 960×540
                // becomes 540×960 for "Portrait".
                if (!_ppPublisher.docInfo.PageOrientation.StartsWith("Landscape", StringComparison.InvariantCultureIgnoreCase))
                    slideSize = new SizeF(slideSize.Height, slideSize.Width);

                anExp.OrgSlideSize = slideSize;
                anExp.SetSlideSize(slideSize);
                anExp.AlignDefaultLayout();

                // Footer texts must be stored now, because CompletePublication reads the fields
                // later. The attributes table is inserted before any entry, so it comes first
                // among the published content.
                _ppPublisher.SetFooterTexts(aPresProfile);

                _ppPublisher.PublishAttributes(anExp, _ppPublisher.objRef, aPresProfile);
            }

            /// <summary>
            /// Called last, after every entry has been inserted. It adds the navigation buttons,
            /// slide numbers and the two footer texts, saves to the path chosen in Initialize, and
            /// returns what StoreIDOC gives for that file.
            /// </summary>
            internal AlfaRefImage CompletePublication()
            {
                // The presentation is built with null and used here only to apply these additions
                // to the exporter.
                var slidePPT = new AsposeSlidePresentation(null);
                slidePPT.AddNavigationButtons(anExp);
                slidePPT.AddSlideNumbers(anExp);
                slidePPT.AddFooterTexts(anExp, _ppPublisher.footerLeftText, _ppPublisher.footerRightText);

                anExp.Save(outputFile);

                return _ppPublisher.StoreIDOC(outputFile, _ppPublisher.objRef);
            }

            #region IDispose implementation
            /// <summary>
            /// Makes repeated Dispose calls do nothing.
            /// </summary>
            private bool disposedValue;

            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        // anExp is still null if Initialize was never called or failed before
                        // CreateDefault returned, hence the null-conditional call.
                        anExp?.Dispose();
                    }
                    disposedValue = true;
                }
            }
            
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        /// <summary>
        /// Asynchronous counterpart of PublishObject. A failed PreparePublishing also gives a
        /// default AlfaRefImage here.
        /// </summary>
        public async Task<AlfaRefImage> PublishObjectAsync(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile,
                                                                                    string aSerializedDocInfo)
        {
            if (!PreparePublishing(anObjRef, aPresProfile, aSerializedDocInfo))
                return new AlfaRefImage();
            return await PublishCurrentObjectAsync(aPresProfile);
        }

        /// <summary>
        /// PublishObject calls this only after PreparePublishing returns true. Each top-level entry
        /// is published with bFlatEntry true, and the children of a workspace follow it with false,
        /// so slides keep the menu order. If anything throws, the using block disposes the exporter
        /// and no file is saved.
        /// </summary>
        internal AlfaRefImage PublishCurrentObject(AlfaPresentationProfile aPresProfile)
        {
            using (var executor = new PublishExecutor(this))
            {
                executor.Initialize(aPresProfile);

                foreach (AlfaButton wsBtn in aPresProfile.View.ObjectView.ContentRoot.MenuItems)
                {
                    var entry = GetViewEntryCstm(wsBtn);
                    if (entry != null)
                    {
                        PublishEntry(executor.anExp, entry, wsBtn, true);

                        if (entry.EntryType == AlfaViewEntry.Types.Workspace)
                        {
                            foreach (AlfaViewEntryCstm ent in entry.Entries)
                                PublishEntry(executor.anExp, ent, wsBtn, false);
                        }
                    }
                }

                return executor.CompletePublication();
            }
        }

        /// <summary>
        /// Entries are awaited one at a time, so slides are inserted in the same order as in
        /// PublishCurrentObject.
        /// </summary>
        internal async Task<AlfaRefImage> PublishCurrentObjectAsync(AlfaPresentationProfile aPresProfile)
        {
            using (var executor = new PublishExecutor(this))
            {
                executor.Initialize(aPresProfile);

                AlfaButton docRoot = aPresProfile.View.ObjectView.ContentRoot;
                
                foreach (AlfaButton wsBtn in docRoot.MenuItems)
                {
                    var docEntryCstm = GetViewEntryCstm(wsBtn);
                    if (docEntryCstm != null)
                    {
                        await PublishEntryAsync(executor.anExp, docEntryCstm, wsBtn, true);

                        if (docEntryCstm.EntryType == AlfaViewEntry.Types.Workspace)
                        {
                            foreach (AlfaViewEntryCstm ent in docEntryCstm.Entries)
                                await PublishEntryAsync(executor.anExp, ent, wsBtn, false);
                        }
                    }
                }

                return executor.CompletePublication();
            }
        }

        /// <summary>
        /// Builds a two-column Attribute/Value table and inserts it under the translated caption
        /// "Attributes". Nothing is inserted unless the document customization has a profile
        /// customization and at least one row results.
        /// </summary>
        private void PublishAttributes(AsposeSlideExporter anExp, AlfaReference anObjRef, AlfaPresentationProfile aPresProfile)
        {
            ObjectProfileDef docProfileDef = aPresProfile.ObjectView.ObjectViewDef.GetProfileDef();
            if (docProfileDef != null)
            {
                var docProfilePV = new AlfaProfileView(cntx.ModelSource, objInst, docProfileDef);
                var docProfileCstm = docProfilePV.ProfileCstm;
            }

            string captionProperty = Tr.Translate("Attributes");
            AlfaDataSet dataSet = null;

            // attributes
            AlfaViewCstm profileCstm = docInfo.DocCstm.GetProfileCstm();
            if (profileCstm != null)
            {
                dataSet = cntx.CreateDataSet("", "");
                dataSet.AddColumn("Attribute", AlfaValueType.String, false);
                dataSet.AddColumn("Value", AlfaValueType.String, false);
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(Tr.TranslateMM("Attribute"), dataSet.GetColIndex("Attribute"));
                dataSet.Info.CreateColInfo(Tr.TranslateMM("Value"), dataSet.GetColIndex("Value"));

                var profileView = new AlfaProfileView(cntx.ModelSource, cntx.GetInstance(anObjRef));
                // The docProfileDef check in the loop condition means a missing profile definition
                // gives zero rows, which then triggers the early return below.
                for (int i = 0; docProfileDef != null && i < docProfileDef.Entries.Count; i++)
                {
                    if (docProfileDef.Entries[i] is ProfileGroupDef)
                    {
                        ProfileGroupDef docGroupDef = (ProfileGroupDef)docProfileDef.Entries[i];
                        string groupName = docGroupDef.Name;
                        // Groups that are not custom are looked up under the fixed name
                        // "Attributes" rather than their own name.
                        if (!docGroupDef.IsCustom)
                            groupName = "Attributes";
                        // Rows come only from names listed in ExcludedControls: first the group's
                        // name, then each property's name. Example: group G is listed, property A
                        // is listed and B is not, so only A gets a row.
                        if (profileCstm == null || profileCstm.ExcludedControls.Contains(groupName))
                        {
                            ArrayList ProfProps = docGroupDef.GetProperties(AlfaShowType.Profile);
                            for (int j = 0; j < ProfProps.Count; j++)
                            {
                                ProfilePropertyDef ProfPropDef = (ProfilePropertyDef)ProfProps[j];
                                if (profileCstm != null && profileCstm.ExcludedControls.Contains(ProfPropDef.Name))
                                {
                                    AlfaDataSetRow row = dataSet.AddEmptyRow();
                                    // The caption is translated before it is stored, and the value
                                    // is read as a string for objInst through profileView.
                                    string regularValue = profileView.GetPropertyStringValue(objInst, ProfPropDef);
                                    row.Values[dataSet.GetColIndex("Attribute")].Set(Tr.TranslateMM(ProfPropDef.Caption));
                                    row.Values[dataSet.GetColIndex("Value")].Set(regularValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any top-level entry that is not a ProfileGroupDef is cast directly to
                        // ProfilePropertyDef. Entries are therefore expected to be one or the
                        // other.
                        ProfilePropertyDef propDef = (ProfilePropertyDef)docProfileDef.Entries[i];
                        if (profileCstm != null && profileCstm.ExcludedControls.Contains(propDef.Name))
                        {
                            AlfaDataSetRow row = dataSet.AddEmptyRow();
                            string regularValue = profileView.GetPropertyStringValue(objInst, propDef);
                            row.Values[dataSet.GetColIndex("Attribute")].Set(Tr.TranslateMM(propDef.Caption));
                            row.Values[dataSet.GetColIndex("Value")].Set(regularValue);
                        }
                    }
                }

                // An empty table produces no slide.
                if (dataSet.Count == 0)
                    return;

                var table = new DataSetPPPresentation(dataSet, captionProperty, null);
                table.Insert(anExp);
            }
        }

        /// <summary>
        /// Returns null for excluded entries, missing reports, entry types other than graphic view or
        /// report, and invisible view definitions. Callers treat null as "skip this entry".
        /// </summary>
        AlfaView CreateViewForEntry(AlfaViewEntryCstm entry)
        {
            if (entry.IsExcluded)
                return null;
            AlfaViewDef viewDef = null;
            switch (entry.EntryType)
            {
                case AlfaViewEntry.Types.GraphicView:
                    viewDef = cntx.ModelSource.ViewManager.GetGraphicViewDef(entry.Name);
                    break;
                case AlfaViewEntry.Types.Report:
                    AlfaReport report = cntx.ModelSource.ReportManager.GetReport(entry.Name);
                    if (report == null)
                        return null;
                    viewDef = report.CreateTmpView(Cntx.ModelSource);
                    break;
            }
            if (viewDef == null || !viewDef.Visible)
                return null;

            // The caller owns the new view and must dispose it.
            return new AlfaView(Cntx.ModelSource, viewDef, viewDef.RunTimeIdStr);
        }

        /// <summary>
        /// Points the view at the published object and initializes it without fetching data. Both
        /// the table-usage walk and PrepareViewFromEntry rely on this before doing anything else
        /// with the view.
        /// </summary>
        void InitViewWithoutGetData(AlfaView aView)
        {
            aView.Globals = new AlfaGlobalVars("GraphicView");
            aView.SetBaseReference(objRef);
            aView.InitWithoutGetData();
        }
        /// <summary>
        /// Returns a view only if one of its controls carries a TorlafenPresentationObject. The
        /// first such object is switched to metafile export with the legend drawn inside it.
        /// CompleteInit runs only after these settings are made, so it uses them.
        /// </summary>
        AlfaView PrepareViewFromEntry(AsposeSlideExporter anExp, AlfaViewEntryCstm entry, AlfaButton wsBtn, bool bFlatEntry)
        {
            AlfaView alfaView = CreateViewForEntry(entry);

            if (alfaView == null)
                return null;

            InitViewWithoutGetData(alfaView);

            AlfaPresentationObject firstPO = null;
            var childControls = alfaView.GetAllControls();

            for (int j = 0; j < childControls.Count; j++)
            {
                // exports chosen powerpoint view and related diagram
                IPresentationObject pObj = childControls[j].PresentationObject;
                // Only the first matching control is adjusted; the loop stops there.
                if (pObj != null && pObj is AlfaPresentationObject)
                {
                    firstPO = (AlfaPresentationObject)pObj;
                    firstPO.RenderSettings.ExportType = AlfaExportType.Metafile;
                    firstPO.RenderSettings.ExternalLegend = false;
                    break;
                }
            }
            // Without a presentation object the view is disposed here, since callers get null.
            // Otherwise it is returned undisposed and callers dispose it through their using block.
            if (firstPO == null)
            {
                alfaView.Dispose();
                return null;
            }

            alfaView.CompleteInit();

            return alfaView;
        }


        /// <summary>
        /// When the view definition's OwnerTag is an AlfaReportBase, the report's caption replaces
        /// the view's caption.
        /// </summary>
        public static string GetObjectPublicationCaption(AlfaViewDef aViewDef)
        {
            string viewCapt = aViewDef.Caption;
            var reportBase = aViewDef.OwnerTag as AlfaReportBase;
            if (reportBase != null)
                viewCapt = reportBase.Caption;
            return viewCapt;
        }

        /// <summary>
        /// A subcaption is produced only when the caption is non-empty, docInfo.IncludeComments is
        /// set and the view has a comment. Otherwise it stays string.Empty.
        /// </summary>
        private (string caption, string subcaption) GetCaptionAndSubcaption(AlfaViewDef aViewDef)
        {
            string viewCapt = GetObjectPublicationCaption(aViewDef);
            string subCaption = string.Empty;

            //if global settings enable comments
            if (viewCapt != string.Empty && docInfo.IncludeComments && aViewDef.Comment != "")
            {
                // remained old code format for translation purposes, 
                // if caption ends with ":" the Tr engine will not provide translation
                // if we want this symbol after doc caption, it should be added after translate
                // do not put ":" ! or some comments with not be displayed
                subCaption = Tr.TranslateMM(aViewDef.Comment);
            }
            return (viewCapt, subCaption);
        }

        /// <summary>
        /// Cases are tested top to bottom, so a type that matches several cases takes the first
        /// one. Unlisted types fall to the default case and add nothing to the presentation.
        /// </summary>
        void InsertContentByObectType(AlfaPresentationObject po, AsposeSlideExporter anExp, string viewCapt, string subCaption)
        {
            switch (po)
            {
                case AlfaGalleryDiagram galleryDiagram:
                     new GalleryDiagramPPPresentation(galleryDiagram, viewCapt, subCaption, null).Insert(anExp);
                    break;

                case AlfaPresentationDataSet presDtSet:
                    {
                        AlfaDataSet ds = presDtSet.DataSet;
                        // A data set that references USERPROJECT objects gets diagram slides for
                        // those objects instead of a table slide.
                        if (IsDiagramDataSet(ds))
                        {
                            PublishDiagramDataSet(anExp, ds);
                        }
                        else
                        {
                            var dsPresentationDataSet = new DataSetPPPresentation(presDtSet, viewCapt, subCaption, null);
                            dsPresentationDataSet.Insert(anExp);
                        }
                        break;
                    }
                case AlfaPresentationGanttDiagram presGnt:
                    {
                        // CreateLayout runs before the presentation wrapper is built. The matrix
                        // case follows the same order.
                        presGnt.CreateLayout();
                        var ganttPresentation = new GanttPPPresentation(presGnt, viewCapt, subCaption, null);
                        ganttPresentation.Insert(anExp);
                        break;
                    }
                case AlfaMatrix presMatrix:
                    {
                        presMatrix.CreateLayout();
                        var matrixPresentation = new MatrixPPPresentation(presMatrix, viewCapt, subCaption, null);
                        matrixPresentation.Insert(anExp);
                        break;
                    }
                case AlfaPresentationDiagram presPolar:
                    {
                        var diagramPresentation = new DiagramPPPresentation(presPolar, viewCapt, subCaption, null);
                        diagramPresentation.Insert(anExp);
                        break;
                    }
                case AlfaPresentationBusinessGraphics presPG:
                    {
                        var bsnessGraphicsPresentation = new BusinessGraphicsPPPresentation(presPG, viewCapt, subCaption, null);
                        bsnessGraphicsPresentation.Insert(anExp);
                        break;
                    }
                case AlfaPresentationTreeDiagram presTreeDiag:
                    {
                        var treeDiagramPresentation = new TreeDiagramPPPresentation(presTreeDiag, viewCapt, subCaption, null);
                        treeDiagramPresentation.Insert(anExp);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// PrepareViewFromEntry may return null, and a using block on null simply does nothing on
        /// exit. The view is disposed after its content has been inserted.
        /// </summary>
        protected void PublishEntry(AsposeSlideExporter anExp, AlfaViewEntryCstm entry, AlfaButton wsBtn, bool bFlatEntry)
        {
            using (AlfaView view = PrepareViewFromEntry(anExp, entry, wsBtn, bFlatEntry))
            {
                if (view == null)
                    return;

                var po = view.GetFirstPresentationObject();
                // A view whose first presentation object is empty adds no slide.
                if (po.IsEmpty())
                    return;

                var viewDef = view.ViewDef;
                var (viewCapt, subCaption) = GetCaptionAndSubcaption(viewDef);

                InsertContentByObectType(po, anExp, viewCapt, subCaption);
            }
        }

        /// <summary>
        /// Only gallery diagrams are inserted asynchronously. Every other type goes through the
        /// shared synchronous dispatch. The awaits sit inside the using block, so the view stays
        /// alive until insertion has finished.
        /// </summary>
        protected async Task PublishEntryAsync(AsposeSlideExporter anExp, AlfaViewEntryCstm entry, AlfaButton wsBtn, bool bFlatEntry)
        {
            using (var view = PrepareViewFromEntry(anExp, entry, wsBtn, bFlatEntry))
            {
                if (view == null)
                    return;

                var po = view.GetFirstPresentationObject();
                if (po.IsEmpty())
                    return;

                var viewDef = view.ViewDef;
                var (viewCapt, subCaption) = GetCaptionAndSubcaption(viewDef);
                switch (po)
                {
                    case AlfaGalleryDiagram galleryDiagram:
                        var ghp = new GalleryDiagramPPPresentation(galleryDiagram, viewCapt, subCaption, null);
                        await ghp.InsertAsync(anExp);
                        break;
                    default:
                        InsertContentByObectType(po, anExp, viewCapt, subCaption);
                        break;
                }
            }
        }

        /// <summary>
        /// IntPtr.Zero gives a Graphics for the desktop window, used as the reference device for
        /// drawing the legend. The Graphics is disposed, and the returned image belongs to the
        /// caller.
        /// </summary>
        protected Image CreateLegendImage(AlfaPOLegend poLegend)
        {
            using (var gSource = Graphics.FromHwnd(IntPtr.Zero))
            {
                Image imgLegend = poLegend.GetImage(gSource, cntx.ModelSource);
                return imgLegend;
            }
        }

        /// <summary>
        /// Tables with more than 100 rows return false without being scanned; for example, 100 rows
        /// are scanned but 101 are not. Otherwise the method returns true at the first child-row
        /// reference whose class has USERPROJECT as a parent.
        /// </summary>
        protected bool IsDiagramDataSet(AlfaDataSet ds)
        {
            if (ds.Count > 100) // large tables are excluded from consideration
                return false;

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                ds[i].GetAllChildRows(rows);
                for (int j = 0; j < rows.Count; j++)
                {
                    AlfaReference currRef = rows[j].Reference;
                    AlfaClass currClass = cntx.FindClassById(currRef.ClassId);
                    if (currClass != null && currClass.HasParent("USERPROJECT"))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first loop gathers every child-row reference whose class derives from USERPROJECT,
        /// using the same test as IsDiagramDataSet. The second loop inserts one diagram slide per
        /// gathered reference that has a usable graphic view.
        /// </summary>
        protected void PublishDiagramDataSet(AsposeSlideExporter anExp, AlfaDataSet ds)
        {
            AlfaRefArray anRefArray = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                ds[i].GetAllChildRows(rows);
                for (int j = 0; j < rows.Count; j++)
                {
                    AlfaReference currRef = rows[j].Reference;
                    AlfaClass currClass = cntx.FindClassById(currRef.ClassId);
                    if (currClass != null && currClass.HasParent("USERPROJECT"))
                        anRefArray.Add(currRef);
                }
            }
            if (anRefArray.Count == 0)
                return;

            for (int i = 0; i < anRefArray.Count; i++)
            {
                AlfaClass refClass = cntx.FindClassById(anRefArray[i].ClassId);
                // refClass is found here, because a reference is only collected when its class
                // lookup succeeded. References whose class has no settings or no graphic view name
                // are skipped.
                AlfaClassSettings classSettings = cntx.ModelSource.Solution.GetClassSettings(refClass.Name, false);
                if (classSettings == null)
                    continue;
                if (classSettings.GraphicView == "")
                    continue;
                AlfaViewDef viewDef = cntx.ModelSource.ViewManager.GetGraphicViewDef(classSettings.GraphicView);
                if (viewDef == null)
                    continue;
                AlfaView alfaView = new AlfaView(cntx.ModelSource, viewDef, viewDef.RunTimeIdStr);
                try
                {
                    alfaView.Globals = new AlfaGlobalVars("GraphicView");
                    alfaView.SetBaseReference(anRefArray[i]);
                    alfaView.InitWithoutGetData();
                    AlfaPresentationObject firstPO = null;
                    var childControls = alfaView.GetAllControls();
                    for (int j = 0; j < childControls.Count; j++)
                    {
                        // exports chosen powerpoint view and related diagram
                        IPresentationObject pObj = childControls[j].PresentationObject;
                        // Only an AlfaPresentationDiagram qualifies here, unlike
                        // PrepareViewFromEntry, which accepts any AlfaPresentationObject.
                        if (pObj != null && pObj is AlfaPresentationDiagram)
                        {
                            firstPO = (AlfaPresentationObject)pObj;
                            firstPO.RenderSettings.ExportType = AlfaExportType.Metafile;
                            firstPO.RenderSettings.ExternalLegend = false;
                            break;
                        }
                    }
                    // This break leaves the whole reference loop, not just this view. Later
                    // references get no slide, while the finally block still disposes this view.
                    if (firstPO == null)
                        break;
                    // diagram PO is created at this point
                    alfaView.CompleteInit();
                    // Diagram slides built here use the view's caption and never a subcaption.
                    string subCapt = "";
                    if (firstPO is AlfaPresentationDiagram && !firstPO.IsEmpty())
                    {
                        if (firstPO.Legend != null)
                            CreateLegendImage(firstPO.Legend);
                        var diagramPresentation = new DiagramPPPresentation(firstPO as AlfaPresentationDiagram, alfaView.Caption, subCapt, null);
                        diagramPresentation.Insert(anExp);
                    }
                }
                catch (Exception e)
                {
                    // An exception for one reference is logged at debug level, and the loop goes
                    // on with the next reference.
                    LogHelper.WriteDebug(LogSubjects.Settings, e.Message, e);
                }
                finally
                {
                    alfaView.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps the type of the button's tag to an entry type and looks the entry up by name in the
        /// document customization. Any other tag, or a name that is not found, returns null, which
        /// callers treat as skip.
        /// </summary>
        protected AlfaViewEntryCstm GetViewEntryCstm(AlfaButton wsBtn)
        {
            AlfaViewEntryCstm entry = null;
            if (wsBtn.Tag is AlfaWorkSpaceDef)
                entry = docInfo.DocCstm.Entries.Find(((AlfaWorkSpaceDef)wsBtn.Tag).Name, AlfaViewEntry.Types.Workspace);
            else if (wsBtn.Tag is AlfaViewDef)
                entry = docInfo.DocCstm.Entries.Find(((AlfaViewDef)wsBtn.Tag).Name, AlfaViewEntry.Types.GraphicView);
            else if (wsBtn.Tag is AlfaReport)
                entry = docInfo.DocCstm.Entries.Find(((AlfaReport)wsBtn.Tag).Name, AlfaViewEntry.Types.Report);
            return entry;
        }

        /// <summary>
        /// Copies the font name and point size for titles, subtitles, footers and standard text
        /// from docInfo onto the given presentation's attributes.
        /// </summary>
        protected void SetExporterAttributes(AsposeSlidePresentation pExp)
        {
            pExp.TitleAttr.Size = docInfo.PageViewNameFont.SizeInPoints;
            pExp.TitleAttr.Name = docInfo.PageViewNameFont.Name;
            pExp.SubTitleAttr.Size = docInfo.PageViewCommentFont.SizeInPoints;
            pExp.SubTitleAttr.Name = docInfo.PageViewCommentFont.Name;
            pExp.FooterAttr.Size = docInfo.FooterFont.SizeInPoints;
            pExp.FooterAttr.Name = docInfo.FooterFont.Name;
            pExp.TextAttr.Size = docInfo.PageViewStandardFont.SizeInPoints;
            pExp.TextAttr.Name = docInfo.PageViewStandardFont.Name;
        }

        /// <summary>
        /// Builds four optional parts: object image, timestamp, user and alias. Each part can carry
        /// a translated caption prefix. They are joined into footerLeftText (image, then alias) and
        /// footerRightText (timestamp, then user), with six spaces between the two parts of a pair.
        /// </summary>
        protected void SetFooterTexts(AlfaPresentationProfile aPresProfile)
        {
            string leftText = "";
            if (docInfo.IncludeFooterObjectImgProperty)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                    leftText += Tr.Translate("Object Image") + ": ";
                AlfaObjectViewDef viewDef = aPresProfile.ObjectView.ObjectViewDef;
                string refImage = AlfaView.GetBaseRefImage(
                    cntx.ModelSource, objRef, viewDef.FormatString, viewDef.FormatSql);
                // Keeps everything from the first space on, including that space. An image text
                // without a space adds nothing.
                leftText += refImage.IndexOf(" ") >= 0 ? refImage.Substring(refImage.IndexOf(" ")) : "";
            }

            string middleText = "";
            if (docInfo.IncludeFooterTimeStamp)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                    middleText += Tr.Translate("Published") + ": ";
                System.Globalization.CultureInfo currentCultureInfo =
                    new System.Globalization.CultureInfo(cntx.ModelSource.MMCulture);
                // Without a format string, DateTime.ToString uses the general date and time
                // pattern of the model's culture.
                middleText += DateTime.Now.ToString(currentCultureInfo.DateTimeFormat);
            }

            string rightText = "";
            if (docInfo.IncludeFooterUserName)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                    rightText += Tr.Translate("User") + ": ";
                rightText += GetTruncatedString(cntx.GetCurrentUserName());
            }

            string aliasText = "";
            if (docInfo.IncludeFooterAliasName)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                    aliasText += Tr.Translate("Alias") + ": ";
                aliasText += GetTruncatedString(cntx.ModelSource.Alias.Name);
            }

            footerLeftText = leftText;

            // The separator is added only when an alias exists. If the image part is empty, the
            // left text then starts with six spaces.
            if (!string.IsNullOrEmpty(aliasText))
            {
                footerLeftText += new string(' ', 6); 
        
                footerLeftText += aliasText;
            }


            footerRightText = middleText;
            // The same rule applies on the right: with no timestamp but a user name, the right
            // text starts with six spaces.
            if (!string.IsNullOrEmpty(rightText))
            {
                footerRightText += new string(' ', 6);
                footerRightText += rightText;
            }
        }
    }
}
