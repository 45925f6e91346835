/*
 * Builds tree-shaped datasets of the IDOC document store and keeps a JSTempFiles folder under the
 * system root for uploads. Both LoadDirectory overloads add a read-only, unselectable root row.
 * LoadSubDirectories then recurses through the folders, and LoadFiles adds document rows under a
 * folder when files are requested. The ref TreeLevel is threaded through every call and ends as
 * the deepest row depth seen, which is copied into the dataset info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using Briritor.Extensions.Helpers;
using System.Data;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Provides IDOC folder and document helpers for job schedules.
    /// </summary>
    public class JSDocManager
    {
        /// <summary>
        /// Reference given to the root row in both LoadDirectory overloads. It is one static
        /// instance shared by every dataset built here.
        /// </summary>
        public static readonly AlfaReference tempRef = new AlfaReference(1, -1, 0);

        public static DocNodeInfo GetJSFolder(IAlfaContext aCntx)
        {
            AlfaDocMan docMan = new AlfaDocMan(aCntx.ModelSource);

            string TEMP_Folder = "JSTempFiles";
            string ALFA_SYTEM_ROOT = "IDOC:\\SYSTEM\\";
            // The system root is looked up first because it is the parent passed to CreateFolder
            // when the temp folder is missing.
            DocNodeInfo folderSystem = docMan.FindFolderByPath(ALFA_SYTEM_ROOT);

            DocNodeInfo folderTemp = docMan.FindFolderByPath(ALFA_SYTEM_ROOT + TEMP_Folder);
            // A folder returned with an empty reference counts as absent, so the folder is created
            // in that case as well.
            if (folderTemp == null || AlfaReference.IsNullOrEmpty(folderTemp.Reference))
            {
                folderTemp = docMan.CreateFolder(folderSystem, TEMP_Folder, null);
            }
            return folderTemp;
        }

        public static AlfaReference UploadIntoIdoc(IAlfaContext aCntx, string filePath, string fileName)
        {
            DocNodeInfo idocFolder = GetJSFolder(aCntx);

            AlfaDocMan docMan = new AlfaDocMan(aCntx.ModelSource);
            return docMan.UploadDocument(idocFolder, filePath, fileName, null, null).Reference;
        }

        public static AlfaDataSet LoadDirectory(IAlfaContext aCntx,ref int TreeLevel, bool loadFile)
        {
            // Reset to 1 so that no value passed in by the caller survives. The calls below can
            // only raise it.
            TreeLevel = 1;

            AlfaDataSet ds = JSDataSetManager.CreateIDOCDataSet(aCntx);
            AlfaDocMan aIDocManager = new AlfaDocMan(aCntx.ModelSource);

            // Reads the whole folder tree once. LoadSubDirectories uses each node's attached
            // Folders and queries the store only when a node has none.
            DocNodeInfo aRootNode = aIDocManager.ReadAllFolders();
            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Values[1].Set("IDOC");
            row.Reference = tempRef;
            row.IsReadOnly = true;
            row.IsSelectable = false;
            
            // The root's files are added before its subfolders, so file rows come first among the
            // root row's children.
            if (loadFile)
            {
                LoadFiles(ref TreeLevel, aIDocManager, aRootNode, row);
            }

            LoadSubDirectories(ref TreeLevel, aIDocManager, aRootNode, row, loadFile);

            ds.Info.TreeLevel = TreeLevel;
            ds.SelectionMode = DataSetSelMode.Multiple;
            return ds;
        }
        /// <summary>
        /// Starts from the use case's folder paths instead of the whole tree. Each path that
        /// resolves becomes a child of the root row, labelled with the matching use case folder's
        /// Name. Paths that cannot be found are skipped.
        /// </summary>
        public static AlfaDataSet LoadDirectory(IAlfaContext aCntx, ref int TreeLevel, bool loadFile, IDocUseCase useCase)
        {
            TreeLevel = 1;

            AlfaDataSet ds = JSDataSetManager.CreateIDOCDataSet(aCntx);
            AlfaDocMan aIDocManager = new AlfaDocMan(aCntx.ModelSource);

            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Values[1].Set("IDOC");
            row.Reference = tempRef;
            row.IsReadOnly = true;
            row.IsSelectable = false;
            // Cell 2 of the root row is also made read-only.
            row.CreateCellInfo(2).ReadOnly = true;

            // Paths are copied to a list, and each one is matched back to a folder with
            // FirstOrDefault. When a path appears twice, the first matching folder's name is used
            // for both occurrences.
            List<string> folders = useCase.Folders.Select(s => s.Path).ToList();
            foreach (string path in folders)
            {
                IDocFolder folder = useCase.Folders.FirstOrDefault(s => s.Path.Equals(path));
                DocNodeInfo aRootNode = aIDocManager.FindFolderByPath(path);
                if (aRootNode == null) continue;
                AlfaDataSetRow folderRow = row.CreateSubRow();
                int treeLevel = folderRow.GetDepth();
                if (TreeLevel < treeLevel)
                {
                    TreeLevel = treeLevel;
                }
                folderRow.Values[0].Set(ExtensionsTr.Tr(JSConstantsTr.Folder));
                folderRow.Values[1].Set(folder.Name);
                folderRow.Reference = aRootNode.Reference;
                if (loadFile)
                {
                    // When files are loaded, folder rows become unselectable, so only file rows
                    // can be selected. Without files, folder rows stay selectable.
                    folderRow.IsSelectable = false;
                    LoadFiles(ref TreeLevel, aIDocManager, aRootNode, folderRow);
                }

                LoadSubDirectories(ref TreeLevel, aIDocManager, aRootNode, folderRow, loadFile);
            }

            ds.Info.TreeLevel = TreeLevel;
            ds.SelectionMode = DataSetSelMode.Multiple;

            return ds;
        }
        /// <summary>
        /// Depth-first: each subfolder row is followed by its own files and descendants before the
        /// next sibling is added.
        /// </summary>
        public static void LoadSubDirectories(ref int TreeLevel, AlfaDocMan oAlfaDocMan, DocNodeInfo aIDocParenetDir, AlfaDataSetRow row, bool loadFile)
        {
            DocNodeInfoArray aSubFolders = aIDocParenetDir.Folders;
            // An empty attached list also triggers a store read, so a preloaded tree and an
            // unloaded node both work.
            if (aSubFolders == null || aSubFolders.Count == 0)
                aSubFolders = oAlfaDocMan.ReadFolders(aIDocParenetDir);
            foreach (DocNodeInfo folderNode in aSubFolders)
            {
                AlfaDataSetRow folderRow = row.CreateSubRow();
                // TreeLevel only grows. With TreeLevel 2, a row at depth 3 makes it 3, and a later
                // row at depth 1 leaves it at 3.
                int treeLevel = folderRow.GetDepth();
                if (TreeLevel < treeLevel)
                {
                    TreeLevel = treeLevel;
                }
                folderRow.Values[0].Set(ExtensionsTr.Tr(JSConstantsTr.Folder));
                folderRow.Values[1].Set(folderNode.Name);
                folderRow.Reference = folderNode.Reference;
                if (loadFile)
                {
                    folderRow.IsSelectable = false;
                    LoadFiles(ref TreeLevel, oAlfaDocMan, folderNode, folderRow);
                }

                LoadSubDirectories(ref TreeLevel, oAlfaDocMan, folderNode, folderRow, loadFile);
            }
        }

        public static void LoadFiles(ref int TreeLevel, AlfaDocMan oAlfaDocMan, DocNodeInfo aIDocParenetDir, AlfaDataSetRow row)
        {
            // Documents are read from the store on every call, unlike folders, which may come
            // preloaded. File rows never get subrows.
            DocNodeInfoArray aFileList = oAlfaDocMan.ReadDocuments(aIDocParenetDir);
            foreach (DocNodeInfo documentNode in aFileList)
            {
                AlfaDataSetRow subRow = row.CreateSubRow();
                int treeLevel = subRow.GetDepth();
                if (TreeLevel < treeLevel)
                {
                    TreeLevel = treeLevel;
                }
                subRow.Values[0].Set(ExtensionsTr.Tr(JSConstantsTr.File));
                subRow.Values[1].Set(documentNode.Name);
                subRow.Reference = documentNode.Reference;
            }
        }
    }
}
