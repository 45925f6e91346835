/*
 * Builds help URLs from the help server, GUI mode and help culture. It also builds and queries a
 * full-text search index over local HTML help files. Static methods turn help references into
 * URLs; AutomatedHelp also uses them. An instance holds the index location and language.
 * CreateHelpIndex walks a folder tree into AlfaHelpIndexEntry objects and hands them to
 * AlfaSearchEngine. Search opens the index built for the current Language value.
 */
using QuanoLix;
using QuanoLix.XML;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static AlfaCore.AlfaHelpManager;

namespace AlfaCore
{
    public class AlfaHelpManager
    {

        /// <summary>
        /// IsCustomHelpLink checks this prefix case-insensitively, while
        /// CreateUrlFromCustomHelpLink strips it only when the case matches exactly.
        /// </summary>
        public static readonly string CUSTOM_HELP_PREFIX = "CUSTOM_HELP:";
        private AlfaModelSource ms;
        private AlfaHTMLTextSupport _anHtmlTxtSupport;
        /// <summary>
        /// XPath for the page title, passed to the HTML converter for each indexed file.
        /// </summary>
        public static readonly string htmlTag_Title = "//title";
        /// <summary>
        /// XPath for the page body; only the content of article elements is indexed.
        /// </summary>
        public static readonly string htmlTag_PageSection = "//article";
        private static readonly string dirHelpSearchIndex = @"HelpSearchIndex\";
        /// <summary>
        /// Placeholder put in front of each image path in the stored HTML, so the image location
        /// can be substituted when the entry is displayed.
        /// </summary>
        public static readonly string helpReplacePath = "<<helpimgpath>>";
        /// <summary>
        /// Index root taken from the model source, stored with a trailing separator, or "" when
        /// unusable.
        /// </summary>
        private string indexDir = "";
        private string sHlpindexSrcDir = string.Empty;

        /// <summary>
        /// Shared across every folder visited and across parallel workers; additions go through a
        /// lock. Nothing here clears it, so repeated CreateHelpIndex calls accumulate entries.
        /// </summary>
        private AlfaHelpIndexEntryArray indexEntries = new AlfaHelpIndexEntryArray();


        /// <summary>
        /// Selects the per-language subfolder of the index, for both building and searching.
        /// </summary>
        private int language = AlfaMMCulture.LCID_EN_US;

        /// <summary>
        /// Only files whose extension is in this list are indexed.
        /// </summary>
        private AlfaStrArray defFilesExtensions = new AlfaStrArray(".htm,.html",',');

        private string lastQuery = "";

        private AlfaStrArray tmpFiles = new AlfaStrArray();

        public enum SystemDialogHelp
        {
            UserSettings,
            WorkflowComplete,
            AQLEditor
        }

        public AlfaHelpManager(AlfaModelSource aMS)
        {
            ms = aMS;
            InitIndexDir();
        }

        private void InitIndexDir()
        {
            indexDir = ms.GetSearchIndexDir();

            // A path shorter than two characters is treated as unset; a usable one gets a trailing
            // backslash unless it already ends with a slash or backslash.
            if (indexDir != "" && indexDir.Length >= 2)
            {
                if (indexDir[indexDir.Length - 1] != '\\' && indexDir[indexDir.Length - 1] != '/')
                {
                    indexDir = indexDir + "\\";
                }
            }
            else
            {
                indexDir = "";
            }
        }

        public string IndexDirectory
        {
            get
            {
                return sHlpindexSrcDir;
            }
            set
            {
                sHlpindexSrcDir = value;

                // Same separator rule as InitIndexDir. A one-character value is kept as given,
                // though, rather than cleared.
                if (sHlpindexSrcDir != "" && sHlpindexSrcDir.Length >= 2)
                {
                    if (sHlpindexSrcDir[sHlpindexSrcDir.Length - 1] != '\\' && sHlpindexSrcDir[sHlpindexSrcDir.Length - 1] != '/')
                    {
                        sHlpindexSrcDir = sHlpindexSrcDir + "\\";
                    }
                }
            }
        }


        public int Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }

        public string LastQuery
        {
            get
            {
                return lastQuery;
            }
            set
            {
                lastQuery = value;
            }
        }

        public AlfaStrArray TmpFile
        {
            get { return tmpFiles; }
        }

        /// <summary>
        /// Deletes every file recorded in TmpFile.
        /// </summary>
        public void Dispose()
        {
            foreach (var path in tmpFiles)
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Strips the AUTOMATED_HELP prefix only when something follows it, then trims the rest and
        /// applies server variables.
        /// </summary>
        public static string CreateUrlFromAutomatedHelpLink(AlfaModelSource aMS, string aHelpFile)
        {
            if (aHelpFile.StartsWith(AutomatedHelp.AUTOMATED_HELP_PREFIX) && (aHelpFile.Length > AutomatedHelp.AUTOMATED_HELP_PREFIX.Length))
            {
                aHelpFile = aHelpFile.Substring(AutomatedHelp.AUTOMATED_HELP_PREFIX.Length);
            }
            aHelpFile = aHelpFile.Trim();
            aHelpFile = aMS.ApplyServerVarsTo(aHelpFile, false);
            return aHelpFile;
        }

        public static string CreateUrlFromCustomHelpLink(AlfaModelSource aMS, string aHelpFile)
        {
            if (aHelpFile.StartsWith(CUSTOM_HELP_PREFIX) && (aHelpFile.Length > CUSTOM_HELP_PREFIX.Length))
            {
                aHelpFile = aHelpFile.Substring(CUSTOM_HELP_PREFIX.Length);
            }
            aHelpFile = aHelpFile.Trim();
            aHelpFile = aMS.ApplyServerVarsTo(aHelpFile, false);
            return aHelpFile;
        }

        /// <summary>
        /// Returns the escaped text when it is an absolute URL; otherwise server variables are
        /// applied to the trimmed, unescaped text.
        /// </summary>
        public static string CreateUrlFromUserCustomHelpLink(AlfaModelSource aMS, string aHelpFile)
        {
            aHelpFile = aHelpFile.Trim();
            string aUrl = Uri.EscapeUriString(aHelpFile);
            if (Uri.IsWellFormedUriString(aUrl, UriKind.Absolute))
            {
                return aUrl;
            }

            aHelpFile = aMS.ApplyServerVarsTo(aHelpFile, false);
            return aHelpFile;
        }

        /// <summary>
        /// Scans aDirName, then builds the index in GetIndexDir(), creating that folder if needed.
        /// Returns the number of entries collected, which includes those from earlier calls on this
        /// instance.
        /// </summary>
        public int CreateHelpIndex(string aDirName, bool bIncludeSubFolders)
        {
            RegisterIndexEntriesFromFiles(aDirName, bIncludeSubFolders);
            string aFullIndexDir = GetIndexDir();
            DirectoryInfo di = new DirectoryInfo(aFullIndexDir);
            if (!di.Exists)
            {
                di.Create();
            }
            AlfaSearchEngine engine = new AlfaSearchEngine(ms);
            engine.IndexDir = aFullIndexDir;
            engine.CreateIndex(indexEntries, true);
            engine.PerformIndexing();
            return this.indexEntries.Count;
        }

        /// <summary>
        /// Returns -1 when the alias has no help server. Otherwise it crawls the server to depth 5
        /// and returns the page count; the pages are only counted here, not added to the index.
        /// </summary>
        public async Task<int> CreateHelpIndexFromWeb()
        {
            int result = -1;

            string helpServerName = this.ms.Alias.ServerOptions.HelpServer;

            if (string.IsNullOrWhiteSpace(helpServerName)){

                return result;

            }

            var service = new AlfaWebPageCrawler();

            var pages = await service.Run(helpServerName, maxLevel: 5);

            result = pages.Count;

            return result;

        }

        public string GetHelpIconsServerPath()
        {
            // Appends the two-letter ISO language, for example "en", to the help server path.
            return Path.Combine(ms.GetHelpServer(), ms.CurrentCulture.TwoLetterISOLanguageName);
        }

        private void RegisterIndexEntriesFromFiles(string aDirName, bool bIncludeSubFolders)
        {
            // Creates one HTML converter per scan; all parallel workers and recursive calls in
            // that scan share it.
            _anHtmlTxtSupport = new AlfaHTMLTextSupport();
            RegisterIndexEntriesFromFiles(aDirName, aDirName, bIncludeSubFolders, defFilesExtensions);
        }

        /// <summary>
        /// Each folder is scanned on its own. Its files are split into index ranges of 18, and up
        /// to 64 ranges run in parallel. Subfolders are then visited one after another, with the
        /// same root, so file names stay relative to the top folder.
        /// </summary>
        private void RegisterIndexEntriesFromFiles(string aCurrentDirName, string aRootDir, bool bIncludeSubFolders, AlfaStrArray aFileExtensions)
        {
            DirectoryInfo currentDir = new DirectoryInfo(aCurrentDirName);
            if (currentDir == null)
            {
                return;
            }

            FileInfo[] filesInfos = currentDir.GetFiles();

            // An empty folder gets an empty partitioner, because Partitioner.Create with an empty
            // range is not used here.
            OrderablePartitioner<Tuple<int, int>> rangePartitioner = filesInfos.Length > 0 ? Partitioner.Create(0, filesInfos.Length, 18) : Partitioner.Create(new Tuple<int, int>[0], false);

            int maxDegreeOfParallelism = 64;
            // A file that cannot be read or parsed is logged and skipped. Any other failure is
            // logged and ends this folder's pass. Entries already added remain, and subfolders are
            // still visited.
            try
            {
                var lockMe = new object();
                Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, (aRange, loopState) =>
                {
                    for (int i = aRange.Item1; i < aRange.Item2; i++)
                    {
                        FileInfo fi = filesInfos[i];

                        AlfaHelpIndexEntry indexEntryFromFile = null;
                        if (aFileExtensions.Contains(fi.Extension))
                        {
                            try
                            {
                                indexEntryFromFile = RegisterIndexEntryFromFile(fi, aRootDir);
                            }
                            catch (Exception e)
                            {
                                QuanoLix.LogHelper.WriteError(LogSubjects.Help, fi.FullName + ": " + e.Message, e);
                            }
                        }

                        if (indexEntryFromFile != null)
                        {
                            // indexEntries is shared by the workers, so each addition is
                            // serialized.
                            lock (lockMe)
                            {
                                indexEntries.Add(indexEntryFromFile);
                            }
                        }
                    }
                }
                );
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteError(LogSubjects.Help, e.Message, e);
            }

            if (bIncludeSubFolders)
            {
                DirectoryInfo[] availableChildrenDirs = currentDir.GetDirectories();
                foreach (DirectoryInfo childDir in availableChildrenDirs)
                {
                    RegisterIndexEntriesFromFiles(childDir.FullName, aRootDir, bIncludeSubFolders, aFileExtensions);
                }
            }
        }

        /// <summary>
        /// Reads a file and builds its index entry. The title comes from the title element and the
        /// plain text from the article element. The stored HTML is the article markup with the
        /// title heading removed and image paths prefixed with the placeholder.
        /// </summary>
        private AlfaHelpIndexEntry RegisterIndexEntryFromFile(FileInfo aFileInfo, string aRootDir)
        {
            string aUnAlteredHTML;
            string helpIndexEntryTitle = "";
            string helpIndexEntryContent = "";

            string aFileText = File.ReadAllText(aFileInfo.FullName);

           // Only the plain title is needed here; the discarded outputs come from the article call
           // below.
           helpIndexEntryTitle = _anHtmlTxtSupport.ConvertHTMLtoPlainForIndexing(aFileText, htmlTag_Title, out var _, out var _);

            helpIndexEntryContent = _anHtmlTxtSupport.ConvertHTMLtoPlainForIndexing(aFileText, htmlTag_PageSection, out aUnAlteredHTML, out List<string> imgPaths);
            //Remove h1 tag from article tag
            aUnAlteredHTML = aUnAlteredHTML.Replace("<h1>" + helpIndexEntryTitle + "</h1>", "");

            if (imgPaths.Any())
            {
                imgPaths.ForEach(img =>
                {
                    string aImgWithPath = helpReplacePath + "/" + img;
                    // Replaces every occurrence of the path; "img/a.png" becomes
                    // "<<helpimgpath>>/img/a.png".
                    aUnAlteredHTML = aUnAlteredHTML.Replace(img, aImgWithPath);
                });
            }

            AlfaHelpIndexEntry helpIndexEntry = new AlfaHelpIndexEntry();
            helpIndexEntry.Title = helpIndexEntryTitle;
            helpIndexEntry.Content = helpIndexEntryContent;
            helpIndexEntry.HtmlContent = aUnAlteredHTML;

            string aFileRelativeDir = "";

            // The relative folder is used only when the file's folder starts with the root. Root
            // "C:\help" with file "C:\help\sub\x.html" gives FileName "sub\x.html"; a file
            // directly in the root gives "x.html".
            if (aFileInfo.DirectoryName.IndexOf(aRootDir) == 0)
            {
                aFileRelativeDir = aFileInfo.DirectoryName.Substring(aRootDir.Length);
                aFileRelativeDir = aFileRelativeDir.Trim(new char[] { '\\' });
            }

            if (aFileRelativeDir == "")
            {
                helpIndexEntry.FileName = aFileInfo.Name;
            }
            else
            {
                helpIndexEntry.FileName = aFileRelativeDir + "\\" + aFileInfo.Name;
            }

            return helpIndexEntry;
        }

        /// <summary>
        /// Path used when building: the model's index folder, or IndexDirectory when that is blank.
        /// Base "D:\idx\" with Language 1033 gives "D:\idx\HelpSearchIndex\1033\".
        /// </summary>
        private string GetIndexDir()
        {
            string actualIndexDir;

            if (string.IsNullOrWhiteSpace(indexDir))
            {
                actualIndexDir = this.sHlpindexSrcDir;
            }
            else
            {
                actualIndexDir = indexDir;
            }


            var indexPath = actualIndexDir + dirHelpSearchIndex + language.ToString() + "\\";


            return indexPath;
        }

        /// <summary>
        /// Path used when searching. Unlike GetIndexDir it has no fallback to IndexDirectory and
        /// throws when the model gives no index folder.
        /// </summary>
        private string GetSearchIndexDir()
        {
            if (indexDir == "")
            {
                throw new AlfaCoreException(Tr.Translate("Help Search Index Directory is not specified"));
            }

            return indexDir + dirHelpSearchIndex + language.ToString() + "\\";
        }

        /// <summary>
        /// Records the raw query in LastQuery, then strips only leading wildcards and surrounding
        /// spaces; "  *~report " becomes "report". It throws if nothing is left or if the index
        /// folder for the current language does not exist.
        /// </summary>
        public AlfaSearchResult Search(string aQueryText)
        {
            lastQuery = aQueryText;

            string anInputQueryText = aQueryText;

            // clean query from wildcards
            char[] wildcards = new char[] { '*', '~', '?' };

            aQueryText = aQueryText.Trim();
            aQueryText = aQueryText.TrimStart(wildcards);
            aQueryText = aQueryText.Trim();

            if (aQueryText == "")
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Invalid search string {0}"), anInputQueryText));
            }

            string aIndexDir = GetSearchIndexDir();

            DirectoryInfo di = new DirectoryInfo(aIndexDir);
            if (!di.Exists)
            {
                QuanoLix.LogHelper.WriteError(LogSubjects.Help,
                    string.Format(Tr.Translate("The Help Search Index Directory has not been found in the directory path: {0}."), di.FullName), null);
                throw new AlfaCoreException(Tr.Translate("The search index for the online help has not been found. Please contact your system administrator."));
            }

            AlfaSearchEngine engine = new AlfaSearchEngine(ms);
            engine.IndexDir = aIndexDir;

            return engine.Search("HelpIndex", 0, aQueryText, -1);
        }

        public string GetSearchResultString(AlfaSearchResult aRes)
        {
            return String.Format(Tr.Translate("{0} help topics have been found."), aRes.DataSet.Count);
        }

        private StreamWriter CreateHtmlWriter(Stream aStream)
        {
            StreamWriter res = new StreamWriter(aStream, System.Text.Encoding.UTF8);

            return res;
        }

        /// <summary>
        /// Uses the help culture configured for the model's culture, or the model culture number
        /// itself when no culture entry exists.
        /// </summary>
        public static string GetHelpCultureId(AlfaModelSource aMS)
        {
            AlfaMMCulture mMCulture = aMS.MultiCultureManager.GetCulture(aMS.MMCulture);

            if (mMCulture != null)
            {
                return mMCulture.HelpCulture.ToString();
            }

            return aMS.MMCulture.ToString(CultureInfo.InvariantCulture);
        }

        public static bool IsCustomHelpLink(string aStr)
        {
            if (aStr.ToUpperInvariant().StartsWith(CUSTOM_HELP_PREFIX))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public static string GetHelpFile(AlfaModelSource aMS, string aHelpFile, string aHelpIndex)
        {
            try
            {
                if (IsCustomHelpLink(aHelpIndex))
                {
                    return aHelpIndex;
                }
                if (aHelpFile == "" && aHelpIndex == "")
                {
                    return "";
                }

                if (aHelpFile == "" || (aHelpFile == "SolutionHelp"))
                {
                    aHelpFile = aMS.EnvOptions.HelpFile.Trim();
                }

                if (aHelpFile == "")
                {
                    return "";
                }

                aHelpFile = Path.GetFileName(aHelpFile);

                if (aHelpFile == "")
                {
                    return "";
                }

                aHelpIndex = aHelpIndex.Trim();

                string server = aMS.GetHelpServer().Trim();

                if (server == "")
                {
                    return "";
                }

                aHelpIndex = aHelpIndex.Replace("\\", "/");

                if ((server[server.Length - 1] == '/') || (server[server.Length - 1] == '\\'))
                {
                    server = server.Substring(0, server.Length - 1);
                }

                string sMMgui = Enum.GetName(typeof(AlfaGuiMode), aMS.GuiMode);

                server = server + "/" + sMMgui + "/" + GetHelpCultureId(aMS);

                aHelpFile = server + "/" + "OpenHelp.html?Path=" + aHelpFile;
                if (aHelpIndex != "")
                {
                    aHelpFile = aHelpFile + "," + aHelpIndex;
                }

                return aHelpFile;
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Help, e.Message, e);
                return "";
            }
        }

        /// <summary>
        /// Returns the help base folder with a trailing slash, or "" without a help server; the
        /// culture segment is left out when bClassDocumentationExpandWeb is true.
        /// </summary>
        public static String GetHelpPath(AlfaModelSource aMS, bool bClassDocumentationExpandWeb = false)
        {
            string server = aMS.GetHelpServer().Trim();

            if (server == "")
            {
                return "";
            }

            if ((server[server.Length - 1] == '/') || (server[server.Length - 1] == '\\'))
            {
                server = server.Substring(0, server.Length - 1);
            }

            string sMMgui = Enum.GetName(typeof(AlfaGuiMode), aMS.GuiMode);
            
            if (bClassDocumentationExpandWeb)
            {
                   server = server + "/" + sMMgui + "/";
            }
            else
            {
                   server = server + "/" + sMMgui + "/" + GetHelpCultureId(aMS) + "/";
            }

            return server;
        }

        /// <summary>
        /// Maps the dialog to its page and uses it as the index into the solution help file; an
        /// unmapped value passes "" and yields "".
        /// </summary>
        public static string GetSystemDialogHelpFile(AlfaModelSource ms, SystemDialogHelp dlg)
        {
            string htmlFile = "";
            switch (dlg)
            {
                case SystemDialogHelp.UserSettings:
                    htmlFile = "ALFA_USER_SETTINGS_Editor.html";
                    break;
                case SystemDialogHelp.WorkflowComplete:
                    htmlFile = "SystemDlgWorkflowComplete.html";
                    break;
                case SystemDialogHelp.AQLEditor:
                    htmlFile = "SystemDlgAQLEditor.html";
                    break;
            }

            return GetHelpFile(ms, "", htmlFile);
        }
    }

    /// <summary>
    /// One indexed page: plain title and body text for searching, the prepared article HTML for
    /// display, and the path relative to the indexed root.
    /// </summary>
    public class AlfaHelpIndexEntry
    {
        private string title = "";
        private string fileName = "";
        private string content = "";
        private string htmlContent = string.Empty;

        public AlfaHelpIndexEntry()
        {
        }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
            }
        }


        public string Content
        {
            get
            {
                return content;
            }

            set
            {
                content = value;
            }
        }

        public string HtmlContent
        {
            get
            {
                return htmlContent;
            }

            set
            {
                htmlContent = value;
            }
        }
    }

    /// <summary>
    /// Typed view over AlfaObjectArray; the getter casts each stored item to AlfaHelpIndexEntry.
    /// </summary>
    public class AlfaHelpIndexEntryArray : AlfaObjectArray
    {
        public AlfaHelpIndexEntryArray() : base()
        {
        }

        public AlfaHelpIndexEntryArray(int aSize) : base(aSize)
        {
        }

        public AlfaHelpIndexEntry this[int index]
        {
            get { return (AlfaHelpIndexEntry)base[index]; }
            set { base[index] = value; }
        }
    }
}
