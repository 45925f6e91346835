/*
 * Builds PowerPoint (.pptx) publications with Aspose.Slides through AsposeSlideExporter.
 * OpenTemplate loads a template from a stream and tags it with its GUID. For each publication
 * entry, GetDocumentWithMappings clones that template, fills its slide shapes in ProcessMappings
 * and saves the clone under a new temporary name. ProcessMappings works in two passes: it first
 * collects per-slide default shape values, then adds one slide per content mapping with those
 * defaults merged in. Values are normalized by PrepareInsertingObject into strings, images,
 * pictures or datasets. Finished files are joined by AppendDocument or MergeDocuments, which read
 * the next file on a background task while the previous one is appended.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen.PowerPoint;
using AlfaBinaryExport = AlfaCore.AlfaBinaryExport;

namespace PrideRen
{
    /// <summary>
    /// PowerPoint variant of the publication generator; mfOptions stays null until
    /// SetMetafileOptions runs, and every clone made in ProcessMappings copies whatever value it
    /// has at that moment.
    /// </summary>
    public class PubDefPowerPointGenerator : PubDefGeneratorBase
    {

        public PubDefPowerPointGenerator(AlfaPublicationGenerator aGen, AlfaPublicationDef aPubDef) : base(aGen, aPubDef)
        {
            mfOptions = null;
            ImageConverterBase.MetafileOptions options = new ImageConverterBase.MetafileOptions();
        }

        /// <summary>
        /// Calls leave the publication file unchanged.
        /// </summary>
        public override void InsertTOC(string publicationFileName)
        {
            //is not possible
        }

        public override string GetFileExtension()
        {
            return ".pptx";
        }

        /// <summary>
        /// Opens both files at the same time, appends B's slides to A and overwrites documentA;
        /// documentB itself is not changed.
        /// </summary>
        public override void AppendDocument(string documentA, string documentB, bool bSeparatePage, bool bIgnoreLastSectionFormatting)
        {
            Task t1;
            Task t2;
            using (AsposeSlideExporter docA = new AsposeSlideExporter(), docB = new AsposeSlideExporter())
            {
                t1 = Task.Run(() =>docA.OpenDocument(documentA));
                t2 = Task.Run(() => docB.OpenDocument(documentB));
                // WaitAll throws an AggregateException if either open fails, and the using block
                // still disposes both exporters.
                Task.WaitAll(t1, t2);
                docA.AppendDocument(docB);
                docA.Save(documentA);
            }
        }

        /// <summary>
        /// Appends each listed file to the master in list order and saves the master once at the
        /// end. Reads are pipelined: while file k is being appended, file k+1 is already loading.
        /// Trace with three files: the master and file 0 load together; file 0 is taken, file 1
        /// starts loading and file 0 is appended; the same happens for file 1 and file 2; after
        /// file 2 is appended, i reaches 3 and the loop stops.
        /// </summary>
        private protected override void MergeDocuments(string aMasterDocName, IList<DocumentAppendData> aDocsToAppend)
        {
            // With an empty list the master file is neither opened nor rewritten.
            if (aDocsToAppend.Count == 0)
                return;
            using (AsposeSlideExporter pres = new())
            {
                using Task readMasterDocument = Task.Run(() => pres.OpenDocument(aMasterDocName));
                int i = 0;
                int iMax = aDocsToAppend.Count;
                AsposeSlideExporter? docA = new();
                // The lambda captures i and docA themselves, not copies. This only works because
                // both are reassigned after WaitAll has finished the read that uses them.
                Task? readDocument = Task.Run(() => docA.OpenDocument(aDocsToAppend[i].FileName));
                try
                {
                    while (readDocument != null)
                    {
                        try
                        {
                            Task.WaitAll(readMasterDocument, readDocument);
                        }
                        catch (AggregateException ae)
                        {
                            // Throws the first inner exception rather than the aggregate, so
                            // callers see the original exception type.
                            throw ae.InnerExceptions.First();
                        }
                        readDocument.Dispose();
                        readDocument = null;
                        using AsposeSlideExporter doc = docA;
                        docA = null;
                        i++;
                        // Starts loading the next file before the current one is appended, so
                        // reading overlaps with appending.
                        if (i < iMax)
                        {
                            docA = new AsposeSlideExporter();
                            readDocument = Task.Run(() => docA.OpenDocument(aDocsToAppend[i].FileName));
                        }
                        pres.AppendDocument(doc);
                        if (i >= iMax)
                            break;
                    }
                    pres.Save(aMasterDocName);
                }
                finally
                {
                    // Releases an exporter and read task that are still pending when an exception
                    // leaves the loop early.
                    if (docA != null)
                        docA.Dispose();
                    if (readDocument != null)
                        readDocument.Dispose();
                }
            }
        }
        /// <summary>
        /// The returned exporter is the prototype that GetDocumentWithMappings later casts back to
        /// AsposeSlideExporter and clones for each entry.
        /// </summary>
        protected override AlfaBinaryExport.IDocumentExporter OpenTemplate(Stream aStream, string aTemplateGuid)
        {
            AsposeSlideExporter newDoc = new AsposeSlideExporter();
            newDoc.OpenDocument(aStream);
            newDoc.SetTemplateGuid(aTemplateGuid);
            return newDoc;
        }

        /// <summary>
        /// Uses a throwaway exporter pointed at the temp folder only to compute metafile options,
        /// then keeps them in mfOptions so ProcessMappings can hand them to each cloned document.
        /// </summary>
        public void SetMetafileOptions()
        {
            AsposeSlideExporter doc = new AsposeSlideExporter();
            doc.OutputPath = AlfaRunTimeEnv.TmpPhysicalPath;
            doc.SetMetafileOptions(doc.OutputPath);
            mfOptions = doc.MFOptions;
        }

        protected override string GetDocumentWithMappings(AlfaPublicationEntry anEntry, AlfaBinaryExport.IDocumentExporter aDocTemplate)
        {
            // If the template is not an AsposeSlideExporter, the cast yields null and the Clone
            // call in ProcessMappings throws a NullReferenceException.
            AsposeSlideExporter docPrototype = aDocTemplate as AsposeSlideExporter;
            // The prepared clone is disposed as soon as it has been saved; only its file path
            // outlives this method.
            using (AsposeSlideExporter preparedDoc = ProcessMappings(anEntry, docPrototype))
            {
                // The name is built from the temp path and a fresh GUID, and the ".pptx" extension
                // comes from GetFileExtension, so each entry gets its own file.
                string resDoc = AlfaRunTimeEnv.TmpPhysicalPath + AlfaGuid.New();
                resDoc = Path.ChangeExtension(resDoc, GetFileExtension());
                // Sets the view the saved presentation records as last used, so it opens in slide
                // view.
                preparedDoc.Presentation.ViewProperties.LastView = Aspose.Slides.ViewType.SlideView;
                preparedDoc.Save(resDoc);
                return resDoc;
            }
        }

        /// <summary>
        /// Holds a presentation object together with the caption and description taken from its
        /// view definition. DisposeObject unwraps it and disposes PO.
        /// </summary>
        private class PPObjectInfo
        {
            public AlfaPresentationObject PO;
            public string Caption = "";
            public string Description = "";
        }

        /// <summary>
        /// Works on a clone, so the prototype stays unchanged for later entries. When Mappings is
        /// null, the clone is returned as is, with no navigation buttons. Pass one fills
        /// slideContents from SlideDefault mappings. Pass two turns each other mapping that names a
        /// known layout slide into an inserted slide.
        /// </summary>
        private AsposeSlideExporter ProcessMappings(AlfaPublicationEntry anEntry, AsposeSlideExporter aDocPrototype)
        {
            AsposeSlideExporter slideDoc = aDocPrototype.Clone();
            slideDoc.IsCustomLayout = true;
            slideDoc.OutputPath = AlfaRunTimeEnv.TmpPhysicalPath;
            slideDoc.MFOptions = mfOptions;
            if (anEntry.Mappings != null)
            {
                //first we insert slide shapes
                _ = paramStack["BASE"];
                // The reference on top of paramStack is the context for every GetObjectToInsert
                // call in both passes.
                AlfaReference rp = paramStack.Peek();
                Dictionary<string, AlfaMappingInfo> slideShapeMapping = new Dictionary<string, AlfaMappingInfo>();
                // Maps each layout slide name to its ShapeDictionary, which maps a shape name to a
                // tuple of a number and an Aspose placeholder type; both passes check names
                // against it.
                LayoutDictionary layouts = slideDoc.CreateLayoutInfo();
                // Slide name to shape name to prepared default value; these values are shared by
                // every slide built on that layout.
                Dictionary<string, Dictionary<string, object>> slideContents = new Dictionary<string, Dictionary<string, object>>();
                for (int i = 0; i < anEntry.Mappings.Count; i++)
                {
                    AlfaMappingInfo item = anEntry.Mappings[i];
                    if (item.SourceType == AlfaMappingInfo.MappingSourceType.SlideDefault && item.Nodes.Count > 0)
                    {
                        // A SlideDefault mapping that names an unknown slide is skipped with all
                        // its child shapes.
                        if (!layouts.TryGetValue(item.SlideName, out ShapeDictionary? sDict))
                        {
                            AlfaPublicationGenerationException ex = new AlfaPublicationGenerationException(string.Format(Tr.Translate("Slide {0} could not be found in publication entry template {1}"), item.SlideName, anEntry.TemplateName), anEntry);
                            ex.Mapping = item;
                            continue;
                        }
                        foreach (AlfaMappingInfo map_item in item.Nodes)
                        {
                            // Unknown shape names are skipped one by one; the other shapes of the
                            // same mapping are still processed.
                            if (!sDict.TryGetValue(map_item.SlideShape, out Tuple<uint, Aspose.Slides.PlaceholderType>? shDict))
                            {
                                AlfaPublicationGenerationException ex = new AlfaPublicationGenerationException(string.Format(Tr.Translate("Shape {0} could not be found on slide {1} in publication entry template {2}"), map_item.SlideShape, item.SlideName, anEntry.TemplateName), anEntry);
                                ex.Mapping = item;
                                continue;
                            }
                            Dictionary<string, object>? valDict;
                            if (!slideContents.TryGetValue(item.SlideName, out valDict))
                            {
                                valDict = new Dictionary<string, object>();
                                slideContents.Add(item.SlideName, valDict);
                            }
                            object? objToInsert;
                            // Empty shape names are ignored, and a shape that already has a value
                            // keeps it. Example: two defaults for shape "Title" on the same slide
                            // leave only the first value.
                            if (!string.IsNullOrEmpty(map_item.SlideShape) && !valDict.TryGetValue(map_item.SlideShape, out objToInsert))
                            {
                                try
                                {
                                    objToInsert = GetObjectToInsert(anEntry, map_item, rp);
                                    // A presentation object is rendered to its content and then
                                    // disposed, so only the rendered result is stored.
                                    if (objToInsert is AlfaPresentationObject)
                                    {
                                        Object imgObj = GetPresentationObjectContent(objToInsert as AlfaPresentationObject);
                                        DisposeObject(objToInsert);
                                        objToInsert = imgObj;
                                    }
                                    objToInsert = PrepareInsertingObject(objToInsert);
                                    valDict.Add(map_item.SlideShape, objToInsert);
                                }
                                catch (Exception ex)
                                {
                                    // Any failure is rewrapped with only its message, tagged with
                                    // the entry and the parent mapping.
                                    throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry, Mapping = item };
                                }


                            }

                        }
                    }
                }
                for (int i = 0; i < anEntry.Mappings.Count; i++)
                {
                    Object? objToInsert = null;
                    AlfaMappingInfo item = anEntry.Mappings[i];
                    // Only non-default mappings that name a slide which exists in the layouts
                    // become slides; the others are silently passed over.
                    if (item.SourceType != AlfaMappingInfo.MappingSourceType.SlideDefault && item.SlideName != "" && layouts.TryGetValue(item.SlideName, out ShapeDictionary? layout))
                    {
                        // Selects the layout for the new slide; ContentShape names the shape that
                        // receives the main object.
                        slideDoc.SetLayoutSlide(item.SlideName);
                        slideDoc.ContentShape = item.SlideShape;
                        // ovals is a fresh shallow copy of the layout's defaults, so overrides for
                        // this slide do not leak into slideContents or later slides.
                        Dictionary<string, object> ovals = new Dictionary<string, object>();
                        if (slideContents.TryGetValue(item.SlideName, out Dictionary<string, object>? valDict))
                        {
                            foreach (string s in valDict.Keys)
                                ovals.Add(s, valDict[s]);
                        }
                        PPObjectInfo? extObjInfo = null;
                        try
                        {
                            // The main object for the slide. A presentation object is wrapped with
                            // its caption and description rather than rendered, so InsertObject
                            // can route it to its own presentation class.
                            objToInsert = GetObjectToInsert(anEntry, item, rp);
                            if (objToInsert != null && objToInsert is AlfaPresentationObject)
                            {
                                extObjInfo = GetExtendedInfo(slideDoc, item, objToInsert as AlfaPresentationObject);
                                objToInsert = extObjInfo;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry, Mapping = item };
                        }
                        string captionShape = "";
                        string descriptionShape = "";
                        Dictionary<string, object> sDict = new Dictionary<string, object>();

                        foreach (AlfaMappingInfo map_item in item.Nodes)
                        {
                            if (!string.IsNullOrEmpty(map_item.SlideShape))
                            {
                                // Caption and Description children take their text from the main
                                // object's view info instead of resolving their own value. This
                                // only happens when the main object is a presentation object.
                                if (extObjInfo != null)
                                {
                                    if (map_item.SourceType == AlfaMappingInfo.MappingSourceType.Caption)
                                    {
                                        captionShape = map_item.SlideShape;
                                        sDict[map_item.SlideShape] = extObjInfo.Caption;
                                        continue;
                                    }
                                    if (map_item.SourceType == AlfaMappingInfo.MappingSourceType.Description)
                                    {
                                        descriptionShape = map_item.SlideShape;
                                        sDict[map_item.SlideShape] = extObjInfo.Description;
                                        continue;
                                    }
                                }
                                Object? objToInsertShape = null;
                                try
                                {
                                    // Every other child is resolved and prepared the same way as
                                    // the defaults in pass one.
                                    objToInsertShape = GetObjectToInsert(anEntry, map_item, rp);
                                    if (objToInsertShape is AlfaPresentationObject)
                                    {
                                        Object imgObj = GetPresentationObjectContent(objToInsertShape as AlfaPresentationObject);
                                        DisposeObject(objToInsertShape);
                                        objToInsertShape = imgObj;
                                    }
                                    objToInsertShape = PrepareInsertingObject(objToInsertShape);
                                    sDict[map_item.SlideShape] = objToInsertShape;
                                }
                                catch (Exception ex)
                                {
                                    throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry, Mapping = item };
                                }
                            }
                        }
                        // Values mapped on this slide override any defaults with the same shape
                        // name.
                        foreach (string shape in sDict.Keys)
                        {
                            ovals[shape] = sDict[shape];
                        }
                        // Without an explicit caption mapping, the caption goes into the layout's
                        // title shape, but only when that shape has no value yet. The subtitle
                        // shape gets the description by the same rule.
                        if (captionShape == "" && extObjInfo != null)
                        {
                            captionShape = layout.GetTitleShape();
                            if (!string.IsNullOrEmpty(captionShape) && !ovals.TryGetValue(captionShape, out _))
                                ovals.Add(captionShape, extObjInfo.Caption);
                        }
                        if (descriptionShape == "" && extObjInfo != null)
                        {
                            descriptionShape = layout.GetSubtitleShape();
                            if (!string.IsNullOrEmpty(descriptionShape) && !ovals.TryGetValue(descriptionShape, out _))
                                ovals.Add(descriptionShape, extObjInfo.Description);
                        }

                        // The exporter reads the complete set of shape values from here during
                        // insertion.
                        slideDoc.ShapeValueDict = ovals;

                        try
                        {
                            // When the main object is null, nothing is inserted for this mapping,
                            // though its child values were still resolved and are disposed below.
                            if (objToInsert != null)
                                InsertObject(slideDoc, item, objToInsert);
                        }
                        catch (Exception ex)
                        {
                            throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry, Mapping = item };
                        }
                        finally
                        {
                            // Disposes only this slide's own values and main object, whether or
                            // not insertion succeeded. Shared defaults stay alive for later
                            // slides.
                            DisposeObjectDictionary(sDict);
                            DisposeObject(objToInsert);
                        }
                    }
                }
                // Navigation buttons are added once, after every slide exists.
                AsposeSlidePresentation pres = new AsposeSlidePresentation(null);
                pres.AddNavigationButtons(slideDoc);
                // Defaults are disposed last, because any number of slides may have used the same
                // objects.
                foreach (string key in slideContents.Keys)
                {
                    DisposeObjectDictionary(slideContents[key]);
                }
            }
            return slideDoc;
        }

        /// <summary>
        /// Disposes every value in the dictionary; the dictionary itself keeps its entries.
        /// </summary>
        protected void DisposeObjectDictionary(Dictionary<string, object> valDict)
        {
            foreach (string key in valDict.Keys)
            {
                DisposeObject(valDict[key]);
            }
        }

        /// <summary>
        /// Null and non-disposable values such as strings are ignored. A PPObjectInfo is unwrapped
        /// to its object. A presentation object with a view disposes the view instead of the object
        /// itself.
        /// </summary>
        protected void DisposeObject(Object? objToInsert)
        {
            if (objToInsert == null)
                return;
            if (objToInsert is PPObjectInfo)
                objToInsert = (objToInsert as PPObjectInfo)!.PO;
            if (objToInsert is AlfaPresentationObject)
            {
                AlfaPresentationObject po = objToInsert as AlfaPresentationObject;
                if (po.View != null)
                {
                    po.View.Dispose();
                }
                else
                {
                    po.Dispose();
                }
            }
            else if (objToInsert is IDisposable)
                (objToInsert as IDisposable).Dispose();
        }

        /// <summary>
        /// Routes by type: wrapped presentation objects get their own renderer, and datasets mapped
        /// with DataSet formatting become a table. Everything else, including datasets with other
        /// formatting, is placed as a simple shape value.
        /// </summary>
        private void InsertObject(AsposeSlideExporter anExp, AlfaMappingInfo aMapInfo, Object objToInsert)
        {
            if (objToInsert is PPObjectInfo)
            {
                InsertPresentationObject(anExp, aMapInfo, (objToInsert as PPObjectInfo)!);
                return;
            }
            if (objToInsert is AlfaDataSet)
            {
                if (aMapInfo.StringFormattingType == AlfaMappingInfo.MappingStringFormatting.DataSet)
                {
                    new DataSetPPPresentation(objToInsert as AlfaDataSet, "", null).Insert(anExp);
                    return;
                }
            }
            InsertSimpleObject(anExp, aMapInfo, objToInsert);
        }

        /// <summary>
        /// Normalizes a value to a string, dataset, image or picture info. Null and any unmatched
        /// type become an empty string. Cases are tested top to bottom, so a type that matches
        /// several cases takes the first one.
        /// </summary>
        private Object PrepareInsertingObject(Object? anObjToInsert)
        {
            if (anObjToInsert == null)
                return string.Empty;
            String objStr;
            AlfaDataSet oDs;
            Image oImg;
            AlfaBinaryExport.PictureInfo oPic;
            AlfaBoolValue oAVal;
            AlfaPicValue oPicVal;
            AlfaRealValue oaReal;
            AlfaValue oaVal;
            switch (anObjToInsert)
            {
                case string:
                    objStr = (string)anObjToInsert;
                    // Plain strings are passed through translation before they are placed.
                    objStr = Tr.Translate(objStr);
                    return objStr;
                case AlfaDataSet:
                    oDs = (AlfaDataSet)anObjToInsert;
                    return oDs;
                case Image:
                    oImg = (Image)anObjToInsert;
                    return oImg;
                case AlfaBinaryExport.PictureInfo:
                    oPic = (AlfaBinaryExport.PictureInfo)anObjToInsert;
                    return oPic;
                case AlfaBindataCValue:
                    return string.Empty;
                case AlfaBindataValue:
                    return string.Empty;
                // A true flag is shown as "x" and a false flag as an empty shape.
                case AlfaBoolValue:
                    oAVal = (AlfaBoolValue)anObjToInsert;
                    if (oAVal.Datum)
                        return "x";
                    else
                        return string.Empty;
                case AlfaPicValue:
                    oPicVal = (AlfaPicValue)anObjToInsert;
                    if (oPicVal.Datum != null)
                        return new ImageConverter().ConvertFrom(oPicVal.Datum.Bytes) as Image;
                    return string.Empty;
                case AlfaRealValue:
                    oaReal = (AlfaRealValue)anObjToInsert;
                    // Defined reals use "N2" in the current culture, so 1234.5 becomes "1,234.50"
                    // in an English culture; undefined reals yield an empty string.
                    if (oaReal.Defined())
                        return oaReal.Datum.ToString("N2");
                    else
                        return string.Empty;
                case AlfaValue:
                    oaVal = (AlfaValue)anObjToInsert;
                    if (oaVal.Defined())
                        return oaVal.ToTranslatedString();
                    else
                        return string.Empty;
                case AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder:
                    AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder ppObjImgHolder =
                    (AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder)anObjToInsert;
                    // When the holder carries an error message, that text is shown in the shape
                    // instead of the image.
                    if (!ppObjImgHolder.ErrorMessage.HasContent())
                        return ppObjImgHolder.PresentationObjectImage;
                    else
                        return ppObjImgHolder.ErrorMessage;
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Stores the prepared value under the mapping's shape name, or does not store it when the
        /// name is empty. It then clears ContentShape so the insert uses only the shape-value
        /// dictionary.
        /// </summary>
        private void InsertSimpleObject(AsposeSlideExporter anExp, AlfaMappingInfo aMapInfo, Object objToInsert)
        {
            if (objToInsert != null)
                objToInsert = PrepareInsertingObject(objToInsert);
            if (aMapInfo.SlideShape != "")
                anExp.ShapeValueDict[aMapInfo.SlideShape] = objToInsert;
            anExp.ContentShape = "";
            new AsposeSlidePresentation(null).Insert(anExp);
        }

        /// <summary>
        /// Caption comes from the view definition and is replaced by the report's caption when the
        /// view belongs to a report. Description is set only when both the caption and the comment
        /// are non-empty. Without a view, both stay empty.
        /// </summary>
        private PPObjectInfo GetExtendedInfo(AsposeSlideExporter anExp, AlfaMappingInfo aMapInfo, AlfaPresentationObject po)
        {
            PPObjectInfo poInfo = new PPObjectInfo();
            poInfo.PO = po;
            if (po.View != null)
            {
                AlfaViewDef vDef = po.View.ViewDef;
                poInfo.Caption = vDef.Caption;
                if (vDef.OwnerTag != null && vDef.OwnerTag is AlfaReportBase)
                    poInfo.Caption = (vDef.OwnerTag as AlfaReportBase).Caption;
                if (poInfo.Caption != "" && vDef.Comment != "")
                    poInfo.Description = Tr.TranslateMM(vDef.Comment);
            }
            return poInfo;

        }

        /// <summary>
        /// Chooses a renderer by concrete type; the first matching case wins, and an object that
        /// matches no case inserts nothing. Gantt diagrams and matrices must run CreateLayout
        /// before they are rendered. FitToPlaceholder, or the font and margin for datasets, comes
        /// from the mapping.
        /// </summary>
        private void InsertPresentationObject(AsposeSlideExporter anExp, AlfaMappingInfo aMapInfo, PPObjectInfo anInfo)
        {
            AlfaPresentationObject po = anInfo.PO;
            switch (po)
            {
                case AlfaGalleryDiagram:
                    AlfaGalleryDiagram aGalDiag = po as AlfaGalleryDiagram;
                    new GalleryDiagramPPPresentation(aGalDiag) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaPresentationDataSet:
                    AlfaPresentationDataSet aData = po as AlfaPresentationDataSet;
                    AlfaDataSet ds = aData.DataSet;
                    new DataSetPPPresentation(aData) { FontHeight = aMapInfo.FontHeight, TextMargin = aMapInfo.TextMargin}.Insert(anExp);
                    break;
                case AlfaPresentationGanttDiagram:
                    AlfaPresentationGanttDiagram aGDiag = po as AlfaPresentationGanttDiagram;
                    aGDiag.CreateLayout();
                    new GanttPPPresentation(aGDiag) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaMatrix:
                    AlfaMatrix aMat = po as AlfaMatrix;
                    aMat.CreateLayout();
                    new MatrixPPPresentation(aMat) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaPresentationDiagram:
                    AlfaPresentationDiagram aDiag = po as AlfaPresentationDiagram;
                    new DiagramPPPresentation(aDiag) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaPresentationBusinessGraphics:
                    AlfaPresentationBusinessGraphics aBusG = po as AlfaPresentationBusinessGraphics;
                    new BusinessGraphicsPPPresentation(aBusG) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaPresentationTreeDiagram:
                    AlfaPresentationTreeDiagram aTreeDiag = po as AlfaPresentationTreeDiagram;
                    new TreeDiagramPPPresentation(aTreeDiag) { FitToPlaceholder = aMapInfo.FitToPlaceholder }.Insert(anExp);
                    break;
                case AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder:
                    // Image holders fall back to simple insertion, where PrepareInsertingObject
                    // picks the image or the error text.
                    InsertSimpleObject(anExp, aMapInfo, (AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder)po);
                    break;

            }
        }


        /// <summary>
        /// Returns null for a null or empty dataset and for any formatting type not listed. DataSet
        /// formatting returns the dataset unchanged, so InsertObject can later insert it as a
        /// table.
        /// </summary>
        protected override object GetFormattedObject(AlfaDataSet aDs, AlfaMappingInfo aMappingInfo)
        {
            object? o = null;
            if (AlfaDataSet.IsNullOrEmpty(aDs))
                return o;
            switch (aMappingInfo.StringFormattingType)
            {
                case AlfaMappingInfo.MappingStringFormatting.DelimitedString:
                    o = base.GetFormattedObject(aDs, aMappingInfo);
                    break;
                case AlfaMappingInfo.MappingStringFormatting.FormattedString:
                    // Only formatted strings with one line per row become a per-row dataset;
                    // otherwise the base class builds the string.
                    if (aMappingInfo.UseNewLineForEachRow)
                    {
                        o = ConvertToFormattedDataSet(aDs, aMappingInfo);
                    } else
                        o = base.GetFormattedObject(aDs, aMappingInfo);
                    break;
                case AlfaMappingInfo.MappingStringFormatting.DataSet:
                    o = aDs;
                    break;
            }
            return o;
        }

        /// <summary>
        /// Builds a one-column dataset of Picture type named "Image" that holds one formatted
        /// string per source row and keeps the row hierarchy as sub-rows.
        /// </summary>
        protected AlfaDataSet ConvertToFormattedDataSet(AlfaDataSet ds, AlfaMappingInfo aMappingInfo)
        {
            AlfaDataSet dsResult = new AlfaDataSet();
            dsResult.ModelSource = ds.ModelSource;
            dsResult.AddColumn("Image", AlfaValueType.Picture);
            // Turns the literal two-character escapes backslash-r and backslash-n in the
            // configured format into real line breaks.
            String format = aMappingInfo.StringFormat.Replace("\\r", "\r").Replace("\\n", "\n");
            AlfaIntArray cols = new AlfaIntArray();
            // Lists every column index from 0 to Count-1 for formatting child rows; top-level rows
            // use ds.Columns directly.
            for (int i = 0; i < ds.Columns.Count; i++)
                cols.Add(i);
            for (int i = 0; i < ds.Count; i++)
            {
                // Only level-0 rows are visited here; nested rows are reached through their
                // parent's Rows, so they are not added twice from this loop.
                if (ds[i].Level == 0)
                {
                    String val = ds.GetFormatImage(i, ds.Columns, format);
                    AlfaDataSetRow rowResult = dsResult.AddRow(val);
                    if (ds[i].Rows != null && ds[i].Rows.Count > 0)
                    {
                        AddRowChildren(ds, rowResult, ds[i].Rows, cols, format);
                    }
                }
            }
            return dsResult;
        }

        /// <summary>
        /// Goes depth first: each child is formatted with the same format into column 0 of a new
        /// sub-row of aParent, and its own children are added beneath it before the next sibling.
        /// </summary>
        protected void AddRowChildren(AlfaDataSet ds, AlfaDataSetRow aParent, AlfaDataSetRowArray children, AlfaIntArray cols, string aFormat)
        {
            for (int i = 0; i < children.Count; i++)
            {
                String val = ds.GetFormatImage(children[i], cols, aFormat);
                AlfaDataSetRow rowChild = aParent.CreateSubRow();
                rowChild[0].Set(val);
                if (children[i].Rows != null && children[i].Rows.Count > 0)
                {
                    AddRowChildren(ds, rowChild, children[i].Rows, cols, aFormat);
                }
            }
        }

    }
}
