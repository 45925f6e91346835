/*
 * Produces Word .docx publications. Each entry's template is opened from a stream and cloned, and
 * its bookmarks are filled from the entry's mappings. The filled copy is saved to a temporary
 * file, and these files are appended into a master document, where a table of contents can later
 * be inserted. InsertObjectToBookmark is the hub of mapping: it dispatches on the runtime type of
 * the object and often converts it to a string, an image or a PictureInfo before calling itself
 * again. Exporters come from AlfaWordExportFactory bound to the inherited ms field, and the merge
 * paths load files on background tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using AlfaCore;
using AlfaCore.AlfaBinaryExport;
using QuanoLix;
using System.Drawing;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

namespace PrideRen
{
    public class PubDefWordGenerator : PubDefGeneratorBase
    {
        public PubDefWordGenerator(AlfaPublicationGenerator aGen, AlfaPublicationDef aPubDef)
            : base(aGen, aPubDef)
        {
        }

        /// <summary>
        /// Reopens the finished publication file, inserts a table of contents built from the
        /// publication definition's settings, and saves over the same path.
        /// </summary>
        public override void InsertTOC(string publicationFileName)
        {
            WordExporter.WordTOCInfo info = pubDef.TocInfo;

            using (IWordExporter doc = AlfaWordExportFactory.GetExporter(this.ms))
            {
                try
                {
                    doc.OpenDocument(publicationFileName);

                    doc.InsertTOC(info);

                    doc.Save(publicationFileName);
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as PrideRenException with the original
                    // kept as the inner exception.
                    throw new PrideRenException(String.Format(Tr.Translate("Error occurred during the insertion of the Table of Contents:\r\n\r\n{0}"), ex.Message), ex);
                }
            }
        }

        public override String GetFileExtension()
        {
            return ".docx";
        }

        /**
		 * appends document b to document a which becomes the result of this operation
		 */
        public override void AppendDocument(String documentA, String documentB, bool bSeparatePage, bool bIgnoreLastSectionFormatting)
        {
            // Both files load on separate tasks, and WaitAll surfaces a failed load as an
            // AggregateException. B is appended into A and only A is saved, so B's file is left as
            // it was.
            using (IWordExporter doc = AlfaWordExportFactory.GetExporter(this.ms))
            using (IWordExporter appendedDoc = AlfaWordExportFactory.GetExporter(this.ms))
            {
                Task tA = Task.Run(() => doc.OpenDocument(documentA)),
                     tB = Task.Run(() => appendedDoc.OpenDocument(documentB));
                Task.WaitAll(tA, tB);
                doc.AppendDocument(appendedDoc, bSeparatePage, bIgnoreLastSectionFormatting);

                doc.Save(documentA);
            }
        }

        private protected override void MergeDocuments(string aMasterDocName, IList<DocumentAppendData> aDocsToAppend)
        {
            // With nothing to append, the method returns before the master is opened, so the
            // master is neither loaded nor saved again.
            if (aDocsToAppend.Count == 0)
                return;

            // The master starts loading at once on tA, in parallel with the first document to
            // append.
            using (IWordExporter doc = AlfaWordExportFactory.GetExporter(this.ms))
            using (Task tA = Task.Run(() => doc.OpenDocument(aMasterDocName)))
            {
                // pass counts appended documents, and the loop overlaps work: while document n is
                // appended, document n+1 loads on t2. With three documents: load 0; pass 1 starts
                // loading 1 and appends 0; pass 2 starts loading 2 and appends 1; pass 3 equals
                // passLimit, so nothing new starts, 2 is appended and the loop breaks.
                int pass = 0;
                int passLimit = aDocsToAppend.Count;

                IWordExporter doc2 = AlfaWordExportFactory.GetExporter(this.ms);
                Task t2 = null;

                var loadingAppendData = aDocsToAppend[0];

                try
                {
                    t2 = Task.Run(() => doc2.OpenDocument(loadingAppendData.FileName));
                    do
                    {
                        try
                        {
                            // tA stays completed after the first pass, so later waits block only
                            // on t2.
                            Task.WaitAll(tA, t2);
                        }
                        catch (AggregateException ex)
                        {
                            // Rethrows the first failure from either load itself instead of the
                            // AggregateException that wraps it.
                            throw ex.InnerExceptions.First();
                        }
                        finally
                        {
                            // t2 is cleared here so that the outer finally never disposes the same
                            // task a second time.
                            t2.Dispose();
                            t2 = null;
                        }

                        // The using takes ownership of the loaded exporter and doc2 is cleared, so
                        // the outer finally only disposes an exporter that was never appended.
                        using (IWordExporter loadedDoc = doc2)
                        {
                            doc2 = null;
                            // Keeps the current entry, because loadingAppendData is overwritten
                            // below for the next load.
                            DocumentAppendData appendData = loadingAppendData;

                            pass++;

                            // The next load starts before the append below so that both run at the
                            // same time. doc2 and loadingAppendData are captured variables, and
                            // they are reassigned only after the next WaitAll, once that task has
                            // finished reading them.
                            if (pass < passLimit)
                            {
                                doc2 = AlfaWordExportFactory.GetExporter(ms);
                                loadingAppendData = aDocsToAppend[pass];
                                t2 = Task.Run(() => doc2.OpenDocument(loadingAppendData.FileName));
                            }

                            doc.AppendDocument(loadedDoc, appendData.SeparatePage, appendData.IgnoreLastSectionFormatting);

                            if (pass >= passLimit)
                                break;
                        }
                    }
                    while (true);

                    // The master is saved once, after every document has been appended. An
                    // exception before this point means the method never saves it.
                    doc.Save(aMasterDocName);
                }
                finally
                {
                    // If loop exited early, make sure any leftover doc is disposed
                    if (doc2 != null)
                    {
                        doc2.Dispose();
                        doc2 = null;
                    }
                    // Reached when an exception leaves a next load pending; its exporter and its
                    // task are released here.
                    if (t2 != null)
                    {
                        t2.Dispose();
                        t2 = null;
                    }
                }
            }
        }

        protected override IDocumentExporter OpenTemplate(System.IO.Stream aStream, string aTemplateGuid)
        {
            // Loads the template as .docx from the stream, and the caller keeps the returned
            // exporter.
            IWordExporter export = AlfaWordExportFactory.GetExporter(ms);
            export.OpenDocument(aStream, WordFormatType.Docx);
            return export as IDocumentExporter;
        }

        protected override string GetDocumentWithMappings(AlfaPublicationEntry anEntry, IDocumentExporter aDocTemplate)
        {
            // The template is expected to be the Word exporter made by OpenTemplate. The filled
            // clone is saved under a new GUID file name in the runtime temp directory with the
            // exporter's default extension, then disposed, and only the path is returned.
            IWordExporter export = aDocTemplate as IWordExporter;

            using (IWordExporter docWithInserts = ProcessMappings(anEntry, export))
            {
                var fileName = AlfaRunTimeEnv.TmpPhysicalPath + AlfaGuid.New();
                fileName = Path.ChangeExtension(fileName, export.DefaultFileExtension);

                docWithInserts.Save(fileName);

                return fileName;
            }
        }

        private IWordExporter ProcessMappings(AlfaPublicationEntry anEntry, IWordExporter aDocPrototype)
        {

            //tutaj się dodaje obiekty do dokumentów
            IWordExporter docWithInserts = aDocPrototype.Clone();

            // Inserts go into a clone, so the template stays unchanged for later entries. Without
            // mappings the clone is returned as cloned.
            if (anEntry.Mappings != null)
            {
                var paramSectionEnabled = paramStack["BASE"];
                    // The parameter section on top of paramStack is passed to every mapping of
                    // this entry.
                    AlfaReference paramSection = paramStack.Peek();
                // Bookmark names are read once from the template, not for each mapping.
                AlfaStrArray bookmarks = aDocPrototype.GetAllBooksmarks();

                for (int i = 0; i < anEntry.Mappings.Count; i++)
                {
                    Object objToInsert = null;
                    AlfaMappingInfo mapping = anEntry.Mappings[i];

                    if (bookmarks.IndexOf(mapping.Name) < 0)
                    {
                        AlfaPublicationGenerationException ex = new AlfaPublicationGenerationException(String.Format(Tr.Translate("Bookmark {0} could not be found in publication entry template {1}"), mapping.Name, anEntry.TemplateName), anEntry);
                        ex.Mapping = mapping;
                    }

                    bool checkIfNotNull = ((mapping.SourceType == AlfaMappingInfo.MappingSourceType.GraphicView) || (mapping.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport));

                    AlfaView aView = null;
                    AlfaPresentationObject presObj = null;

                    try
                    {
                        // Any failure while building or inserting one mapping is rethrown with
                        // this entry as Node and the mapping attached, so the exception text names
                        // both. The remaining mappings are then not processed.
                        objToInsert = GetObjectToInsert(anEntry, mapping, paramSection);
                        InsertObjectToBookmark(docWithInserts, mapping.Name, objToInsert);
                    }
                    catch (Exception ex)
                    {
                        throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry, Mapping = mapping };
                    }
                    finally
                    {
                        if (presObj != null)
                            presObj.Dispose();
                        if (aView != null)
                            aView.Dispose();
                    }
                }
            }

            return docWithInserts;
        }
            #region Mapping methods

        /// <summary>
        /// String content is translated by default.
        /// </summary>
        private void InsertObjectToBookmark(IWordExporter aDoc, string aBookmark, object anObjToInsert)
        {
            InsertObjectToBookmark(aDoc, aBookmark, anObjToInsert, true);
        }

        private void InsertObjectToBookmark(IWordExporter aDoc, string aBookmark, object anObjToInsert, bool bTranslate)
        {
            bool needsTranslation = bTranslate;

            // A null object clears the bookmark's text.
            if (anObjToInsert == null)
            {
                aDoc.SetBookmarkTextValue(aBookmark, String.Empty);
                return;
            }

            // Presentation objects with web export settings take this image path ahead of every
            // type check below. An image under 10 pixels high counts as empty.
            if (CanGetPresObjInstanceImageViaWeb)
            {
                AlfaPresentationObject presObjInst = anObjToInsert as AlfaPresentationObject;

                if (presObjInst != null && presObjInst.GetWebExportSettings() != null)
                {
                    using (var img = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(presObjInst, presObjInst.BaseReference, null))
                    {
                        if (img == null || img.Size.Height < 10)
                            aDoc.SetBookmarkTextValue(aBookmark, String.Empty);
                        else
                            aDoc.InsertPicture(new PictureInfo(img), aBookmark);
                    }

                    return;
                }
            }

            String text = anObjToInsert as String;
            if (text != null)
            {
                if (bTranslate)
                {
                    text = Tr.Translate(text);
                }

                TextInfo txtInfo = new TextInfo(text);
                TextRangeInfo txtRngInfo = new TextRangeInfo();
                txtRngInfo.Add(txtInfo);

                aDoc.InsertTextRangeToBookmark(txtRngInfo, aBookmark);
                return;
            }

            // Inserts an expanded copy, so the caller's data set is not changed. An empty copy
            // gets one blank row so the table still has a row.
            AlfaDataSet table = anObjToInsert as AlfaDataSet;
            if (table != null)
            {
                AlfaDataSet copyOfDataSet = new AlfaDataSet();
                copyOfDataSet.CopyFrom(table);
                copyOfDataSet.ExpandAllRows();
                if (copyOfDataSet.Count == 0)
                    copyOfDataSet.AddEmptyRow();
                aDoc.InsertTable(copyOfDataSet, aBookmark);
                return;
            }

            // The image is wrapped in a PictureInfo and inserted by the PictureInfo branch, then
            // disposed, so a caller gives up any image it passes in.
            System.Drawing.Image image = anObjToInsert as System.Drawing.Image;
            if (image != null)
                {
                PictureInfo picInfo = new PictureInfo(image);
                this.InsertObjectToBookmark(aDoc, aBookmark, (Object)picInfo);
                image.Dispose();
                return;
            }

            PictureInfo picInfo_ = anObjToInsert as PictureInfo;
            if (picInfo_ != null)
            {
                if (picInfo_.IsEmpty())
                {
                    this.InsertObjectToBookmark(aDoc, aBookmark, String.Empty);
                    return;
                }

                aDoc.InsertPicture(picInfo_, aBookmark);
                return;
            }

            // A view inserts nothing and leaves the bookmark as it is.
            if (anObjToInsert is AlfaView)
            {
                return;
            }

            // Only the data set inside the presentation goes on, inserted as a diagram or as a
            // table.
            AlfaPresentationDataSet presDs = anObjToInsert as AlfaPresentationDataSet;
            if (presDs != null)
                {
                anObjToInsert = presDs.DataSet;
                this.InsertPresentationDataSet(aDoc, aBookmark, anObjToInsert);
                return;
            }

            AlfaPresentationGanttDiagram presGantt = anObjToInsert as AlfaPresentationGanttDiagram;
            if (presGantt != null)
                {
                this.InsertPresentationGanttDiagram(aDoc, aBookmark, anObjToInsert);
                return;
            }

            AlfaMatrix matrix = anObjToInsert as AlfaMatrix;
            if (matrix != null)
                {
                this.InsertMatrix(aDoc, aBookmark, anObjToInsert);
                return;
            }

            AlfaPresentationDiagram presDiag = anObjToInsert as AlfaPresentationDiagram;
            if (presDiag != null)
                {
                this.InsertPresentationDiagram(aDoc, aBookmark, anObjToInsert);
                return;
            }

            AlfaPresentationBusinessGraphics presBG = anObjToInsert as AlfaPresentationBusinessGraphics;
            if (presBG != null)
                {
                this.InsertPresentationBusinessGraphics(aDoc, aBookmark, anObjToInsert);
                return;
            }

            // The widget is rendered to an image; a missing image, or one under 10 pixels high,
            // becomes an empty string. The insert happens inside the using, while the image is
            // still alive.
            AlfaPresentationWidget anInputWgt = anObjToInsert as AlfaPresentationWidget;
            if (anInputWgt != null)
            {
                AlfaPresentationWidgetConverter widgetConverter = new AlfaPresentationWidgetConverter(anInputWgt);
                using (var widgetImage = widgetConverter.GetWidgetImage())
                {
                    var widgetImageObject = (widgetImage == null || widgetImage.Size.Height < 10) ? (Object)string.Empty : widgetImage;
                    InsertObjectToBookmark(aDoc, aBookmark, widgetImageObject);
                }
                return;
            }

            AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder presObjHd = anObjToInsert as AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder;
            if (presObjHd != null)
                {
                // An error message recorded in the holder is shown as text in place of the image.
                if (StringExtensions.HasContent(presObjHd.ErrorMessage))
                {
                    this.InsertObjectToBookmark(aDoc, aBookmark, presObjHd.ErrorMessage);
                    return;
                }
                this.InsertObjectToBookmark(aDoc, aBookmark, presObjHd.PresentationObjectImage);
                return;
            }

            // The last branch turns a value into a string or an image and passes it back through
            // this method. An object of any other type leaves the bookmark untouched.
            AlfaValue anInputVal = anObjToInsert as AlfaValue;
            if (anInputVal != null)
            {
                // Binary data is not rendered and becomes an empty string. A true flag becomes "x"
                // and a false flag becomes an empty string.
                if (anInputVal is AlfaBindataValue || anInputVal is AlfaBindataCValue)
                {
                    anObjToInsert = String.Empty;
                }
                else if (anInputVal is AlfaBoolValue)
                {
                    AlfaBoolValue boolVal = anInputVal as AlfaBoolValue;
                    anObjToInsert = boolVal.Datum ? "x" : String.Empty;
                }
                else if (anInputVal is AlfaPicValue)
                {
                    AlfaPicValue picVal = anInputVal as AlfaPicValue;
                    if (picVal.Datum != null)
                    {
                        ImageConverter converter = new ImageConverter();
                        // The stored picture bytes are decoded into an Image, which the Image
                        // branch then inserts and disposes.
                        anObjToInsert = (System.Drawing.Image)converter.ConvertFrom(picVal.Datum.Bytes);
                    }
                    else
                    {
                        anObjToInsert = String.Empty;
                    }
                }
                else if (anInputVal is AlfaRealValue)
                {
                    AlfaRealValue realVal = (AlfaRealValue)anInputVal;
                    // A defined real prints with two decimals and group separators in the current
                    // culture, so 1234.5 becomes "1,234.50" under en-US. An undefined one prints
                    // as nothing.
                    anObjToInsert = realVal.Defined() ? realVal.Datum.ToString("N2") : String.Empty;
                }
                else
                {
                    if (AlfaValue.IsNullOrEmpty(anInputVal))
                    {
                        anObjToInsert = String.Empty;
                    }
                    else
                    {
                        // ToTranslatedString already translates, so translation is switched off
                        // for the recursive call. Strings from the other branches keep the
                        // caller's setting.
                        anObjToInsert = anInputVal.ToTranslatedString();
                        needsTranslation = false;
                    }
                }

                this.InsertObjectToBookmark(aDoc, aBookmark, anObjToInsert, needsTranslation);
                return;
            }
        }

        private void InsertPresentationBusinessGraphics(IWordExporter export, string aBookmarkName, Object aContentObj)
        {
            // Business graphics content is used as a plain Image. A null image clears the
            // bookmark, and the image is disposed after it is inserted.
            AlfaPresentationObject presObj = (AlfaPresentationObject)aContentObj;

            System.Drawing.Image image = (System.Drawing.Image)this.GetPresentationObjectContent(presObj);

            if (image == null)
            {
                export.SetBookmarkTextValue(aBookmarkName, String.Empty);
                return;
            }

            PictureInfo picInfo = new PictureInfo(image);
            export.InsertPicture(picInfo, aBookmarkName);
            image.Dispose();
        }

        private void InsertPresentationDiagram(IWordExporter export, string aBookmarkName, Object aContentObj)
        {
            AlfaPresentationObject presObj = (AlfaPresentationObject)aContentObj;
            // For diagrams the content is an AlfaPOImage, and only its inner Image is disposed
            // after insertion.
            AlfaPOImage img = (AlfaPOImage)this.GetPresentationObjectContent(presObj);

            if (img == null || img.Image == null)
            {
                export.SetBookmarkTextValue(aBookmarkName, String.Empty);
                return;
            }

            PictureInfo picInfo = new PictureInfo(img.Image);

            export.InsertPicture(picInfo, aBookmarkName);
            img.Image.Dispose();
        }

        private void InsertMatrix(IWordExporter export, string aBookmarkName, Object aContentObj)
        {
            AlfaPresentationObject presObj = (AlfaPresentationObject)aContentObj;
            // Matrices follow the same AlfaPOImage path as diagrams.
            AlfaPOImage img = (AlfaPOImage)this.GetPresentationObjectContent(presObj);

            if (img == null || img.Image == null)
            {
                export.SetBookmarkTextValue(aBookmarkName, String.Empty);
                return;
            }

            PictureInfo picInfo = new PictureInfo(img.Image);

            export.InsertPicture(picInfo, aBookmarkName);
            img.Image.Dispose();
        }

        private void InsertPresentationGanttDiagram(IWordExporter export, string aBookmarkName, Object aContentObj)
        {
            AlfaPresentationGanttDiagram presObj = (AlfaPresentationGanttDiagram)aContentObj;
            // The Gantt content may not be an image. In that case a translated note goes into the
            // bookmark: the error text when the content is a string, a no-content note when it is
            // null, and the type name otherwise.
            var content = this.GetPresentationObjectContent(presObj);
            var img = content as AlfaPOImage;
            if (img != null)
            {
                if (img == null || img.Image == null)
                {
                    export.SetBookmarkTextValue(aBookmarkName, String.Empty);
                    return;
                }

                PictureInfo picInfo = new PictureInfo(img.Image);
                export.InsertPicture(picInfo, aBookmarkName);
                img.Image.Dispose();
            }
            else
            {
                string msg = String.Format(Tr.Translate("Presentation for '{0}' has not been generated. "), aBookmarkName);
                string message = content as String;
                if (message != null)
                {
                    export.SetBookmarkTextValue(aBookmarkName, msg + Tr.Translate("Error message:") + message);
                }
                else if (content == null)
                {
                    export.SetBookmarkTextValue(aBookmarkName, msg + Tr.Translate("Presentation Object has no content."));
                }
                else
                {
                    export.SetBookmarkTextValue(aBookmarkName, msg + Tr.Translate("Presentation Object content type is unknown: ") + content.GetType().FullName);
                }
            }
        }

        private void InsertPresentationDataSet(IWordExporter export, string aBookmarkName, Object aDataSet)
        {
            // A null data set clears the bookmark.
            AlfaDataSet ds = (AlfaDataSet)aDataSet;

            if (ds == null)
            {
                export.SetBookmarkTextValue(aBookmarkName, String.Empty);
                return;
            }

            // A diagram data set goes through an expanded copy so that nested child rows are
            // reached. Any other set is inserted as a table as given, without the copy and
            // expansion of the plain AlfaDataSet branch.
            if (IsDiagramDataSet(ds))
            {
                AlfaDataSet dsCopy = new AlfaDataSet();
                dsCopy.CopyFrom(ds);
                dsCopy.ExpandAllRows();
                this.InsertDiagramDataSet(export, aBookmarkName, dsCopy);
            }
            else
            {
                export.InsertTable(ds, aBookmarkName);
            }
        }

        private void InsertDiagramDataSet(IWordExporter export, string aBookmarkName, AlfaDataSet ds)
        {
            // Collects the references of child rows under every top-level row whose class has
            // USERPROJECT as a parent. When none are found, nothing is inserted and the bookmark
            // keeps its content.
            AlfaRefArray diagramRefs = new AlfaRefArray();

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRowArray childrenRows = new AlfaDataSetRowArray();
                ds[i].GetAllChildRows(childrenRows);

                for (int j = 0; j < childrenRows.Count; j++)
                {
                    AlfaReference rowReference = childrenRows[j].Reference;

                    AlfaClass rowClass = ms.Context.FindClassById(rowReference.ClassId);

                    if (rowClass != null && rowClass.HasParent("USERPROJECT"))
                    {
                        diagramRefs.Add(rowReference);
                    }
                }
            }

            if (diagramRefs.Count == 0)
                return;

            for (int i = 0; i < diagramRefs.Count; i++)
            {
                AlfaClass diagClass = ms.Context.FindClassById(diagramRefs[i].ClassId);

                // A reference is skipped when its class has no settings or no graphic view name,
                // or when that view definition cannot be found.
                AlfaClassSettings settings = ms.Solution.GetClassSettings(diagClass.Name, false);
                if (settings == null || settings.GraphicView == "")
                    continue;

                AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(settings.GraphicView);

                if (viewDef == null)
                {
                    continue;
                }

                // Each reference gets its own view, which is disposed in finally whether or not
                // the insert succeeded.
                AlfaView aView = new AlfaView(ms, viewDef, viewDef.RunTimeIdStr);
                try
                {
                    aView.Globals = new AlfaGlobalVars("GraphicView");
                    aView.SetBaseReference(diagramRefs[i]);
                    // The view is initialised without data first, so that its diagram object can
                    // be set to publishing export with ExternalLegend off before CompleteInit
                    // runs.
                    aView.InitWithoutGetData();

                    AlfaPresentationObject aPresObj = null;

                    AlfaControlArray controls = aView.GetAllControls();
                    for (int j = 0; j < controls.Count; j++)
                    {
                        IPresentationObject presObj = controls[j].PresentationObject;

                        if (presObj != null && presObj is AlfaPresentationDiagram)
                        {
                            aPresObj = (AlfaPresentationObject)presObj;
                            aPresObj.RenderSettings.ExportType = AlfaExportType.Publishing;
                            aPresObj.RenderSettings.ExternalLegend = false;
                            break;
                        }
                    }

                    // Without a diagram control, or later without content, break ends the loop, so
                    // the remaining references are not processed either.
                    if (aPresObj == null)
                    {
                        break;
                    }

                    aView.CompleteInit();
                    // The presentation object is fetched again after CompleteInit, and content is
                    // inserted only for a diagram.
                    aPresObj = aView.GetFirstPresentationObject();

                    Object pPresObjInst = this.GetPresentationObjectContent(aPresObj);
                    if (pPresObjInst == null)
                    {
                        break;
                    }

                    if (aPresObj is AlfaPresentationDiagram)
                    {
                        InsertPresentationDiagram(export, aBookmarkName, pPresObjInst);
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one reference is logged at debug level, and the loop moves
                    // on to the next reference.
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
                finally
                {
                    aView.Dispose();
                }
            }
        }
        #endregion
    }
}
