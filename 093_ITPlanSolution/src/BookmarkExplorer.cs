/*
 * Loads the current user's bookmark folders and links them into a tree held in memory. Init
 * queries the user's folders ordered by position and name and indexes each folder by reference in
 * a hashtable. A second pass attaches each folder to its BelongsTo parent or, when it has none, to
 * the root list. BookmarkFolder is the tree node, compared and hashed by its reference.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;

namespace ITPlanSolution
{
	public class BookmarkExplorer
	{
		private IAlfaContext cntx;
        private ArrayList roots = new ArrayList();
        /// <summary>
        /// Maps a folder reference to its BookmarkFolder. FindFolderByReference reads this map, so
        /// it finds nothing until Init has run.
        /// </summary>
        private Hashtable hash = new Hashtable();
        private bool bReadBookmarks;
		
        public BookmarkExplorer(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}
		
        public ArrayList Roots
        {
            get { return roots; }
        }

        public bool ReadBookmarks
        {
            get { return bReadBookmarks; }
            set { bReadBookmarks = value; }
        }
        
        public void Init() {
            roots.Clear();
            hash = new Hashtable();
            AlfaReference curr = cntx.GetCurrentUser().Reference;
            AlfaSql qry =
                new AlfaSql(AlfaCore.AppBookMark.FolderClass, "POSITION,NAME,BELONGSTO", "POSITION,NAME");
            qry.Where = "USER CONTAINS '" + curr + "'";
            AlfaDataSet ds = cntx.GetDataSet(qry);
            // This first pass only creates folders, so a child can be linked in the second pass
            // even when its parent's row comes later in the result.
            for (int i = 0; i < ds.Count; i++) {
                BookmarkFolder folder = new BookmarkFolder();
                folder.name = ds.GetString(i, "NAME");
                folder.reference = ds[i].Reference;
                folder.parentRef = ds.GetReference(i, "BELONGSTO");
                folder.position = ds.GetInt(i, "POSITION");
                // Hashtable.Add throws on a duplicate key, so a reference appearing twice makes
                // Init throw.
                hash.Add(folder.reference, folder);
            }

            for (int i = 0; i < ds.Count; i++) {
                BookmarkFolder folder = (BookmarkFolder) hash[ds[i].Reference];
                if (folder != null) {
                    if (!folder.parentRef.IsEmpty) {
                        BookmarkFolder parentFolder =
                            (BookmarkFolder) hash[folder.parentRef];
                        // A folder whose parent is not among the user's folders becomes neither a
                        // child nor a root, so it is not reachable from Roots.
                        if (parentFolder != null) {
                            folder.parent = parentFolder;
                            parentFolder.children.Add(folder);
                        }
                    }
                    else {
                        // Roots and children keep the query's POSITION,NAME order because rows are
                        // visited in result order.
                        roots.Add(folder);
                    }
                }
            }
        }

        public BookmarkFolder FindFolderByReference(AlfaReference aRef) {
            return (BookmarkFolder) hash[aRef];
        }
	}

    public class BookmarkFolder : IComparable {
        public BookmarkFolder parent;
        public int position;
        public AlfaReference reference = AlfaReference.Empty;
        public string name = "";
        public AlfaReference parentRef = AlfaReference.Empty;
        public AlfaObjectArray children = new AlfaObjectArray();

        public BookmarkFolder() {
            
        }
        
        /// <summary>
        /// Equality is by reference, matching the hash code.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is BookmarkFolder)) {
                return false;
            }
            else {
                return ((BookmarkFolder) obj).reference.Equals(reference);
            }
        }

        public int CompareTo(object anObj) {
            // Sorting puts lower positions first, matching the query order.
            return position.CompareTo(((BookmarkFolder) anObj).position);
        }


        public override int GetHashCode() {
            return reference.GetHashCode();
        }

        /// <summary>
        /// Adds this folder's reference and then each ancestor's, up to the root. For C under B
        /// under A the array becomes C, B, A.
        /// </summary>
        public void GetAllParentRefs(AlfaRefArray refs) {
        	refs.Add(reference);
        	if (parent != null)
        		parent.GetAllParentRefs(refs);
        }
    }
}
