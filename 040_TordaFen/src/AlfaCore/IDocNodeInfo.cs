/*
 * Describes one node of a document tree, either a document or a folder-like node, with its names,
 * path, dates, rights and view state. Each node keeps its children in two separate lists, folders
 * and documents. Adding a child links it back to this node and gives it a comma-separated id built
 * from this node's id and the next free number among the existing children. Remove uses that back
 * link and the node's type to take the node out of the parent's matching list. DocNodeInfoArray is
 * the typed list that holds children and offers first-match lookups by name or path.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using QuanoLix;
#nullable disable

namespace AlfaCore
{
    public class DocNodeInfo
    {
        private DocNodeType type = DocNodeType.Document;
        string id = "";
        AlfaReference reference = AlfaReference.Empty;
        string externalId = "";
        string externalSource = "";
        string name = "";
        string showName = "";
        string path = "";
        private bool bProtecteed = false;
        /// <summary>
        /// All five dates default to the moment the node is constructed, not to an empty value,
        /// until they are set.
        /// </summary>
        private DateTime creationDate = DateTime.Now;
        private DateTime changeDate = DateTime.Now;
        private DateTime expireDate = DateTime.Now;
        private DateTime diskCreationDate = DateTime.Now;
        private DateTime diskChangeDate = DateTime.Now;
        private int size = 0;
        private AlfaReference userRef = AlfaReference.Empty;
        private AlfaReference parentRef = AlfaReference.Empty;
        private DocNodeInfo parent = null;
        private IDocRights rights = IDocRights.All;
        /// <summary>
        /// Null until assigned, unlike the two child lists, which always exist.
        /// </summary>
        private IDocUserRightsArray userGroupRights = null;
        private DocNodeInfoArray documents = new DocNodeInfoArray();
        private DocNodeInfoArray folders = new DocNodeInfoArray();
        private object externalData = null;
        private string category = "";
        /// <summary>
        /// Built, Expanded and Selected are plain flags with no logic in this class.
        /// </summary>
        private bool bBuilt = false;
        private bool bExpanded = false;
        private bool bSelected = false;
        private string message = "";
        private DocErrorType errorType = DocErrorType.None;

        /// <summary>
        /// The type is fixed here and has no setter, so a node cannot switch between document and
        /// folder.
        /// </summary>
        public DocNodeInfo(DocNodeType aType)
        {
            type = aType;
        }

        public DocNodeInfo(DocNodeType aType, AlfaReference aRef)
            : this(aType)
        {
            reference = aRef;
        }

        public DocNodeType Type
        {
            get { return type; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public string ExternalId
        {
            get { return externalId; }
            set { externalId = value; }
        }

        public string ExternalSource
        {
            get { return externalSource; }
            set { externalSource = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ShowName
        {
            get { return showName; }
            set { showName = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public bool Protected
        {
            get { return bProtecteed; }
            set { bProtecteed = value; }
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }

        public DateTime ChangeDate
        {
            get { return changeDate; }
            set { changeDate = value; }
        }

        public DateTime ExpireDate
        {
            get { return expireDate; }
            set { expireDate = value; }
        }

        public DateTime DiskCreationDate
        {
            get { return diskCreationDate; }
            set { diskCreationDate = value; }
        }

        public DateTime DiskChangeDate
        {
            get { return diskChangeDate; }
            set { diskChangeDate = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public AlfaReference UserRef
        {
            get { return userRef; }
            set { userRef = value; }
        }

        public AlfaReference ParentRef
        {
            get { return parentRef; }
            set { parentRef = value; }
        }

        public DocNodeInfo Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public IDocRights Rights
        {
            get { return rights; }
            set { rights = value; }
        }

        public IDocUserRightsArray UserGroupRights
        {
            get { return userGroupRights; }
            set { userGroupRights = value; }
        }

        public DocNodeInfoArray Documents
        {
            get { return documents; }
        }

        public DocNodeInfoArray Folders
        {
            get { return folders; }
        }

        public object ExternalData
        {
            get { return externalData; }
            set { externalData = value; }
        }

        public bool Built
        {
            get { return bBuilt; }
            set { bBuilt = value; }
        }

        public bool Expanded
        {
            get { return bExpanded; }
            set { bExpanded = value; }
        }

        public bool Selected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public DocErrorType ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        public bool IsDocument
        {
            get { return type == DocNodeType.Document; }
        }

        /// <summary>
        /// Three node types count as folders and two as virtual roots. A node can be neither a
        /// document nor a folder, for example a virtual root.
        /// </summary>
        public bool IsFolder
        {
            get { return type == DocNodeType.Folder || type == DocNodeType.SharePointSite || type == DocNodeType.SharePointList; }
        }

        public bool IsVirtualRoot
        {
            get { return type == DocNodeType.VirtualRoot || type == DocNodeType.SharePointVirtualRoot; }
        }

        public bool IsSharePointNode
        {
            get { return false; }
        }

        /// <summary>
        /// Text after the last dot of a document's name: "report.v2.txt" gives "txt". A trailing
        /// dot, as in "a.", gives an empty result, and folders always give an empty result.
        /// </summary>
        public string Extension
        {
            get
            {
                string res = "";
                if (IsDocument)
                {
                    int pos = name.LastIndexOf('.');
                    if (pos >= 0 && pos < name.Length - 1)
                        res = name.Substring(pos + 1);
                }
                return res;
            }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public override string ToString()
        {
            return Path;
        }

        /// <summary>
        /// Cuts Path just before the last occurrence of Name: path "/a/b/c.txt" with name "c.txt"
        /// gives "/a/b/". If Name does not occur in Path, the result is empty.
        /// </summary>
        public string ParentPath
        {
            get
            {
                int pos = path.LastIndexOf(name);
                if (pos == -1)
                    return "";
                return path.Substring(0, pos);
            }
        }

        /// <summary>
        /// Detaches this node from its parent's list, and any non-document type is removed from the
        /// folders list. The Parent field itself is left set.
        /// </summary>
        public void Remove()
        {
            if (parent != null)
            {
                if (IsDocument)
                    parent.documents.Remove(this);
                else
                    parent.folders.Remove(this);
            }
        }

        /// <summary>
        /// The id is computed before the node is added, so the new node is not counted. For
        /// example, a parent with id "0" whose children end in 0 and 3 gives the new folder "0,4".
        /// Any id the node already had is overwritten.
        /// </summary>
        public void AddChildFolder(DocNodeInfo aNode)
        {
            aNode.parent = this;
            aNode.id = this.id + "," + GetChildFreeId();
            folders.Add(aNode);
        }

        /// <summary>
        /// Each node is added in turn, so the nodes get consecutive numbers.
        /// </summary>
        public void AddChildFolders(DocNodeInfoArray toAdd)
        {
            for (int i = 0; i < toAdd.Count; i++)
            {
                AddChildFolder(toAdd[i]);
            }
        }

        public void AddChildDocument(DocNodeInfo aNode)
        {
            aNode.Parent = this;
            aNode.id = this.id + "," + GetChildFreeId();
            documents.Add(aNode);
        }

        public void AddChildDocuments(DocNodeInfoArray toAdd)
        {
            for (int i = 0; i < toAdd.Count; i++)
            {
                AddChildDocument(toAdd[i]);
            }
        }

        /// <summary>
        /// Returns one more than the highest last id segment among all children, folders and
        /// documents together, or "0" when there are none. Parsing uses the invariant culture and
        /// throws if a segment is not an integer. Ids assigned by the Add methods always end in an
        /// integer; an id set through Id must keep that form.
        /// </summary>
        private string GetChildFreeId()
        {
            int max = 0;
            for (int i = 0; i < folders.Count; i++)
            {
                string[] spid = folders[i].id.Split(',');
                int idnum = int.Parse(spid[spid.Length - 1], System.Globalization.CultureInfo.InvariantCulture);
                max = Math.Max(max, idnum + 1);
            }
            for (int i = 0; i < documents.Count; i++)
            {
                string[] spid = documents[i].id.Split(',');
                int idnum = int.Parse(spid[spid.Length - 1], System.Globalization.CultureInfo.InvariantCulture);
                max = Math.Max(max, idnum + 1);
            }
            return max.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

    }

    /// <summary>
    /// ArrayList with a typed indexer and first-match searches. The lists hold references, so a
    /// node found here is the same object as the one in the tree.
    /// </summary>
    public class DocNodeInfoArray : ArrayList
    {
        public DocNodeInfoArray() { }
        /// <summary>
        /// Copies the element references of array, not the nodes themselves.
        /// </summary>
        public DocNodeInfoArray(DocNodeInfoArray array)
        {
            Set(array);
        }

        public new DocNodeInfo this[int index]
        {
            get { return (DocNodeInfo)base[index]; }
            set { base[index] = value; }
        }

        public void Set(DocNodeInfoArray array)
        {
            Clear();
            for (int i = 0; i < array.Count; i++)
                Add(array[i]);
        }

        /// <summary>
        /// Linear, case-sensitive search that returns the first node with exactly this name, or
        /// null. A parent keeps documents and folders in separate lists, so a search covers only
        /// one kind.
        /// </summary>
        public DocNodeInfo FindNodeByName(string aName)
        {
            DocNodeInfo res = null;
            for (int i = 0; i < Count; i++)
            {
                DocNodeInfo nfo = this[i];
                if (nfo.Name == aName)
                {
                    res = nfo;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Same first-match rule as FindNodeByName, comparing Path exactly.
        /// </summary>
        public DocNodeInfo FindNodeByPath(string aPath)
        {
            DocNodeInfo res = null;
            for (int i = 0; i < Count; i++)
            {
                DocNodeInfo nfo = this[i];
                if (nfo.Path == aPath)
                {
                    res = nfo;
                    break;
                }
            }
            return res;
        }

    }


}
