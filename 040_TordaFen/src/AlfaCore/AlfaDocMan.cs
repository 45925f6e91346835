using System;
using System.Collections;
using System.IO;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
	/* ========================================= AlfaDocMan =========================================== */
	/// <summary>AC系統的文件櫃管理者</summary>
	public class AlfaDocMan: IDocBrowser, IDisposable 
	{
		/// <summary>
		/// 取得或設定文件櫃的儲存類型
		/// </summary>
		public DocStorageType StorageType
		{
			get{return(storageType);}
			set{storageType = value;}
		}

		/// <summary>
		/// 取得或設定檔案櫃的實體檔案備份位置(對應屬性檔中之StoragePath欄位)
		/// <br/>當文件櫃設定為內部文件櫃時；已建立檔案備份時，查看該檔案所抓取的處理站台，由此處所儲存的路徑與ftp站台取得檔案；尚未建立檔案備份時，則是抓取資料庫的的檔案。
		/// <br/>當文件櫃設定為預設文件櫃時，此欄位於檔案櫃站台建立時 由系統自動生成唯一路徑貯存於文件櫃屬性裡；此欄位為決定操作時是否檢查檔案存在與及建立檔案的所在路徑
		/// & 實體檔案瀏覽(開啟)時，系統會抓取此欄位值與DefaultStoragePath屬性結合為檔案路徑，來進行檔案的操作行為
		/// </summary>
		public string StoragePath
		{
			get{return(storagePath);}
			set{storagePath = value;}
		}

		/// <summary>
		/// 傳回預設文件櫃路徑(實體檔案放置處與IDOC:結合而成的檔案櫃顯示路徑，為物件絕對路徑)
		/// </summary>
		public string DefaultStoragePath
		{
			// For example, a storagePath of "X1" gives "IDOC:\X1\".
			get{ return PathRoot + storagePath + @"\"; }
		}

		/// <summary>
		/// 確認路徑尾端有"\"符號
		/// </summary>
		/// <param name="aPath">欲檢查的字串</param>
		/// <returns>回傳尾端有"\"符號的路徑字串</returns>
		public static string EnsureTrailingBackslash(string aPath)
		{
			// A path that is already empty ends up as the separator alone.
			if(aPath.LastIndexOf(Path.DirectorySeparatorChar) != (aPath.Length - 1))
			{
				aPath = aPath + Path.DirectorySeparatorChar;
			}
			return aPath;
		}

		/// <summary>
		/// 確認路徑尾端有"/"符號
		/// </summary>
		/// <param name="aPath">欲檢查的字串</param>
		/// <returns>回傳尾端有"/"符號的路徑字串</returns>
		public static string EnsureTrailingForwardslash(string aPath)
		{
			if(aPath.LastIndexOf(Path.AltDirectorySeparatorChar) != (aPath.Length - 1))
			{
				aPath = aPath + Path.AltDirectorySeparatorChar;
			}
			return aPath;
		}
		
		/// <summary>
		/// 確認路徑開始有'/'符號
		/// </summary>
		/// <param name="aPath">欲檢查的字串</param>
		/// <returns>回傳開始有"/"符號的路徑字串</returns>
		public static string EnsureFacingForwardslash(string aPath)
		{
			if(aPath.LastIndexOf(Path.AltDirectorySeparatorChar) != 0)
			{
				aPath = Path.AltDirectorySeparatorChar + aPath;
			}
			return aPath;
		}

		/// <summary>
		/// 檢查是否設定的為外部文件櫃
		/// </summary>
		public bool External
		{
			get{return(false);}
		}

		/// <summary>
		/// Can developer query on the documents?
		/// </summary>
		public bool CanSearchNodes 
		{ 
			get { return true; } 
		}

		/// <summary>
		/// 摧毀此文件櫃管理者
		/// </summary>
		public void Dispose()
		{
		}
		
		/// <summary>
		/// 外部檔案所存在的AC系統資料夾名稱
		/// <br>ALFA_EXTERNAL_STORAGE</br>
		/// </summary>
		public static string ExternalStorageFolder 
		{
			get{return("ALFA_EXTERNAL_STORAGE");}
		}

		/// <summary>
		/// 外部檔案位置的路徑
		/// <br>格式：RootFolder\ALFA_EXTERNAL_STORAGE</br>
		/// </summary>
		public static string ExternalStorageFolderPath
		{
			get{return(RootFolder + @"\" + ExternalStorageFolder + @"\");}
		}

		/// <summary>
		/// 建構檔案櫃管理者
		/// </summary>
		/// <param name="anMs">AlfaModelSource 實例</param>
		public AlfaDocMan(AlfaModelSource anMs)
		{
			ms = anMs;
		}
		
		/// <summary>
		/// 初始化檔案文件櫃管理者<br/>
		/// 當AC系統的檔案櫃管理者為外部文件櫃類型時，若外部檔案的路徑物件不存在時檢查並建立，讓使用者可以在伺服器端登入AC系統隨時瀏覽外部文件櫃
		/// </summary>
		public void Init()
		{
			// Initialize alias dependant properties
			if(ms != null) 
			{
				storageType = ms.Alias.DocStorageType;
				storagePath = ms.GetDocStoragePath();
			}

			// The steps below write to the database, so they run only when a database is attached.
			if(ms != null && ms.DB != null) 
			{
				// Set ALFA_IDOC_FOLDER.PROTECTED for the SYSTEM root folder
				AlfaClass docFolderClass = ms.FindClassByName("ALFA_IDOC_FOLDER");
				if(docFolderClass != null) 
				{
					AlfaUpdateSql sqlUpd = new AlfaUpdateSql("ALFA_IDOC_FOLDER");
					// The SYSTEM root folder is forced to PROTECTED on every Init. A failure is
					// only logged, so Init goes on to create the storage folders.
					sqlUpd.Where = "(AND PARENT IS NULL NAME = 'SYSTEM')";
					sqlUpd.Update = "PROTECTED = 1";
					try
					{
						ms.ExecuteCommandSqlDirect(sqlUpd, true);
					} 
					catch(Exception ex) 
					{
					    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
					}

					// Create default folder for the external storage
					if(storageType == DocStorageType.ExternalFileSystem)
					{
						string path = ExternalStorageFolderPath;
						AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER","NAME");
						sql.Where = "PATH = '" + path + "'";
						// The external storage root folder is created only once, when no folder
						// with its PATH exists yet. It starts with no rights.
						if ( ms.GetDataSet(sql).Count == 0 )
						{
							ms.StartIDocTransaction();
							bool commit = false;
							try
							{
								AlfaInstance folder = ms.CreateInstance(docFolderClass);
								folder.PutValue("NAME", ExternalStorageFolder);
								folder.PutValue("PATH", ExternalStorageFolderPath);
								IDocRights rights = IDocRights.None;
								folder.PutValue("RIGHTS_MASK", rights);
								commit = true;
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
							}
							finally
							{
								// The transaction is committed only if every value was set. Errors
								// are logged and not rethrown.
								ms.EndInMemoryTransaction(commit,false);
							}
						}
					}
					
					// Create default folder for the IDOC default storage
					if(storageType == DocStorageType.DefaultIDocFolder)
					{
						string path = DefaultStoragePath;
						AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER","NAME");
						sql.Where = "PATH = '" + AlfaSql.GetSqlString(path) + "'";
						// The default storage folder is created once, named after storagePath, and
						// given full rights.
						if ( ms.GetDataSet(sql).Count == 0 )
						{
							ms.StartIDocTransaction();
							bool commit = false;
							try
							{
								AlfaInstance folder = ms.CreateInstance(docFolderClass);
								folder.PutValue("NAME", storagePath);
								folder.PutValue("PATH", DefaultStoragePath);
								IDocRights rights = IDocRights.All;
								folder.PutValue("RIGHTS_MASK", rights);
								commit = true;
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
							}
							finally
							{
								ms.EndInMemoryTransaction(commit,false);
							}
						}
					}
				}
			}
		}
		#region Reading, resp finding documents or folders (no change of the AC content)

		/// <summary>
		/// Reads all folders in the idoc storage.
		/// Caution! This could be a time-consuming operation.
		/// </summary>
		/// <returns>Virtual root folder (nodeType == VirtualFolder) 
		/// which contains all other folders.</returns>
		public DocNodeInfo ReadAllFolders()
		{
			DocNodeInfo root = new DocNodeInfo(DocNodeType.VirtualRoot);
			root.Name = RootFolder;

			AlfaClass clsFolder = ms.FindClassByName("ALFA_IDOC_FOLDER");
			if (clsFolder == null)
				return root;

			// Sorting by PATH keeps all joined rows of one folder next to each other. The loops
			// below do not rely on this order.
			string sql = @"SELECT F.REFSTR FREF, F.NAME NAME,F.PATH PATH,F.PARENT PARENT,F.PROTECTED PROTECTED,F.CHANGE_DATE CHANGE_DATE,F.RIGHTS_MASK RIGHTS_MASK, R.USER_GROUP RUSER_GROUP, R.RIGHTS_MASK RRIGHTS_MASK
FROM ALFA_IDOC_FOLDER F
LEFT JOIN ALFA_IDOC_RIGHTS R ON F.REFSTR = R.OBJECT
ORDER BY PATH";
			AlfaDataSet ds = ms.GetDataSetSql(sql);

			if (AlfaDataSet.IsNullOrEmpty(ds))
				return root;

			Hashtable htRefs = new Hashtable();
			// The LEFT JOIN repeats a folder once per rights row, so each folder node is built
			// only on its first row. Later rows only add their user-group rights to it.
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "FREF");
				DocNodeInfo info = htRefs[r] as DocNodeInfo;
				if (info == null)
				{
					info = GetFolderInfoFromDsRow(ds, i);

					info.Reference = r;
					info.UserGroupRights = new IDocUserRightsArray();

					htRefs[r] = info;
				}
				AlfaReference rURef = ds.GetReference(i, "RUSER_GROUP");
				int rMask = ds.GetInt(i, "RRIGHTS_MASK");
				// A folder with no rights rows still yields one joined row with empty rights
				// columns. An int.MinValue mask is treated as "no value" and adds nothing.
				if (!rURef.IsEmpty && rMask != int.MinValue)
				{
					IDocUserRights right = new IDocUserRights(rURef, (IDocRights)rMask);
					((ArrayList)info.UserGroupRights).Add(right);
				}
			}
			// A second pass is needed because a parent's node may not exist yet when its child's
			// row is read. The Parent == null test keeps the repeated rows of one folder from
			// attaching it twice.
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "FREF");
				DocNodeInfo docInfo = htRefs[r] as DocNodeInfo;
				if (docInfo != null && docInfo.Parent == null)
				{
					AlfaReference pr = ds.GetReference(i, "PARENT");
					if (pr.IsEmpty)
					{
						root.Folders.Add(docInfo);
						docInfo.Parent = root;
					}
					else
					{
						// A folder whose parent reference matches no read folder is left out of
						// the tree.
						DocNodeInfo parentInfo = htRefs[pr] as DocNodeInfo;
						if (parentInfo != null)
						{
							parentInfo.Folders.Add(docInfo);
							docInfo.Parent = parentInfo;
						}
					}
				}
			}
			return root;
		}

		/// <summary>
		/// Reads sub folders of the specified parent folder.
		/// This operation doesn't read the child documents.
		/// If aParent == null, read the root folders.
		/// User rights are loaded in details for the folders int the 
		/// collection element, so it's fast to retrieve the collection.
		/// </summary>
		/// <param name="aParent">Node info of the parent.</param>
		/// <returns>Collection of folders.</returns>
		public DocNodeInfoArray ReadFolders(DocNodeInfo aParent)
		{
			DocNodeInfoArray folders = new DocNodeInfoArray();
			AlfaClass folderCls = ms.FindClassByName("ALFA_IDOC_FOLDER");
			if (folderCls == null)
				return folders;
			AlfaStrArray sFields = new AlfaStrArray("NAME,PATH,PARENT,PROTECTED,CHANGE_DATE", ',');
			if (folderCls.HasProperty("RIGHTS_MASK"))
				sFields.Add("RIGHTS_MASK");
			AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER",sFields.ToCommaString());
			sql.Where = "PARENT ";
			if (aParent == null)
				sql.Where += "IS NULL";
			else
				sql.Where += " Contains '" + aParent.Reference + "'";
			sql.Sort = "NAME";
			AlfaClass rightsClass = ms.FindClassByName(AlfaDocMan.IDOCRightsClass);
			AlfaDataSet ds = ms.GetDataSet(sql);
			for (int i = 0; i < ds.Rows.Count; i++)
			{
				DocNodeInfo f = GetFolderInfoFromDsRow(ds,i);
				if (rightsClass != null)
					ReadNodeUserRights(f);
				folders.Add(f);
			}
			return folders;
		}

		/// <summary>
		/// 讀取文件櫃使用者或個體的權限群+ 相關群的權利
		/// </summary>
		/// <param name="aNode">是文件櫃使用者或個體</param>
		public void ReadNodeUserRights(DocNodeInfo aNode) 
		{
			aNode.UserGroupRights = null;
			AlfaSql sql = new AlfaSql(IDOCRightsClass,"USER_GROUP,RIGHTS_MASK");
			sql.Where = "OBJECT = '" + aNode.Reference.ToRefString() + "'";
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			aNode.UserGroupRights = new IDocUserRightsArray();
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference rURef = ds.GetReference(i, "USER_GROUP");
				int rMask = ds.GetInt(i, "RIGHTS_MASK");
				if (!rURef.IsEmpty && rMask != int.MinValue)
				{
					IDocUserRights right = new IDocUserRights(rURef, (IDocRights)rMask);
					((ArrayList)aNode.UserGroupRights).Add(right);
				}
			}
		}

		/// <summary>
		/// Reads child documents of the specified parent folder.
		/// If aParent == null, read the root documents.
		/// </summary>
		/// <param name="aParent">Node info of the parent.</param>
		/// <returns>Collection of documents.</returns>
		public DocNodeInfoArray ReadDocuments(DocNodeInfo aParent)
		{
			return ReadDocuments(aParent, false);
		}

		/// <summary>
		/// Reads child documents of the specified parent folder.
		/// If aParent == null, read the root documents.
		/// </summary>
		/// <param name="aParent">Node info of the parent.</param>
		/// <param name="bIgnoreStorageType">True if documents of any storage type should be read.</param>
		/// <returns>Collection of documents.</returns>
		public DocNodeInfoArray ReadDocuments(DocNodeInfo aParent, bool bIgnoreStorageType)
		{
			DocNodeInfoArray docs = new DocNodeInfoArray();
			string fields = "NAME,PATH,PARENT,SIZE,SHOW_NAME,CREATION_DATE,CHANGE_DATE,EXPIRE_DATE,DISK_CREATION_DATE,DISK_CHANGE_DATE,USER,CATEGORY,EXTERNAL_SOURCE_ID,EXTERNAL_SOURCE";

			AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT",fields,"NAME");
			sql.Where = "(AND ";
			if (aParent == null || aParent.Reference.IsEmpty)
				sql.Where += "PARENT IS NULL";
			else
				sql.Where += string.Format("PARENT = '{0}'", aParent.Reference);

			// Unless this is ignored, external storage lists only documents with an external id,
			// and the other storage types list only documents without one.
			if (!bIgnoreStorageType)
			{
				if (storageType == DocStorageType.ExternalFileSystem)
					sql.Where += " EXTERNAL_SOURCE_ID IS NOT NULL";
				else
					sql.Where += " EXTERNAL_SOURCE_ID IS NULL";
			}

			sql.Where += ")";

			sql.Sort = "NAME";
			AlfaDataSet ds = ms.GetDataSet(sql);
			for (int i = 0; i < ds.Rows.Count; i++)
			{
				DocNodeInfo doc = GetDocumentInfoFromDsRow(ds,i);
				docs.Add(doc);
			}
			return docs;
		}

		/// <summary>
		/// Reads all documents stored in the external storage.
		/// </summary>
		/// <returns>Collection of documents.</returns>
		public DocNodeInfoArray ReadAllExternalDocuments()
		{
			DocNodeInfoArray docs = new DocNodeInfoArray();
			string fields = "NAME,PATH,PARENT,SIZE,SHOW_NAME,CREATION_DATE,CHANGE_DATE,EXPIRE_DATE,DISK_CREATION_DATE,DISK_CHANGE_DATE,USER,CATEGORY,EXTERNAL_SOURCE_ID,EXTERNAL_SOURCE";

			AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT",fields,"NAME");
			sql.Where = "EXTERNAL_SOURCE_ID IS NOT NULL";
			sql.Sort = "NAME";
			AlfaDataSet ds = ms.GetDataSet(sql);
			for (int i = 0; i < ds.Rows.Count; i++)
			{
				DocNodeInfo doc = GetDocumentInfoFromDsRow(ds,i);
				docs.Add(doc);
			}
			return docs;
		}

		#endregion
		#region Download and upload of files and folders

		/// <summary>
		/// Downloads a document to the specified file path.
		/// </summary>
		/// <param name="anIDocFullName">Full name of the IDOC document (must start with IDOC: string).</param>
		/// <param name="destFilePath">The destination file path.</param>
		public bool DownloadDocument(string anIDocFullName, string destFilePath)
		{
			AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "");
			sql.Where = string.Format("PATH = '{0}'", AlfaSql.GetSqlString(anIDocFullName));
			AlfaDataSet ds = ms.GetDataSet(sql);
			if(AlfaDataSet.IsNullOrEmpty(ds))
				throw new AlfaCoreException(string.Format(Tr.Translate("Internal document does not exist: {0}"), anIDocFullName));
				
			// Only the first row matching PATH is downloaded.
			DocNodeInfo nodeInfo = new DocNodeInfo(DocNodeType.Document, ds[0].Reference);
			return this.DownloadDocument(nodeInfo, destFilePath);
		}

		/// <summary>
		/// Downloads a document to the specified file path.
		/// </summary>
		/// <param name="aNode">Document node info.</param>
		/// <param name="destFilePath">The destination file path.</param>
		public bool DownloadDocument(DocNodeInfo aNode, string destFilePath)
		{
			bool bSuccessfull = false;
			using (FileStream fStream = new FileStream(destFilePath,FileMode.Create,FileAccess.Write))
				bSuccessfull = DownloadDocument(aNode,fStream);

			return bSuccessfull;
		}

		/// <summary>
		/// Downloads a document into the given stream.
		/// </summary>
		/// <param name="aNode">Document node info.</param>
		/// <param name="aStream">The destination stream.</param>
		public bool DownloadDocument(DocNodeInfo aNode, Stream aStream)
		{
			bool bSuccessfull = false;
			AlfaInstance inst = ms.GetInstance(aNode.Reference);
			if(inst != null) 
			{ 
                AlfaStrValue extStr = inst.GetStrValue("EXTERNAL_SOURCE_ID");
                if(extStr.Defined())
				{
					ms.DownloadExternalStorageFile(extStr.Datum, aStream);
					bSuccessfull = true;
				}
				else if (inst.Class.HasProperty("CONTENT"))
				{
					string sql = string.Format("SELECT CONTENT FROM {0} WHERE REFSTR = '{1}'",inst.Class.DBTableName,aNode.Reference);
					object objData = ms.DB.ExecuteScalar(sql);
					if (objData == null || objData is DBNull)
						throw new AlfaCoreException(Tr.Translate("Cannot find the document."));

					byte[] bytes = (byte[])objData;
					aStream.Write(bytes, 0, bytes.Length);
					aStream.Flush();
				}
				else
				{
                    AlfaBindataValue binVal = inst.GetBindataValue("BINDATA");
                    if (binVal.Defined())
					{
						int lCount = ms.GetBindataPortionsCount(binVal.Datum);
						// Portions are written in index order, and a missing portion is skipped,
						// so the output is shorter than the stored size.
						for(int i = 0; i < lCount; i++)
						{
							byte[]b_source = ms.GetBindataPortion(binVal.Datum, i);
							if (b_source != null)
								aStream.Write(b_source, 0, b_source.Length);
						}
						
						aStream.Flush();
						
						bSuccessfull = true;
					}
				}
			}
			return bSuccessfull;
		}

		/// <summary>
		/// Downloads a document into the system temp path and executes it.
		/// </summary>
		/// <param name="aNode">Document node info.</param>
		/// <param name="bTmpName">Indicates whether the file name should be a temporary file name.</param>
		/// <param name="aFileName">The downloaded file name (without the path)</param>
		public void OpenDocument(DocNodeInfo aNode, bool bTmpName, ref string aFileName)
		{
			// OpenDocument launches the file through the local shell, which has no meaning inside
			// a web service.
			if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService)
				throw new AlfaCoreException(Tr.Translate("Cannot be called in web mode."));
			// The node is reloaded so that its Name is current before the file name is built from
			// it.
			aNode = GetNodeInfoFromRef(aNode.Reference);
			
			aFileName = "";
			if (bTmpName)
			{
				string sysTmpFile = Path.GetTempFileName();
				File.Delete(sysTmpFile);
				aFileName = Path.GetFileName(sysTmpFile);
				string ext2 = Path.GetExtension(aFileName);
				string ext1 = Path.GetExtension(aNode.Name);
				// The temp file's extension is replaced by the document's, so the shell picks the
				// right application for it.
				aFileName = aFileName.Replace(ext2,ext1);
			}
			else
				aFileName = aNode.Name;

			// The file is always placed under the runtime temp path, and the name is checked so it
			// cannot leave that folder.
			aFileName = CombineInsideFolder(AlfaRunTimeEnv.TmpPhysicalPath, aFileName);
			DownloadDocument(aNode,aFileName);
			
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.RedirectStandardOutput = false;
			process.StartInfo.FileName = aFileName;
			process.StartInfo.UseShellExecute = true;
			process.Start();
			process.Dispose();
		}
		
		/// <summary>
		/// Downloads a document into the specified folder path using the original document name.
		/// </summary>
		/// <param name="aNode">Document node info.</param>
		/// <param name="destFolderPath">The destination folder path.</param>
		public bool DownloadDocumentToFolder(DocNodeInfo aNode, string destFolderPath)
		{
			destFolderPath = EnsureTrailingBackslash(destFolderPath);
			string filePath = CombineInsideFolder(destFolderPath, aNode.Name);
			return DownloadDocument(aNode, filePath);
		}

		/// <summary>
		/// Appends a node name to a folder path and makes sure the result stays inside that folder.
		/// </summary>
		/// <param name="aFolder">The folder path.</param>
		/// <param name="aName">The node name.</param>
		/// <returns>The folder path followed by the node name.</returns>
		private static string CombineInsideFolder(string aFolder, string aName)
		{
			// An empty folder resolves against the current directory. The trailing backslash makes
			// the prefix test match whole folder names only, so "C:\tmp" does not accept
			// "C:\tmp2\x".
			string baseFull = EnsureTrailingBackslash(Path.GetFullPath(string.IsNullOrEmpty(aFolder) ? "." : aFolder));
			string combined = aFolder + aName;
			string full = Path.GetFullPath(combined);
			// A name that climbs out of the folder is rejected. For example, folder "C:\tmp\" with
			// name "..\x" resolves to "C:\x", which does not start with "C:\tmp\". A name that
			// resolves to the folder itself is rejected by the length test.
			if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || full.Length <= baseFull.Length)
				throw new AlfaCoreException(Tr.Translate("The name contains invalid characters."));
			// The combined string is returned unresolved, and the resolved form is used only for
			// the check.
			return combined;
		}

		/// <summary>
		/// Downloads a folder to the specified folder path.
		/// </summary>
		/// <param name="aFolder">Folder node info.</param>
		/// <param name="destFolderPath">The destination folder path.</param>
		public void DownloadFolder(DocNodeInfo aFolder,string destFolderPath)
		{	
			destFolderPath = EnsureTrailingBackslash(destFolderPath);
			string src = CombineInsideFolder(destFolderPath, aFolder.Name);
			if(!Directory.Exists(src))
				Directory.CreateDirectory(src);
			
			src = EnsureTrailingBackslash(src);
			DocNodeInfoArray docs = this.ReadDocuments(aFolder);
			foreach(DocNodeInfo doc in docs) 
				DownloadDocumentToFolder(doc,src);

			DocNodeInfoArray children = this.ReadFolders(aFolder);
			foreach(DocNodeInfo child in children)
				DownloadFolder(child, src);
		}
		#endregion
		#region Browse for files or folders
		/// <summary>
		/// Gets the found paths in AC storage.
		/// </summary>
		/// <param name="searchPattern">The search pattern.</param>
		/// <returns>Found paths.</returns>
		public AlfaStrArray GetFoundPaths(DocSearchPattern searchPattern)
		{
			AlfaStrArray paths = new AlfaStrArray();
			GetFoundPaths("ALFA_IDOC_FOLDER", searchPattern, paths);
			GetFoundPaths("ALFA_IDOCUMENT", searchPattern, paths);
			return paths;
		}

		/// <summary>
		/// Gets the found folder paths in AC storage.
		/// </summary>
		/// <param name="searchPattern">The search pattern.</param>
		/// <param name="paths">Found paths.</param>
		private void GetFoundPaths(string className, DocSearchPattern searchPattern, AlfaStrArray paths)
		{
			AlfaSql sql = new AlfaSql(className, "NAME,PATH", "NAME");
			sql.MatchCase = searchPattern.MatchCase;
			// A pattern containing "*" is matched with LIKE, and any other pattern must match the
			// name exactly.
			string whereSign = searchPattern.Pattern.IndexOf("*") >= 0 ? "LIKE" : "=";
			sql.Where = "( AND NAME " + whereSign + " '" + AlfaSql.GetSqlString(searchPattern.Pattern) + "')";
			
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds != null && ds.Count > 0)
			{
				for (int i = 0; i < ds.Rows.Count; i++)
				{
					string path = ds.GetString(i,"PATH");
					// Folder paths end with a backslash, so one is appended to the name before
					// stripping it from the path's end.
					string name = ds.GetString(i,"NAME") + ((className == "ALFA_IDOC_FOLDER") ? "\\" : "");
					int k = path.LastIndexOf(name);
					// Only the part before the name is kept. This turns a hit into the path of its
					// containing folder. When k is 0 the name is the whole path, so the path is
					// kept as it is.
					if (k > 0)
						path = path.Substring(0,k);

					AddFoundPath(path, paths);
				}
			}
		}

		/// <summary>
		/// Adds a path into the found paths list and resolves overlapping.
		/// </summary>
		/// <param name="aPath">The path.</param>
		/// <param name="paths">The found paths.</param>
		private void AddFoundPath(string aPath, AlfaStrArray paths)
		{
			// When a new path and an existing entry are prefixes of one another, the longer one
			// replaces the entry instead of being added. For example, existing "IDOC:\a\" plus new
			// "IDOC:\a\b\" leaves one entry, "IDOC:\a\b\".
			bool shift = false;
			for (int i=0; i<paths.Count; i++)
			{
				string path = paths[i];
				string newName = GetParentPath(path,aPath);
				if (newName != "")
				{
					if (newName != path)
						paths[i] = newName;
					shift = true;
					break;
				}
			}
			if (!shift)
				paths.Add(aPath);
		}

		/// <summary>
		/// Gets the parent path if both paths file within the a parent folder.
		/// </summary>
		/// <param name="path1">The path1.</param>
		/// <param name="path2">The path2.</param>
		/// <returns></returns>
		private string GetParentPath(string path1,string path2)
		{
			string res = "";
			// This returns the longer path when one starts with the other, and "" when the paths
			// are unrelated.
			if (path1.IndexOf(path2) == 0)
				res = path1;
			else if (path2.IndexOf(path1) == 0)
				res = path2;
			return res;
		}

		/// <summary>
		/// Links the SharePoint document node into IDoc class instance (ALFA_IDOCUMENT).
		/// </summary>
		/// <param name="aDoc">A document node.</param>
		/// <returns>IDoc node created for the original SharePoint node.</returns>
		private DocNodeInfo LinkSharePointDocument(DocNodeInfo aDoc)
		{
			AlfaClass idocCls = ms.FindClassByName("ALFA_IDOCUMENT");
			if (idocCls == null)
				throw new AlfaCoreException(Tr.Translate("Class ALFA_IDOCUMENT has not been found."));
			ms.StartIDocTransaction();
			AlfaInstance inst = null;
			bool commit = false;
			try
			{
				inst = ms.CreateInstance(idocCls);
				inst.PutValue("NAME", aDoc.Name);
				inst.PutValue("PATH", aDoc.Path);
				inst.PutValue("CHANGE_DATE", DateTime.Now);
				inst.PutValue("CREATION_DATE", aDoc.ChangeDate);
				inst.PutValue("SIZE", aDoc.Size);
				SpNodeInfo nodeInfo = (SpNodeInfo) aDoc.ExternalData;
				inst.PutValue("EXTERNAL_SOURCE_ID", nodeInfo.Url);
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit,false);
			}
			// The node is read back from the stored instance, so the caller gets the saved values.
			return GetNodeInfoFromRef(inst.Reference);
		}

		/// <summary>
		/// Gets the array of references of the given nodes.
		/// </summary>
		/// <param name="nodes">Collection of document node info.</param>
		/// <returns>Collection of references.</returns>
		public AlfaRefArray GetCreateItemsReferences(DocNodeInfoArray nodes)
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < nodes.Count; i++)
			{
				AlfaReference r = nodes[i].Reference;
				refs.Add(r);
			}
			return refs;
		}

		/// <summary>
		/// Checks path name validity.
		/// Throws an exception if the name contains any invalid chars.
		/// </summary>
		/// <param name="aName">The name of the node (folder or document).</param>
		public static void CheckPathNameValidity(string aName)
		{
			char[] invalidChars = Path.GetInvalidPathChars();
			if (aName.IndexOfAny(invalidChars) >= 0)
				throw new AlfaCoreException(Tr.Translate("The name contains invalid characters."));
		}
		
		/// <summary>
		/// Finds the folder by name in the specified parent.
		/// </summary>
		/// <param name="aParent">The parent parameter.</param>
		/// <param name="aName">The folder name.</param>
		/// <returns>Descendant folder or null is not found..</returns>
		public DocNodeInfo FindFolderByName(DocNodeInfo aParent, string aName)
		{
			return FindNodeByName(aParent, "ALFA_IDOC_FOLDER",aName);
		}

		/// <summary>
		/// Finds the document by name in the specified parent.
		/// </summary>
		/// <param name="aParent">The parent parameter.</param>
		/// <param name="aName">The document name.</param>
		/// <returns>Descendant document or null is not found..</returns>
		public DocNodeInfo FindDocumentByName(DocNodeInfo aParent, string aName)
		{
			return FindNodeByName(aParent, "ALFA_IDOCUMENT", aName);
		}

		/// <summary>
		/// Finds the node by name in the specified parent.
		/// </summary>
		/// <param name="aParent">The parent parameter.</param>
		/// <param name="aClassName">Class name of the node.</param>
		/// <param name="aName">the name of the node.</param>
		/// <returns>Descendant document or null is not found..</returns>
		private DocNodeInfo FindNodeByName(DocNodeInfo aParent, string aClassName, string aName)
		{
			DocNodeInfo node = null;
			AlfaSql sql = new AlfaSql(aClassName, "");
			if (aParent == null)
				sql.Where = "(AND PARENT IS NULL NAME = '" + AlfaSql.GetSqlString(aName) + "')";
			else
				sql.Where = "(AND NAME = '" + AlfaSql.GetSqlString(aName) + "' PARENT CONTAINS '" + aParent.Reference + "')";
			sql.Sort = "NAME";
			AlfaDataSet ds = ms.GetDataSet(sql);			
			if (ds != null) 
			{
				AlfaRefArray refs = ds.GetRowsReferences();
				if (refs.Count > 0)
					node = GetNodeInfoFromRef(refs[0]);
			}
			return node;
		}

		/// <summary>
		/// Finds the IDoc folder by path. 
		/// The path must end with '\' (e.g. IDOC:\root\ or 
		/// IDOC:\\server.example\sys\prod_01\)
		/// </summary>
		/// <param name="aPath">The path parameter.</param>
		/// <returns>Returns a descendant folder or null is not found.</returns>
		public DocNodeInfo FindFolderByPath(string aPath)
		{
			aPath = EnsureTrailingBackslash(aPath);
			return FindNodeByPath("ALFA_IDOC_FOLDER",aPath);
		}

		/// <summary>
		/// Finds the IDoc document by path.
		/// The path is typically a server path 
		/// (e.g. IDOC:\\server.example\alfawork\prod_01\Win32\System\ALFAHelp.pdf)
		/// </summary>
		/// <param name="aPath">The path parameter.</param>
		/// <returns>Returns a descendant folder or null is not found.</returns>
		public DocNodeInfo FindDocumentByPath(string aPath)
		{
			return FindNodeByPath("ALFA_IDOCUMENT",aPath);
		}

		public DocNodeInfo FindDocumentByReference(AlfaReference aRef)
		{
			return GetNodeInfoFromRef(aRef);
		}

		/// <summary>
		/// Finds the node by path.
		/// The path should be a full path (non-zero length).
		/// Search is case insensitive.
		/// </summary>
		/// <param name="aClassName">Class name of the searched entity.</param>
		/// <param name="aPath">Full path to the descendant node.</param>
		/// <returns>Descendant node or null is not found.</returns>
		private DocNodeInfo FindNodeByPath(string aClassName, string aPath)
		{
			DocNodeInfo node = null;
			AlfaSql sql = new AlfaSql(aClassName, "");
			sql.Where = "PATH = '" + AlfaSql.GetSqlString(aPath) + "'";
			sql.Sort = "NAME";
			AlfaDataSet ds = ms.GetDataSet(sql);			
			if (ds != null) 
			{
				AlfaRefArray refs = ds.GetRowsReferences();
				if (refs.Count > 0)
					node = GetNodeInfoFromRef(refs[0]);
			}
			return node;
		}

		/// <summary>
		/// Converts the given folder/document reference to FULL IDOC path.
		/// The path starts with IDOC: folder root.
		/// </summary>
		/// <param name="aRef">Alfa reference to either folder or document.</param>
		/// <returns>Full path or root folder path.</returns>
		public string RefToPath(AlfaReference aRef)
		{
			string path = "";
			DocNodeInfo node = GetNodeInfoFromRef(aRef);
			// A node without a parent sits directly under "IDOC:\". Folder paths get a trailing
			// separator and document paths do not.
			if (node.ParentRef.IsEmpty)
			{
				// 於 VirtualRoot 下，存在一個實體物件的根資料夾
				path = PathRoot;
				path += node.Name;
				if (node.IsFolder)
					path += @"\";
			}
			else
			{
				path = RefToPath(node.ParentRef);
				// When a parent's path cannot be built, the empty result is passed up unchanged
				// rather than returning a partial path.
				if (path != "")
				{
					path += node.Name;
					if (node.IsFolder)
						path += @"\";
				}
			}
			return path;
		}
		#endregion
		#region Check AC content, node identity, node rigths

		/// <summary>
		/// Checks if a reference represents a folder.
		/// </summary>
		/// <param name="aRef">The reference.</param>
		/// <returns>True if the referenced instance is a folder.</returns>
		public bool IsFolder(AlfaReference aRef)
		{
			bool res = false;
			AlfaClass cls = ms.FindClassById(aRef.ClassId);
			if (cls != null) 
				res = (cls.Name == "ALFA_IDOC_FOLDER");
			return res;
		}

		/// <summary>
		/// Checks if a reference represents a document.
		/// </summary>
		/// <param name="aRef">The reference.</param>
		/// <returns>True if the referenced instance is a document.</returns>
		public bool IsDocument(AlfaReference aRef)
		{
			bool res = false;
			AlfaClass cls = ms.FindClassById(aRef.ClassId);
			if (cls != null) 
				res = (cls.Name == "ALFA_IDOCUMENT");
			return res;
		}

		/// <summary>
		/// 重整AC系統上的實體檔案 並回傳重整的檔案數量<br/>
		/// 係指清理沒有被參考的檔案
		/// </summary>
		/// <returns>AC系統刪除的實體檔案數量</returns>
		public int RescanDocuments()
		{
			int removed = 0;
			bool commit = false;

			ms.DB.StartTransactionInternal();
			try
			{
				// This removes every bindata block whose guid no ALFA_IDOCUMENT row refers to. The
				// result is the number of rows deleted.
				string sql = @"DELETE FROM ALFA_BINDATA
										WHERE BINDATAGUID NOT IN (SELECT idoc.BINDATA FROM ALFA_IDOCUMENT idoc)";
				removed = ms.DB.ExecuteSql(sql);
				commit = true; 
			}
			finally
			{
				// The statement is committed only if it ran without throwing. Otherwise the
				// transaction is rolled back.
				ms.DB.EndTransactionInternal(commit);
			}

			return removed;
		}

		/// <summary>
		/// Updates the node info from db.
		/// Reads the instance and updates all fields
		/// in the given node.
		/// </summary>
		/// <param name="aNode">The node.</param>
		public void UpdateNodeInfoFromDb(DocNodeInfo aNode)
		{
			AlfaInstance inst = ms.GetInstance(aNode.Reference);
			UpdateNodeInfoFromInst(aNode,inst);
		}

		/// <summary>
		/// Gets the node info from a reference.
		/// This is done by reading the referenced object.
		/// </summary>
		/// <param name="aRef">The reference.</param>
		/// <returns>DocNodeInfo packed into an instance or null.</returns>
		public DocNodeInfo GetNodeInfoFromRef(AlfaReference aRef)
		{
			AlfaInstance inst = ms.GetInstance(aRef);
			if (inst != null)
				return GetNodeInfoFromInst(inst);
			else 
				return null;
		}

		/// <summary>
		/// Gets a node info from a document or a folder instance.
		/// </summary>
		/// <param name="anInst">A folder or a document instance of the document browser.</param>
		/// <returns>The packed instance (document browser instance).</returns>
		public DocNodeInfo GetNodeInfoFromInst(AlfaInstance anInst)
		{
			DocNodeInfo node = new DocNodeInfo(IsFolder(anInst.Reference) ? DocNodeType.Folder : DocNodeType.Document,anInst.Reference);
			
			// read instance data
			UpdateNodeInfoFromInst(node,anInst);

			return node;
		}

		/// <summary>
		/// Updates the node info from the given instance.
		/// </summary>
		/// <param name="aNode">A node to be updated (node.Reference should match instance reference)</param>
		/// <param name="anInst">An instance with data.</param>
		public void UpdateNodeInfoFromInst(DocNodeInfo aNode, AlfaInstance anInst)
		{	
			DocNodeType type = IsFolder(anInst.Reference) ? DocNodeType.Folder : DocNodeType.Document;

			// update common properties
			AlfaStrValue strVal = anInst.GetStrValue("NAME");
            if (strVal != null && strVal.Defined())
                aNode.Name = strVal.Datum;
            strVal = anInst.GetStrValue("PATH");
            if (strVal != null && strVal.Defined())
                aNode.Path = strVal.ToString();

			AlfaRefValue aRefVal = anInst.GetRefValue("PARENT");
            if (aRefVal != null && aRefVal.Defined())
                aNode.ParentRef = aRefVal.Datum;
            AlfaDateTimeValue aDateVal = anInst.GetDateTimeValue("CHANGE_DATE");
            if (aDateVal != null && aDateVal.Defined())
				aNode.ChangeDate = aDateVal.Datum;

			if (type == DocNodeType.Document)
			{
				// update document properties
				AlfaIntValue intVal = anInst.GetIntValue("SIZE");
                if (intVal != null && intVal.Defined())
					aNode.Size = intVal.Datum;
				strVal = anInst.GetStrValue("SHOW_NAME");
                if (strVal != null && strVal.Defined())
                    aNode.ShowName = strVal.Datum;
				
                aDateVal = anInst.GetDateTimeValue("CREATION_DATE");
                if (aDateVal != null && aDateVal.Defined())
					aNode.CreationDate = aDateVal.Datum;
                aDateVal = anInst.GetDateTimeValue("EXPIRE_DATE");
                if (aDateVal != null && aDateVal.Defined())
					aNode.ExpireDate = aDateVal.Datum;
                aDateVal = anInst.GetDateTimeValue("DISK_CREATION_DATE");
                if (aDateVal != null && aDateVal.Defined())
					aNode.DiskCreationDate = aDateVal.Datum;
                aDateVal = anInst.GetDateTimeValue("DISK_CHANGE_DATE");
                if (aDateVal != null && aDateVal.Defined())
					aNode.DiskChangeDate = aDateVal.Datum;

				aRefVal = anInst.GetRefValue("USER");
                if (aRefVal != null && aRefVal.Defined())
					aNode.UserRef = aRefVal.Datum;
                strVal = anInst.GetStrValue("CATEGORY");
                if (strVal != null && strVal.Defined())
					aNode.Category = strVal.Datum;

				AlfaStrValue ssVal = anInst.GetStrValue("EXTERNAL_SOURCE_ID");
				if(ssVal != null && ssVal.Defined())
					aNode.ExternalId = ssVal.Datum;
			}
			else
			{
				// update folder properties
				AlfaBoolValue boolVal = anInst.GetBoolValue("PROTECTED");
                if (boolVal != null && boolVal.Defined())
					aNode.Protected = boolVal.Datum;
				
                AlfaIntValue v = anInst.GetIntValue("RIGHTS_MASK");
                if (v != null && v.Defined())
					aNode.Rights = (IDocRights)v.Datum;
			}
		}
		
		/// <summary>
		/// Determines whether logged user has manager rights on the specified node.
		/// Manager rights are interpreted here as follows.
		/// If master user is logged, return always true.
		/// If user is not master, then there are two possible cases.
		/// If node.Reference.IsEmpty == true, manager has rights on root folder 
		/// and no rights on root documents which must reside in a folder.
		/// If node.Reference.IsEmpty == false, method checks if the manager 
		/// has manager rights in folder IDOC rights (opert refers to the folder) 
		/// and user.
		/// </summary>
		/// <param name="aNode">The document node.</param>
		/// <returns>True if user has manager rights (or is master user).</returns>
		public bool HasManagerRightsOnFolder(DocNodeInfo aNode)
		{
            // Check DocNodeInfo
			if (aNode.IsVirtualRoot || ms.User == null)
				return true;
			// check if root has manager rights
			if (aNode.Reference.IsEmpty && !ms.IsMasterUser())
			{
				// there are no manager rights to document root folder
				return false;
			}
			// if not root: check whether there are manager rights on the specified folder
			if (!aNode.Reference.IsEmpty)
			{	
				AlfaInstance instance = ms.GetInstance(aNode.Reference);
				if (instance == null)
					return false;
				AlfaBoolValue bVal = instance.GetBoolValue("PROTECTED");
                // A folder that is not marked PROTECTED gives manager rights to everyone.
                if (bVal == null || !bVal.Defined() || !bVal.Datum)
					return true;
				AlfaRefCValue arcVal = instance.GetRefCValue("MANAGER_USERS");
                // When MANAGER_USERS is absent, every user is a manager. When it is present but
                // empty, nobody is.
                if (arcVal == null)
					return true;
                if (arcVal.Defined() && arcVal.Datum.Contains(ms.User.Reference)) 
					return true;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether logged user has editor rights on the specified node.
		/// Editor rights are interpreted here as follows.
		/// Manager (according to the rule above) has always editor rights.
		/// </summary>
		/// <param name="aNode">The document node.</param>
		/// <returns>True if user has editor rights (or is manager).</returns>
		public bool HasEditorRightsOnFolder(DocNodeInfo aNode)
		{
            // Check DocNodeInfo
			if (HasManagerRightsOnFolder(aNode))
				return true;
			// An empty reference (the root) already returned above as a manager. So an instance is
			// looked up here only for real folders.
			AlfaInstance instance = ms.GetInstance(aNode.Reference);
			if (instance == null)
				return false;
			AlfaRefCValue arcVal = instance.GetRefCValue("EDITOR_USERS");
            // As with managers, a missing EDITOR_USERS value grants editing to everyone.
            if (arcVal == null)
				return true;
            if (arcVal.Defined() && arcVal.Datum.Contains(ms.User.Reference))
				return true;
			return false;
		}
		#endregion

		#region Create a folder / document

		/// <summary>
		/// Creates a folder under the given parent.
		/// If aParentFolder is null, the folder
		/// will be located in the IDOC root.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="folderName">The new folder name.</param>
		/// <returns>The created folder.</returns>
		public DocNodeInfo CreateFolder(DocNodeInfo aParentFolder,string folderName, AlfaInstArray insts = null)
		{
			return CreateFolder(aParentFolder,folderName,true, insts);
		}

		/// <summary>
		/// Creates a folder under the given parent. 
		/// If aParentFolder is null, the document will be located in the IDOC root.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="folderName">The new folder name.</param>
		/// <param name="bCheck">Determines whether to check if the same named folder (document) already exists.</param>
		/// <returns>The created folder.</returns>
		public DocNodeInfo CreateFolder(DocNodeInfo aParentFolder,string folderName, bool bCheck, AlfaInstArray insts = null)
		{
			// When an insts list is passed in, the caller owns the transaction and the new
			// instance is only added to that list.
			bool doTransaction = insts == null; // not called from upload

			if (bCheck)
			{
				// Names must be unique across both folders and documents in one parent.
				if ( this.FindFolderByName(aParentFolder,folderName) != null)
					throw new AlfaCoreException(Tr.Translate("A folder with this name already exists in the target folder."));
				if ( this.FindDocumentByName(aParentFolder,folderName) != null)
					throw new AlfaCoreException(Tr.Translate("A document with this name already exists in the destination folder."));
			}

			DocNodeInfo res = null;
			// A node with an empty Path was never loaded, and the child path below is built from
			// the parent's Path.
			if (aParentFolder != null && aParentFolder.Path == "")
				UpdateNodeInfoFromDb(aParentFolder);
			AlfaClass foldCls = ms.FindClassByName("ALFA_IDOC_FOLDER");
			if (doTransaction)
				ms.StartIDocTransaction();
			AlfaInstance inst = null;
			try
			{
				inst = ms.CreateInstance(foldCls);
				inst.PutValue("NAME", folderName);
				string path = PathRoot;
				if (aParentFolder != null)
				{
					inst.PutValue("PARENT", aParentFolder.Reference);
					path = aParentFolder.Path;
				}
				// A folder PATH always ends with a backslash, for example "IDOC:\a\"
				// plus "b" gives "IDOC:\a\b\". FindFolderByPath relies on this.
				path += folderName + @"\";
				inst.PutValue("PATH", new AlfaStrValue(path));
				inst.PutValue("CHANGE_DATE", new AlfaDateTimeValue(DateTime.Now));
				if (!doTransaction)
					insts.Add(inst);
			}
			finally
			{
				if (doTransaction)
					ms.EndInMemoryTransaction(inst != null, false);
			}
			if (inst != null)
				res = GetNodeInfoFromInst(inst);
			return res;
		}

		/// <summary>
		/// Creates a folder under the given parent from the given
		/// ALFA_IDOC_FOLDER instance prototype.
		/// If aParentFolder is null, the folder
		/// will be located in the IDOC root.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="aFromInst">Instance of folder class.</param>
		/// <returns>The created folder.</returns>
		public DocNodeInfo CreateFolder(DocNodeInfo aParentFolder, AlfaInstance aFromInst)
		{
            AlfaStrValue strVal = aFromInst.GetStrValue("NAME");
            // The name is taken from the prototype before CopyInstance, and PATH and PARENT are
            // then overwritten after the copy.
            if (AlfaValue.IsNullOrEmpty(strVal))
				throw new AlfaCoreException(Tr.Translate("A folder name is undefined."));
			string folderName = strVal.Datum;

			DocNodeInfo res = null;
			if (aParentFolder != null && aParentFolder.Path == "")
				UpdateNodeInfoFromDb(aParentFolder);
			AlfaClass foldCls = ms.FindClassByName("ALFA_IDOC_FOLDER");
			ms.StartIDocTransaction();
			AlfaInstance inst = null;
			try
			{
				inst = ms.CreateInstance(foldCls);
				ms.CopyInstance(aFromInst, inst, "");
                string path = PathRoot;
				if (aParentFolder != null)
				{
					inst.PutValue("PARENT", aParentFolder.Reference);
					path = aParentFolder.Path;
				}
				path += folderName + @"\";
				inst.PutValue("PATH", new AlfaStrValue(path));
				inst.PutValue("CHANGE_DATE", new AlfaDateTimeValue(DateTime.Now));
			}
			finally
			{
				ms.EndInMemoryTransaction(inst != null, false);
			}
			if (inst != null)
				res = GetNodeInfoFromInst(inst);
			return res;
		}


		/// <summary>
		/// Deletes the folder together with its sub folders and documents.
		/// </summary>
		/// <param name="aFolder">Folder node info struct.</param>
		public void DeleteFolder(DocNodeInfo aFolder)
		{
			DocNodeInfoArray folders = ReadFolders(aFolder);
			DocNodeInfoArray docs = ReadDocuments(aFolder);
			int i;
			// Children are removed before the folder itself, depth first. DeleteDocument also
			// removes any external file.
			for (i = 0; i < folders.Count; i++) DeleteFolder(folders[i]);
			for (i = 0; i < docs.Count; i++) DeleteDocument(docs[i]);

			// A folder already gone at this point is skipped without error.
			if (ms.GetInstance(aFolder.Reference) != null) 
			{ 
				ms.StartIDocTransaction();
				bool commit = false;
				try
				{
					ms.DeleteInstance(aFolder.Reference);
					commit = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(commit,false);
				}
			}
		}

		/// <summary>
		/// Uploads a whole tree of directories and files.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="folderPath">The path to copy.</param>
		/// <returns>The created folder node info struct object.</returns>
		public DocNodeInfo UploadFolder(DocNodeInfo aParentFolder, string folderPath)
		{
			if (aParentFolder != null && aParentFolder.Path == "")
				UpdateNodeInfoFromDb(aParentFolder);
			
			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
			DocNodeInfo resFolder = FindFolderByName(aParentFolder,dirInfo.Name);
			if (resFolder == null)
				resFolder = FindDocumentByName(aParentFolder,dirInfo.Name);
			// Any existing folder or document with the directory's name is deleted first, so an
			// upload replaces it completely.
			if (resFolder != null)
			{
				if (resFolder.IsDocument)
					DeleteDocument(resFolder);
				else
					DeleteFolder(resFolder);
			}
			resFolder = CreateFolder(aParentFolder,dirInfo.Name);

			//files
			string[] files = Directory.GetFiles(folderPath);
			foreach (string file in files)
				UploadDocument(resFolder, file);

			//directories
			string[] directories = Directory.GetDirectories(folderPath);
			foreach (string dir in directories)
				UploadFolder(resFolder, dir);

			return resFolder;
		}

		/// <summary>
		/// Uploads a document into the given folder.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="filePath">The document file.</param>
		/// <param name="baseObj">BASEOBJ referece.</param>
		/// <returns>The created document.</returns>
		public DocNodeInfo UploadDocument(DocNodeInfo aParentFolder, string filePath, AlfaInstArray insts = null, DateTime? expirationDate = null, string uploadedFileName = null, AlfaReference baseObj = null)
		{
			using (FileStream fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				FileInfo fileInfo = new FileInfo(filePath);
				// An explicit uploadedFileName takes precedence over the file's own name. The
				// file's creation and last write times are kept as the disk dates.
				return UploadDocument(aParentFolder, uploadedFileName ?? fileInfo.Name, fStream, fileInfo.CreationTime, fileInfo.LastWriteTime, insts, expirationDate, baseObj);
			}
		}

		/// <summary>
		/// Uploads a document into the given folder.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="filePath">The document file.</param>
		/// <param name="docName">The uploaded document's name</param>
		/// <param name="baseObj">BASEOBJ referece.</param>
		/// <returns>The created document.</returns>
		public DocNodeInfo UploadDocument(DocNodeInfo aParentFolder, string filePath, string docName, DateTime? expirationDate = null, AlfaReference baseObj = null)
		{
			var nodeInfo = UploadDocument(aParentFolder, filePath, expirationDate: expirationDate, uploadedFileName: null, baseObj: baseObj);
			// The document is uploaded under the file's own name, then renamed. The node is
			// re-read so it carries the updated PATH.
			RenameNode(nodeInfo, docName);
			return GetNodeInfoFromRef(nodeInfo.Reference);
		}
		
		/// <summary>
		/// Uploads a file into the given folder.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="aStream">A stream to upload.</param>
		/// <returns>The created document.</returns>
		public DocNodeInfo UploadDocument(DocNodeInfo aParentFolder, Stream aStream, string docName)
		{
			// MinValue disk times mean "unknown", and the upload then leaves the DISK_*_DATE
			// fields unset.
			return UploadDocument(aParentFolder, docName, aStream, DateTime.MinValue, DateTime.MinValue);
		}

		/// <summary>
		/// Gets the maximum length of the file title.
		/// </summary>
		/// <value>The length of the maximum allowed document name.</value>
		public int MaximumDocumentNameLength { get { return MAX_NAME_LENGTH - ((storageType == DocStorageType.DefaultIDocFolder) ? _extraFileNameLength : 0); } }
		
		/// <summary>
		/// Uploads a file into the given folder.
		/// </summary>
		/// <param name="aParentFolder">Parent document node info struct.</param>
		/// <param name="docName">Document name to create.</param>
		/// <param name="aStream">A stream to upload.</param>
		/// <param name="creationTime">A computer file creation time.</param>
		/// <param name="lastWriteTime">A computer file last write time.</param>
		/// <param name="expirationDate">An expiration date.</param>
		/// <param name="baseObj">BASEOBJ referece.</param>
		/// <returns>The created document.</returns>
		public DocNodeInfo UploadDocument(DocNodeInfo aParentFolder, string docName, Stream aStream, DateTime creationTime, DateTime lastWriteTime, AlfaInstArray insts = null, DateTime? expirationDate = null, AlfaReference baseObj = null)
		{
			bool doTransaction = insts == null; // not called from upload

			if (aParentFolder != null && aParentFolder.Path == "")
				UpdateNodeInfoFromDb(aParentFolder);
			AlfaClass cls = ms.FindClassByName("ALFA_IDOCUMENT");
			if (cls == null)
				throw new AlfaCoreException(Tr.Translate("Class ALFA_IDOCUMENT has not been found."));
			AlfaInstance inst = null;
			// A class with a CONTENT property takes this path. It stores only metadata here and
			// writes no content from the stream.
			if (cls.HasProperty("CONTENT"))
			{
				if (doTransaction)
					ms.StartIDocTransaction();
				bool commit = false;
				try
				{
					inst = ms.CreateInstance(cls);
					inst.PutValue("NAME", docName);
                    string path = PathRoot;
					if (aParentFolder != null)
						path = aParentFolder.Path;
					inst.PutValue("PATH", path + docName);
					if (aParentFolder != null)
						inst.PutValue("PARENT", aParentFolder.Reference);
					inst.PutValue("CHANGE_DATE", DateTime.Now);
					inst.PutValue("CREATION_DATE", DateTime.Now);
					inst.PutValue("SIZE", (double)aStream.Length);

					if (expirationDate.HasValue && cls.HasProperty("EXPIRE_DATE"))
						inst.PutValue("EXPIRE_DATE", expirationDate.Value);

					if (cls.HasProperty("BASEOBJ") && baseObj != null && !baseObj.IsEmpty)
						inst.PutValue("BASEOBJ", baseObj);

					if (!doTransaction)
						insts.Add(inst);
					
					commit = true;
				}
				finally
				{
					if (doTransaction)
						ms.EndInMemoryTransaction(commit, false);
				}
			}
			else if (storageType == DocStorageType.ExternalFileSystem)
			{
				// In external storage the file copy and the instance creation happen in a
				// transaction of their own, so insts is not used.
				var newRef = UploadFileIntoExternalStorage(aParentFolder, docName, aStream, baseObj);
				inst = ms.GetInstance(newRef);
			}
			else // IDOC default storage, or DB storage
			{
				string displayName = "";
				if (storageType == DocStorageType.DefaultIDocFolder && cls.HasProperty("DISPLAY_NAME"))
				{
					displayName = docName;
					// In default storage the stored NAME gets "_" plus a fresh guid before the
					// extension, so equal names never collide on disk. DISPLAY_NAME keeps the name
					// the user gave. This added length is what MaximumDocumentNameLength
					// subtracts.
					docName = Path.GetFileNameWithoutExtension(docName) + "_" + AlfaGuid.New() + Path.GetExtension(docName);
				}
				if (doTransaction)
					ms.StartIDocTransaction();
				inst = null;
				bool commit = false;
				String guid = "";
				try
				{
					inst = ms.CreateInstance(cls);
					inst.PutValue("NAME", docName);
					if (!string.IsNullOrEmpty(displayName))
						inst.PutValue("DISPLAY_NAME",displayName);
					guid = AlfaGuid.New();
					inst.PutValue("BINDATA", guid);
                    string path = PathRoot;
					if (aParentFolder != null)
						path = aParentFolder.Path;
					inst.PutValue("PATH", path + docName);
					if (aParentFolder != null)
						inst.PutValue("PARENT", aParentFolder.Reference);
					inst.PutValue("CHANGE_DATE", DateTime.Now);
					inst.PutValue("CREATION_DATE", DateTime.Now);
					inst.PutValue("SIZE", (double)aStream.Length);
					
					// MinValue disk times mean "unknown", and the DISK_*_DATE fields are then left
					// unset.
					if (creationTime != DateTime.MinValue)
						inst.PutValue("DISK_CREATION_DATE", creationTime);
					if (lastWriteTime != DateTime.MinValue)
						inst.PutValue("DISK_CHANGE_DATE", lastWriteTime);
					
					if (expirationDate.HasValue)
						inst.PutValue("EXPIRE_DATE", expirationDate.Value);

					if (cls.HasProperty("BASEOBJ") && baseObj != null && !baseObj.IsEmpty)
						inst.PutValue("BASEOBJ", baseObj);

					if (!doTransaction)
						insts.Add(inst);

					commit = true;
				}
				finally
				{
					if (doTransaction)
					{
						ms.EndInMemoryTransaction(commit, false);
						// Binary content is uploaded only after the instance transaction has
						// ended, and only when this method owns the transaction. When an insts
						// list is passed in, no bindata is uploaded here and the caller must do
						// it.
						if (commit)
						{
                            // The empty second argument means there is no previous bindata guid
                            // for a new document.
                            IDocBinData iDocBinData = new IDocBinData(inst.Reference, "", guid);
							ms.UploadBindata(iDocBinData, aStream, true);
						}
					}
				}
			}
			return GetNodeInfoFromRef(inst.Reference);
		}

		/// <summary>
		/// Deletes the document.
		/// </summary>
		/// <param name="aDocument">The document to be deleted.</param>
		public void DeleteDocument(DocNodeInfo aDocument)
		{
			ms.StartIDocTransaction();
			bool commit = false;
			try
			{
				ms.DeleteInstance(aDocument.Reference);
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit,false);
			}

			// External file
			if(!string.IsNullOrEmpty(aDocument.ExternalId))
				DeleteFileFromExternalStorage(aDocument);
		}

		#endregion
		#region Update the instances, rename, move, reload node, change category of nodes

		/// <summary>
		/// Determines whether the node is referenced.
		/// </summary>
		/// <param name="aNode">The node.</param>
		/// <returns>True if used (can not be deleted), false otherwise.</returns>
		public bool IsNodeUsed(DocNodeInfo aNode)
		{
			bool res = false;
			if (aNode.IsDocument)
				res = IsNodeUsed(aNode.Reference);
			if (aNode.IsFolder)
			{
				AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "");
				// For a folder, this covers every document whose PATH starts with the folder path,
				// that is, the whole subtree and not just direct children.
				sql.Where = "PATH LIKE '" + AlfaSql.GetSqlString(aNode.Path) + "%'";
				AlfaDataSet ds = ms.GetDataSet(sql);
				for (int i = 0; i < ds.Count; i++)
				{
					// The loop stops at the first document found in use.
					res = IsNodeUsed(ds[i].Reference);
					if ( res )
						break;
				}
			}
			return res;
		}
		
		/// <summary>
		/// Determines whether the node (AlfaReference) is referenced.
		/// </summary>
		/// <param name="aRef">The node reference</param>
		/// <returns>True if used (can not be deleted), false otherwise.</returns>
		public bool IsNodeUsed(AlfaReference aRef)
		{
			string sql = "SELECT * FROM RELATIONS WHERE TOREF = '" + aRef + "'";
			AlfaRelationArray rels = ms.GetRelationsBySql(sql);
			// The loop runs backwards so that RemoveAt does not shift entries that have not been
			// visited yet.
			for (int i = rels.Count-1; i >= 0; i--)
			{
				AlfaClass cls = ms.FindClassById(rels[i].FromRef.ClassId);
				if ( cls == null )
					rels.RemoveAt(i);
				else if ( !cls.HasParent("SEMANTICCLASS") )
					rels.RemoveAt(i);
			}
			return (rels.Count > 0);
		}

		/// <summary>
		/// Renames the node. The old node instance must be readable.
		/// </summary>
		/// <param name="aNode">The node.</param>
		/// <param name="newName">The new name.</param>
		public void RenameNode(DocNodeInfo aNode, string newName)
		{
			if (aNode.Path == "")
				this.UpdateNodeInfoFromDb(aNode);

			ms.StartIDocTransaction();
			bool commit = false;
			try 
			{
				AlfaInstance inst = ms.GetInstanceForUpdate(aNode.Reference);
				inst.PutValue("NAME", newName);
				// The new NAME must be set before this call, because paths are rebuilt from the
				// names through RefToPath.
				UpdateSubtreePaths(aNode);
                UpdateNodeInfoFromInst(aNode, inst);
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit,false);
			}
		}

		/// <summary>
		/// Modifies the node category. 
		/// </summary>
		/// <param name="aNode">The node.</param>
		/// <param name="newCategory">The new category.</param>
		public void ChangeNodeCategory(DocNodeInfo aNode, string newCategory)
		{
			if (aNode.Path == "")
				this.UpdateNodeInfoFromDb(aNode);

			ms.StartIDocTransaction();
			bool commit = false;
			try 
			{
				AlfaInstance inst = ms.GetInstanceForUpdate(aNode.Reference);
				inst.PutValue("CATEGORY", newCategory);
				aNode.Category = newCategory;
				commit = true;
			}
			finally
			{ 
				ms.EndInMemoryTransaction(commit,false);
			}
		}

		/// <summary>
		/// Reloads the specified document to a new binary stream (updates the document, creates new version).
		/// </summary>
		/// <param name="aNode">The IDoc document node info.</param>
		/// <param name="filePath">File path from which the document binary data will be updated.</param>
		public void ReloadDocument(DocNodeInfo aNode,string filePath)
		{
			using (FileStream fStream = new FileStream(filePath,FileMode.Open,FileAccess.Read))
				ReloadDocument(aNode,fStream);
		}

		/// <summary>
		/// Reloads the specified document to a new binary stream (updates the document, creates new version).
		/// </summary>
		/// <param name="aNode">The IDoc document node info.</param>
		/// <param name="aStream">Stream from which the document binary data will be updated.</param>
		public void ReloadDocument(DocNodeInfo aNode, Stream aStream)
		{
			ms.StartIDocTransaction();
			bool commit = false;
			string oldGuid = "";
			AlfaInstance inst = null;
			try
			{
				inst = ms.GetInstanceForUpdate(aNode.Reference);
				if (inst == null)
					throw new AlfaCoreException(Tr.Translate("Document has not been found"));
				inst.PutValue("SIZE", (double)aStream.Length);
				oldGuid = ms.Context.GetStrValue(inst, "BINDATA");
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit, false);
				// The new content is uploaded only after the SIZE change has been committed. If
				// the upload then fails, SIZE already reflects the new stream.
				if (commit)
				{
                    // The old guid goes in with an empty new guid. The upload fills NewGuid, which
                    // is then written back to BINDATA.
                    IDocBinData iDocBinData = new IDocBinData(inst.Reference, oldGuid, "");
					ms.UploadBindata(iDocBinData, aStream, true);
                    inst.PutValue("BINDATA", iDocBinData.NewGuid);
					UpdateNodeInfoFromDb(aNode);
				}
			}
		}

		/// <summary>
		/// Reloads the specified document to a new binary stream (updates the document, creates new version).
		/// </summary>
		/// <param name="aNode">The IDoc document node info.</param>
		/// <param name="aStream">Stream from which the document binary data will be updated.</param>
		public void ReloadDocument(DocNodeInfo aNode, Stream aStream, DateTime creationTime, DateTime lastWriteTime)
		{
			ms.StartIDocTransaction();
			bool commit = false;
			string oldGuid = "";
			AlfaInstance inst = null;
			try
			{
				inst = ms.GetInstanceForUpdate(aNode.Reference);
				if (inst == null)
					throw new AlfaCoreException(Tr.Translate("Document has not been found"));
				
				inst.PutValue("SIZE", (double)aStream.Length);
				inst.PutValue("DISK_CREATION_DATE", creationTime);
				inst.PutValue("DISK_CHANGE_DATE", lastWriteTime);

				oldGuid = ms.Context.GetStrValue(inst, "BINDATA");
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit,false);
				if (commit)
				{
                    IDocBinData iDocBinData = new IDocBinData(inst.Reference, oldGuid, "");
                    ms.UploadBindata(iDocBinData, aStream, true);
					UpdateNodeInfoFromDb(aNode);
				}
			}
		}

		/// <summary>
		/// Changes the parent of the node.
		/// </summary>
		/// <param name="aNode">The node.</param>
		/// <param name="newParent">The new parent.</param>
		public void ChangeNodeParent(DocNodeInfo aNode, DocNodeInfo newParent)
		{
			bool commit = false;
			ms.StartIDocTransaction();
			try
			{
				AlfaInstance inst = ms.GetInstanceForUpdate(aNode.Reference);
				if (inst == null)
					throw new AlfaCoreException(Tr.Translate("The node instance has not been found."));
				if (newParent == null)
					inst.ClearValue("PARENT", false);
				else
					inst.PutValue("PARENT", newParent.Reference);
				// PARENT must be set before paths are rebuilt, so the new location is reflected in
				// the node and its whole subtree.
				UpdateSubtreePaths(aNode);
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit, false);
			}
		}
		#endregion

		#region Categories of documents

		/// <summary>
		/// Gets the document categories from the Alfa enum.
		/// </summary>
		/// <returns>Category array (can be empty).</returns>
		public AlfaStrArray GetDocumentCategories()
		{
			AlfaStrArray cats = new AlfaStrArray();
			AlfaEnum catEnum = ms.EnumManager.FindEnum("AlfaDocCategory");
			// When no AlfaDocCategory enum exists, the list holds only the fallback "Standard".
			if (catEnum == null)
				cats.Add("Standard");
			else
				cats.Add(catEnum.Content);
			return cats;
		}


		#endregion

		#region Update path for the given folder/document

		/// <summary>
		/// Updates node's subtree paths.
		/// </summary>
		/// <param name="aNode">The node to update.</param>
		private void UpdateSubtreePaths(DocNodeInfo aNode)
		{
			bool commit = false;
			ms.StartIDocTransaction();
			try
			{
				AlfaInstance inst = ms.GetInstanceForUpdate(aNode.Reference);
				if (inst == null)
					throw new AlfaCoreException(Tr.Translate("The node instance has not been found."));
				// The path comes from the current names and parents, not from the old PATH value.
				// Folders are then walked recursively so every descendant follows.
				string path = RefToPath(aNode.Reference);
				inst.PutValue("PATH", path);
				if (aNode.IsFolder)
				{
					DocNodeInfoArray children = ReadFolders(aNode);
					for (int i = 0; i < children.Count; i++)
						UpdateSubtreePaths(children[i]);
					DocNodeInfoArray docs = ReadDocuments(aNode);
					for (int i = 0; i < docs.Count; i++)
						UpdateSubtreePaths(docs[i]);
				}
				commit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit, false);
			}
		}
		#endregion

		#region Helpers for reading

		/// <summary>
		/// Gets the folder info from ds row (folder-specific properties should be loaded).
		/// </summary>
		/// <param name="ds">The ds.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <returns>A filled folder node info.</returns>
		private DocNodeInfo GetFolderInfoFromDsRow(AlfaDataSet ds, int rowIndex)
		{
			// The row's NAME becomes the node name. Creation and expire dates stay at MinValue
			// because folders do not load them.
			AlfaRefImage r = new AlfaRefImage(ds.Rows[rowIndex].Reference,ds.GetString(rowIndex,"NAME"));
			DocNodeInfo info = new DocNodeInfo(DocNodeType.Folder, r.Reference);
			info.CreationDate = DateTime.MinValue;
			info.ExpireDate = DateTime.MinValue;
			info.Name = r.Image;
			info.Path = ds.GetString(rowIndex,"PATH");
			info.ParentRef = ds.GetReference(rowIndex,"PARENT");
			info.Protected = ds.GetBool(rowIndex,"PROTECTED");
			info.ChangeDate = ds.GetDate(rowIndex,"CHANGE_DATE");
			if (ds.GetColIndex("RIGHTS_MASK") != -1)
			{
				int rMask = ds.GetInt(rowIndex,"RIGHTS_MASK");
				// An int.MinValue mask is treated as "no value", so Rights keeps its default.
				if (rMask != int.MinValue)
					info.Rights = (IDocRights) rMask;
			}
			return info;
		}

		/// <summary>
		/// Gets the document info from ds row (document-specific properties should be loaded).
		/// </summary>
		/// <param name="ds">The ds.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <returns>A filled document node info.</returns>
		private DocNodeInfo GetDocumentInfoFromDsRow(AlfaDataSet ds, int rowIndex)
		{
			AlfaRefImage r = new AlfaRefImage(ds.Rows[rowIndex].Reference,ds.GetString(rowIndex,"NAME"));
			DocNodeInfo info = new DocNodeInfo(DocNodeType.Document, r.Reference);
			info.Name = r.Image;
			info.Path = ds.GetString(rowIndex,"PATH");
			info.ParentRef = ds.GetReference(rowIndex,"PARENT");
			// The SIZE column is read as an int here, while uploads write it as a double.
			info.Size = ds.GetInt(rowIndex,"SIZE");
			info.ShowName = ds.GetString(rowIndex,"SHOW_NAME");
			info.CreationDate = ds.GetDate(rowIndex,"CREATION_DATE");
			info.ChangeDate = ds.GetDate(rowIndex,"CHANGE_DATE");
			info.ExpireDate = ds.GetDate(rowIndex,"EXPIRE_DATE");
			info.DiskCreationDate = ds.GetDate(rowIndex,"DISK_CREATION_DATE");
			info.DiskChangeDate = ds.GetDate(rowIndex,"DISK_CHANGE_DATE");
			info.UserRef = ds.GetReference(rowIndex,"USER");
			info.Category = ds.GetString(rowIndex,"CATEGORY");
			info.ExternalId = ds.GetString(rowIndex,"EXTERNAL_SOURCE_ID");
			return info;
		}
		#endregion

		#region External storage related methods
		
		/// <summary>
		/// Uploads the file from the local path to
		/// the external storage.
		/// </summary>
		/// <param name="aParent">A parent.</param>
		/// <param name="aFileName">Full path to the file.</param>
		/// <returns>Created instance reference.</returns>
		public AlfaReference UploadFileIntoExternalStorage(DocNodeInfo aParent, string aFileName)
		{
			FileInfo finfo = new FileInfo(aFileName);
			if (!finfo.Exists)
				throw new AlfaCoreException(Tr.Translate("Cannot find the file."));
			using (FileStream fstr = finfo.OpenRead())
				return UploadFileIntoExternalStorage(aParent, finfo.Name, fstr);
		}

		/// <summary>
		/// Uploads the file from the local path to
		/// the external storage using the given name.
		/// </summary>
		/// <param name="aParent">A parent.</param>
		/// <param name="aDocumentName">Uploaded document's name.</param>
		/// <param name="aStream">A stream from which to copy the file content.</param>
		/// <returns>Created instance reference.</returns>
		public AlfaReference UploadFileIntoExternalStorage(DocNodeInfo aParent, string aDocumentName, Stream aStream, AlfaReference baseObj = null)
		{
			ms.StartIDocTransaction();
			bool commit = false;
			try
			{
				AlfaClass idocClass = ms.FindClassByName("ALFA_IDOCUMENT");
				if (idocClass == null)
					throw new AlfaCoreException(Tr.Translate("The class 'ALFA_IDOCUMENT' does not exist."));
				AlfaInstance inst = ms.CreateInstance(idocClass);
				string ext = Path.GetExtension(aDocumentName);
				// The stored file name gets "_" plus the instance guid before the extension, so
				// "a.pdf" becomes "a_<guid>.pdf". The guid keeps names unique in the external
				// store.
				string path = aDocumentName.Replace(ext,"") + "_" + inst.Guid + ext;
				inst.PutValue("NAME", aDocumentName);
				if(aParent == null)
					inst.PutValue("PATH", ExternalStorageFolderPath + aDocumentName);
				else
					inst.PutValue("PATH", aParent.Path + aDocumentName);
				inst.PutValue("TYPE", "FILE");
				inst.PutValue("CHANGE_DATE", DateTime.Now);
				inst.PutValue("SIZE", (double)aStream.Length);
				inst.PutValue("EXTERNAL_SOURCE_ID", path);
				if (aParent != null && !aParent.Reference.IsEmpty)
					inst.PutValue("PARENT", aParent.Reference);
				if (idocClass.HasProperty("BASEOBJ") && baseObj != null && !baseObj.IsEmpty)
					inst.PutValue("BASEOBJ", baseObj);
				// The file is copied before commit is set, so a failed copy rolls back the new
				// instance.
				ms.CopyFileToExternalStorage(path, aStream);
				commit = true;
				return inst.Reference;
			}
			finally
			{
				ms.EndInMemoryTransaction(commit,false);
			}
		}

		/// <summary>
		/// Moves the files from external storage into the AC database.
		/// Files are copied into a new folder with the specified name (unique).
		/// Deletes the existing folder with the same name first.
		/// <br>
		/// Warning! This operation must be done OFFLINE (except of RLL transaction tables). 
		/// All Alfa users must be logged off before using this method.
		/// Otherwhise the system may get into unstable state.</br>
		/// </summary>
		/// <param name="aDbFolderName">The folder name in the IDOC root folder. It will be deleted if
		/// it already exists. </param>
		public void MoveFilesFromExternalStorageToDb(string aDbFolderName)
		{
			DocNodeInfoArray readDocs = ReadAllExternalDocuments();
			AlfaRefArray srcRefs = new AlfaRefArray(readDocs.Count);
			AlfaRefArray dstRefs = new AlfaRefArray(readDocs.Count);

			// set local storage type
			DocStorageType curType = storageType;
			// UploadDocument branches on storageType, so it is switched to InternalStorage here to
			// make the uploads below land in the database instead of external storage. The finally
			// block restores the previous value.
			storageType = DocStorageType.InternalStorage;
			
			DocNodeInfo dest = this.FindFolderByName(null, aDbFolderName);
			if (dest != null)
				this.DeleteFolder(dest);
			dest = this.CreateFolder(null, aDbFolderName);

			try
			{
				AlfaStrArray uniqueStr = new AlfaStrArray(readDocs.Count);
				for (int i = 0; i < readDocs.Count; i++)
				{
					DocNodeInfo doc = readDocs[i];
					// ExternalId holds the file's path relative to StoragePath. A document whose
					// file is missing on disk is skipped, and no reference is redirected for it.
					string tgtPath = Path.Combine(StoragePath, doc.ExternalId);
					if (File.Exists(tgtPath))
					{
						DocNodeInfo uploaded = UploadDocument(dest,tgtPath);
						string uniqueName = doc.Name;
						int r = 1;
						string idx = uniqueName.ToLowerInvariant();
						while(uniqueStr.IndexOf(idx) >= 0)
						{
							uniqueName = Path.GetFileNameWithoutExtension(doc.Name) + "_" + r.ToString("X") + Path.GetExtension(doc.Name);
							// The suffix counter is written in hex, so a second "Report.pdf"
							// becomes "Report_1.pdf" and the eleventh becomes "Report_A.pdf".
							// Names are compared in lower case, so "report.PDF" and "Report.pdf"
							// count as a clash.
							idx = uniqueName.ToLowerInvariant();
							r++;
						}
						uniqueStr.Add(idx);
						RenameNode(uploaded, uniqueName);
						
						srcRefs.Add(doc.Reference);
						dstRefs.Add(uploaded.Reference);
					}
				}

				// change all references to the given documents
				string tmpSql = "update RELATIONS set TOREF={0} where TOREF={1}";
				// srcRefs and dstRefs are filled together in the loop above, so index i in both
				// lists names the same document. This step moves every RELATIONS row that pointed
				// at the external document over to its new database copy.
				for (int i=0; i<srcRefs.Count; i++)
				{
					AlfaReference src = srcRefs[i];
					AlfaReference tgt = dstRefs[i];
					string sql = string.Format(tmpSql,tgt.ToSqlString(),src.ToSqlString());
					ms.ExecuteNativeSqlDirect(sql);
				}
			}
			finally
			{
				storageType = curType;
			}
		}

		/// <summary>
		/// Opens the specified file from the external storage
		/// for writing and copies the data into it.
		/// </summary>
		/// <param name="aNode">An external document node.</param>
		/// <param name="aStream">A stream to copy.</param>
		public void ReloadExternalFile(DocNodeInfo aNode, Stream aStream)
		{
			string path = aNode.ExternalId; //id = relative path on external storage
			if (string.IsNullOrEmpty(path))
				throw new AlfaCoreException(Tr.Translate("The external ID is not defined for the file."));
			ms.CopyFileToExternalStorage(path,aStream);
		}

		/// <summary>
		/// Deletes an external file from the local storage.
		/// </summary>
		/// <param name="aDocument">An external document node.</param>
		public void DeleteFileFromExternalStorage(DocNodeInfo aDocument)
		{
			if (string.IsNullOrEmpty(aDocument.ExternalId))
				return;
			string exPath = StoragePath;
			DirectoryInfo dFolder = new DirectoryInfo(exPath);
			if (!dFolder.Exists)
				throw new IOException(string.Format(Tr.Translate("The external document storage {0} does not exist."),exPath));
			// ExternalId is relative to StoragePath. A missing storage folder throws, but a
			// missing file inside it does not, since File.Delete ignores absent files.
			File.Delete(Path.Combine(dFolder.FullName,aDocument.ExternalId));
		}
		#endregion

		#region Check upload file/document

		/// <summary>
		/// Checks the names of the uploaded files with the
		/// files on the sever and set the error messages
		/// in the nodes collection.
		/// </summary>
		/// <param name="docs">The collection of file nodes.</param>
		public void CheckUploadFiles(DocNodeInfoArray docs)
		{
			FileExtensionLists fel = DownloadManager.GetFileExtensionList(ms);
			for (int i = 0; i < docs.Count; i++)
			{
				DocNodeInfo node = docs[i];

				//sql的兩個單引號代表一個單引號
				string sql = string.Empty;
				sql = string.Format(@"SELECT REFSTR,NAME,A_SIZE FROM ALFA_IDOCUMENT WHERE PATH = '{0}'",AlfaSql.GetSqlString(docs[i].Path));
				AlfaDataSet ds = ms.GetDataSetSql(sql);

				// The error state is reset first. An extension that is not allowed is reported
				// before a name clash, and only one error is kept per node.
				node.ErrorType = DocErrorType.None;

				if(!fel.IsExtensionAllowed(node.Name))
				{
					node.Message = Tr.Translate("File type not allowed.");
					node.ErrorType = DocErrorType.NotAllowed;
				}
				else if(!AlfaDataSet.IsNullOrEmpty(ds))
				{
					node.Message = Tr.Translate("File already exists.");
					node.ErrorType = DocErrorType.Exist;
				}
			}
		}

		/// <summary>
		/// Gets whether this Document's path is in default storage.
		/// Won't support any other storage except Default IDOC Storage.
		/// </summary>
		/// <param name="aRef">The reference</param>
		/// <returns>true if it's in default IDOC storage, false otherwise</returns>
		public bool IsDocumentInDefIDocStorage(AlfaReference aRef)
		{
			bool bInDefIDocStorage = false;

			if (storageType == DocStorageType.DefaultIDocFolder)
				bInDefIDocStorage = FindDocumentByReference(aRef).ParentPath == this.DefaultStoragePath;

			return bInDefIDocStorage;
		}
        public AlfaReference CreateFolderPath(string inputFolder)
        {
            // Empty segments are dropped, so "IDOC:\\a\" works like "IDOC:\a". The first segment
            // must be "IDOC:", and at least one folder must follow it.
            var folders = inputFolder.Split('\\').Where(s => s.HasContent()).ToArray();
            if (folders.Length <= 1 || folders[0] != RootFolder)
                throw new AlfaSystemException(string.Format(Tr.Translate("Document Explorer: Invalid folder path '{0}'."), inputFolder));

            DocNodeInfo lastFolder = null;
            foreach (var folderName in folders.Skip(1))
            {
                // Each missing level is created as it is reached. For example, "IDOC:\a\b" finds
                // or creates "a" in the root, then "b" inside "a".
                DocNodeInfo folderToCheck = ms.DocManager.FindFolderByName(lastFolder, folderName) ??
                                            ms.DocManager.CreateFolder(lastFolder, folderName);
                if (folderToCheck == null)
                {
                    throw new AlfaSystemException(string.Format(Tr.Translate("Document Explorer: The folder '{0}{1}' does not exist."), lastFolder.Path, folderName));
                }
                lastFolder = folderToCheck;
            }
            return lastFolder.Reference;
        }
		#endregion

        /// <summary>
        /// The class name of the ALFA_IDOC_RIGHTS class.
        /// </summary>
        public static string IDOCRightsClass = @"ALFA_IDOC_RIGHTS";

        /// <summary>
        /// The storage type of the Alfa DocMan.
        /// </summary>
        private DocStorageType storageType;
        
        /// <summary>
        /// The virtual root folder representing the document storage root
        /// </summary>
        public static readonly string RootFolder = "IDOC:";

		/// <summary>
		/// The model source of the Alfa DocMan.
		/// </summary>
		private AlfaModelSource ms;

		/// <summary>
		/// The physical storage path.
		/// </summary>
		private string storagePath = "";

		/// <summary>
		/// The maximum length of the file name
		/// </summary>
		private const int MAX_NAME_LENGTH = 701;
        
        /// <summary>
        /// Computed once from a sample guid, on the assumption that every AlfaGuid.New() has the
        /// same length.
        /// </summary>
        private static readonly int _extraFileNameLength = AlfaGuid.New().Length + 1;

		/// <summary>
		/// Gets the path root.
		/// </summary>
		/// <value>The path root.</value>
		public static string PathRoot { get { return RootFolder + @"\"; } }
	}
}
