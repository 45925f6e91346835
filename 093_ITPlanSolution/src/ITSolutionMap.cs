/*
 * Map for one solution project, layering strategic, tactical, operating and solution business
 * supports into a single states data set. GetStatesDataSet takes the axis candidates from both
 * trees minus hidden references, collects each enabled layer, then lets solution rows replace the
 * base rows they stand for before appending them. New and copied states are linked to the project
 * and given a start and end date.
 */
using AlfaCore;
using QuanoLix;
using ObdaLix;
using System;
using System.Collections;
using System.Text;
namespace ITPlanSolution
{	public class ITSolutionMap : ITMap
	{private AlfaReference basePrjRef = AlfaReference.Empty;  public ITSolutionMap(IAlfaContext aCntx, AlfaReference aMapRef) : base(aCntx,aMapRef)
		{	basePrjRef = cntx.GetRefValue(aMapRef,"Project");
			elementClass="SolutionBusinessSupport";}
		public AlfaReference BaseProjectRef 
		{	get  { return basePrjRef; }}
		/// <summary>
		/// A standalone map shows only its own base project.
		/// </summary>
		public override AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
		{	AlfaRefArray prjRefs = new AlfaRefArray(basePrjRef);
		    return GetStatesDataSet(xRefs, yRefs, prjRefs);}
	    public AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs, AlfaRefArray prjRefs)
        {   AlfaRefArray xChildren = this.xTree.GetAllReferences();
            AlfaRefArray yChildren = this.yTree.GetAllReferences();
            xChildren = xChildren.Difference(hiddenXRefs);
            yChildren = yChildren.Difference(hiddenYRefs);
            if(mapFilter != null)
            {   xChildren = xChildren.Difference(mapFilter.HiddenRefs);
                yChildren = yChildren.Difference(mapFilter.HiddenRefs);
            }
            AlfaDataSet dsStates = null;
            AlfaDataSet ds = null;
            if (!strategyRef.IsEmpty)
            {   ds = GetStrategicBusinessSupportDataSet(xChildren, yChildren, strategyRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {   ds.InsertColumn(0, "Base", AlfaValueType.Reference, false);
                    if (dsStates == null) dsStates = ds;
                    else dsStates.AddDataSet(ds);
                }
            }
            if (!this.masterPlanRef.IsEmpty && bShowTBS)
            {   ds = GetTacticalBusinessSupportDataSet(xChildren, yChildren, masterPlanRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {   ds.InsertColumn(0, "Base", AlfaValueType.Reference, false);
                    if (dsStates == null) dsStates = ds;
                    else dsStates.AddDataSet(ds);
                }
            }

            // de bas
            if (bShowOBS)
            {   ds = GetOperatingBusinessSupportDataSet(xChildren, yChildren);
			    if (!AlfaDataSet.IsNullOrEmpty(ds))
			    {   ds.InsertColumn(0,"Base",AlfaValueType.Reference,false);
				    if (dsStates == null) dsStates = ds;
				    else dsStates.AddDataSet(ds);
			    }
            }
	
            // milieu
            Hashtable bsHash = bShowOBS ? new Hashtable() : null;
            ds = GetSolutionBusinessSupportDataSet(xChildren, yChildren, prjRefs, bsHash);

			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{   if (bShowOBS && dsStates != null)
                {   // enlever le base obs refs present dans bshash
                    // Iterates backwards so RemoveAt does not skip a row. Rows of any earlier
                    // layer are removed when their reference is a key in the hash.
                    for (int i = dsStates.Count - 1; i >= 0; i--)
                    {   AlfaReference bsRef = dsStates[i].Reference;
                        if (bsHash[bsRef] != null)
                            dsStates.Rows.RemoveAt(i);
                    }
                }
                // maintenant le haut
                if (dsStates == null) 
                    dsStates = ds;
				else 
				{   HideRetiredBusinessSupport(dsStates, ds);
                    dsStates.AddDataSet(ds);
                }
			}
			
            return dsStates;
        }
		/// <summary>
		/// Collects the Base reference of each retired solution row and removes base rows with that
		/// reference. For example, a retired solution row with Base R hides the base row whose
		/// reference is R.
		/// </summary>
		private void HideRetiredBusinessSupport(AlfaDataSet dsInv, AlfaDataSet dsSol)
		{	Hashtable bsHash = new Hashtable();
			string retiredState = ObjectStateManager.GetRetiredStateName(cntx);
			for (int i=0; i<dsSol.Count; i++)
			{	if (dsSol.GetString(i,"BSState",false) == retiredState)
				{	AlfaReference investRef = dsSol.GetReference(i,"Base");
					if (!investRef.IsEmpty)
						bsHash[investRef] = investRef;
				}
			}
			for (int j=dsInv.Count-1; j>=0; j--)
			{	if (bsHash.ContainsKey(dsInv[j].Reference))
					dsInv.Rows.RemoveAt(j);
			}
		}
		/// <summary>
		/// Throws unless the map object is loaded. The new state is linked to the base project and
		/// runs from today until five years later.
		/// </summary>
		public override AlfaInstance CreateNewState(AlfaReference anObjRef, int x, int y)
		{	if(mapInst == null) 
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the map object."));
			AlfaReference prjRef = basePrjRef;
			AlfaInstance bsInst = base.CreateNewState(anObjRef,x,y);
			cntx.AddRelation(bsInst.Reference,"Project",prjRef);

			DateTime initialStartDate = DateTime.Today;
			bsInst.PutValue("StartDate",initialStartDate);
			bsInst.PutValue("EndDate",initialStartDate.AddYears(5));
			return bsInst;}
		/// <summary>
		/// Copies the "Project" relation and both dates from the source state onto the copy.
		/// </summary>
		public override AlfaInstance CopyState(AlfaReference aStateRef, int x, int y)
		{	AlfaInstance fromBS = cntx.GetInstance(aStateRef);
			AlfaInstance bsInst = base.CopyState(aStateRef,x,y);
			cntx.ModelSource.CopyInstance(fromBS,bsInst, "Project");
			bsInst.PutValue("StartDate",cntx.GetDateTimeValue(fromBS, "StartDate"));
			bsInst.PutValue("EndDate",cntx.GetDateTimeValue(fromBS, "EndDate"));
			return bsInst;}
}	} // namespace ITPlanSolution
