/*
 * Turns one referenced instance, plus the instances that AlfaTransaction.DeleteInstanceCascade
 * collects for it, into a zip of static HTML pages with one folder per multi-culture. It then
 * stores the zip as a document and records it in an archive-class instance. Archive drives the
 * run: it prepares a temp folder named by a fresh GUID, switches the model source's culture for
 * each pass and calls CreateHtmlText for each kept instance. CreateHtmlText fills an outline tree
 * from the class's object view and workspaces, and writes images, downloaded attachments and the
 * page into the culture folder. CreateZipArchive packs the folder, two in-memory transactions
 * upload the zip and create the record, and a finally block restores the culture and removes the
 * temp files.
 */
using System;
using System.Text;
using System.IO;
using QuanoLix;
using MibeNor;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Archives one instance and its cascade-dependent instances as a zip of per-culture HTML
    /// pages, uploads the zip to the SYSTEM/ARCHIVE document folder and creates a TORLAFEN_ARCHIVE
    /// record pointing to it. The rtID counter and tmpFiles live as long as this object, so one
    /// manager serves one archive run.
    /// </summary>
    public class AlfaArchiveManager
    {
        /// <summary>
        /// Every class lookup, culture switch, view and transaction goes through this model source,
        /// and Archive changes its culture during a run.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Incremented by SaveImage before each image, so names run Pic_1.png, Pic_2.png and so on
        /// across all instances and cultures of this manager; it is never reset.
        /// </summary>
        private int rtID;
        /// <summary>
        /// Looked up at the start of Archive; the run throws before touching any file if the model
        /// has no class of this name.
        /// </summary>
        private string archiveClassName = "ALFA_ARCHIVE";
        /// <summary>
        /// External files gathered from HTML presentation objects, deleted one by one at the end of
        /// Archive; the list itself is not cleared afterwards.
        /// </summary>
        private AlfaStrArray tmpFiles = new AlfaStrArray();

        public AlfaArchiveManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }
        /// <summary>
        /// Public entry point; when zipFilePath is given, a copy of the finished zip is written
        /// there as well.
        /// </summary>
        public void ArchiveInstance(AlfaReference aRef, bool bDeleteAfterArchive, String zipFilePath = null)
        {
            Archive(aRef, bDeleteAfterArchive, false, zipFilePath);
        }
        private void Archive(AlfaReference aRef, bool bDeleteAfterArchive, bool bLocalMode, String zipFilePath = null)
        {
            // Resolving the archive class first means a model without it fails before any folder,
            // page or document is created.
            AlfaClass cls = ms.FindClassByName(archiveClassName);

            if (cls == null)
            {
                throw new PrideRenException(String.Format(Tr.Translate("The class {0} has not been found."), archiveClassName));
            }

            // The same GUID names the temp folder, the temp zip and, when zipFilePath is only a
            // folder, the copied zip file.
            string sGuid = AlfaGuid.New();

            String zipFilePathValidated = zipFilePath;

            // The copy target is validated up front, so a bad path fails before any HTML is
            // generated.
            if (!String.IsNullOrEmpty(zipFilePath))
            {
                try
                {
                    FileInfo fInfo = new FileInfo(zipFilePath);
                    zipFilePathValidated = fInfo.FullName;

                    // A path without an extension is taken as a folder, for example "C:\out"
                    // becomes "C:\out\<guid>.zip"; a trailing backslash is not doubled.
                    if (String.IsNullOrEmpty(fInfo.Extension))
                    {
                        if (zipFilePathValidated.EndsWith("\\"))
                        {
                            fInfo = new FileInfo(zipFilePath + sGuid + ".zip");
                        }
                        else
                        {
                            fInfo = new FileInfo(zipFilePath + "\\" + sGuid + ".zip");
                        }

                        zipFilePathValidated = fInfo.FullName;
                    }

                    // The target folder is created now so the later WriteAllBytes in the finally
                    // block does not fail on a missing directory.
                    DirectoryInfo dInfo = new DirectoryInfo(fInfo.DirectoryName);
                    if (!dInfo.Exists)
                    {
                        dInfo.Create();
                    }
                }
                catch (Exception ex)
                {
                    // Any path error is logged and rethrown with the caller's original path and
                    // the system message; nothing has been created yet at this point.
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                    throw new PrideRenException(String.Format(Tr.Translate("Invalid path '{0}': '{1}'"), zipFilePath, ex.Message));
                }
            }

            // A leftover folder with the same name is wiped so the zip contains only this run's
            // files.
            string tmp = AlfaRunTimeEnv.TmpPhysicalPath + sGuid;
            DirectoryInfo dirInfo = new DirectoryInfo(tmp);
            if (dirInfo.Exists)
                dirInfo.Delete(true);
            dirInfo.Create();

            // One subfolder per culture, named by BaseCulture; these become the top-level folders
            // inside the zip.
            AlfaMMCultureArray mmcArr = ms.MultiCultureManager.MMCultures;
            for (int i = 0; i < mmcArr.Count; i++)
            {
                AlfaMMCulture mmc = mmcArr[i];
                DirectoryInfo info = new DirectoryInfo(tmp + "\\" + mmc.BaseCulture);
                info.Create();
            }

            // Stays empty until the zip exists; the finally block checks it to decide whether
            // there is anything to copy or delete.
            String sZipFile = "";

            // The caller's culture is saved so it can be restored after the per-culture passes,
            // including on failure.
            int iCulture = ms.MMCulture;

            try
            {
                for (int i = 0; i < mmcArr.Count; i++)
                {
                    AlfaMMCulture mmc = mmcArr[i];
                    // Both the MM culture and the data culture are switched, so captions and data
                    // values in this pass render in the same culture.
                    ms.SetMMCulture(mmc.BaseCulture);
                    ms.SetDataCulture(mmc.BaseCulture);

                    String directoryPath = tmp + "\\" + mmc.BaseCulture;

                    // A fresh transaction each pass collects the dependent references into
                    // IntegrityDelete; the root is then inserted at index 0 so it becomes the main
                    // page.
                    AlfaTransaction atr = new AlfaTransaction();
                    atr.DeleteInstanceCascade(ms, aRef);
                    atr.IntegrityDelete.Insert(0, aRef);
                    atr.InstanceCache.Clear();
                    //First remove instances without an html view
                    for (int j = atr.IntegrityDelete.Count - 1; j >= 0; j--)
                    {
                        // The loop runs backwards so RemoveAt never shifts an entry that has not
                        // been checked yet. These three filters match the early returns in
                        // CreateHtmlText, and if the root itself has no view, whichever reference
                        // ends up at index 0 gets the _Archive.html name.
                        AlfaClass c = ms.FindClassById(atr.IntegrityDelete[j].ClassId);
                        if (c == null)
                        {
                            atr.IntegrityDelete.RemoveAt(j);
                            continue;
                        }
                        String content = ms.Solution.GetClassContentArea(c.Name);
                        if (content == "")
                        {
                            atr.IntegrityDelete.RemoveAt(j);
                            continue;
                        }
                        AlfaObjectViewDef v = ms.ViewManager.GetObjectViewDef(content);
                        if (v == null)
                        {
                            atr.IntegrityDelete.RemoveAt(j);
                            continue;
                        }
                    }
                    // The filtered list is also passed to CreateHtmlText, so data set rows are
                    // linked only to instances in this list.
                    for (int j = 0; j < atr.IntegrityDelete.Count; j++)
                    {
                        AlfaReference aR = atr.IntegrityDelete[j];
                        AlfaInstance inst = ms.GetActualInstance(aR);
                        if (inst == null)
                        {
                            continue;
                        }
                        // The first entry is written as _Archive.html; each other page is named by
                        // its reference plus ".html".
                        if (j == 0)
                        {
                            CreateHtmlText(inst, directoryPath, atr.IntegrityDelete, "_Archive.html");
                        }
                        else
                        {
                            CreateHtmlText(inst, directoryPath, atr.IntegrityDelete, "");
                        }
                        ms.RemoveInstanceFromMemory(inst);
                    }
                }
                // The culture is restored before the transactions, so the archive record is
                // created under the caller's culture.
                ms.SetMMCulture(iCulture);
                ms.SetDataCulture(iCulture);

                // Packs every culture folder under the GUID folder into a single zip next to it.
                sZipFile = CreateZipArchive(sGuid);
                //First create document
                DocNodeInfo docInfo = null;

                // First transaction: ensures the SYSTEM and ARCHIVE folders exist and uploads the
                // zip; it ends with true only if every step before bCommit = true succeeded.
                ms.StartInMemoryTransaction(true);
                bool bCommit = false;
                try
                {
                    DocNodeInfo sysInfo = ms.DocManager.FindFolderByName(null, "SYSTEM");
                    if (sysInfo == null)
                    {
                        sysInfo = ms.DocManager.CreateFolder(null, "SYSTEM", null);
                    }
                    DocNodeInfo arcInfo = ms.DocManager.FindFolderByName(sysInfo, "ARCHIVE");
                    if (arcInfo == null)
                    {
                        arcInfo = ms.DocManager.CreateFolder(sysInfo, "ARCHIVE", null);
                    }

                    // docInfo is needed by the second transaction; if the upload throws, the
                    // record is never created.
                    docInfo = ms.DocManager.UploadDocument(arcInfo, sZipFile, null, null, null, null);

                    bCommit = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(bCommit);
                }

                //Then create the instance

                ms.StartInMemoryTransaction(true);
                // The record is created in a separate transaction, so an uploaded document stays
                // even if this second step fails.
                bCommit = false;
                try
                {
                    AlfaClass classToArchive = ms.FindClassById(aRef.ClassId);
                    AlfaInstance inst = ms.CreateInstance(cls);
                    inst.PutValue("CLASS", classToArchive.Name);
                    // The reference is stored in its string form.
                    inst.PutValue("OBJECT", aRef + "");
                    inst.PutValue("USER", ms.User.TechName);
                    inst.PutValue("ARCHIVE_DATE", DateTime.Now);
                    inst.PutValue("DOCUMENT", docInfo.Reference);
                    // Classes with image properties get the reference's display image as NAME;
                    // others get the class name and reference, for example "ORDER 12".
                    if (ms.Solution.GetClassImageProperties(classToArchive.Name) != "")
                    {
                        AlfaRefImage aImage = ms.GetRefImage(aRef);
                        inst.PutValue("NAME", aImage.Image);
                    }
                    else
                    {
                        inst.PutValue("NAME", classToArchive.Name + " " + aRef + "");
                    }
                    // The cascade delete runs inside the same transaction as the record and is
                    // ended with the same commit flag.
                    if (bDeleteAfterArchive)
                    {
                        ms.DeleteInstanceCascade(aRef);
                    }
                    bCommit = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(bCommit);
                }
            }
            finally
            {
                // Repeated here so the caller's culture is also restored when a pass or a
                // transaction throws.
                ms.SetMMCulture(iCulture);
                ms.SetDataCulture(iCulture);

                try
                {
                    // The copy is made only when the caller gave a path and the zip was created; a
                    // failed copy is just logged, so the archive record still stands.
                    if (!string.IsNullOrEmpty(zipFilePath) && !string.IsNullOrEmpty(sZipFile))
                    {
                        using (FileStream fstream = new FileStream(sZipFile, FileMode.Open, FileAccess.Read))
                        {
                            byte[] fileBytes = File.ReadAllBytes(sZipFile);
                            File.WriteAllBytes(zipFilePathValidated, fileBytes);
                            fstream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }

                // The temp folder and temp zip are removed on every exit path.
                dirInfo.Delete(true);
                if (sZipFile != "")
                {
                    File.Delete(sZipFile);
                }
                // Each delete failure is logged on its own, so one locked file does not stop the
                // others from being removed.
                foreach (String sTmp in tmpFiles.GetAsArray())
                {
                    try
                    {
                        File.Delete(sTmp);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one instance's page and returns its file name, or "" when the class has no
        /// content area or object view. The tree gets the profile section first, then one topic per
        /// visible workspace. Each of its views that is Visible and UseForArchive is rendered
        /// against the instance and turned into a data set, HTML, or a PNG image.
        /// </summary>
        private String CreateHtmlText(AlfaInstance anInst, String aDirName, AlfaRefArray refs, String aFileName)
        {
            String content = ms.Solution.GetClassContentArea(anInst.Class.Name);
            if (content == "")
                return "";

            AlfaObjectViewDef v = ms.ViewManager.GetObjectViewDef(content);
            if (v == null)
                return "";

            ObjectProfileDef opd = v.GetProfileDef();
            HtmlOutlineEx tree = null;
            // The page is a static file, so the on-load script is turned off.
            tree = new HtmlOutlineEx(anInst.Id + "");
            ((HtmlOutlineEx)tree).GenerateOnLoadScript = false;

            tree.Caption = anInst.Class.Name;
            if (opd != null)
            {
                AlfaProfileView pv = new AlfaProfileView(ms, anInst, opd);
                // Links are turned off in the profile view.
                pv.ActiveLinks = false;
                pv.FillHtmlTree(tree);
            }
            for (int i = 0; i < v.Entries.Count; i++)
            {
                AlfaViewEntry e = (AlfaViewEntry)v.Entries[i];
                // Only workspace entries contribute; every other entry type in the object view is
                // ignored.
                if (e.Type == AlfaViewEntry.Types.Workspace)
                {
                    AlfaWorkSpaceDef w = ms.ViewManager.GetWorkSpaceDef(e.Name);
                    if (w != null && w.Entries.Count != 0 && w.Visible)
                    {
                        // The topic is created lazily, so a workspace with no renderable view adds
                        // no empty heading.
                        HtmlOutlineNode top = null;
                        for (int j = 0; j < w.Entries.Count; j++)
                        {
                            AlfaViewDef vd = null;
                            // A view definition that cannot be resolved is logged and skipped, and
                            // the rest of the workspace still renders.
                            try
                            {
                                // Report entries are turned into a temporary view definition; any
                                // other entry is looked up as a graphic view.
                                if (((AlfaViewEntry)w.Entries[j]).Type == AlfaViewEntry.Types.Report)
                                {
                                    AlfaReport r = ms.ReportManager.GetReport(((AlfaViewEntry)w.Entries[j]).Name);
                                    if (r != null)
                                        vd = r.CreateTmpView(ms);
                                }
                                else
                                    vd = ms.ViewManager.GetGraphicViewDef((AlfaViewEntry)w.Entries[j]);

                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Error, String.Format(Tr.Translate("Cannot find the view definition for entry {0}"), ((AlfaViewEntry)w.Entries[j]).Name), ex);
                                continue;
                            }

                            if (vd != null && vd.Visible && vd.UseForArchive)
                            {
                                AlfaView view = new AlfaView(ms, vd, "Solution");
                                view.CreateErrorView = false;
                                // The view is run in archive rescan mode and builds no error view;
                                // only its first presentation object is used.
                                view.RescanMode = PORescanMode.Archive;
                                try
                                {
                                    view.SetBaseReference(anInst.Reference);
                                    view.Init();
                                    AlfaPresentationObject po = view.GetFirstPresentationObject();
                                    if (po == null)
                                        continue;
                                    if (po is AlfaPresentationDataSet)
                                    {
                                        AlfaPresentationDataSet pD = (AlfaPresentationDataSet)po;
                                        // Empty data sets are skipped and add no entry.
                                        if (pD.DataSet != null && pD.DataSet.Count > 0)
                                        {
                                            if (top == null)
                                            {
                                                top = CreateTopic(tree, w);
                                            }
                                            HtmlOutlineNode entry = CreateEntry(top, vd);
                                            entry.NameAddition = pD.ProfileCaption;
                                            entry.DataSet = pD.DataSet;
                                            // When a data set holds attachments, it gets a link
                                            // column and no cross-references. Otherwise rows
                                            // outside refs lose their reference, and the entry is
                                            // given the href prefix and suffix.
                                            if (!TranslateAttachmentsDataSet(pD.DataSet, aDirName))
                                            {
                                                if (CreateCrossReferences(pD.DataSet, refs))
                                                {
                                                    entry.DatasetRowHrefPrefix = " ";
                                                    entry.DatasetRowHrefSuffix = ".html";
                                                }
                                            }
                                        }
                                        continue;
                                    }
                                    if (po is AlfaPresentationHtml)
                                    {
                                        AlfaPresentationHtml pH = (AlfaPresentationHtml)po;
                                        if (pH.HtmlText != "")
                                        {
                                            if (top == null)
                                            {
                                                top = CreateTopic(tree, w);
                                            }
                                            HtmlOutlineNode entry = CreateEntry(top, vd);
                                            entry.HtmlText = pH.HtmlText;
                                            // The external files are recorded so Archive can
                                            // delete them when the run ends.
                                            tmpFiles.Add(pH.ExternalFiles);
                                            pH.TmpFiles.Clear();
                                        }
                                        continue;
                                    }
                                    if (po is AlfaPresentationGanttDiagram)
                                    {
                                        AlfaPresentationGanttDiagram gPO = (AlfaPresentationGanttDiagram)po;
                                        // The layout must exist before the bitmap is drawn; images
                                        // under 10 pixels high count as empty and are skipped.
                                        gPO.CreateLayout();
                                        GanttDiagramConverter cv = new GanttDiagramConverter(gPO);
                                        AlfaPOImage po3 = cv.GetBitmap();
                                        cv.Dispose();
                                        if (po3 == null || po3.Size.Height < 10)
                                            continue;
                                        if (top == null)
                                        {
                                            top = CreateTopic(tree, w);
                                        }
                                        HtmlOutlineNode entry = CreateEntry(top, vd);
                                        // The PNG is written into the culture folder, and the
                                        // entry keeps only its relative file name.
                                        entry.Image = SaveImage(aDirName, po3.Image);
                                        po3.Image.Dispose();
                                        continue;
                                    }
                                    if (po is AlfaMatrix)
                                    {
                                        AlfaMatrix m = (AlfaMatrix)po;
                                        AlfaPOImage po3 = GetImageFromMatrix(m);
                                        if (po3 == null || po3.Size.Height < 10)
                                            continue;
                                        if (top == null)
                                        {
                                            top = CreateTopic(tree, w);
                                        }
                                        HtmlOutlineNode entry = CreateEntry(top, vd);
                                        entry.Image = SaveImage(aDirName, po3.Image);
                                        po3.Image.Dispose();
                                        continue;
                                    }
                                    if (po is AlfaPresentationDiagram)
                                    {
                                        AlfaPresentationDiagram di = (AlfaPresentationDiagram)po;
                                        AlfaPOImage po3 = di.Converter.GetBitmap();
                                        if (po3 == null || po3.Size.Height < 10)
                                            continue;
                                        if (top == null)
                                        {
                                            top = CreateTopic(tree, w);
                                        }
                                        HtmlOutlineNode entry = CreateEntry(top, vd);
                                        entry.Image = SaveImage(aDirName, po3.Image);
                                        po3.Image.Dispose();
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any rendering failure is logged and only that view is lost;
                                    // the continue statements above still pass through the finally
                                    // block, so each view is disposed.
                                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                                }
                                finally
                                {
                                    view.Dispose();
                                }
                            }
                        }
                    }
                }
            }

            // Pages other than the main one are named after the reference, for example
            // "<reference>.html".
            String html = tree.GetHtml();
            if (aFileName == "")
                aFileName = anInst.Reference + ".html";

            WriteFile(aDirName + "\\" + aFileName, html);

            return aFileName;
        }

        /// <summary>
        /// Adds a workspace heading with its translated caption, already expanded and marked built.
        /// </summary>
        private HtmlOutlineNode CreateTopic(HtmlOutlineEx aTree, AlfaWorkSpaceDef ws)
        {
            HtmlOutlineNode top = aTree.AddTopic(Tr.TranslateMM(ws.Caption));
            top.Expanded = true;
            top.Built = true;
            return top;
        }
        /// <summary>
        /// Adds one navigation entry with the view's translated caption and comment as its
        /// description.
        /// </summary>
        private HtmlOutlineNode CreateEntry(HtmlOutlineNode aTopic, AlfaViewDef vd)
        {
            HtmlOutlineNode entry = aTopic.AddNavigationEntry(Tr.TranslateMM(vd.Caption));
            entry.Description = Tr.TranslateMM(vd.Comment);
            entry.Built = true;
            return entry;
        }
        /// <summary>
        /// Returns false and leaves the data set untouched unless at least one row references the
        /// document class or the URI class. Otherwise it adds a "$Link$" column and fills it for
        /// those rows.
        /// </summary>
        private bool TranslateAttachmentsDataSet(AlfaDataSet ds, String aDir)
        {
            AlfaClass docCls = ms.FindClassByName("ALFA_IDOCUMENT");
            AlfaClass uriCls = ms.FindClassByName("ALFA_URI");

            bool bD = false;
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Reference.ClassId == docCls.Id ||
                    ds[i].Reference.ClassId == uriCls.Id)
                {
                    bD = true;
                    break;
                }
            }
            if (!bD)
                return false;

            // Without column info, the existing columns share 90 width units by integer division,
            // for example 4 columns get 22 each, and the link column gets 10.
            if (ds.Info == null)
            {
                ds.Info = new AlfaDataSetInfo();
                int colCnt = 90 / ds.Columns.Count;
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    ds.Info.CreateColInfo((String)ds.Columns[i], i, colCnt);
                }
            }
            ds.AddColumn("$Link$", AlfaValueType.String, false);
            ds.Info.CreateColInfo(Tr.Translate("Link"), ds.GetColIndex("$Link$"), 10).SubType = AlfaDataSetColSubType.Url;

            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Reference.ClassId == docCls.Id)
                {
                    // The document is downloaded into the culture folder, and the cell holds the
                    // translated "Open..." label, a pipe and the file name, so the link resolves
                    // inside the zip.
                    AlfaCore.DocNodeInfo info = ms.DocManager.GetNodeInfoFromRef(ds[i].Reference);
                    ms.DocManager.DownloadDocumentToFolder(info, aDir);
                    ds.PutValue(i, "$Link$", Tr.Translate("Open...") + "|" + info.Name);
                }

                if (ds[i].Reference.ClassId == uriCls.Id)
                {
                    // URI rows take their LINK value; when it is undefined, the row's link cell is
                    // left unset.
                    AlfaInstance inst = ms.GetInstance((AlfaReference)ds[i].Reference);
                    if (inst != null)
                    {
                        AlfaStrValue sV = inst.GetStrValue("LINK");
                        if (sV != null && sV.Defined())
                        {
                            ds.PutValue(i, "$Link$", Tr.Translate("Open...") + "|" + sV.Datum);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the reference of every row whose target is not in refs, so rows are linked only
        /// to pages in this archive. The result is true on every path.
        /// </summary>
        private bool CreateCrossReferences(AlfaDataSet ds, AlfaRefArray refs)
        {
            bool bD = true;
            for (int i = 0; i < ds.Count; i++)
            {
                if (refs.Contains(ds[i].Reference))
                {
                    bD = true;
                }
                else
                {
                    ds[i].Reference = AlfaReference.Empty;
                }
            }
            return bD;
        }

        /// <summary>
        /// .htm and .html files, in any letter case, are written as UTF-16 via Encoding.Unicode.
        /// Any other file goes through a default StreamWriter, which writes UTF-8, and File.Create
        /// overwrites an existing file.
        /// </summary>
        private void WriteFile(String aFileName, String text)
        {
            FileInfo info = new FileInfo(aFileName);
            if (info.Extension.ToLowerInvariant() == ".htm" || info.Extension.ToLowerInvariant() == ".html")
            {
                File.WriteAllText(aFileName, text, Encoding.Unicode);
                return;
            }

            FileStream finStream = File.Create(aFileName);
            StreamWriter wr = new StreamWriter(finStream);
            wr.Write(text);
            wr.Flush();
            wr.Close();
        }

        /// <summary>
        /// Collects files one level down, inside each culture folder, or the top-level files when
        /// there are no subfolders. Top-level files are ignored whenever subfolders exist, and
        /// deeper levels are never included. The files are zipped relative to the GUID folder, so
        /// entries keep their culture folder prefix, and the zip's path is returned.
        /// </summary>
        public String CreateZipArchive(String aGuid)
        {
            String tmpDir = AlfaRunTimeEnv.TmpPhysicalPath + aGuid;

            DirectoryInfo tmpDirParentInfo = new DirectoryInfo(tmpDir);
            AlfaStrArray fileNames = new AlfaStrArray();

            DirectoryInfo[] langDirs = tmpDirParentInfo.GetDirectories();
            if (langDirs.Length == 0)
            {
                FileInfo[] langFilesTopLevel = tmpDirParentInfo.GetFiles();
                for (int j = 0; j < langFilesTopLevel.Length; j++)
                {
                    fileNames.Add(langFilesTopLevel[j].FullName);
                }
            }
            else
            {
                for (int i = 0; i < langDirs.Length; i++)
                {
                    FileInfo[] langFiles = langDirs[i].GetFiles();
                    for (int j = 0; j < langFiles.Length; j++)
                    {
                        fileNames.Add(langFiles[j].FullName);
                    }
                }
            }

            String zipFile = AlfaRunTimeEnv.TmpPhysicalPath + aGuid + ".zip";
            ZipUtils.UpdateZipFileWithRelativePath(zipFile, fileNames.GetAsArray(), tmpDir, "");

            return zipFile;
        }

        private String SaveImage(String aDirName, System.Drawing.Image anImage)
        {
            // The counter is incremented first, so the first image is Pic_1.png.
            rtID++;
            String sPicFiel = "Pic_" + rtID + ".png";
            anImage.Save(aDirName + "\\" + sPicFiel, System.Drawing.Imaging.ImageFormat.Png);
            return sPicFiel;
        }

        /// <summary>
        /// Lays out the matrix and draws it without selection marks at its real size. The bitmap is
        /// produced only when a Graphics could be obtained from window handle zero; otherwise null
        /// is returned and the caller skips the entry.
        /// </summary>
        private AlfaPOImage GetImageFromMatrix(AlfaMatrix aMatrix)
        {
            aMatrix.CreateLayout();
            MatrixConverter cv = new MatrixConverter(aMatrix);
            cv.DrawSelection = false;
            System.Drawing.Graphics aGraphics = System.Drawing.Graphics.FromHwnd((IntPtr)0);
            AlfaPOImage po3 = null;
            System.Drawing.Size si = aMatrix.RealSize;
            try
            {
                if (aGraphics != null)
                {
                    po3 = cv.GetBitmap(si);
                }
            }
            finally
            {
                cv.Dispose();
                if (aGraphics != null)
                    aGraphics.Dispose();
            }
            return po3;
        }
    }
    /// <summary>
    /// Executable wrapper that resolves the model source from its context.
    /// </summary>
    public class AlfaArchiveManagerExecutable : AlfaExecutable
    {
        public override void SetContext(IAlfaContext aCntx)
        {
            base.SetContext(aCntx);
        }

        public void ArchiveInstance(AlfaReference aRef, bool bDeleteAfterArchive, String zipPath = null)
        {
            // A new manager is created for each call, so the image counter and temp-file list
            // start fresh every time.
            AlfaArchiveManager tmpAM = new AlfaArchiveManager(Cntx.ModelSource);

            tmpAM.ArchiveInstance(aRef, bDeleteAfterArchive, zipPath);
        }
    }
}
