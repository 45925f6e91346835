using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Manager class for the Architecture Plan service
	/// </summary>
	public partial class ArchitecturePlanManager
	{


		/// <summary>
		/// Undo solution reverses the write back process after the solution has been decided in the project team and 
		/// approved by the owning change authority groups. 
		/// </summary>
		/// <param name="aCntx">
		/// The context 
		/// </param>
		/// <param name="aSolRef">
		/// The solution reference
		/// </param>
		/// <exception cref="AlfaSolutionException">
		/// Exceptions appear in case there are technical issues.
		/// </exception>
		public static void UndoSolution( IAlfaContext aCntx, AlfaReference aSolRef )
		{
			// Needed for report
			AlfaStrArray rep = new AlfaStrArray();

			// General variables
			string undoInfo = "";

			// Class ID's
			int solAppCID = aCntx.GetClassId( "SolutionApplication" );

			AlfaSql sql = null;
			AlfaDataSet delDS = null;

			// Retire dates are restored first, for every solution class, before any object the
			// solution created or updated is deleted or reverted.
			UndoSolutionRetiredObjects( aCntx, aSolRef, SolutionFactory.SOLUTION_APPLICATION, rep );
			UndoSolutionRetiredObjects( aCntx, aSolRef, SolutionFactory.SOLUTION_COMPONENT, rep );
			UndoSolutionRetiredObjects( aCntx, aSolRef, "SolutionPeripheral", rep );
			UndoSolutionRetiredObjects( aCntx, aSolRef, "SolutionDevice", rep );
			UndoSolutionRetiredObjects( aCntx, aSolRef, "SolutionStandardPlatform", rep );

			// Only flows flagged Deleted = 1 are read here; these are the connections the solution
			// retired.
			sql = new AlfaSql( "SolutionInformationFlow", "Base,Name,FromOwner,From,ToOwner,To,EndDate" );
			sql.Where = "(AND " + SolutionFactory.PROJECT + " Contains '" + aSolRef + "' " + SolutionFactory.DELETED + " = 1)";

			delDS = aCntx.GetDataSet( sql );
			ReviseConnectionDataSet( aCntx, delDS );

			for (int i = 0; i < delDS.Count; i++)
			{
				string conName = delDS.GetString( i, SolutionFactory.NAME );

				// Each deleted solution flow puts back the end date its base flow had before the
				// solution retired it.
				undoInfo = UndoRetireInventoryObject( aCntx, delDS[i].Reference, conName );
				rep.Add( undoInfo );
			}

			// Restore deleted business data (which has been decided at the beginning)
			sql = new AlfaSql( "SolutionBusinessData", SolutionFactory.NAME + "," + SolutionFactory.VERSION );
			sql.Where = SolutionFactory.PROJECT + " Contains '" + aSolRef + "'";

			AlfaDataSet dsCBD = aCntx.GetDataSet( sql );

			for (int i = 0; i < dsCBD.Count; i++)
			{
				// Name and version are joined with a space, for example "Customer" and "2" give
				// "Customer 2".
				string dataName = dsCBD.GetCombinedString( i, SolutionFactory.NAME + "," + SolutionFactory.VERSION, " ", true );

				// Business data of the project is deleted only if nothing active still uses it;
				// otherwise the returned text explains why, and the object is kept.
				undoInfo = UndoCreateNewInventoryBusinessData( aCntx, dsCBD[i].Reference, dataName );
				rep.Add( undoInfo );
			}

			// Reverse the inventory objects' end date and delete the updating objects which give rise to new objects
			InstanceCacheManager instCacheMgr = new InstanceCacheManager( aCntx.ModelSource );
			// The class entries must exist before any of the updating-object undo calls below use
			// this cache.
			instCacheMgr.CreateSolutionArchitectureClassEntries();

			// New and updating objects are undone only after the retire dates above have been
			// restored and business data has been deleted.
			UndoSolutionNewUpdatingObjects( aCntx, aSolRef, SolutionFactory.SOLUTION_APPLICATION, rep, instCacheMgr );
			UndoSolutionNewUpdatingObjects( aCntx, aSolRef, SolutionFactory.SOLUTION_COMPONENT, rep, instCacheMgr );
			UndoSolutionNewUpdatingObjects( aCntx, aSolRef, "SolutionPeripheral", rep, instCacheMgr );
			UndoSolutionNewUpdatingObjects( aCntx, aSolRef, "SolutionDevice", rep, instCacheMgr );
			UndoSolutionNewUpdatingObjects( aCntx, aSolRef, "SolutionStandardPlatform", rep, instCacheMgr );

			sql = new AlfaSql( "SolutionInformationFlow", "Base,Name,FromOwner,From,ToOwner,To,EndDate,Updating" );
			// Deleted is treated as false when it is null or 0, so flows never marked either way
			// count as not deleted.
			sql.Where = "(AND " + SolutionFactory.PROJECT + " Contains '" + aSolRef + "' (" + AlfaDef.OR + " " + SolutionFactory.DELETED + " IS NULL " + SolutionFactory.DELETED + " = 0))";

			AlfaDataSet dsCIF = aCntx.GetDataSet( sql );

			// Revises dsCIF from the non-deleted-flow query, so the flows about to be undone
			// here are revised by this call.
			ReviseConnectionDataSet( aCntx, dsCIF );

			for (int i = 0; i < dsCIF.Count; i++)
			{
				string conName = dsCIF.GetString( i, SolutionFactory.NAME );

				// A flow not flagged Updating was created by the solution, so its inventory object
				// is deleted; an updating flow is reverted instead.
				if (!dsCIF.GetBool( i, SolutionFactory.UPDATING ))
				{
					AlfaReference fromRef = dsCIF.GetReference( i, SolutionFactory.FROM_OWNER );
					AlfaReference toRef = dsCIF.GetReference( i, SolutionFactory.TO_OWNER );

					// A new flow is deleted only when neither end is owned by a
					// SolutionApplication; flows touching one are left for when that object is
					// resolved.
					if (fromRef.ClassId != solAppCID && toRef.ClassId != solAppCID)
					{
						// Ignore new connections between new solution and already decided solution objects
						// This will be dealt with, when these objects are resolved
						undoInfo = UndoCreateNewInventoryObject( aCntx, dsCIF[i].Reference, conName );
						rep.Add( undoInfo );
					}

					// A non-updating flow never reaches the revert below, whether or not it was
					// deleted.
					continue;
				}

				undoInfo = UndoUpdateInventoryObject( aCntx, dsCIF[i].Reference, conName, instCacheMgr );
				rep.Add( undoInfo );
			}

			// Deferred cache updates are run only after the business supports have been undone, so
			// they see the final state of the project.
			UndoBusinessSupports( aCntx, aSolRef, rep, instCacheMgr );

			// Execute any deferred updates at the end
			instCacheMgr.ExecuteUpdating();

			// The solution is marked withdrawn, and the collected report lines are stored as its
			// check-in protocol.
			AlfaInstance solRef = aCntx.GetInstanceForUpdate( aSolRef );
			solRef.PutValue( SolutionFactory.CHECK_IN_STATUS, SolutionFactory.WITHDRAWN );
			aCntx.PutValue( solRef, SolutionFactory.CHECK_IN_PROTOCOL, rep.ToText() );
		}


		/// <summary>
		/// Undo an object that has been retired
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="aSolObject">Solution object that has been retired</param>
		/// <param name="aName">The name of the object for reporting</param>
		/// <returns></returns>
		private static string UndoRetireInventoryObject(IAlfaContext aCntx, AlfaReference aSolObject, string aName )
		{
			// A null result means the object is missing or the user lacks update rights; the
			// object is skipped and a message is returned instead of throwing.
			AlfaInstance solObj = GetInstanceForUpdate(aCntx, aSolObject);
			if(solObj == null)
				return SolTr.Translate("The solution object does not exist: " + aName);

			AlfaReference objRef = aCntx.GetRefValue(solObj, SolutionFactory.BASE );
			if(objRef.IsEmpty )
				return SolTr.Translate("The inventory object does not exist: " + aName);
			
			AlfaInstance obj = GetInstanceForUpdate(aCntx, objRef);
			if(obj == null)
				return SolTr.Translate("The inventory object does not exist: " + aName );

			// The end date saved when the object was retired is written back as the current end
			// date.
			DateTime retireDate = aCntx.GetDateTimeValue(solObj, "SavedEndDate");
			obj.PutValue(SolutionFactory.END_DATE, retireDate );
			
			string undoInfo = aCntx.GetClassName(objRef);
			undoInfo = Tr.TranslateMM(undoInfo) + " " + SolTr.Translate("The retire date has been restored") + ": " + aName ;

			return undoInfo;
		}


		/// <summary>
		/// Create a new inventory object
		/// </summary>
		/// <param name="aCntx">Context</param>
		/// <param name="aSolObject">Solution object that has been retired</param>
		/// <param name="aName">The name of the object for reporting</param>
		/// <returns></returns>
		private static string UndoCreateNewInventoryObject( IAlfaContext aCntx, AlfaReference aSolObject, string aName )
		{
			// Get the solution instance
			AlfaInstance solObj = GetInstanceForUpdate( aCntx, aSolObject );
			// Undo of an object the solution created: the inventory object is deleted and unlinked
			// from the solution object.
			if (solObj == null)
				return SolTr.Translate( "The solution object does not exist." );

			// Get the reference to the inventory object
			AlfaReference objRef = aCntx.GetRefValue( solObj, SolutionFactory.INVENTORY_OBJECT );
			if (objRef.IsEmpty)
				return SolTr.Translate( "The inventory object does not exist: " + aName );

			// Ensure the object still exists (it should)
			AlfaInstance obj = aCntx.GetInstance( objRef );
			// When the inventory object is already gone, only the dangling relation is removed.
			if (obj == null)
			{
				// Remove the relation from the solution object
				aCntx.RemoveRelation( aSolObject, SolutionFactory.INVENTORY_OBJECT, objRef );
				return SolTr.Translate( "The inventory object does not exist: " + aName );
			}

			// Ensure the object state is not active
			string activeState = ObjectStateManager.GetActiveStateName( aCntx );
			string objState = aCntx.GetStrValue( obj, SolutionFactory.OBJECT_STATE, false );
			// An object that has become active is kept, and only a message is returned.
			if (objState == activeState)
				return SolTr.Translate( "The inventory object has an active state; therefore, the end date cannot be restored: " + aName );


			// Remove the relation from the solution object
			aCntx.RemoveRelation( aSolObject, SolutionFactory.INVENTORY_OBJECT, objRef );
			// The relation is removed before the instance is deleted, so the solution object never
			// points at a deleted instance.
			aCntx.DeleteInstance( objRef );

			// Build the report
			string undoInfo = aCntx.GetClassName( objRef );
			undoInfo = Tr.TranslateMM( undoInfo ) + " " + SolTr.Translate( "is deleted" ) + ": " + aName;

			return undoInfo;
		}


		/// <summary>
		/// Create a new inventory business data which was not in last architecture
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="aSolObject"></param>
		/// <param name="aName"></param>
		/// <returns></returns>
		private static string UndoCreateNewInventoryBusinessData( IAlfaContext aCntx, AlfaReference aSolObject, string aName )
		{
			// Get the solution instance
			AlfaInstance solObj = GetInstanceForUpdate( aCntx, aSolObject );
			// Business data is deleted only when none of the five usage checks below finds an
			// active user.
			if (solObj == null)
				return SolTr.Translate("The solution object does not exist.");

			// Get the reference to the inventory object
			AlfaReference objRef = aCntx.GetRefValue( solObj, SolutionFactory.INVENTORY_OBJECT );
			if (objRef.IsEmpty)
				return SolTr.Translate( "The inventory object does not exist: " + aName );

			// Ensure the object still exists (it should)
			AlfaInstance obj = aCntx.GetInstance( objRef );
			if (obj == null)
			{
				// Remove the relation from the solution business data
				aCntx.RemoveRelation( aSolObject, SolutionFactory.INVENTORY_OBJECT, objRef );
				return SolTr.Translate("The inventory object does not exist: " + aName);
			}

			// Ensure the business data is not used by any active object
			string activeState = ObjectStateManager.GetActiveStateName( aCntx );

			// Application data usage
			AlfaSql sql = new AlfaSql( SolutionFactory.BUSINESS_DATA_USAGE, "" );
			sql.Join = "INNERJOIN " + SolutionFactory.APPLICATION + " ON " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.OBJECT + " = " + SolutionFactory.APPLICATION + ".REFSTR";
			sql.Where = "(AND " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.DATA + " = " + objRef.ToSqlString() + " " + SolutionFactory.APPLICATION + "." + SolutionFactory.OBJECT_STATE + " = '" + activeState + "')";
			// Any single active user stops the delete, and the checks below it are not run.
			if (aCntx.GetDataSet( sql ).Count != 0)
				return SolTr.Translate( "The business data is used by active applications and cannot be deleted " + aName );
			
			// Component data usage
			sql = new AlfaSql( SolutionFactory.BUSINESS_DATA_USAGE, "" );
			sql.Join = "INNERJOIN " + SolutionFactory.COMPONENT + " ON " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.OBJECT + " = " + SolutionFactory.COMPONENT + ".REFSTR";
			sql.Where = "(AND " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.DATA + " = " + objRef.ToSqlString() + " " + SolutionFactory.COMPONENT + "." + SolutionFactory.OBJECT_STATE + " = '" + activeState + "')";
			if (aCntx.GetDataSet( sql ).Count != 0)
				return SolTr.Translate( "The business data is used by active component and cannot be deleted " + aName );

			// Flow data usage
			sql = new AlfaSql( SolutionFactory.INFORMATION_FLOW, "" );
			// ContainsOR matches flows whose Data list holds this reference among others.
			sql.Where = "(AND " + SolutionFactory.DATA + " ContainsOR " + objRef.ToSqlString() + " " + SolutionFactory.OBJECT_STATE + " = '" + activeState + "')";
			if (aCntx.GetDataSet( sql ).Count != 0)
				return SolTr.Translate( "The business data is used by active information flows and cannot be deleted " + aName );

			// Business service data usage and the provider application is active
			sql = new AlfaSql( SolutionFactory.BUSINESS_DATA_USAGE, "" );
			// The service counts only when its provider application is active; the second join
			// goes through Provider.
			sql.Join = "INNERJOIN " + SolutionFactory.BUSINESS_SERVICE + " ON " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.OBJECT + " = " + SolutionFactory.BUSINESS_SERVICE + ".REFSTR" + "\r\nINNERJOIN " + SolutionFactory.APPLICATION + " ON " + SolutionFactory.BUSINESS_SERVICE + "." + SolutionFactory.PROVIDER + " = " + SolutionFactory.APPLICATION + ".REFSTR";
			sql.Where = "(AND " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.DATA + " = " + objRef.ToSqlString() + " " + SolutionFactory.APPLICATION + "." + SolutionFactory.OBJECT_STATE + " = '" + activeState + "')";
			if (aCntx.GetDataSet( sql ).Count != 0)
				return SolTr.Translate( "The business data is used by active business service and cannot be deleted " + aName );

			// Business service data usage and the provider component is active
			sql = new AlfaSql( SolutionFactory.BUSINESS_DATA_USAGE, "" );
			// Same check as above, but for services provided by an active component.
			sql.Join = "INNERJOIN " + SolutionFactory.BUSINESS_SERVICE + " ON " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.OBJECT + " = " + SolutionFactory.BUSINESS_SERVICE + ".REFSTR" + "\r\nINNERJOIN " + SolutionFactory.COMPONENT + " ON " + SolutionFactory.BUSINESS_SERVICE + "." + SolutionFactory.PROVIDER + " = " + SolutionFactory.COMPONENT + ".REFSTR";
			sql.Where = "(AND " + SolutionFactory.BUSINESS_DATA_USAGE + "." + SolutionFactory.DATA + " = " + objRef.ToSqlString() + " " + SolutionFactory.COMPONENT + "." + SolutionFactory.OBJECT_STATE + " = '" + activeState + "')";
			if (aCntx.GetDataSet( sql ).Count != 0)
				return SolTr.Translate( "The business data is used by active business service and cannot be deleted " + aName );


			// Remove the relation from the solution object
			aCntx.RemoveRelation( aSolObject, SolutionFactory.INVENTORY_OBJECT, objRef );
			aCntx.DeleteInstance( objRef );

			// Build the report
			string undoInfo = aCntx.GetClassName( objRef );
			undoInfo = Tr.TranslateMM( undoInfo ) + " " + SolTr.Translate( "is deleted" ) + ": " + aName;
			return undoInfo;
		}


		/// <summary>
		/// Try to get an instance for update. If the user has not sufficient rights, null is returned.
		/// </summary>
		///  <param name="aCntx">The context.</param>
		/// <param name="aRef">The reference to the instance.</param>
		/// <returns></returns>
		private static AlfaInstance GetInstanceForUpdate(IAlfaContext aCntx, AlfaReference aRef)
		{
			// Any exception from the context, not only a rights failure, ends up as null here.
			AlfaInstance inst = null;
			try
			{
				inst = aCntx.GetInstanceForUpdate(aRef);
			}
			catch{}

			return inst;
		}


		/// <summary>
		/// Returns true only for the solution copies of classes listed here; every other class name
		/// gives false.
		/// </summary>
		public static bool IsSolutionClass( string aClassName )
		{
			switch (aClassName)
			{
				case SolutionFactory.SOLUTION_APPLICATION:
				case SolutionFactory.SOLUTION_COMPONENT:
				case "SolutionPeripheral":
				case "SolutionInformationFlow":
				case "SolutionDevice":
				case "SolutionStandardPlatform":
				case SolutionFactory.SOLUTION_BUSINESS_SUPPORT:
				case "SolutionServiceOperation":
				case SolutionFactory.SOLUTION_LOCAL_COMPONENT:
				case "SolutionService":
					return true;
			}

			return false;
		}


		/// <summary>
		/// Prefixes "Solution" when the base object is itself a solution class; for example
		/// "Service" becomes "SolutionService".
		/// </summary>
		public static string GetCorrectClassName( IAlfaContext aCntx, AlfaReference aBaseRef, string aClassName )
		{
			string baseClassName = aCntx.GetClassName( aBaseRef );
			string solPrefix = "";
			
			if (IsSolutionClass( baseClassName ))
				solPrefix = "Solution";

			return solPrefix + aClassName;
		}



		/// <summary>
		/// Copy the dates from the owner to the given service instance
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="srvRef">The service instance</param>
		public static void CopyServiceStartEndDates(IAlfaContext aCntx, AlfaReference srvRef)
		{
			AlfaReference ownerRef = aCntx.GetRefValue(srvRef, SolutionFactory.OWNER);
			if(ownerRef.IsEmpty)
				return;

			// Copies only the start and end dates of the owner; a service with no owner keeps its
			// own dates.
			aCntx.CopyInstance(ownerRef, srvRef, SolutionFactory.START_DATE + "," + SolutionFactory.END_DATE );
		}


		/// <summary>
		/// Check that the start and end date of the service instance lies within the limits of the owner instance
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="srvRef">The service instance</param>
		public static void CheckServiceStartEndDates(IAlfaContext aCntx, AlfaReference srvRef)
		{
			AlfaReference ownerRef = aCntx.GetRefValue(srvRef, SolutionFactory.OWNER);
			if(ownerRef.IsEmpty)
				return;
			
			// The check is skipped if the owner has no row, or if either owner date is unset
			// (MinValue).
			AlfaDataSet ds = aCntx.GetDataSet(ownerRef, SolutionFactory.START_DATE + "," + SolutionFactory.END_DATE, "");
			if(ds.Count == 0)
				return;

			DateTime ownerStartDate = ds.GetDate(0, SolutionFactory.START_DATE);
			DateTime ownerEndDate = ds.GetDate(0, SolutionFactory.END_DATE );

			if(ownerStartDate == DateTime.MinValue || ownerEndDate == DateTime.MinValue)
				return;

			DateTime srvStartDate = aCntx.GetDateTimeValue(srvRef, SolutionFactory.START_DATE);
			DateTime srvEndDate = aCntx.GetDateTimeValue(srvRef, SolutionFactory.END_DATE );

			// Service start is compared with service end first, then each service date is compared
			// with the owner date on the same side.
			if(srvStartDate > srvEndDate)
			{
				// This exception is raised when the start date is after the end date.
				throw new AlfaSolutionException( SolTr.Translate("The end date of the service should not be after the start date.") );
			}

			if(srvStartDate < ownerStartDate)
			{
				throw new AlfaSolutionException( SolTr.Translate("The Start Date of the service should not be prior to the Start Date of the owner object.") );
			}

			if(srvEndDate > ownerEndDate)
			{
				throw new AlfaSolutionException(SolTr.Translate("The End Date of the service should not be after the End Date of the owner object."));
			}
		}


		/// <summary>
		/// Create a copy of the given application. This method is called when a copy should be modified,
		/// i.e. for delete etc.
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="aPrjRef">The project</param>
		/// <param name="appRef">The source application instance</param>
		/// <param name="solAppRef">The solution application instance</param>
		public static void CreateUpdatingSolutionApplication( IAlfaContext aCntx, AlfaReference aPrjRef, AlfaReference appRef, AlfaReference solAppRef )
		{
			// Copy artifact and object properties
			SolutionFactory.CreateArtifactManager( aCntx ).CopyArtifactProperties( appRef, solAppRef, true );

			// Variant of holds a reference; the copy only gets the Variant flag set, not the
			// reference itself.
			aCntx.CopyInstance( appRef, solAppRef, "ShortName,ICTObject,Domain,Processes,Products,Stereotype" );

			if (!aCntx.GetRefValue( appRef, SolutionFactory.VARIANT_OF ).IsEmpty)
				aCntx.PutValue( solAppRef, SolutionFactory.VARIANT, true );

			// Copies the state, version and dates unchanged, so the updating copy starts with the
			// same life span as the source.
			aCntx.CopyInstance( appRef, solAppRef, "ObjectState,Version,StartDate,EndDate" );

			// Mark it as an updating record
			aCntx.PutValue( solAppRef, SolutionFactory.UPDATING, true );

			// Add relations
			aCntx.AddRelation( solAppRef, SolutionFactory.PROJECT, aPrjRef );
			
			// This object has been modified (updated) in this project
			aCntx.AddRelation( solAppRef, SolutionFactory.BASE, appRef );
		}


		/// <summary>
		/// Copy an application to a solution application object
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="appRef">Reference to the source object</param>
		/// <param name="solAppRef">Reference to the solution object target</param>
		/// <param name="objHash">A (optional) hashtable reference to map respective references</param>
		public static void CopyUpdatingApplication( IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef, Hashtable objHash = null )
		{
			DateTime solStartDate = aCntx.GetDateTimeValue( solAppRef, SolutionFactory.START_DATE );
			DateTime solEndDate = aCntx.GetDateTimeValue( solAppRef, SolutionFactory.END_DATE );
			AlfaReference prjRef = aCntx.GetRefValue(solAppRef, SolutionFactory.PROJECT);

			AlfaInstance appInst = aCntx.GetInstance(appRef);
			AlfaInstance solAppInst = aCntx.GetInstance(solAppRef);

			if (appInst == null )
				throw new AlfaSolutionException( SolTr.Translate("The source application cannot be found."));

			if (solAppInst == null )
				throw new AlfaSolutionException( SolTr.Translate("The solution application cannot be found."));

			// Copy ArchiMate object data
			BusinessObjectManager.CopyObjectData(aCntx, appInst, solAppInst);

			// Copy lifecycle properties
			CopyLifeCycle(aCntx, appInst, solAppInst);

			// Check if the hashtable is prepared
			bool resolveHashTables = false;
			// Only the outermost call creates the map, so interface systems are revised once, at
			// the end, by the call that owns the map.
			if(objHash == null)
			{
				objHash = new Hashtable();
				resolveHashTables = true;
			}
			
			// Put the mapping of the objects
			objHash.Add(appRef, solAppRef);

			AlfaRefArray localComponents = ApplicationManager.GetLocalComponents(aCntx, appRef);
			if(localComponents.Count > 0 )
			{
				AlfaInstRefArray lcInstList = new AlfaInstRefArray(localComponents);
				aCntx.ModelSource.GetInstances(lcInstList);
				lcInstList.RemoveNullInstances();
				AlfaInstArray lcInstListOrig = new AlfaInstArray();
				AlfaInstArray lcInstListSol = new AlfaInstArray();

				// All local components are created and mapped first; component assignments are
				// rescanned in a second pass, once every copy exists.
				for( int i = 0; i < lcInstList.Count; i++ )
				{
					AlfaInstance localCmpInst = lcInstList[i].Instance;
					AlfaInstance solLocalCmpInst = aCntx.CreateInstance(SolutionFactory.SOLUTION_LOCAL_COMPONENT);
					lcInstListOrig.Add(localCmpInst);
					lcInstListSol.Add(solLocalCmpInst);

					// Now copy all properties
					CopyUpdatingLocalComponent(aCntx, prjRef, localCmpInst, solLocalCmpInst, appRef, solAppRef, objHash);

					// Attach the link to the owner
					solLocalCmpInst.PutValue(SolutionFactory.OWNER, solAppRef);
					objHash.Add(localCmpInst.Reference, solLocalCmpInst.Reference);
				}

				for (int i = 0; i < lcInstListOrig.Count; i++)
				{
					RescanAssignedComponents(aCntx, lcInstListOrig[i], lcInstListSol[i], objHash);
				}
			}

			// Get provided business services
			aCntx.CopyInstance(appRef, solAppRef, SolutionFactory.ROUTED_SERVICES);
			AlfaDataSet providedServicesList = BusinessServiceManager.GetObjectProvidedServices( aCntx, appRef );
			for( int i = 0; i < providedServicesList.Count; i++ )
			{
				AlfaInstance bsInst = aCntx.GetInstance(providedServicesList[i].Reference);

				if (bsInst == null)
					continue;
				// Check if this service was already mapped
				if (objHash[bsInst.Reference] != null)
					continue;

				AlfaInstance solBsInst = aCntx.CreateInstance(SolutionFactory.SOLUTION_BUSINESS_SERVICE);

				CopyUpdatingBusinessService(aCntx, prjRef, bsInst, solBsInst);

				// Attach the link to the owner
				solBsInst.PutValue(SolutionFactory.OBJECT, solAppRef);
				solBsInst.PutValue(SolutionFactory.PROVIDER, solAppRef);

				// Add to the list of mapping
				objHash.Add(bsInst.Reference, solBsInst.Reference);
			}

			// Check if the business service contains routed services
			AlfaSql sql = new AlfaSql(SolutionFactory.SOLUTION_BUSINESS_SUPPORT, "BusinessServices");
			// Supports already made in this project for the source application are moved to the
			// copy, and their service links are redirected through the map.
			sql.Where = "(" + AlfaDef.AND + " " + SolutionFactory.PROJECT + " Contains '" + prjRef + "' " + SolutionFactory.OBJECT + " Contains '" + appRef + "')";
			AlfaDataSet serviceDS = aCntx.GetDataSet(sql);
			for (int i = 0; i < serviceDS.Count; i++)
			{
				AlfaReference solObjSupRef = serviceDS[i].Reference;

				aCntx.RemoveRelation(solObjSupRef, SolutionFactory.OBJECT, appRef);
				aCntx.AddRelation(solObjSupRef, SolutionFactory.OBJECT, solAppRef);

				AlfaRefArray routedService = serviceDS.GetRefArray(i, SolutionFactory.BUSINESS_SERVICES);
				for (int j = 0; j < routedService.Count; j++)
				{
					AlfaReference objSupRef = routedService[j];
					AlfaReference busRef = (AlfaReference)objHash[objSupRef];
					// Services with no mapped copy keep their original reference.
					if (busRef != null)
					{
						aCntx.RemoveRelation(solObjSupRef, SolutionFactory.BUSINESS_SERVICES, objSupRef);
						aCntx.AddRelation(solObjSupRef, SolutionFactory.BUSINESS_SERVICES, busRef);
					}
				}
			}

			// Check if the application has business support assigned
			AlfaRefArray objBsList = BusinessSupportManager.GetObjectBusinessSupport(aCntx, appRef );
			if (objBsList.Count > 0)
			{
				AlfaInstRefArray busRefs = new AlfaInstRefArray(objBsList);
				aCntx.ModelSource.GetInstances(busRefs);
				busRefs.RemoveNullInstances();

				for (int i = 0; i < busRefs.Count; i++)
				{
					AlfaInstance insBus = busRefs[i].Instance;
					AlfaInstance solBisSup = aCntx.CreateInstance(SolutionFactory.SOLUTION_BUSINESS_SUPPORT);

					// Copy any standard artifact properties
					SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(insBus, solBisSup, false);

					// Copy any standard InStep properties
					aCntx.ModelSource.CopyInstancePublicProperties(insBus, solBisSup);

					// Copy any ArchiMate properties
					aCntx.ModelSource.CopyInstance(insBus, solBisSup, "StartDate,EndDate,ObjectState");

					// Copy any ArchiMate properties
					aCntx.ModelSource.CopyInstance(insBus, solBisSup, "Relevance,Aspects");
					// Copy the geometry
					aCntx.ModelSource.CopyInstance(insBus, solBisSup, "XObject,YObject");


					aCntx.AddRelation(solBisSup.Reference, SolutionFactory.OBJECT, solAppRef);
					aCntx.AddRelation(solBisSup.Reference, SolutionFactory.PROJECT, prjRef);
					aCntx.AddRelation(solBisSup, SolutionFactory.BASE, insBus);

					CopyLifeCycle(aCntx, insBus, solBisSup);

					// Add any mapping
					AlfaRefArray busSerArr = aCntx.GetRefArrayValue(insBus, SolutionFactory.BUSINESS_SERVICES);
					for(int j = 0; j < busSerArr.Count; j++)
					{
						// Only services mapped in this call or an earlier one are linked; unmapped
						// services are skipped.
						AlfaReference solBusRef = (AlfaReference)objHash[busSerArr[j]];
						if(solBusRef == null)
							continue; // Not a referenced business service
								
						aCntx.AddRelation(solBisSup.Reference, SolutionFactory.BUSINESS_SERVICES, solBusRef);
					}

					solBisSup.PutValue(SolutionFactory.UPDATING, true );
				}
			}

			// Copy platform
			AlfaReference platformRef = aCntx.GetRefValue(appRef, SolutionFactory.PLATFORM );
			if(!platformRef.IsEmpty)
			{
				CopyPlatform( aCntx, prjRef, solAppRef, platformRef );
			}

			// Get the solution flows related to this application (transactional or updating ones)
			AlfaDataSet solFlowsDS = GetTransactionalSolutionFlows( aCntx, prjRef, appRef );
			TransferSolutionFlows( aCntx, solFlowsDS, appRef, solAppRef, objHash );				// Transfer all flows to relate to the solution application


			// Check what connections restdata have to copied
			int appCID = aCntx.GetClassId( SolutionFactory.APPLICATION );
			int perCID = aCntx.GetClassId( SolutionFactory.PERIPHERAL );
			// Get software objects
			sql = new AlfaSql(SolutionFactory.PROJECT_ARCH, "Object");
			// Candidate software objects are the project's applications and peripherals;
			// connections between them are scanned below.
			sql.Where = "(" + AlfaDef.AND + " " + SolutionFactory.PROJECT + " CONTAINS '" + prjRef + "' (" + AlfaDef.OR + " " + SolutionFactory.OBJECT + " " + AlfaDef.TYPEOF + " '" + appCID + "' " + SolutionFactory.OBJECT + " " + AlfaDef.TYPEOF + " '" + perCID + "'))";
			AlfaRefArray swObjList = aCntx.GetDataSet( sql ).GetColumnRefArray( SolutionFactory.OBJECT );

			ObjectConnectionArray conList = ApplicationManager.GetConnectionsBetweenObjects( aCntx, swObjList, SolutionFactory.INFORMATION_FLOW );
			RefHashArray systemCons = ApplicationManager.GetInterfaceSystemConnections( aCntx, appRef );
			int solAppID = aCntx.GetClassId(SolutionFactory.SOLUTION_APPLICATION );

			/*
			* Note that this routine is supporting only transaction which requires
			* the connection objects
			*/
			for (int i = 0; i < conList.Count; i++)
			{
				ObjectConnection con = conList[i];

				// Takes flows that touch the source directly, or that are reached through its
				// interface systems.
				if (con.fromRef.Equals(appRef) || con.toRef.Equals(appRef) || systemCons.Contains(con.conRef) )
				{

					// Check if these connections have been already copied during the transaction creation
					bool copyCon = true;
					// A flow already present as a solution flow, either updating or deleted, is
					// not copied again.
					for (int j = 0; j < solFlowsDS.Count; j++)
					{
						if (solFlowsDS.GetReference(j, SolutionFactory.BASE).Equals(con.conRef))
						{
							// If the object exist and updated, then ignore it
							if (solFlowsDS.GetBool( j, SolutionFactory.UPDATING ))
							{
								copyCon = false;
								break;
							}

							// The object has been deleted and ignored
							if (solFlowsDS.GetBool( j, SolutionFactory.DELETED ))
							{
								copyCon = false;
								break;
							}
						}
					}

					if (!copyCon)
						continue;


					AlfaInstance solCon = CopyUpdatingConnection(aCntx, prjRef, con.conRef, appRef, solAppRef, objHash);
					
					// Mark it
					solCon.PutValue(SolutionFactory.UPDATING, true );
				}
			} // Loop of the all connection of the source application

			// Ensure all interface systems are correctly connected once
			if (resolveHashTables)
			{
				ReviseTransactionInterfaceSystems( aCntx, prjRef, objHash );
			}
		}


		/// <summary>
		/// Create a copy of the given component. This method is called when a copy should be modified,
		/// i.e. for delete etc.
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="aSolRef">The project</param>
		/// <param name="appRef">The source component instance</param>
		/// <param name="solAppRef">The solution component instance</param>
		public static void CreateUpdatingSolutionComponent( IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaReference solAppRef )
		{
			// Copy artifact and object properties
			SolutionFactory.CreateArtifactManager( aCntx ).CopyArtifactProperties( appRef, solAppRef, true );

			// Unlike the application copy, Vendor is copied here, and there is no Variant flag.
			aCntx.CopyInstance( appRef, solAppRef, "ShortName,ICTObject,Domain,Processes,Products,Vendor,Stereotype" );

			aCntx.CopyInstance( appRef, solAppRef, "ObjectState,Version,StartDate,EndDate" );

			// Mark it as an updating record
			aCntx.PutValue( solAppRef, SolutionFactory.UPDATING, true );

			// Add relations
			aCntx.AddRelation( solAppRef, SolutionFactory.PROJECT, aSolRef );

			// This object has been modified (updated) in this project
			aCntx.AddRelation( solAppRef, SolutionFactory.BASE, appRef );
		}


		/// <summary>
		/// Copy a component to a solution component object
		/// </summary>
		/// <param name="aCntx">The context</param>
		/// <param name="appRef">Reference to the source component</param>
		/// <param name="solAppRef">Reference to the solution component target</param>
		/// <param name="objHash">A (optional) hashtable reference to map respective references</param>
		public static void CopyUpdatingComponent( IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef, Hashtable objHash = null )
		{
			DateTime solStartDate = aCntx.GetDateTimeValue( solAppRef, SolutionFactory.START_DATE );
			DateTime solEndDate = aCntx.GetDateTimeValue( solAppRef, SolutionFactory.END_DATE );
			AlfaReference prjRef = aCntx.GetRefValue(solAppRef, SolutionFactory.PROJECT);

			AlfaInstance appInst = aCntx.GetInstance(appRef);
			AlfaInstance solAppInst = aCntx.GetInstance(solAppRef);

			if (appInst == null )
				throw new AlfaSolutionException( SolTr.Translate("The source component cannot be found."));

			if (solAppInst == null )
				throw new AlfaSolutionException( SolTr.Translate("The solution component cannot be found."));

			// Copy ArchiMate object data
			BusinessObjectManager.CopyObjectData(aCntx, appInst, solAppInst);

			// Copy lifecycle properties
			CopyLifeCycle(aCntx, appInst, solAppInst);

			// Check if the hashtable is prepared
			bool resolveHashTables = false;
			if(objHash == null)
			{
				objHash = new Hashtable();
				resolveHashTables = true;
			}
			
			// Put the mapping of the objects
			objHash.Add(appRef, solAppRef);


			AlfaInstRefArray appsInArr = null;
			// Same two-pass local component copy as for applications.
			AlfaRefArray solComponents = ApplicationManager.GetLocalComponents(aCntx, appRef);
			if(solComponents.Count > 0 )
			{
				appsInArr = new AlfaInstRefArray(solComponents);
				aCntx.ModelSource.GetInstances(appsInArr);
				appsInArr.RemoveNullInstances();
				AlfaInstArray lcInstListOrig = new AlfaInstArray();
				AlfaInstArray lcInstListNew = new AlfaInstArray();

				for( int i = 0; i < appsInArr.Count; i++ )
				{
					AlfaInstance localCmpInst = appsInArr[i].Instance;
					AlfaInstance solLocalCmpInst = aCntx.CreateInstance(SolutionFactory.SOLUTION_LOCAL_COMPONENT);
					lcInstListOrig.Add(localCmpInst);
					lcInstListNew.Add(solLocalCmpInst);

					// Now copy all properties
					CopyUpdatingLocalComponent(aCntx, prjRef, localCmpInst, solLocalCmpInst, appRef, solAppRef, objHash);

					// Attach the link to the owner
					solLocalCmpInst.PutValue(SolutionFactory.OWNER, solAppRef );
					objHash.Add(localCmpInst.Reference, solLocalCmpInst.Reference);
				}

				for (int i = 0; i < lcInstListOrig.Count; i++)
				{
					RescanAssignedComponents(aCntx, lcInstListOrig[i], lcInstListNew[i], objHash);
				}
			}

			// Get provided business services
			AlfaDataSet providedServicesList = BusinessServiceManager.GetObjectProvidedServices( aCntx, appRef );
			for( int i = 0; i < providedServicesList.Count; i++ )
			{
				AlfaInstance bsInst = aCntx.GetInstance(providedServicesList[i].Reference);

				if (bsInst == null)
					continue;
				// Check if this service was already mapped
				if (objHash[bsInst.Reference] != null)
					continue;

				AlfaInstance solBsInst = aCntx.CreateInstance(SolutionFactory.SOLUTION_BUSINESS_SERVICE);
				CopyUpdatingBusinessService(aCntx, prjRef, bsInst, solBsInst);
				// Unlike the application copy, ArchiMate object data is also copied onto the new
				// service.
				BusinessObjectManager.CopyObjectData(aCntx, bsInst, solBsInst);

				// Attach the link to the owner
				solBsInst.PutValue(SolutionFactory.OBJECT, solAppRef);
				solBsInst.PutValue(SolutionFactory.PROVIDER, solAppRef);

				// Add to the list of mapping
				objHash.Add(bsInst.Reference, solBsInst.Reference);
			}

			// Copy technology services
			solComponents = aCntx.GetRefArrayValue(appRef, SolutionFactory.SERVICES);

			appsInArr = new AlfaInstRefArray(solComponents);
			// Uses actual instances for the technology services, while local components use
			// GetInstances.
			aCntx.ModelSource.GetActualInstances(appsInArr);
			appsInArr.RemoveNullInstances();

			string planState = ObjectStateManager.GetPlanStateName(aCntx);

			for( int i = 0; i < appsInArr.Count; i++ )
			{
				AlfaInstance obsSer = appsInArr[i].Instance;
				AlfaInstance solTechSer = aCntx.CreateInstance( "SolutionService" );

				// For example version "3.1" becomes "3.1 Plan"; the copy is put in the plan state.
				string version = aCntx.GetStrValue(obsSer, SolutionFactory.VERSION) + " Plan";
				aCntx.PutValue(solTechSer, SolutionFactory.VERSION, version);
				aCntx.PutValue(solTechSer, SolutionFactory.OBJECT_STATE, planState);

				// Copy the properties directly
				CopyTechnicalService( aCntx, prjRef, obsSer, solTechSer, objHash);

				// Now add the mapping
				objHash.Add(obsSer.Reference, solTechSer.Reference);

				// Add components service relation
				aCntx.AddRelation(solAppRef, SolutionFactory.SERVICES,  solTechSer.Reference);

				// Put the owner record
				aCntx.AddRelation(solTechSer.Reference, SolutionFactory.OWNER,  solAppRef);
			}

			// Copy the mapping of the supported technology services
			CopyTechServiceMapping(aCntx, objHash, objHash);

			// Copy platform
			AlfaReference platformRef = aCntx.GetRefValue(appRef, SolutionFactory.PLATFORM );
			if(!platformRef.IsEmpty)
			{
				CopyPlatform( aCntx, prjRef, solAppRef, platformRef );
			}

			// Transfer the flows with transactions
			AlfaDataSet solFlowsDS = GetTransactionalSolutionFlows( aCntx, prjRef, appRef );
			TransferSolutionFlows( aCntx, solFlowsDS, appRef, solAppRef, objHash );				// Transfer all flows to relate to the solution application

			// Check what connections restdata have to copied
			int cmpCID = aCntx.GetClassId( SolutionFactory.COMPONENT );
			// Get software objects
			AlfaSql sql = new AlfaSql(SolutionFactory.PROJECT_ARCH, "Object");
			// Unlike the application copy, only components of the project are scanned here, not
			// peripherals.
			sql.Where = "(" + AlfaDef.AND + " " + SolutionFactory.PROJECT + " CONTAINS '" + prjRef + "' " + SolutionFactory.OBJECT + " " + AlfaDef.TYPEOF + " '" + cmpCID + "')";
			AlfaRefArray swObjList = aCntx.GetDataSet( sql ).GetColumnRefArray( SolutionFactory.OBJECT );

			ObjectConnectionArray conList = ApplicationManager.GetConnectionsBetweenObjects( aCntx, swObjList, SolutionFactory.INFORMATION_FLOW );
			RefHashArray systemCons = ApplicationManager.GetInterfaceSystemConnections(aCntx, appRef);
			int solAppID = aCntx.GetClassId(SolutionFactory.SOLUTION_COMPONENT );

			/*
			* Note that this routine is supporting only transaction which requires
			* the connection objects
			*/
			for (int i = 0; i < conList.Count; i++)
			{
				ObjectConnection con = conList[i];

				if (con.fromRef.Equals(appRef) || con.toRef.Equals(appRef) || systemCons.Contains(con.conRef))
				{
					// Check if these connections have been already copied during the transaction creation
					bool copyCon = true;
					for (int j = 0; j < solFlowsDS.Count; j++)
					{
						if (solFlowsDS.GetReference(j, SolutionFactory.BASE).Equals(con.conRef))
						{
							// If the object exist and updated, then ignore it
							if (solFlowsDS.GetBool( j, SolutionFactory.UPDATING ))
							{
								copyCon = false;
								break;
							}

							// The object has been deleted and ignored
							if (solFlowsDS.GetBool( j, SolutionFactory.DELETED ))
							{
								copyCon = false;
								break;
							}
						}
					}

					if (!copyCon)
						continue;


					AlfaInstance solCon = CopyUpdatingConnection(aCntx, prjRef, con.conRef, appRef, solAppRef, objHash);
					
					// Mark it
					solCon.PutValue(SolutionFactory.UPDATING, true );
				}
			} // Loop of the all connection of the source application

			// Interface systems are revised only by the call that created the map.
			if (resolveHashTables)
			{
				ReviseTransactionInterfaceSystems(aCntx, prjRef, objHash);
			}
		}
	}
}
