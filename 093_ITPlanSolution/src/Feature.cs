/*
 * Holds features as an in-memory tree. Each FeatureNode is filled from one row of a Feature query,
 * then loads its own children by querying features whose BelongsTo contains its reference,
 * recursing until a query returns no rows. AddChild sets parent links and levels, so depth and
 * date checks can walk down or up the tree. FeatureNodeArray is a plain list of nodes used both
 * for child lists and for flattened results.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for FeatureNodeArray.
    /// </summary>
    public class FeatureNodeArray : List<FeatureNode>
    {
        public FeatureNodeArray() : base()
        {
        }
    }

    /// <summary>
    /// Summary description for FeatureNode.
    /// </summary>
    public class FeatureNode
    {
        /// <summary>
        /// Column list for child queries; Fill reads exactly these columns, so a name added here
        /// must also be read there.
        /// </summary>
        public const string Properties				= "Name,Stereotype,Status,EstimatedCompletionDate,TargetCompletionDate,BelongsTo,Object";
        private string name							= "";
        private string stereotype					= "";
        private FeatureNode parent					= null;
        private FeatureNodeArray children			= new FeatureNodeArray();
        private AlfaInstance instance				= null;
        /// <summary>
        /// Zero for a root; AddChild sets each child to its parent's level plus one.
        /// </summary>
        private int level							= 0;
        /// <summary>
        /// Empty until a constructor or Fill sets it; CreateChildNodes puts it into its query, so
        /// it must be set before that call.
        /// </summary>
        private AlfaReference reference				= AlfaReference.Empty;
        /// <summary>
        /// DateTime.MinValue means no date; CheckEstimatedDate relies on this.
        /// </summary>
        private DateTime estimated					= DateTime.MinValue;
        private DateTime target						= DateTime.MinValue;
        private string status						= "";
        private AlfaReference parentRef				= AlfaReference.Empty;
        private AlfaReference ownerRef				= AlfaReference.Empty;

        public FeatureNode()
        {
        }

        public FeatureNode(AlfaReference aRef)
        {
            reference								= aRef;
        }

        public FeatureNode(AlfaReference aRef,string aName,string aStereotype)
        {
            reference								= aRef;
            name									= aName;
            stereotype								= aStereotype;
        }

        public AlfaReference Reference
        {
            get
            {
                return reference;
            }
            set
            {
                reference							= value;
            }
        }

        public AlfaReference OwnerReference
        {
            get
            {
                return ownerRef;
            }
            set
            {
                ownerRef							= value;
            }
        }

        public AlfaRefImage RefImage
        {
            get
            {
                return new AlfaRefImage(reference,name);
            }
        }

        public AlfaInstance Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance							= value;
            }
        }

        public FeatureNode Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent								= value;
            }
        }

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level								= value;
            }
        }

        public FeatureNodeArray Children
        {
            get
            {
                return children;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name								= value;
            }
        }

        public string Stereotype
        {
            get
            {
                return stereotype;
            }
            set
            {
                stereotype							= value;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status								= value;
            }
        }

        public DateTime Estimated
        {
            get
            {
                return estimated;
            }
            set
            {
                estimated							= value;
            }
        }

        public DateTime Target
        {
            get
            {
                return target;
            }
            set
            {
                target								= value;
            }
        }

        public AlfaReference ParentRef
        {
            get
            {
                return parentRef;
            }
            set
            {
                parentRef							= value;
            }
        }

        /// <summary>
        /// Sets the level before adding and links the parent after, so a child added to a level-2
        /// node gets level 3.
        /// </summary>
        public void AddChild(FeatureNode aChild)
        {
            aChild.level							= level + 1;
            children.Add(aChild);
            aChild.Parent							= this;
        }

        /// <summary>
        /// Copies row i of a dataset that holds the Properties columns; BelongsTo becomes ParentRef
        /// and Object becomes OwnerReference.
        /// </summary>
        public void Fill(AlfaDataSet ds,int i)
        {
            reference								= ds[i].Reference;
            name									= ds.GetString(i,"Name");
            stereotype								= ds.GetString(i,"Stereotype",false);
            estimated								= ds.GetDate(i,"EstimatedCompletionDate");
            target									= ds.GetDate(i,"TargetCompletionDate");
            status									= ds.GetString(i,"Status",false);
            parentRef								= ds.GetReference(i,"BelongsTo");
            ownerRef								= ds.GetReference(i,"Object");
        }

        /// <summary>
        /// Rebuilds the whole subtree below this node with one query per node, sorted by Name, each
        /// child recursing before the next sibling is read.
        /// </summary>
        public void CreateChildNodes(IAlfaContext aCntx)
        {
            AlfaSql chSql							= new AlfaSql("Feature",Properties,"Name");
            chSql.Where								= "BelongsTo Contains " + reference.ToSqlString();
            AlfaDataSet ds							= aCntx.GetDataSet(chSql);
            // Clears old children first, so calling this again rebuilds the list instead of
            // appending duplicates.
            children.Clear();

            for (int i = 0; i < ds.Count; i++)
            {
                FeatureNode node					= new FeatureNode();
                node.Fill(ds,i);
                AddChild(node);
                node.CreateChildNodes(aCntx);
            }
        }

        /// <summary>
        /// Returns this node followed by all descendants in depth-first pre-order, so a lone node
        /// gives a one-item list.
        /// </summary>
        public FeatureNodeArray GetAllChildren()
        {
            FeatureNodeArray tmp					= new FeatureNodeArray();
            GetAllChildren(tmp);

            return tmp;
        }

        /// <summary>
        /// Appends into the caller's list, letting one array collect several trees.
        /// </summary>
        public void GetAllChildren(FeatureNodeArray tmp)
        {
            tmp.Add(this);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].GetAllChildren(tmp);
            }
        }

        /// <summary>
        /// Counts the nodes on the longest root-to-leaf path, root included: a leaf gives 1, and
        /// root, child and grandchild give 3.
        /// </summary>
        public int GetMaxDepth()
        {
            int curLevel							= 1;

            for (int i = 0; i < children.Count; i++)
            {
                // Each child starts from 1 (this node's count), and the overload adds one for the
                // child itself.
                int tmp								= 1;
                children[i].GetMaxDepth(ref tmp);
                curLevel							= Math.Max(curLevel,tmp); 
            }
            return curLevel;
        }

        /// <summary>
        /// Adds one for this node to aLevel, then hands each child the same base so siblings don't
        /// add to one another; the deepest branch wins through Math.Max.
        /// </summary>
        public int GetMaxDepth(ref int aLevel)
        {
            aLevel									= aLevel + 1;
            int baseLevel							= aLevel;

            for (int i = 0; i < children.Count; i++)
            {
                int tmp								= baseLevel;
                children[i].GetMaxDepth(ref tmp);
                aLevel								= Math.Max(aLevel,tmp); 
            }
            return aLevel;
        }

        /// <summary>
        /// False when the node has no estimated date. A root with a date passes. A child passes
        /// unless its parent has a date and the child's date is earlier, e.g. parent 10 March and
        /// child 5 March gives false.
        /// </summary>
        public bool CheckEstimatedDate()
        {
            if(estimated == DateTime.MinValue)
                return false;

            if(parent == null)
                return true;

            if(parent.estimated != DateTime.MinValue && estimated < parent.estimated)
                return false;

            return true;
        }
    }
}
