/*
 * Turns selected base architecture objects and information flows into updating plan copies inside
 * a solution, each linked back to its original through Base. ChangeStateToUpdating drives the
 * work. It deletes solution copies flagged Deleted after checking their owners' states, and
 * returns their bases to the lists to re-plan. It then creates updating information flows and
 * finally new solution instances for the base objects. One Hashtable, objHash, maps base
 * references to solution references; it goes to the flow step, to the application, component and
 * peripheral copies, and finally to ReviseTransactionInterfaceSystems. The copy helpers rewire
 * relations through such maps and keep the base reference when no copy is known.
 */
using System;
using System.Collections;

using QuanoLix;
using ZendeLin;
using PrideRen;

using AlfaCore;


namespace ITPlanSolution 
{
  public partial class ArchitecturePlanManager
  {


    /// <summary>
    /// Fills toInst as the plan copy of the component fromInst: properties and listed fields are
    /// copied, Base points to fromInst and Project to aSolRef, then business services and technical
    /// services each get one new solution instance. Every copied service is recorded in serviceHash
    /// from base to copy; Hashtable.Add throws ArgumentException on a key already present, so a
    /// base service must not be copied twice into the same table. appRef and appSolRef are the base
    /// application and its solution copy, used to redirect providers.
    /// </summary>
    public static void CopyUpdatingLocalComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaInstance fromInst, AlfaInstance toInst, AlfaReference appRef, AlfaReference appSolRef, Hashtable serviceHash)
		{
			ArtifactManager mgr = SolutionFactory.CreateArtifactManager(aCntx);
			AlfaModelSource ms = ((AlfaContext)aCntx).ModelSource;
			mgr.CopyArtifactProperties(fromInst, toInst, false);
			ms.CopyInstance(fromInst, toInst, "Stereotype,Version,Tier,Layer,Type,Visible,Standard,Component,Stereotype");
			ms.AddRelation(toInst, "Base", fromInst);
			ms.AddRelation(toInst.Reference, "Project", aSolRef);
			CopyLifeCycle(aCntx, fromInst, toInst);
			BusinessObjectManager.CopyObjectData(aCntx, fromInst, toInst);
			//
			//  Business Services
			//
			AlfaDataSet objServices = BusinessServiceManager.GetObjectServices(aCntx, fromInst.Reference);
			// A service reference that no longer resolves to an instance is skipped and gets no
			// entry in serviceHash.
			for (int i = 0; i < objServices.Count; i++)
			{
				AlfaInstance bServiceInst = aCntx.GetInstance(objServices[i].Reference);
			  if (bServiceInst != null)
			  {
				  AlfaInstance copyInst = aCntx.CreateInstance("SolutionBusinessService");
				  CopyUpdatingBusinessService(aCntx, aSolRef, bServiceInst, copyInst);
				  serviceHash.Add(bServiceInst.Reference, copyInst.Reference);
				  copyInst.PutValue("Object", toInst.Reference);
				  AlfaReference providerRef = aCntx.GetRefValue(bServiceInst, "Provider");
				  // A service provided by the base application appRef is now provided by its
				  // solution copy appSolRef, and any other provider becomes the new component.
				  // Example: Provider appRef gives appSolRef; Provider fromInst gives toInst.
				  if (providerRef.Equals(appRef))
				  {
					  providerRef = appSolRef;
				  }
				  else
				  {
					  providerRef = toInst.Reference;
				  }
				  copyInst.PutValue("Provider", providerRef);
			  }
			}
			//
			//  Services
			//
			AlfaInstRefArray srvListRef = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromInst, "Services"));
			// Loads the referenced service instances, and RemoveNullInstances discards entries
			// without an instance before the loop reads .Instance.
			ms.GetActualInstances(srvListRef);
			srvListRef.RemoveNullInstances();
			// Read once; every technical-service copy gets this plan state name as its
			// ObjectState.
			string newState = AlfaCore.ObjectStateManager.GetPlanStateName(aCntx);
			for (int i = 0; i < srvListRef.Count; i++)
			{
				AlfaInstance srvInst = srvListRef[i].Instance;
				AlfaInstance targetSrvInst = aCntx.CreateInstance("SolutionService");
				// The copy's Version is the base version with " Plan" appended, e.g. "2.1" becomes
				// "2.1 Plan".
				string version = aCntx.GetStrValue(srvInst, "Version") + " Plan";
				aCntx.PutValue(targetSrvInst, "Version", version);
				aCntx.PutValue(targetSrvInst, "ObjectState", newState);
				// Business-service mappings were added in the loop above, so serviceHash already
				// holds them when CopyTechnicalService receives it.
				CopyTechnicalService(aCntx, aSolRef, srvInst, targetSrvInst, serviceHash);
				// Mapped only after CopyTechnicalService returns, so the table passed in does not
				// yet hold this service's own entry.
				serviceHash.Add(srvInst.Reference, targetSrvInst.Reference);
	  		// The link is made in both directions: Services on the component and Owner on the
	  		// service copy.
	  		ms.AddRelation(toInst, "Services", targetSrvInst);
				aCntx.ModelSource.AddRelation(targetSrvInst, "Owner", toInst);
			}
		}

    /// <summary>
    /// Fills toInst as the plan copy of the business service fromInst: listed fields, cost
    /// coverage, operations and public properties are copied, Base points to fromInst and Project
    /// to aSolRef. Indicators attached to the base service are duplicated and attached to the copy,
    /// while the base indicators keep their own links.
    /// </summary>
    public static void CopyUpdatingBusinessService(IAlfaContext aCntx,	AlfaReference aSolRef, AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaModelSource ms = ((AlfaContext)aCntx).ModelSource;
			ms.CopyInstance(fromInst, toInst, "Name,Caption,Description,Category,Function");
			ms.CopyInstance(fromInst, toInst, "CostCoverage");
			ms.CopyInstance(fromInst, toInst, "Operations");
			ms.CopyInstancePublicProperties(fromInst, toInst);
			ms.AddRelation(toInst, "Base", fromInst);
			BusinessObjectManager.CopyObjectData(aCntx, fromInst, toInst);
			aCntx.AddRelation(toInst.Reference, "Project", aSolRef);
			// Indicators are copied only when the model defines an Indicator class; otherwise this
			// step is skipped without error.
			AlfaClass indCls = ms.FindClassByName("Indicator");
			if (indCls != null)
			{
				AlfaSql sql = new AlfaSql("Indicator", "");
				// Matches every Indicator whose Object relation contains the base service
				// reference.
				sql.Where = "Object Contains '" + fromInst.Reference + "'";
				AlfaDataSet indicatorRows = aCntx.GetDataSet(sql);
				AlfaRefArray indRefs = indicatorRows.GetRowsReferences();
				// An empty result skips the instance resolution entirely.
				if (indRefs.Count > 0)
				{
					AlfaInstRefArray indsRefs = new AlfaInstRefArray(indRefs);
					ms.GetActualInstances(indsRefs);
					indsRefs.RemoveNullInstances();
					for (int i = 0; i < indsRefs.Count; i++)
					{
						AlfaInstance ind = indsRefs[i].Instance;
						if (ind != null)
						{
							// Each new indicator is filled by IndicatorManager.Copy before its
							// Object relation is set to the service copy.
							AlfaInstance nInd = ms.CreateInstance(indCls);
							IndicatorManager.Copy(aCntx, ind, nInd);
							ms.AddRelation(nInd, "Object", toInst);
						}
					}
				}
			}
		}

    /// <summary>
    /// Creates an updating SolutionInformationFlow from the base flow aConRef and re-points its
    /// ends to solution copies already in the plan. It finds Updating solution applications based
    /// on either owner, the local components they own and, when To maps, the business services
    /// provided by or attached to that copy, recording base-to-copy pairs for all of them in
    /// objHash. Each end then resolves through objHash. Throws AlfaSolutionException if the base
    /// flow cannot be loaded.
    /// </summary>
    private static AlfaInstance CreateUpdatingConnection(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aConRef, Hashtable objHash)
		{
			AlfaInstance aCon = aCntx.GetInstance(aConRef);
			if (aCon == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The information flow cannot be found."));
			}
			AlfaInstance con = aCntx.CreateInstance("SolutionInformationFlow");
			AlfaReference conRef = con.Reference;
			aCntx.AddRelation(conRef, "Project", aSolRef);
			aCntx.AddRelation(conRef, "Base", aConRef);
			aCntx.PutValue(con, "Updating", true);

			ArtifactManager mgr = SolutionFactory.CreateArtifactManager(aCntx);
			mgr.CopyArtifactProperties(aCon, con, false);
			aCntx.ModelSource.CopyInstance(aCon, con, "ShortName,Version,StartDate,EndDate,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat,Data");

			// Interface systems are copied with a null map here; interface info further down
			// receives objHash.
			InformationFlowManager.CopyInterfaceSystems(aCntx, aCon.Reference, con.Reference, null, true);

			AlfaReference fromOwnerRef = aCntx.GetRefValue(aCon, "FromOwner");
			AlfaReference toOwnerRef = aCntx.GetRefValue(aCon, "ToOwner");
			AlfaReference fromRef = aCntx.GetRefValue(aCon, "From");
			AlfaReference toRef = aCntx.GetRefValue(aCon, "To");
			AlfaRefArray ownerRefs = new AlfaRefArray(fromOwnerRef);
			ownerRefs.Adjoin(toOwnerRef);

			AlfaSql sql = new AlfaSql("SolutionApplication", "Base");
			// Selects solution applications with Updating = 1 whose Base is either owner of the
			// base flow.
			sql.Where = "(AND Updating = 1  (OR Base ContainsOR " + ownerRefs.ToSqlString() + "))";
			AlfaDataSet apps = aCntx.GetDataSet(sql);
			AlfaDataSet lcs = null;
			AlfaReference baseRef = null;
			// With no such application objHash is left unchanged, and the end lookups below can
			// still hit mappings added for earlier flows.
			if (apps.Count != 0)
			{
				for (int i = 0; i < apps.Count; i++)
				{
					baseRef = apps.GetReference(i, "Base");
					if (!baseRef.IsEmpty)
					{
						// objHash is shared by every call from ChangeStateToUpdating, so a base
						// that is already mapped is simply mapped again.
						objHash[baseRef] = apps[i].Reference;
					}
				}
				// ownerRefs is reused to hold the found solution applications, so the next query
				// picks the local components they own.
				ownerRefs = apps.GetRowsReferences();
				sql = new AlfaSql("SolutionLocalComponent", "Base");
				sql.Where = "Owner ContainsOR " + ownerRefs.ToSqlString();
				lcs = aCntx.GetDataSet(sql);
				for (int i = 0; i < lcs.Count; i++)
				{
					baseRef = lcs.GetReference(i, "Base");
					if (!baseRef.IsEmpty)
					{
						objHash[baseRef] = lcs[i].Reference;
					}
				}

				// A Hashtable indexer returns null for a missing key, so business services are
				// collected only when To already maps to a copy.
				AlfaReference newToRef = (AlfaReference)objHash[toRef];
				if (newToRef != null)
				{
					sql = new AlfaSql("SolutionBusinessService", "Base", "");
					// Picks business services whose Provider or Object is the mapped target copy.
					sql.Where = "(OR Provider Contains '" + newToRef + "' Object Contains '" + newToRef + "')";
					AlfaDataSet bServs = aCntx.GetDataSet(sql);
					for (int i = 0; i < bServs.Count; i++)
					{
						baseRef = bServs.GetReference(i, "Base");
						if (!baseRef.IsEmpty)
						{
							objHash[baseRef] = bServs[i].Reference;
						}
					}
				}
			}

			// FromOwner, ToOwner, From and To each go through the same lookup with fallback.
			// Example: if FromOwner is base application A and an updating solution application S
			// has Base A, FromOwner becomes S; an owner with no copy stays as it is.
			baseRef = (AlfaReference)objHash[fromOwnerRef];
			if (baseRef == null)
			{
				baseRef = fromOwnerRef;
			}
			aCntx.AddRelation(con.Reference, "FromOwner", baseRef);
			baseRef = (AlfaReference)objHash[toOwnerRef];
			if (baseRef == null)
			{
				baseRef = toOwnerRef;
			}
			aCntx.AddRelation(con.Reference, "ToOwner", baseRef);
			baseRef = (AlfaReference)objHash[fromRef];
			if (baseRef == null)
			{
				baseRef = fromRef;
			}
			aCntx.AddRelation(con.Reference, "From", baseRef);
			baseRef = (AlfaReference)objHash[toRef];
			if (baseRef == null)
			{
				baseRef = toRef;
			}
			aCntx.AddRelation(con.Reference, "To", baseRef);

			// Interface info is copied after all mapping above is done, so it sees every pair
			// added in this call.
			InformationFlowManager.CopyIFInterfaceInfo(aCntx, aCon.Reference, con.Reference, objHash);
			AlfaReference targetServRef = aCntx.GetRefValue(aCon, "TargetService");
			// A target service is copied only when the base flow has one naming a Service; the
			// Service is mapped through objHash, while operation references are linked unchanged.
			if (!targetServRef.IsEmpty)
			{
				AlfaReference srvRef = aCntx.GetRefValue(targetServRef, "Service");
				AlfaRefArray operRefs = aCntx.GetRefArrayValue(targetServRef, "Operations");
				if (!srvRef.IsEmpty)
				{
					AlfaInstance targetInfo = aCntx.CreateInstance("IFTargetService");
					aCntx.AddRelation(targetInfo.Reference, "InformationFlow", con.Reference);
					AlfaReference newSrvRef = (AlfaReference)objHash[srvRef];
					if (newSrvRef != null)
					{
						srvRef = newSrvRef;
					}
					aCntx.AddRelation(targetInfo.Reference, "Service", srvRef);
					for (int i = 0; i < operRefs.Count; i++)
					{
						aCntx.AddRelation(targetInfo.Reference, "Operations", operRefs[i]);
					}
				}
			}
			return con;
		}

    /// <summary>
    /// Creates a SolutionInformationFlow from base flow aConRef for base application appRef, whose
    /// solution copy is aSolAppRef. Ends equal to appRef move to aSolAppRef; From and To that match
    /// the Base of one of that copy's local components move to the component; everything else is
    /// kept. Throws AlfaSolutionException if the base flow cannot be loaded.
    /// </summary>
    private static AlfaInstance CopyUpdatingConnection(IAlfaContext aCntx,	AlfaReference aSolRef, AlfaReference aConRef, AlfaReference appRef, AlfaReference aSolAppRef, Hashtable aServiceHash)
		{
			AlfaInstance aCon = aCntx.GetInstance(aConRef);
			if (aCon == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The information flow cannot be found."));
			}
			AlfaInstance con = aCntx.CreateInstance("SolutionInformationFlow");
			AlfaReference conRef = con.Reference;
			aCntx.AddRelation(conRef, "Project", aSolRef);
			aCntx.AddRelation(conRef, "Base", aConRef);

			ArtifactManager mgr = SolutionFactory.CreateArtifactManager(aCntx);
			mgr.CopyArtifactProperties(aCon, con, false);
			aCntx.ModelSource.CopyInstance(aCon, con, "ShortName,Version,StartDate,EndDate,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
			CopyLifeCycle(aCntx, aCon, con);

			AlfaRefArray compRefs = ApplicationManager.GetLocalComponents(aCntx, aSolAppRef);
			AlfaDataSet compRows = aCntx.GetTransactionalDataSet(compRefs, "Base", "");
			// The two arrays are parallel: compsRefs gets each component's Base and baseRefs the
			// component itself at the same index; components with an empty Base are left out of
			// both, keeping the indexes aligned.
			AlfaRefArray baseRefs = new AlfaRefArray(compRows.Count);
			AlfaRefArray compsRefs = new AlfaRefArray(compRows.Count);
			AlfaReference baseRef = null;
			for (int i = 0; i < compRows.Count; i++)
			{
				baseRef = compRows.GetReference(i, "Base");
				if (!baseRef.IsEmpty)
				{
					compsRefs.Add(baseRef);
					baseRefs.Add(compRows[i].Reference);
				}
			}

			baseRef = aCntx.GetRefValue(aCon, "From");
			if (baseRef.Equals(appRef))
			{
				aCntx.AddRelation(conRef, "From", aSolAppRef);
			}
			else
			{
				// Example: components S1 (Base L1) and S2 (Base L2) give compsRefs [L1, L2] and
				// baseRefs [S1, S2]; a From of L2 finds index 1 and becomes S2, while an unmatched
				// From is kept.
				int index = compsRefs.IndexOf(baseRef);
				if (index != -1)
				{
					aCntx.AddRelation(conRef, "From", baseRefs[index]);
				}
				else
				{
					aCntx.AddRelation(conRef, "From", baseRef);
				}
			}
			baseRef = aCntx.GetRefValue(aCon, "To");
			if (baseRef.Equals(appRef))
			{
				aCntx.AddRelation(conRef, "To", aSolAppRef);
			}
			else
			{
				int index = compsRefs.IndexOf(baseRef);
				if (index != -1)
				{
					aCntx.AddRelation(conRef, "To", baseRefs[index]);
				}
				else
				{
					aCntx.AddRelation(conRef, "To", baseRef);
				}
			}
			// For FromOwner and ToOwner only the application itself is swapped; local components
			// are not looked up.
			baseRef = aCntx.GetRefValue(aCon, "FromOwner");
			if (baseRef.Equals(appRef))
			{
				aCntx.AddRelation(conRef, "FromOwner", aSolAppRef);
			}
			else
			{
				aCntx.AddRelation(conRef, "FromOwner", baseRef);
			}
			baseRef = aCntx.GetRefValue(aCon, "ToOwner");
			if (baseRef.Equals(appRef))
			{
				aCntx.AddRelation(conRef, "ToOwner", aSolAppRef);
			}
			else
			{
				aCntx.AddRelation(conRef, "ToOwner", baseRef);
			}

			// Data, interface info and interface systems are copied after the ends are set; the
			// last two receive aServiceHash to map services.
			aCntx.ModelSource.CopyInstance(aCon, con, "Data");
			InformationFlowManager.CopyIFInterfaceInfo(aCntx, aCon.Reference, con.Reference, aServiceHash);
			InformationFlowManager.CopyInterfaceSystems(aCntx, aCon.Reference, con.Reference, aServiceHash, true);
			AlfaReference targetServRef = aCntx.GetRefValue(aCon, "TargetService");
			// The target service is copied with its Service and operations unchanged.
			if (!targetServRef.IsEmpty)
			{
				AlfaReference srvRef = aCntx.GetRefValue(targetServRef, "Service");
				AlfaRefArray operRefs = aCntx.GetRefArrayValue(targetServRef, "Operations");
				if (!srvRef.IsEmpty)
				{
					AlfaInstance targetInfo = aCntx.CreateInstance("IFTargetService");
					aCntx.AddRelation(targetInfo.Reference, "InformationFlow", con.Reference);
					aCntx.AddRelation(targetInfo.Reference, "Service", srvRef);
					for (int i = 0; i < operRefs.Count; i++)
					{
						aCntx.AddRelation(targetInfo.Reference, "Operations", operRefs[i]);
					}
				}
			}
			return con;
		}


		/// <summary>
		/// Throws when a flow's owners take part in a re-plan: the query picks, within the
		/// solution, owners of class anOwnerClassName that are Deleted or Updating and based on one
		/// of owners, or that are Updating and are themselves the first or second owner. Only the
		/// first row outside appRefs decides, and its Deleted flag wins over Updating for the
		/// message. Both owners[0] and owners[1] are read.
		/// </summary>
		public static void CheckInfoFlowOwnersStateForNoChanges(IAlfaContext aCntx, AlfaReference aSolRef, string aName, string anOwnerClassName, AlfaRefArray owners, AlfaRefArray appRefs)
		{
			//
			// Information flows that still have their original owners should not be connected to re-planned owners; 
			// in other words, connected owners of the original owners may not be Updating or Deleted	
			//
			AlfaReference firstOwnerRef = owners[0];
			AlfaReference secondOwnerRef = owners[1];
			AlfaSql sql = new AlfaSql(anOwnerClassName, anOwnerClassName + ".Updating," + anOwnerClassName + ".Deleted");
			sql.SetVersion5();
			sql.Where =
				  "(AND " +
				  		anOwnerClassName + ".Project Contains '" + aSolRef + "'" +
			  		"(OR (AND  (OR " + anOwnerClassName + ".Deleted = 1 " +
			  		anOwnerClassName + ".Updating = 1 )  " +
			  		anOwnerClassName + ".Base ContainsOR '" + owners.ToCommaString() + "' )" +
			  		"(AND  " + anOwnerClassName + ".Updating = 1  (OR " + anOwnerClassName + ".RefStr = " + firstOwnerRef.ToSqlString() + " " + anOwnerClassName + ".RefStr = " +
			  		secondOwnerRef.ToSqlString() + "))))";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (ds.Count != 0)
			{
				// Rows in appRefs are skipped; if every row is in appRefs both flags stay false
				// and nothing is thrown.
				bool deleted = false;
				bool updating = false;
				for (int i = 0; i < ds.Count; i++)
				{
					if (!appRefs.Contains(ds[i].Reference))
					{
						deleted = ds.GetBool(i, anOwnerClassName + ".Deleted");
						updating = ds.GetBool(i, anOwnerClassName + ".Updating");
						break;
					}
				}
				if (deleted || updating)
				{
					string msg = "";
					if (deleted)
					{
						msg = SolTr.Translate("The operation is not allowed. The source or target of the information flow has been marked as Deleted.");
					}
					else
					{
						msg = SolTr.Translate("The operation is not allowed. The source or target of the information flow has been marked as Updating.");
					}
					throw new AlfaSolutionException(msg + "\r\n" + 
						   SolTr.Translate("Information flow") + ": " + aName);
				}
			}
		}

		/// <summary>
		/// Throws if a flow being removed touches a Deleted plan owner of this class outside
		/// solAppRefs, where the owner is matched either by its Base or directly. owners must hold
		/// at least one entry.
		/// </summary>
		public static void CheckInfoFlowOwnersStateForUpdating(IAlfaContext aCntx, AlfaReference aSolRef, string aName, string anOwnerClassName, AlfaRefArray owners, AlfaRefArray solAppRefs)
		{
			//
			// Information flows that still have their original owners should not be planned for Update
			// Hence all re-planned solution owners should not be Deleted (and should have been copied as Newly Updating)
			//
			AlfaReference firstOwnerRef = owners[0];
			// With a single owner, the first owner fills both RefStr comparisons.
			AlfaReference secondOwnerRef = owners.Count > 1 ? owners[1] : owners[0];
			AlfaSql sql = new AlfaSql(anOwnerClassName, "");
			sql.SetVersion5();
			// Only Deleted rows in the solution are selected; an owner matches by Base or by being
			// one of the two owners.
			sql.Where =
				  "(AND " +
				  		anOwnerClassName + ".Project Contains '" + aSolRef + "' " +
			  		anOwnerClassName + ".Deleted = 1 (OR " + anOwnerClassName + ".Base ContainsOR '" + owners.ToCommaString() + "' " + 
			  		anOwnerClassName + ".RefStr = " + firstOwnerRef.ToSqlString() + " " + anOwnerClassName + ".RefStr = " +
			  		secondOwnerRef.ToSqlString() + "))";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (ds.Count != 0)
			{
				bool deleted = false;
				// Any selected row outside solAppRefs is enough to throw.
				for (int i = 0; i < ds.Count; i++)
				{
					if (!solAppRefs.Contains(ds[i].Reference))
					{
						deleted = true;
						break;
					}
				}
				if (deleted)
				{
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed. The source or target of the information flow has been marked as Deleted.") + "\r\n" +
						   SolTr.Translate("Information flow") + ": " + aName);
				}
			}
		}

		/// <summary>
		/// Deletes each solution copy in solObjRefs that is flagged Deleted and appends its base to
		/// objRefs, so the caller copies that base again as updating. The base object must be in
		/// state aPlanState first; otherwise AlfaSolutionException names its class, name and
		/// version. An empty solObjRefs returns at once without a query.
		/// </summary>
		public static void RemoveDeletedObjects(IAlfaContext aCntx, string anObjectClass, AlfaRefArray solObjRefs, AlfaRefArray objRefs, string aPlanState)
		{
			//
			// Solution objects whose base objects are marked for deletion may be deleted
			//
			if (solObjRefs.Count == 0)
			{
					return;
			}
			// The solution class name is the base class name with the "Solution" prefix, e.g.
			// "Device" gives "SolutionDevice".
			string solObjCls = "Solution" + anObjectClass;
			AlfaSelectSql sql = new AlfaSelectSql(solObjCls, solObjRefs, solObjCls + ".Base," + solObjCls + ".Deleted," +
				anObjectClass + ".ObjectState," + anObjectClass + ".Name," + anObjectClass + ".Version", "");
			// The join pairs each solution copy with its base object, so the base ObjectState,
			// Name and Version come in the same row.
			sql.Join = "INNERJOIN " + anObjectClass + " ON " + solObjCls + ".Base = " + anObjectClass + ".RefStr";
			AlfaDataSet dSet = aCntx.GetDataSet(sql);
			for (int i = 0; i < dSet.Count; i++)
			{
				bool deleted = dSet.GetBool(i, solObjCls + ".Deleted");
				string objState = dSet.GetString(i, anObjectClass + ".ObjectState");

				if (deleted)
				{
					// The state check comes before DeleteInstance, so a failing row throws before
					// it is deleted, while earlier rows in the loop are already gone.
					if (objState != aPlanState)
			  	{
			  	  string name = dSet.GetCombinedString(i, anObjectClass + ".Name," + anObjectClass + ".Version", " ", true);
						throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed. " +
			  	    "The deleted object does not have the object state: ") + aPlanState + "\r\n" +
			  	    CommonUtil.GetClassTrCaption(aCntx, anObjectClass) + ": " + name);
			    }
			  	aCntx.DeleteInstance(dSet[i].Reference);
				  AlfaReference baseRef = dSet.GetReference(i, solObjCls + ".Base");
					objRefs.Adjoin(baseRef);
				}
			}

		}

    /// <summary>
    /// Re-plans the base objects and flows in refs as updating copies in solution aSolRef. The
    /// order matters: deleted solution flows and objects are handled first so their bases join the
    /// lists, flows between objects not re-planned here are created next, and base objects are
    /// copied last. Throws AlfaSolutionException at the first failing state or owner check.
    /// </summary>
    public static void ChangeStateToUpdating(IAlfaContext aCntx, AlfaReference aSolRef, AlfaRefArray refs)
		{
			//
			//  Application
			//
			int appCls = aCntx.GetClassId("Application");
			// Each GetArrayIfClass call picks the references of one class from refs, giving one
			// list per base class and per solution class.
			AlfaRefArray appRefs = refs.GetArrayIfClass(appCls, true);
			//
			//  Component
			//
			int lcCls = aCntx.GetClassId("Component");
			AlfaRefArray compRefs = refs.GetArrayIfClass(lcCls, true);
			//
			//  Peripheral
			//
			int perCls = aCntx.GetClassId("Peripheral");
			AlfaRefArray perRefs = refs.GetArrayIfClass(perCls, true);
			//
			//  Device
			//
			int devCls = aCntx.GetClassId("Device");
			AlfaRefArray devRefs = refs.GetArrayIfClass(devCls, true);
			//
			//  StandardPlatform
			//
			int platCls = aCntx.GetClassId("StandardPlatform");
			AlfaRefArray platRefs = refs.GetArrayIfClass(platCls, true);
			//
			//  Information flow
			//
			int iFlowCls = aCntx.GetClassId("InformationFlow");
			AlfaRefArray iFlowRefs = refs.GetArrayIfClass(iFlowCls, true);
			//
			//  Solution Applications
			//
			int solAppCls = aCntx.GetClassId("SolutionApplication");
			AlfaRefArray solAppRefs = refs.GetArrayIfClass(solAppCls, true);
			//
			//  Solution Components
			//
			int solCompCls = aCntx.GetClassId("SolutionComponent");
			AlfaRefArray solCompRefs = refs.GetArrayIfClass(solCompCls, true);
			//
			//   Solution Peripheral
			//
			int solPerCls = aCntx.GetClassId("SolutionPeripheral");
			AlfaRefArray solPerRefs = refs.GetArrayIfClass(solPerCls, true);
			//
			//   Solution Device
			//
			int solDevCls = aCntx.GetClassId("SolutionDevice");
			AlfaRefArray solDevRefs = refs.GetArrayIfClass(solDevCls, true);
			//
			//   Solution Standard Platform
			//
			int solPlatCls = aCntx.GetClassId("SolutionStandardPlatform");
			AlfaRefArray solPlatRefs = refs.GetArrayIfClass(solPlatCls, true);
			//
			//   Solution Information flow
			//
			int solIFlowCls = aCntx.GetClassId("SolutionInformationFlow");
			AlfaRefArray solIFlowRefs = refs.GetArrayIfClass(solIFlowCls, true);
			// Reads owners and flags of the solution flows in one query; only the Deleted ones are
			// handled below.
			AlfaDataSet dSet = aCntx.GetDataSet(solIFlowRefs, "Name,Base,FromOwner,ToOwner,Deleted,Updating", ""); 
			// All Information Flows Base refs need check for delete so need all Base refs
			for (int i = 0; i < dSet.Count; i++)
			{
				AlfaReference fromOwnerRef = dSet.GetReference(i, "FromOwner");
				AlfaReference toOwnerRef = dSet.GetReference(i, "ToOwner");
				string aName = dSet.GetString(i, "Name");
				bool deleted = dSet.GetBool(i, "Deleted");
				if (deleted)
				{
					AlfaRefArray owners = new AlfaRefArray(fromOwnerRef);
					owners.Adjoin(toOwnerRef);
					// A check runs for each solution class found at either end, so a flow between
					// an application and a device is checked against both classes.
					if (fromOwnerRef.ClassId == solAppCls || toOwnerRef.ClassId == solAppCls)
					{
						CheckInfoFlowOwnersStateForUpdating(aCntx, aSolRef, aName, "SolutionApplication", owners, solAppRefs);
					}
					if (fromOwnerRef.ClassId == solPerCls || toOwnerRef.ClassId == solPerCls)
					{
						CheckInfoFlowOwnersStateForUpdating(aCntx, aSolRef, aName, "SolutionPeripheral", owners, solPerRefs);
					}
					if (fromOwnerRef.ClassId == solCompCls || toOwnerRef.ClassId == solCompCls)
					{
						CheckInfoFlowOwnersStateForUpdating(aCntx, aSolRef, aName, "SolutionComponent", owners, solCompRefs);
					}
					if (fromOwnerRef.ClassId == solDevCls || toOwnerRef.ClassId == solDevCls)
					{
						CheckInfoFlowOwnersStateForUpdating(aCntx, aSolRef, aName, "SolutionDevice", owners, solDevRefs);
					}
			  	// After the checks pass, the solution flow is deleted and its Base added to
			  	// iFlowRefs, so the base flow is re-planned further down.
			  	aCntx.DeleteInstance(dSet[i].Reference);
				  AlfaReference baseRef = dSet.GetReference(i, "Base");
					iFlowRefs.Adjoin(baseRef);
				}
			}

			string newState = AlfaCore.ObjectStateManager.GetPlanStateName(aCntx);

			// Runs after the flow step so bases of deleted solution objects join the base lists
			// before objRefHash is built from them.
			RemoveDeletedObjects(aCntx, "Application", solAppRefs, appRefs, newState);
			RemoveDeletedObjects(aCntx, "Component", solCompRefs, compRefs, newState);
			RemoveDeletedObjects(aCntx, "Peripheral", solPerRefs, perRefs, newState);
			RemoveDeletedObjects(aCntx, "Device", solDevRefs, devRefs, newState);
			RemoveDeletedObjects(aCntx, "StandardPlatform", solPlatRefs, platRefs, newState);

			// objHash starts empty and collects base-to-solution pairs through the flow and object
			// steps.
			Hashtable objHash = new Hashtable();
			RefHashArray objRefHash = new RefHashArray();
			objRefHash.Adjoin(appRefs);
			objRefHash.Adjoin(perRefs);
			objRefHash.Adjoin(compRefs);
			objRefHash.Adjoin(devRefs);
			objRefHash.Adjoin(platRefs);
			dSet = aCntx.GetDataSet(iFlowRefs, "FromOwner,ToOwner,ObjectState,Name,Version", "");   // All information flows

			for (int i = 0; i < dSet.Count; i++)
			{
				AlfaReference fromOwnerRef = dSet.GetReference(i, "FromOwner");
				AlfaReference toOwnerRef = dSet.GetReference(i, "ToOwner");
				// Flows with either owner among the re-planned base objects are skipped here; only
				// flows between objects not re-planned in this call get a connection now.
				if (!objRefHash.Contains(fromOwnerRef) && !objRefHash.Contains(toOwnerRef))
				{
					// The flow must already be in the plan state; the check throws before anything
					// is created for it.
					string objState = dSet.GetString(i, "ObjectState", false);
					if (objState != newState)
			  	{
			  	  string name = dSet.GetCombinedString(i, "Name,Version", " ", true);
						throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed. The information flow does not have the object state: ") + 
			  	      newState + "\r\n" + SolTr.Translate("Information Flow") + ": " + name);
			    }
					// Connections are made before the objects below are copied, so lookups inside
					// CreateUpdatingConnection find only solution copies that existed beforehand.
					CreateUpdatingConnection(aCntx, aSolRef, dSet[i].Reference, objHash);
				}
			}
			//
			//   Copy and Create Solution objects
			//
			dSet = aCntx.GetDataSet(objRefHash.RefArray, "ObjectState,Name,Version", ""); 
			// Each base object must be in the plan state; a mismatch throws before its copy is
			// made, though objects earlier in the list are already copied.
			for (int i = 0; i < dSet.Count; i++)
			{
				AlfaReference objRef = dSet[i].Reference;
				string objState = dSet.GetString(i, "ObjectState", false);
				if (objState != newState)
		  	{
		  		string name = dSet.GetCombinedString(i, "Name,Version", " ", true);
				  throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed. The object does not have the object state: ") + 
		  	      newState + "\r\n" + aCntx.GetClassCaption(objRef) + ": " + name);
		    }
				// The new solution instance is chosen by class name; Device and StandardPlatform
				// copies get no objHash, and other classes create nothing.
				string className = aCntx.GetClassName(objRef.ClassId);
				if (className == "Application")
				{
					AlfaReference appSolRef = aCntx.CreateInstance("SolutionApplication").Reference;
					CreateUpdatingSolutionApplication(aCntx, aSolRef, objRef, appSolRef);
					CopyUpdatingApplication(aCntx, objRef, appSolRef, objHash);
				}
				else if (className == "Component")
				{
					AlfaReference compSolRef = aCntx.CreateInstance("SolutionComponent").Reference;
					CreateUpdatingSolutionComponent(aCntx, aSolRef, objRef, compSolRef); 
					CopyUpdatingComponent(aCntx, objRef, compSolRef, objHash);
				}
			  else if (className == "Peripheral")
				{
					AlfaReference perSolRef = aCntx.CreateInstance("SolutionPeripheral").Reference;
					CreateUpdatingSolutionPeripheral(aCntx, aSolRef, objRef, perSolRef); 
					CopyUpdatingPeripheral(aCntx, objRef, perSolRef, objHash);
				}
				else if (className == "Device")
				{
					AlfaReference devSolRef = aCntx.CreateInstance("SolutionDevice").Reference;
					CreateUpdatingSolutionDevice(aCntx, aSolRef, objRef, devSolRef); 
					CopyUpdatingDevice(aCntx, objRef, devSolRef);
				}
				else if (className == "StandardPlatform")
				{
					AlfaReference platSolRef = aCntx.CreateInstance("SolutionStandardPlatform").Reference;
					CreateUpdatingSolutionStandardPlatform(aCntx, aSolRef, objRef, platSolRef); 
		  	  CopyUpdatingStandardPlatform(aCntx, objRef, platSolRef);
				}
			}

			// Runs last, after every flow and object copy, with the complete objHash.
			ReviseTransactionInterfaceSystems(aCntx, aSolRef, objHash);
	}


  }
}
