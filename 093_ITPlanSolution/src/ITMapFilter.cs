/*
 * Loads a business-process filter. It queries every process of the filter's model, together with
 * any filter item and variant defined for this filter. It records the chosen variant name for each
 * process and collects the processes to hide. Read does the loading and must run before
 * GetVariantName or HiddenRefs return anything. A hidden flag on a process is passed down to every
 * process beneath it in the parent tree.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class ITMapFilter
	{
        private IAlfaContext cntx;
        private AlfaReference filterRef = AlfaReference.Empty;
        /// <summary>
        /// Filter items keyed by process reference. Only processes that have a filter item and a
        /// non-empty variant name get an entry.
        /// </summary>
        private Hashtable items = new Hashtable();
        private AlfaRefArray hiddenRefs = new AlfaRefArray();
        
        public ITMapFilter(IAlfaContext aCntx, AlfaReference aFilterRef)
        {
            cntx = aCntx;
            filterRef = aFilterRef;
        }
        
        public AlfaRefArray HiddenRefs
        {
            get { return hiddenRefs; }
        }
        
        public string GetVariantName(AlfaReference aProcRef)
        {
            ITMapFilterItem item = items[aProcRef] as ITMapFilterItem;
            // A process without a variant in this filter yields an empty string rather than null.
            if (item == null)
                return "";
            return item.Name;
        }
        
        public void Read()
        {
            AlfaReference model = cntx.GetRefValue(filterRef, "BPModel");
            
            string sSql = "SELECT BP.REFSTR REFSTR, BP.BELONGSTO PARENT, ITM.REFSTR ITMREF, ITM.HIDDEN HIDDEN,\r\n" +
				ITMap.GetColumnWithTranslationSQL(cntx, "PVAR.NAME", "VARNAME", "BusinessProcessVariant", "Name") +
				"\r\nFROM BUSINESSPROCESS BP\r\n" +
                "LEFT JOIN BPMFILTERITEM ITM ON ITM.BPMFILTER = '{0}' AND ITM.BPROCESS = BP.REFSTR\r\n" +
                "LEFT JOIN BUSINESSPROCESSVARIANT PVAR ON ITM.VARIANT = PVAR.REFSTR AND PVAR.VARIANTOF = BP.REFSTR\r\n" +
                "WHERE BP.MODEL = '{1}' ORDER BY BP.LEVELIDNUM";
            // Single quotes are doubled so that both references stay valid SQL string literals.
            sSql = String.Format(sSql, Convert.ToString(filterRef).Replace("'", "''"), Convert.ToString(model).Replace("'", "''"));
            AlfaDataSet ds = (AlfaDataSet)cntx.ModelSource.GetDataSetSql(sSql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;
			ITMap.CreateTranslatedValue(cntx, ds, "VARNAME");
			// After this, each row's Reference is its process, which both the item loop and
			// GetHiddenRefs rely on.
			ds.SetRowReferenceFromColumn("REFSTR");
            
            RefTree tree = new RefTree(ds, "PARENT", "VARNAME");
            for (int i = 0; i < ds.Count; i++)
            {
                if (!ds.GetReference(i, "ITMREF").IsEmpty)
                {
                    string varName = ds.GetString(i, "VARNAME");
                    if (!String.IsNullOrEmpty(varName))
                    {
                        AlfaReference refValue = ds[i].Reference;
                        ITMapFilterItem item = new ITMapFilterItem(refValue, varName);
                        items[refValue] = item;
                    }
                }
            }
            
            int iHidden = ds.GetColIndex("HIDDEN");

            for (int i = 0; i < tree.RootNodes.Count; i++)
			GetHiddenRefs(tree.RootNodes[i], iHidden, false);
            tree = null;
         }
        
        private void GetHiddenRefs(RefTreeNode aNode, int iCol, bool bHidden)
        {
            // Example: a root with HIDDEN false, its child true and a grandchild false gives both
            // the child and the grandchild, because an inherited true is never re-read from the
            // row.
            AlfaDataSetRow row = aNode.UserData as AlfaDataSetRow;
            if (!bHidden)
                bHidden = row.GetBool(iCol);
            if (bHidden)
                hiddenRefs.Add(row.Reference);
            for (int i = 0; i < aNode.Children.Count; i++)
                GetHiddenRefs(aNode.Children[i], iCol, bHidden);
        }
    }
    
    
    /// <summary>
    /// Holds one process reference together with the variant name that the filter selects for it.
    /// </summary>
    public class ITMapFilterItem
    {
       private AlfaReference process = AlfaReference.Empty;
       private string name = "";

       public ITMapFilterItem(AlfaReference aProc, string aName)
       {
            process = aProc;
            name = aName;
       }
       
       public AlfaReference Process
       {
            get { return process; }
            set { process = value; }
       }    
       
       public string Name
       {
            get { return name; }
            set { name = value; }
       }    

    }
}
