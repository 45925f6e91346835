/*
 * Maps configured SharePoint sites and lists onto an explorer tree of DocNodeInfo nodes and routes
 * browsing, search, download, upload, rename and delete requests to one AlfaSharePointProxy per
 * site. The constructor turns the configuration into name-to-path pairs, and Init must run next:
 * it checks access, builds the proxy table and ties the virtual root node to a private SpNodeInfo
 * marker. Every later operation reads the SpNodeInfo stored in a node's ExternalData, looks up the
 * proxy by that node's Site and wraps what the proxy returns in new nodes through BuildNode.
 * Dispose releases the proxies and deletes the local files recorded when documents were opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Net;
using QuanoLix;
using ObdaLix;

namespace AlfaCore
{
    public class AlfaSharePointManager : IDisposable 
    {
        /// <summary>
        /// Configured name mapped to the site URL, with "/" and the trimmed list name appended when
        /// a list is configured.
        /// </summary>
        private AlfaNameValueCollection spSites = null;
        /// <summary>
        /// Combined site/list paths from spSites that passed VerifyAccess in Init; GetSiteNodes
        /// marks any path missing here as unreachable.
        /// </summary>
        private AlfaStrArray accessableSites = null;
        private ICredentials userCred = null;
        /// <summary>
        /// One proxy per site URL (the site part only, without the list), so several configured
        /// lists on the same site share one proxy.
        /// </summary>
        private Dictionary<string, AlfaSharePointProxy> proxyList = null;
        private DocNodeInfo virtualSPRootDocNode = null; 

        /// <summary>
        /// Local files written by OpenDocument; Dispose tries to delete each one.
        /// </summary>
        private AlfaStrArray tmpFileNames = new AlfaStrArray();
        private AlfaSharePointOptions sitesConfig = null;
        public static readonly string PathPrefix = "SP:";

        /// <summary>
        /// Fixed marker placed in the virtual root's ExternalData by Init; the Find methods compare
        /// against it by reference to recognise the root.
        /// </summary>
        private readonly SpNodeInfo virtualSPRootSpNode = new SpNodeInfo();

        public AlfaSharePointManager(AlfaModelSource aMs, ICredentials aUserCredentials)
        {
            userCred = aUserCredentials;
            spSites = new AlfaNameValueCollection();
            
            sitesConfig = aMs.Alias.ServerOptions.SharePointSites;
            sitesConfig.ApplyServerVars(aMs);

            for (int i = 0; i < sitesConfig.Names.Count; i++)
            {
                string name = sitesConfig.Names[i];
                string site = sitesConfig.GetSite(name);
                string list = sitesConfig.GetList(name);
                list = list.Trim('/');
                string path = site;
                if (!string.IsNullOrEmpty(list))
                    path += "/" + list;
                spSites.Add(name, path);
            }
        }

        /// <summary>
        /// Must run after the constructor and before any lookup, because proxyList and
        /// accessableSites are created only here.
        /// </summary>
        public void Init(DocNodeInfo aVirtualSPRoot)
        {
            // Giving the virtual root the marker SpNodeInfo lets GetSpNodeFromDocNode succeed on
            // the root, so ReadFolders and the Find methods can dispatch on it.
            aVirtualSPRoot.ExternalData = virtualSPRootSpNode; 
            virtualSPRootDocNode = aVirtualSPRoot;
            accessableSites = new AlfaStrArray();
            proxyList = new Dictionary<string, AlfaSharePointProxy>();
            for (int i = 0; i < spSites.Count; i++)
            {
                string site = spSites[i];
                // The proxy key is the bare site URL, while the site variable holds the site plus
                // the list, so access is checked per configured entry but the proxy is shared per
                // site.
                string key = sitesConfig.GetSite(spSites.Keys[i]);
                AlfaSharePointProxy proxy = new AlfaSharePointProxy(key, userCred);
                bool rootSite = sitesConfig.IsRootSite(site);
                bool allow = AlfaSharePointProxy.VerifyAccess(site, userCred, rootSite);
                if (allow)
                {
                    accessableSites.Add(site);
                    // When a second entry points at an already registered site, the newly built
                    // proxy is released and the first one stays in the table.
                    if (proxyList.ContainsKey(key) == false)
                        proxyList.Add(key, proxy);
                    else
                        proxy.Dispose();
                }
                else
                {
                    proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Relies on Init having created proxyList.
        /// </summary>
        public void Dispose()
        {
            Dictionary<string, AlfaSharePointProxy>.Enumerator ie = proxyList.GetEnumerator();
            while (ie.MoveNext())
            {
                AlfaSharePointProxy proxy = ie.Current.Value;
                proxy.Dispose();
            }

            // Only files recorded by OpenDocument are deleted; a file already removed or still in use is skipped.
            for (int i = 0; i < tmpFileNames.Count; i++)
            {
                string tmpFile = tmpFileNames[i];
                if (System.IO.File.Exists(tmpFile))
                {
                    try
                    {
                        System.IO.File.Delete(tmpFile);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the node list from configuration on every call, one node per configured entry
        /// in configuration order, typed as unreachable, site or list pointer.
        /// </summary>
        public DocNodeInfoArray GetSiteNodes()
        { 
            DocNodeInfoArray ret = new DocNodeInfoArray();

            for (int i = 0; i < spSites.Count; i++)
            {
                string name = spSites.Keys[i];
                string path = spSites[i];
                DocNodeType type = DocNodeType.SharePointSite;
                var extData = new SpNodeInfo();
                extData.Type = SpNodeType.Site;
                extData.Name = path;
                extData.Site = path;
                extData.Url = path;
                DocNodeInfo ret2 = null;
                // An entry that failed the access check keeps Type Site in its SpNodeInfo but gets
                // the unreachable node type and is not split further.
                if (accessableSites.IndexOf(path) < 0)
                {
                    type = DocNodeType.SharePointSiteUnreachable;
                }
                else if (!sitesConfig.IsRootSite(path))
                {
                    extData.Type = SpNodeType.ListPointer;
                    type = DocNodeType.SharePointList;
                    string[] pathParts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    bool isHttp = false;
                    if (pathParts.Length > 0 && (pathParts[0].ToUpperInvariant() == "HTTPS:" || pathParts[0].ToUpperInvariant() == "HTTP:"))
                    {
                        isHttp = true;
                    }
                    bool hasSiteKeyWord = false;
                    int keyWordPos = 1;
                    if (isHttp) keyWordPos++;
                    // The segment right after the host is compared with "SITE" only when at least
                    // one more segment follows it.
                    if (pathParts.Length - 1 > keyWordPos)
                    {
                        if (pathParts[keyWordPos].ToUpperInvariant() == "SITE") hasSiteKeyWord = true;
                    }
                    int endSitePos = 1;
                    if (isHttp) endSitePos++;
                    if (hasSiteKeyWord) endSitePos = endSitePos + 2; 
                    for (int j = 0; j < pathParts.Length; j++)
                    {
                        string part = pathParts[j];
                        if (j < endSitePos)
                        {
                            // Joining "https:" + "/" with "/" + "srv" restores the double slash
                            // that the split removed.
                            if (j == 0) extData.Site = part + "/";
                            else extData.Site = extData.Site + "/" + part;
                        }
                        else if (j == endSitePos)
                        {
                            extData.List = part;
                        }
                        else 
                        {
                            extData.FileRef = extData.FileRef + "/" + part;
                        }
                    }
                }
                ret2 = new DocNodeInfo(type);
                ret2.ExternalData = extData;
                ret2.Name = name;
                ret2.Path = string.Format(@"{0}\{1}", PathPrefix, path.TrimEnd('/'));
                ret.Add(ret2);
            }
            return ret;
        }

        /// <summary>
        /// Builds all site nodes again and returns the first whose configured name matches exactly,
        /// or null.
        /// </summary>
        public DocNodeInfo GetSiteByName(string aName)
        {
            DocNodeInfo ret = null;
            DocNodeInfoArray sites = GetSiteNodes();
            for (int i = 0; i < sites.Count; i++)
            {
                if (sites[i].Name == aName)
                {
                    ret = sites[i];
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns an empty array for a null node or when no proxy exists for the node's site, such
        /// as a site that failed the access check.
        /// </summary>
        public DocNodeInfoArray GetListsBySite(DocNodeInfo aSiteNode)
        {
            DocNodeInfoArray ret = new DocNodeInfoArray();
            if (aSiteNode == null)
                return ret;

            SpNodeInfo spNodeParent = GetSpNodeFromDocNode(aSiteNode);
            var proxy = GetProxyBySite(spNodeParent.Site);
            if (proxy == null)
                return ret;

            List<SpNodeInfo> items = proxy.GetLists();
            for (int i = 0; i < items.Count; i++)
            {
                SpNodeInfo nodeInfo = items[i];
                DocNodeInfo ret2 = new DocNodeInfo(DocNodeType.SharePointList);
                ret2.ExternalData = nodeInfo;
                ret2.Name = nodeInfo.Name;
                ret2.ShowName = nodeInfo.Title;
                // List paths extend the site node's path and end in a backslash.
                ret2.Path = string.Format(@"{0}\{1}\", aSiteNode.Path, nodeInfo.Name.TrimEnd('/'));
                ret.Add(ret2);
            }
            return ret;
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the site URL keys built in Init; returns null
        /// when the site has no proxy.
        /// </summary>
        private AlfaSharePointProxy GetProxyBySite(string aSite)
        {
            AlfaSharePointProxy ret = null;
            var ie = proxyList.GetEnumerator();
            while (ie.MoveNext())
            {
                if (ie.Current.Key == aSite)
                {
                    ret = ie.Current.Value;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies the SharePoint data into the node and then recurses over aSpNode.Nodes, creating
        /// and filling a child node for each entry so a whole returned subtree is mirrored.
        /// </summary>
        private void BuildNode(DocNodeInfo aNode, SpNodeInfo aSpNode)
        {
            bool built = false;  
            // Only lists and sites are marked Built; folders and documents stay unbuilt.
            if (aSpNode.Type == SpNodeType.List || aSpNode.Type == SpNodeType.Site) built = true;
            aNode.Name = aSpNode.Name;
            aNode.ShowName = aSpNode.Title;
            aNode.Size = aSpNode.Size;
            aNode.ExternalSource = aSpNode.Url;
            aNode.ExternalData = aSpNode;
            aNode.Built = built;
            // A node with a parent takes its path from the parent; a detached node gets an
            // absolute path from the virtual root path, the site and the FileRef with "/" turned
            // into "\", and only non-documents get a trailing backslash.
            if (aNode.Parent != null)
                aNode.Path = AlfaDocMan.EnsureTrailingBackslash(aNode.Parent.Path) + aSpNode.Name;
            else
            {
                aNode.Path = string.Format(@"{0}{1}\", virtualSPRootDocNode.Path, aSpNode.Site);
                if (!string.IsNullOrEmpty(aSpNode.FileRef))
                { 
                    aNode.Path += aSpNode.FileRef.Replace("/", @"\");
                }
                if (aNode.Type != DocNodeType.Document)
                    aNode.Path = AlfaDocMan.EnsureTrailingBackslash(aNode.Path);
            }

            for (int i = 0; i < aSpNode.Nodes.Count; i++)
            {
                SpNodeInfo spChildNode = aSpNode.Nodes[i];
                // Children inherit the parent's list name, which the proxy calls for these items
                // read from the SpNodeInfo.
                spChildNode.List = aSpNode.List;
                DocNodeInfo childNode = CreateChildNode(aNode, spChildNode);
                BuildNode(childNode, spChildNode);
            }
        }

        /// <summary>
        /// Only a SharePoint Folder becomes a Folder node; every other type becomes a Document
        /// node, but only SharePoint documents are attached with AddChildDocument and all other
        /// items through AddChildFolder.
        /// </summary>
        private DocNodeInfo CreateChildNode(DocNodeInfo aParent, SpNodeInfo aSpNode)
        {
            DocNodeType type = DocNodeType.Document;
            if (aSpNode.Type == SpNodeType.Folder) type = DocNodeType.Folder; 
            DocNodeInfo ret = new DocNodeInfo(type);
            if (aSpNode.Type == SpNodeType.Document)
                aParent.AddChildDocument(ret);
            else
                aParent.AddChildFolder(ret);
            return ret;
        }

        /// <summary>
        /// Works only on SharePointList nodes, otherwise returns an empty array; the array holds
        /// the top-level items, while deeper levels are attached below them by BuildNode.
        /// </summary>
        public DocNodeInfoArray GetListStructure(DocNodeInfo aParent)
        {
            DocNodeInfoArray ret = new DocNodeInfoArray();

            if (aParent == null || aParent.Type != DocNodeType.SharePointList) return ret;

            SpNodeInfo spNodeParent = GetSpNodeFromDocNode(aParent);
            var proxy = GetProxyBySite(spNodeParent.Site);

            List<SpNodeInfo> items = proxy.GetListStructure(spNodeParent);
            for (int i = 0; i < items.Count; i++)
            {
                SpNodeInfo nodeInfo = items[i];
                // A list pointer already knows its list name from GetSiteNodes; a list node read
                // from a site uses its own Name as the list.
                nodeInfo.List = spNodeParent.Type == SpNodeType.ListPointer ? spNodeParent.List : spNodeParent.Name;
                DocNodeInfo childNode = CreateChildNode(aParent, nodeInfo);
                BuildNode(childNode, nodeInfo);
                ret.Add(childNode);
            }
            return ret;
        }

        /// <summary>
        /// Downloads the document to a local file and opens it with the program the shell
        /// associates with its extension.
        /// </summary>
        public void OpenDocument(DocNodeInfo aNode, bool bTmpName)
        {
            // Starting a local program is refused when running as a web service.
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService)
                throw new AlfaCoreException(Tr.Translate("Cannot be called in web mode."));

            string file = "";
            if (bTmpName)
            {
                // GetTempFileName creates an empty file in the system temp folder; it is recorded
                // for deletion in Dispose, and only its name is reused.
                string sysTmpFile = System.IO.Path.GetTempFileName();
                tmpFileNames.Add(sysTmpFile);
                file = System.IO.Path.GetFileName(sysTmpFile);
                string fileExt = System.IO.Path.GetExtension(file);
                string docExt = System.IO.Path.GetExtension(aNode.Name);
                // The temp extension is replaced by the document's, e.g. "tmp1A2B.tmp" with
                // "Report.docx" gives "tmp1A2B.docx", so the shell picks the right program.
                file = file.Replace(fileExt, docExt);
            }
            else file = aNode.Name;
            // Plain concatenation, so TmpPhysicalPath must end with a directory separator.
            file = AlfaRunTimeEnv.TmpPhysicalPath + file;

            // FileMode.Create overwrites an existing file of the same name; the stream is closed
            // before the process starts so the opened program can read the complete file.
            using (System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create))
            {
                this.DownloadDocument(aNode, fs);
            }
            tmpFileNames.Add(file);
            Process p = new Process();
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.FileName = file;
            p.StartInfo.UseShellExecute = true;
            p.Start();
            // Disposing the Process object releases only the handle; the started program keeps
            // running.
            p.Dispose();
        }

        /// <summary>
        /// The proxy returns the whole document as one byte array, which is written and flushed;
        /// the stream stays open and belongs to the caller.
        /// </summary>
        public void DownloadDocument(DocNodeInfo aNode, System.IO.Stream aStream)
        {
            SpNodeInfo spNode = GetSpNodeFromDocNode(aNode);
            var proxy = GetProxyBySite(spNode.Site);
            byte[] buffer =  proxy.DownloadDocument(spNode);
            aStream.Write(buffer, 0, buffer.Length);
            aStream.Flush();
        }

        /// <summary>
        /// Writes the document under its node name into the folder, overwriting any file of that
        /// name.
        /// </summary>
        public void DownloadDocumentToFolder(DocNodeInfo aNode, string destFolderPath)
        {

            destFolderPath = AlfaDocMan.EnsureTrailingBackslash(destFolderPath);
            string file = destFolderPath + aNode.Name;
            using (System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create))
            {
                this.DownloadDocument(aNode, fs);
            }
        }

        /// <summary>
        /// Copies a folder subtree to disk using the Documents and Folders already loaded in the
        /// node tree; nothing new is read from SharePoint except file contents.
        /// </summary>
        public void DownloadFolder(DocNodeInfo aFolder, string destFolderPath)
        {
            destFolderPath = AlfaDocMan.EnsureTrailingBackslash(destFolderPath);
            string subDestFolder = destFolderPath + aFolder.Name;
            if (!System.IO.Directory.Exists(subDestFolder))
                System.IO.Directory.CreateDirectory(subDestFolder);
            subDestFolder = AlfaDocMan.EnsureTrailingBackslash(subDestFolder);

            DocNodeInfoArray docs = aFolder.Documents;
            for (int i = 0; i < docs.Count; i++)
            { 
                DocNodeInfo nodeInfo = docs[i];
                this.DownloadDocumentToFolder(nodeInfo, subDestFolder); 
            }
            DocNodeInfoArray dirs = aFolder.Folders;
            for (int i = 0; i < dirs.Count; i++)
            {
                DocNodeInfo nodeInfo = dirs[i];
                this.DownloadFolder(nodeInfo, subDestFolder);
            }
        }

        /// <summary>
        /// Fails with a refresh hint when the node carries no SharePoint data.
        /// </summary>
        public void DeleteDocument(DocNodeInfo aNode)
        {
            SpNodeInfo nodeInfo = aNode.ExternalData as SpNodeInfo;
            if (nodeInfo == null) throw new AlfaCoreException(Tr.Translate("Cannot delete because an error has occurred in an explorer node. Please refresh the explorer."));
            DeleteDocument(nodeInfo);
        }

        /// <summary>
        /// Folders and documents are deleted as items and lists as lists; sites, list pointers and
        /// other types are left untouched.
        /// </summary>
        public void DeleteDocument(SpNodeInfo aNode)
        {
            var proxy = GetProxyBySite(aNode.Site);

            if (aNode.Type == SpNodeType.Folder || aNode.Type == SpNodeType.Document)
                proxy.DeleteItem(aNode);
            else if (aNode.Type == SpNodeType.List)
                proxy.DeleteList(aNode);
        }

        /// <summary>
        /// The parent level decides the result: under a site a new list is created and returned, or
        /// null when the proxy returns none; anywhere else a folder is created, and a null result
        /// throws.
        /// </summary>
        public DocNodeInfo CreateFolder(DocNodeInfo aDocNodeInfo, string aFolderName)
        {
            DocNodeInfo ret = null;

            if (aDocNodeInfo.Type == DocNodeType.SharePointVirtualRoot)
                throw new AlfaCoreException(Tr.Translate("Folders cannot be created on this level. To add a SharePoint site or list pointer, contact your system administrator."));

            SpNodeInfo spNodeParent = GetSpNodeFromDocNode(aDocNodeInfo);
            var proxy = GetProxyBySite(spNodeParent.Site);
            if (aDocNodeInfo.Type == DocNodeType.SharePointSite)
            {
                SpNodeInfo nodeInfo = proxy.CreateList(aFolderName);
                if (nodeInfo != null)
                {
                    ret = new DocNodeInfo(DocNodeType.SharePointList);
                    this.BuildNode(ret, nodeInfo);
                }
            }
            else
            {
                SpNodeInfo nodeInfo = proxy.CreateFolder(spNodeParent, aFolderName);
                if (nodeInfo == null) throw new AlfaCoreException(Tr.Translate("The folder could not be created. Please check that the required access permissions are granted for this location."));
                ret = new DocNodeInfo(DocNodeType.Folder);
                this.BuildNode(ret, nodeInfo);
            }
            return ret;
        }

        /// <summary>
        /// For a list node this checks that the list itself still exists by its own name; for other
        /// nodes the proxy searches the node's children for aName with the node's type.
        /// </summary>
        public bool DoesExist(DocNodeInfo aFolder, string aName)
        {
            bool ret = false;
            SpNodeInfo spNode = GetSpNodeFromDocNode(aFolder);
            var proxy = this.GetProxyBySite(spNode.Site);

            if (spNode.Type == SpNodeType.List)
            {
                SpNodeInfo node = proxy.GetListByName(spNode.Name);
                if (node != null) ret = true;
            }
            else
            {
                ret = proxy.DoesItemExist(spNode, aName, spNode.Type);
            }
            return ret;
        }

        public DocNodeInfo FindDocumentByPath(string aPath)
        {
            return FindItemByPath(aPath, true);
        }
        public DocNodeInfo FindFolderByPath(string aPath)
        {
            return FindItemByPath(aPath, false);
        }

        /// <summary>
        /// Depth-first search of the loaded tree: documents of a level first, then each folder,
        /// matching the folder's own path before descending into it; the first match wins.
        /// </summary>
        private DocNodeInfo FindDocumentByPath(string aPath, DocNodeInfo aParent)
        {
            DocNodeInfo ret = null;

            DocNodeInfoArray docs = aParent.Documents;
            for (int i = 0; i < docs.Count; i++)
            {
                DocNodeInfo nodeInfo = docs[i];
                if (nodeInfo.Path == aPath)
                {
                    ret = nodeInfo;
                    break;
                }
            }
            if (ret == null)
            {
                DocNodeInfoArray dirs = aParent.Folders;
                for (int i = 0; i < dirs.Count; i++)
                {
                    DocNodeInfo childNode = dirs[i];
                    if (childNode.Path == aPath)
                    {
                        ret = childNode;
                        break;
                    }
                    ret = FindDocumentByPath(aPath, childNode);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Converts the path with GetRealPath, splits it into a pseudo item and its pseudo parent
        /// and searches by name under that parent, so only the final path element is looked up.
        /// </summary>
        public DocNodeInfo FindItemByPath(string aPath, bool bFile)
        {
            DocNodeInfo ret = null;

            aPath = sitesConfig.GetRealPath(aPath);

            SpNodeInfo pseudoNode = SpNodeInfo.PseudoNodeFromPath(aPath, bFile);
            SpNodeInfo pseudoParentNode = SpNodeInfo.PseudoNodeParentFromPath(aPath);
            var proxy = this.GetProxyBySite(pseudoParentNode.Site);

            if (pseudoNode.Type == SpNodeType.Document)
                ret = FindDocumentByName(pseudoParentNode, pseudoNode.Name);
            else
                ret = FindFolderByName(pseudoParentNode, pseudoNode.Name); 

            return ret;
        }

        /// <summary>
        /// Accepts only paths of at least two backslash-separated elements starting with the "SP:"
        /// prefix; otherwise returns null.
        /// </summary>
        private DocNodeInfo FindItemByPath(string aPath, SpNodeType aType)
        {
            DocNodeInfo ret = null;

            string[] pathElms = aPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (pathElms.Length >= 2 && pathElms[0] == PathPrefix)
            {
                SpNodeInfo nodeInfo = null;
                // Trailing slashes are trimmed from the last element so it matches the bare list
                // or item name.
                string lastPathElmName = pathElms[pathElms.Length - 1].Trim('/');
                var pseudoNode = SpNodeInfo.PseudoNodeParentFromPath(aPath);
                var proxy = this.GetProxyBySite(pseudoNode.Site);
                if (aType == SpNodeType.List)
                    nodeInfo = proxy.GetListByName(lastPathElmName);
                else
                    nodeInfo = proxy.GetListItemByName(pseudoNode, lastPathElmName, aType);

                if (nodeInfo != null)
                {
                    DocNodeType type = DocNodeType.Folder;
                    if (aType == SpNodeType.Document) type = DocNodeType.Document;

                    ret = new DocNodeInfo(type);
                    this.BuildNode(ret, nodeInfo);
                }
            }
            return ret;
        }

        /// <summary>
        /// The target folder is resolved by path first; a missing folder throws before anything is
        /// sent.
        /// </summary>
        public void UploadDocument(string aParentFolderPath, string aFilePath)
        {
            DocNodeInfo parentNode = FindFolderByPath(aParentFolderPath);
            if (parentNode == null) throw new AlfaCoreException(Tr.Translate("Parent folder could not be found."));
            SpNodeInfo spParentNode = GetSpNodeFromDocNode(parentNode);
            var proxy = GetProxyBySite(spParentNode.Site);
            proxy.UploadDocument(spParentNode, aFilePath);
        }

        /// <summary>
        /// Returns only document children, each built as a detached node with an absolute path.
        /// </summary>
        public DocNodeInfoArray ReadDocuments(DocNodeInfo aParentNode)
        {
            DocNodeInfoArray ret = new DocNodeInfoArray();
            List<SpNodeInfo> items = new List<SpNodeInfo>();
            SpNodeInfo spParentNode = GetSpNodeFromDocNode(aParentNode);
            var proxy = GetProxyBySite(spParentNode.Site);

            items = proxy.GetChildItems(spParentNode, SpNodeType.Document);

            for (int i = 0; i < items.Count; i++)
            {
                SpNodeInfo nodeInfo = items[i];
                DocNodeInfo childNode = new DocNodeInfo(DocNodeType.Document);
                this.BuildNode(childNode, nodeInfo);
                ret.Add(childNode);
            }
            return ret;
        }

        /// <summary>
        /// The virtual root lists the configured sites, a site lists its lists, and any other node
        /// lists its child folders from the proxy.
        /// </summary>
        public DocNodeInfoArray ReadFolders(DocNodeInfo aParentNode)
        {
            DocNodeInfoArray ret = new DocNodeInfoArray();
            // The virtual root passes here because Init gave it the marker SpNodeInfo.
            SpNodeInfo spParentNode = GetSpNodeFromDocNode(aParentNode);
            var proxy = GetProxyBySite(spParentNode.Site);

            if (aParentNode.IsVirtualRoot)
            {
                ret = GetSiteNodes();
            }
            else if (spParentNode.Type == SpNodeType.Site)
            {
                ret = GetListsBySite(aParentNode);
            }
            else
            { 
                List<SpNodeInfo> items = proxy.GetChildItems(spParentNode, SpNodeType.Folder);

                for (int i = 0; i < items.Count; i++)
                {
                    SpNodeInfo nodeInfo = items[i];
                    DocNodeInfo childNode = new DocNodeInfo(DocNodeType.Folder);
                    this.BuildNode(childNode, nodeInfo);
                    ret.Add(childNode);
                }
            }
            return ret;
        }

        public DocNodeInfo FindFolderByName(DocNodeInfo aParent, string aName)
        {
            DocNodeInfo ret = null;
            SpNodeInfo spNode = GetSpNodeFromDocNode(aParent);
            ret = this.FindFolderByName(spNode, aName);
            return ret;
        }

        /// <summary>
        /// The virtual root is matched against configured site names, a site against list names,
        /// and anything else against folder items.
        /// </summary>
        private DocNodeInfo FindFolderByName(SpNodeInfo aSpNodeParent, string aName)
        {
            DocNodeInfo ret = null;
            SpNodeInfo nodeInfo = null;

            AlfaSharePointProxy proxy = GetProxyBySite(aSpNodeParent.Site);
            if (aSpNodeParent == this.virtualSPRootSpNode)
            {
                ret = GetSiteByName(aName);
                return ret;
            }
            if (aSpNodeParent.Type == SpNodeType.Site)
            {
                nodeInfo = proxy.GetListByName(aName);
            }
            else
            {
                nodeInfo = proxy.GetListItemByName(aSpNodeParent, aName, SpNodeType.Folder);
            }

            if (nodeInfo != null)
            {
                var type = DocNodeType.Folder;
                // Lists found directly under a site are typed SharePointList here.
                if (aSpNodeParent.Type == SpNodeType.Site)
                    type = DocNodeType.SharePointList;

                ret = new DocNodeInfo(type);
                this.BuildNode(ret, nodeInfo);
            }
            return ret;
        }

        public DocNodeInfo FindDocumentByName(DocNodeInfo aParent, string aName)
        {
            DocNodeInfo ret = null;
            SpNodeInfo spNode = GetSpNodeFromDocNode(aParent);
            ret = this.FindDocumentByName(spNode, aName);
            return ret;
        }

        /// <summary>
        /// Documents cannot sit at the virtual root or directly under a site, so those parents
        /// return null without calling the proxy.
        /// </summary>
        private DocNodeInfo FindDocumentByName(SpNodeInfo aSpNodeParent, string aName)
        {
            DocNodeInfo ret = null;
            if (aSpNodeParent == this.virtualSPRootSpNode || aSpNodeParent.Type == SpNodeType.Site) return ret;

            AlfaSharePointProxy proxy = GetProxyBySite(aSpNodeParent.Site);
            SpNodeInfo nodeInfo = proxy.GetListItemByName(aSpNodeParent, aName, SpNodeType.Document);
            if (nodeInfo != null)
            {
                ret = new DocNodeInfo(DocNodeType.Document);
                this.BuildNode(ret, nodeInfo);
            }
            return ret;
        }
         
        /// <summary>
        /// Sites and items of unknown type cannot be renamed; lists are renamed as lists and
        /// everything else as list items.
        /// </summary>
        public void RenameNode(DocNodeInfo aNode, string newName)
        {
            SpNodeInfo spNode = GetSpNodeFromDocNode(aNode);
            var proxy = GetProxyBySite(spNode.Site);

            if (spNode.Type == SpNodeType.Site) throw new AlfaCoreException(Tr.Translate("SharePoint sites cannot be renamed. To add a SharePoint site, contact your system administrator."));
            if (spNode.Type == SpNodeType.UNKNOWN) throw new AlfaCoreException(Tr.Translate("Cannot rename items of type 'UNKNOWN'."));
            
            if (spNode.Type == SpNodeType.List)
                proxy.UpdateList(spNode, newName);
            else
                proxy.UpdateListItem(spNode, newName);
        }
         
        /// <summary>
        /// Mirrors a local directory tree into SharePoint under currDestFolder, reusing a folder of
        /// the same name or creating it.
        /// </summary>
        public void UploadFolder(DocNodeInfo currDestFolder, string aPath)
        {  
            string[] pathElms = aPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // A path with fewer than two elements is a drive root such as "C:\"; "C:\data\reports"
            // gives the folder name "reports".
            if (pathElms.Length < 2) throw new AlfaCoreException(Tr.Translate("Cannot upload a disk volume."));

            string folderName = pathElms[pathElms.Length - 1];
            DocNodeInfo ret = FindFolderByName(currDestFolder, folderName);
            if (ret == null)
            {
                ret = CreateFolder(currDestFolder, folderName);
                if (ret == null) throw new AlfaCoreException(Tr.Translate("The folder could not be created. Please check that the required access permissions are granted for this location."));
            }

            string[] files = System.IO.Directory.GetFiles(aPath);
            string[] dirs = System.IO.Directory.GetDirectories(aPath);
            for (int i = 0; i < files.Length; i++)
            {
                string filePath = files[i];
                // A document with the same name is deleted first, so each upload replaces it.
                DocNodeInfo sameNameNode = FindDocumentByName(ret, System.IO.Path.GetFileName(filePath));
                if (sameNameNode != null)
                {
                    DeleteDocument(sameNameNode);
                }
                // The upload re-resolves the folder from its path through FindFolderByPath before
                // sending the file.
                UploadDocument(ret.Path, filePath);
            }
            for (int i = 0; i < dirs.Length; i++)
            {
                string dirPath = dirs[i];                
                UploadFolder(ret, dirPath);
            }
        }

        /// <summary>
        /// Every operation that needs the SharePoint side of a node goes through here, so a node
        /// without SpNodeInfo fails with a refresh hint.
        /// </summary>
        private SpNodeInfo GetSpNodeFromDocNode(DocNodeInfo aDocNode)
        {
            SpNodeInfo spNode = aDocNode.ExternalData as SpNodeInfo;
            if (spNode == null) throw new AlfaCoreException(string.Format(Tr.Translate("An error has occurred to the node {0}. Please refresh the explorer."), aDocNode.Name));
            return spNode;
        }

        /// <summary>
        /// Uploads the local file under the node's existing name into the parent derived from the
        /// node path, then searches for the document again to copy its new Size and ChangeDate into
        /// the node.
        /// </summary>
        public void ReloadDocument(DocNodeInfo aNode, string filePath)
        {
            SpNodeInfo spParent = SpNodeInfo.PseudoNodeParentFromPath(aNode.Path);
            var proxy = GetProxyBySite(spParent.Site);
            proxy.UploadDocument(spParent, filePath, aNode.Name);
            DocNodeInfo tmp = this.FindDocumentByPath(aNode.Path);
            aNode.Size = tmp.Size;
            aNode.ChangeDate = tmp.ChangeDate;
        }

        /// <summary>
        /// Case-sensitive check for the "SP:" prefix used in node paths.
        /// </summary>
        public static bool IsSpPath(string aPath)
        {
            return (aPath.StartsWith(PathPrefix));
        }
    }
}
