/*
 * Builds the tree dataset the export picker displays: a read-only "IDOC" root row with
 * document-manager folders and, optionally, documents beneath it. One LoadDirectory overload walks
 * every folder from ReadAllFolders. The other hangs only the folders named by an IDocUseCase under
 * the root. Both recurse through LoadSubDirectories and LoadFiles, which share the ref TreeLevel
 * counter. The counter is raised to the depth of every row created and then stored in
 * ds.Info.TreeLevel.
 */
using System.Linq;
using AlfaCore;
using ObdaLix;
using QuanoLix;

namespace ITPlanSolution
{
    public class JSDocManager_UI
    {
        /// <summary>
        /// Full-tree variant: the root directory's children become children of the "IDOC" row.
        /// </summary>
        public static AlfaDataSet LoadDirectory(IAlfaContext aCntx, ref int TreeLevel, bool loadFile)
        {
            TreeLevel = 1;
            AlfaDataSet ds = CreateIDOCDataSet(aCntx);
            AlfaDocMan oAlfaDocMan = new AlfaDocMan(aCntx.ModelSource);

            DocNodeInfo rootIDocDir = oAlfaDocMan.ReadAllFolders();

            // The root row has a fixed reference (1,1,2), only a Name value and no Type, and
            // cannot be edited.
            AlfaDataSetRow rowRoot = ds.AddEmptyRow();
            rowRoot.Values[(int)IDOCDataSetColumn_UI.IDOCName_UI.Index].Set("IDOC");
            rowRoot.Reference = new AlfaReference(1, 1, 2);
            rowRoot.IsReadOnly = true;

            // Files of a directory are added before its subfolders, so in each node document rows
            // come first.
            if (loadFile)
            {
                LoadFiles(ref TreeLevel, oAlfaDocMan, rootIDocDir, rowRoot);
            }

            LoadSubDirectories(ref TreeLevel, oAlfaDocMan, rootIDocDir, rowRoot, loadFile);

            ds.Info.TreeLevel = TreeLevel;
            ds.SelectionMode = DataSetSelMode.Multiple;

            return ds;
        }
        /// <summary>
        /// Two string columns, Type then Name, with headers taken from IDOCDataSetColumn_UI; the
        /// enum Index values must match this column order.
        /// </summary>
        public static AlfaDataSet CreateIDOCDataSet(IAlfaContext aCntx)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;

            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.AddColumn("Name", AlfaValueType.String, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(IDOCDataSetColumn_UI.IDOCType_UI.Header, (int)IDOCDataSetColumn_UI.IDOCType_UI.Index);
            ds.Info.CreateColInfo(IDOCDataSetColumn_UI.IDOCName_UI.Header, (int)IDOCDataSetColumn_UI.IDOCName_UI.Index);

            ds.SelectionMode = DataSetSelMode.Multiple;
            return ds;
        }
        /// <summary>
        /// Use-case variant: each use-case folder path becomes a direct child of the root, labelled
        /// with the use case's folder name rather than the document node's name.
        /// </summary>
        public static AlfaDataSet LoadDirectory(IAlfaContext aCntx, ref int TreeLevel, bool loadFile, IDocUseCase useCase)
        {
            TreeLevel = 1;
            AlfaDataSet ds = CreateIDOCDataSet(aCntx);
            AlfaDocMan oAlfaDocMan = new AlfaDocMan(aCntx.ModelSource);

            AlfaDataSetRow rowRoot = ds.AddEmptyRow();
            rowRoot.Values[(int)IDOCDataSetColumn_UI.IDOCName_UI.Index].Set("IDOC");
            rowRoot.Reference = new AlfaReference(1, 1, 2);
            rowRoot.IsReadOnly = true;

            rowRoot.CreateCellInfo(2).ReadOnly = true;

            // If a path is listed twice, FirstOrDefault returns the same entry each time, so two
            // identical subtrees are added.
            foreach (string path in useCase.Folders.Select(s => s.Path).ToList())
            {
                // 获取用例主文件表中的目录
                IDocFolder folder = useCase.Folders.FirstOrDefault(s => s.Path.Equals(path));
                // 获取目录信息
                DocNodeInfo dir = oAlfaDocMan.FindFolderByPath(path);
                // Paths the document manager cannot find are skipped without error.
                if (dir != null)
                {
                    AlfaDataSetRow subRow = rowRoot.CreateSubRow();

                    int subRowDepth = subRow.GetDepth();
                    if (TreeLevel < subRowDepth)
                    {
                        TreeLevel = subRowDepth;
                    }

                    subRow.Values[(int)IDOCDataSetColumn_UI.IDOCType_UI.Index].Set(SolTr.Translate("Folder"));

                    subRow.Values[(int)IDOCDataSetColumn_UI.IDOCName_UI.Index].Set(folder.Name);

                    subRow.Reference = dir.Reference;
                    if (loadFile)
                    {
                        LoadFiles(ref TreeLevel, oAlfaDocMan, dir, subRow);
                    }

                    LoadSubDirectories(ref TreeLevel, oAlfaDocMan, dir, subRow, loadFile);
                }
            }

            ds.Info.TreeLevel = TreeLevel;
            ds.SelectionMode = DataSetSelMode.Multiple;

            return ds;
        }
        /// <summary>
        /// Depth-first walk: each subfolder row is filled with its files and then its own
        /// subfolders before the next sibling is added. The walk stops at folders with no
        /// subfolders.
        /// </summary>
        public static void LoadSubDirectories(ref int TreeLevel, AlfaDocMan oAlfaDocMan, DocNodeInfo aIDocParenetDir, AlfaDataSetRow row, bool loadFile)
        {
            DocNodeInfoArray iDocSubDirList = aIDocParenetDir.Folders;
            // Child folders already present on the node are used as they are; the document manager
            // is queried only when the list is null or empty.
            if (iDocSubDirList == null || iDocSubDirList.Count == 0)
            {
                iDocSubDirList = oAlfaDocMan.ReadFolders(aIDocParenetDir);
            }

            // 获取目录下所有子目录
            foreach (DocNodeInfo iDocSubDir in iDocSubDirList)
            {
                // Example: a folder two levels under the root gets depth 3 if GetDepth counts the
                // root as 1. TreeLevel then becomes at least 3.
                AlfaDataSetRow subRow = row.CreateSubRow();

                int subRowDepth = subRow.GetDepth();
                if (TreeLevel < subRowDepth)
                {
                    TreeLevel = subRowDepth;
                }

                subRow.Values[(int)IDOCDataSetColumn_UI.IDOCType_UI.Index].Set(
                            SolTr.Translate("Folder"));

                subRow.Values[(int)IDOCDataSetColumn_UI.IDOCName_UI.Index].Set(
                            iDocSubDir.Name);

                subRow.Reference = iDocSubDir.Reference;

                if (loadFile)
                {
                    LoadFiles(ref TreeLevel, oAlfaDocMan, iDocSubDir, subRow);
                }

                // 递归获取子目录下文件及子目录
                LoadSubDirectories(ref TreeLevel, oAlfaDocMan,
                    iDocSubDir, subRow, loadFile);
            }
        }
        /// <summary>
        /// Adds one leaf row per document in the folder, typed "File". These rows get no children,
        /// but they still count toward TreeLevel.
        /// </summary>
        public static void LoadFiles(ref int TreeLevel, AlfaDocMan oAlfaDocMan, DocNodeInfo aIDocParenetDir, AlfaDataSetRow row)
        {
            foreach (DocNodeInfo iDoc in oAlfaDocMan.ReadDocuments(aIDocParenetDir))
            {
                AlfaDataSetRow subRow = row.CreateSubRow();

                int subRowDepth = subRow.GetDepth();
                if (TreeLevel < subRowDepth)
                {
                    TreeLevel = subRowDepth;
                }

                subRow.Values[(int)IDOCDataSetColumn_UI.IDOCType_UI.Index].Set(
                            SolTr.Translate("File"));

                subRow.Values[(int)IDOCDataSetColumn_UI.IDOCName_UI.Index].Set(
                        iDoc.Name);

                subRow.Reference = iDoc.Reference;
            }
        }
    }
    /// <summary>
    /// Display strings that OnGetPresentationData matches to choose between clearing the dataset,
    /// loading folders with files, or loading folders only.
    /// </summary>
    class FileLocationType_UI
    {
        public const string SystemFile = "System File";

        public const string SystemFolder = "System Folder";

        public const string IDOCFile = "IDOC File";

        public const string IDOCFolder = "IDOC Folder";
    }
}
