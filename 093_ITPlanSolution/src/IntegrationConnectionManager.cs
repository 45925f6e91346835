/*
 * Records which integration connections an object is linked to, as usage instances holding the
 * connection, the object, an external ID and a master flag. CreateUsageInstance builds one usage
 * through context relations and values. CreateUsageInstances_Bulk reserves ids and inserts a whole
 * batch into the database in one call. The queries return typed usage lists, a yes/no check, or a
 * data set with translated column captions for display. IntegrationConnectionUsageArray adds
 * in-memory lookups over those lists.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class IntegrationConnectionManager
	{
		/// <summary>
		/// The class name is used both to create usage instances and as the class queried by every
		/// method here.
		/// </summary>
		public const string CLASS_USAGE	= "IntegrationConnectionUsage";

		//-------------------------------------------------------
		public static AlfaInstance CreateUsageInstance(IAlfaContext aCntx,AlfaReference objRef,AlfaReference connRef,
			string extID = "",bool bMasterRepositoryRecord = false)
		{

			AlfaInstance anInst		= aCntx.CreateInstance(CLASS_USAGE);

			// A failed creation shows up as a null instance and is turned into an exception here.
			if(anInst == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create an object of the class {0}"),CLASS_USAGE));

			aCntx.AddRelation(anInst.Reference,"Connection",connRef);
			aCntx.AddRelation(anInst.Reference,"Object",objRef);
            // Name is copied from the connection and Type holds the connection's class name, so a
            // usage can be listed without reading its connection.
            string connectionName = aCntx.GetStrValue(connRef, "Name");
            aCntx.PutValue(anInst.Reference,"Name",connectionName);
			string connClass		= aCntx.GetClassName(connRef);
			aCntx.PutValue(anInst.Reference,"Type",connClass);
			aCntx.PutValue(anInst.Reference,"ExternalID",extID);
			aCntx.PutValue(anInst.Reference,"IsMasterRepositoryRecord",bMasterRepositoryRecord);

			return anInst;
		}

		//----------------------------------------------------------------------
		public static IntegrationConnectionUsageArray GetObjectConnections(IAlfaContext aCntx,AlfaReference objRef)
		{
			AlfaSql sql = new AlfaSql(CLASS_USAGE,"Connection,ExternalID,IsMasterRepositoryRecord","");
			// Rows are matched on Object alone. ConnectionClass is then looked up with one context
			// call per row.
			sql.Where = "Object = " + objRef.ToSqlString();

			AlfaDataSet ds = aCntx.GetDataSet(sql);

			// The capacity is preset to the row count; Add still grows the list.
			IntegrationConnectionUsageArray tmp = new IntegrationConnectionUsageArray(ds.Count);

			for(int i = 0 ; i < ds.Count ; i++)
			{
				IntegrationConnectionUsage usage = new IntegrationConnectionUsage();
				usage.Reference = ds[i].Reference;
				usage.Object = objRef;
				usage.Connection = ds.GetReference(i,"Connection");
				usage.ConnectionClass = aCntx.GetClassName(usage.Connection);
				usage.ExternalID = ds.GetString(i,"ExternalID");
				usage.IsMaster = ds.GetBool(i,"IsMasterRepositoryRecord");
				tmp.Add(usage);
			}

			return tmp;
		}

		//----------------------------------------------------------------------
		public static IntegrationConnectionUsageArray GetObjectConnections(IAlfaContext aCntx,AlfaReference objRef,string connClass)
		{
			AlfaClass	UsageClass			= aCntx.FindClassByName(connClass);
			
			if(UsageClass == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Class not found {0}."),connClass));

			AlfaSql sql = new AlfaSql(CLASS_USAGE,"Name,Connection,ExternalID,IsMasterRepositoryRecord","");
			// The TYPEOF filter narrows the query. The loop below then keeps only rows whose
			// connection's ClassId equals the class id exactly, so anything else TYPEOF matches is
			// dropped.
			sql.Where = $"(AND Object = {objRef.ToSqlString()} Connection TYPEOF '{UsageClass.Id}')";

			AlfaDataSet ds = aCntx.GetDataSet(sql);

			IntegrationConnectionUsageArray tmp = new IntegrationConnectionUsageArray(ds.Count);

			for(int i = 0 ; i < ds.Count ; i++)
			{
				if(ds.GetReference(i,"Connection").ClassId == UsageClass.Id)
				{
					IntegrationConnectionUsage usage = new IntegrationConnectionUsage();
					usage.Reference = ds[i].Reference;
					usage.Object = objRef;
					usage.Connection = ds.GetReference(i,"Connection");
					// The caller's class name is stored as given instead of being read back from
					// the connection.
					usage.ConnectionClass = connClass;
					usage.ExternalID = ds.GetString(i,"ExternalID");
					usage.Name = ds.GetString(i,"Name");
					usage.IsMaster  = ds.GetBool(i,"IsMasterRepositoryRecord");
					tmp.Add(usage);
				}
			}

			return tmp;
		}

		//----------------------------------------------------------------------
		public static bool IsObjectConnected(IAlfaContext aCntx,AlfaReference objRef,string connClass)
		{
			AlfaClass	UsageClass			= aCntx.FindClassByName(connClass);
			
			if(UsageClass == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Class not found {0}."),connClass));

			// Uses the same filter as GetObjectConnections but makes no exact ClassId check, so
			// any row the TYPEOF filter returns counts as connected.
			AlfaSql sql = new AlfaSql(CLASS_USAGE,"Name,Connection,ExternalID","");
			sql.Where = $"(AND Object = {objRef.ToSqlString()} Connection TYPEOF '{UsageClass.Id}')";

			AlfaDataSet ds = aCntx.GetDataSet(sql);
			
			return ds.Count > 0;
		}

		//----------------------------------------------------------------------
		public static AlfaDataSet CreateObjectConnectionDataSet(IAlfaContext aCntx,AlfaReference objRef)
		{
			AlfaSql sql = new AlfaSql(CLASS_USAGE,
				"Name,Type,ExternalID,IsMasterRepositoryRecord","Name,Type,ExternalID");
			sql.Where = "Object = " + objRef.ToSqlString();

			AlfaDataSet ds = aCntx.GetDataSet(sql);

			// A new Info replaces whatever the data set carried. It maps a translated caption to
			// each column index for display.
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Name"),ds.GetColIndex("Name"));
			ds.Info.CreateColInfo(SolTr.Translate("Type"),ds.GetColIndex("Type"));
			ds.Info.CreateColInfo(SolTr.Translate("External ID"),ds.GetColIndex("ExternalID"));
			ds.Info.CreateColInfo(SolTr.Translate("Master Repository Record"),ds.GetColIndex("IsMasterRepositoryRecord"));

			return ds;
		}

        
        //----------------------------------------------------------------------
        public static void CreateUsageInstances_Bulk(IAlfaContext aCntx, IntegrationConnectionUsageArray array)
        {
            // The usage class is needed here because ids for the whole batch are reserved up
            // front.
            AlfaClass UsageClass = aCntx.FindClassByName(CLASS_USAGE);

            if (UsageClass == null)
            {
                throw new AlfaSolutionException(String.Format(SolTr.Translate("Class {0} not found"), CLASS_USAGE));
            }

			AlfaInstArray instArr = new AlfaInstArray(array.Count);
            // One id per element of the array is reserved before the instances are created in the
            // loop.
            aCntx.ModelSource.ReserveInstanceId(UsageClass, array.Count);

            for (int i = 0; i < array.Count; i++)
            {
                AlfaInstance anInst = aCntx.CreateInstance(CLASS_USAGE);
                if (anInst == null)
                {
                    throw new AlfaSolutionException(
                        String.Format(SolTr.Translate("Cannot create an object of the class {0}"), CLASS_USAGE));
                }

                IntegrationConnectionUsage usage = array[i];
                aCntx.PutValue(anInst.Reference, "Name", usage.Name);
                aCntx.PutValue(anInst.Reference, "Type", usage.ConnectionClass);
                aCntx.PutValue(anInst.Reference, "Connection", usage.Connection);
                aCntx.PutValue(anInst.Reference, "Object", usage.Object);
                aCntx.PutValue(anInst.Reference, "ExternalID", usage.ExternalID);
                aCntx.PutValue(anInst.Reference, "IsMasterRepositoryRecord", usage.IsMaster);
                // UseCase is written only on this path; CreateUsageInstance leaves it unset.
                aCntx.PutValue(anInst.Reference, "UseCase", usage.UseCase);
				// Each caller-owned usage gets its new reference written back, so after the call
				// every element of the array identifies its stored instance.
				usage.Reference = anInst.Reference;

				instArr.Add(anInst);
            }
			// Instances are freed after insertion only when no database transaction is open.
			bool freeInstances = !aCntx.ModelSource.DB.IsInTransaction;
            aCntx.ModelSource.InsertInstancesIntoDatabase(instArr, freeInstances);
        }
	}

	//***********************************************************************************
	public class IntegrationConnectionUsage
	{
		/// <summary>
		/// Stays Empty until the usage is read from or inserted into the model.
		/// </summary>
		public AlfaReference	Reference				= AlfaReference.Empty;

		public AlfaReference	Connection				= AlfaReference.Empty;
		public string			ConnectionClass			= "";

		public AlfaReference	Object					= AlfaReference.Empty;
		public string			ExternalID				= "";
		public string			Name					= "";
		/// <summary>
		/// Defaults to false unless set.
		/// </summary>
		public bool				IsMaster;
		public string			UseCase = "";
	}

	//***********************************************************************************
	public class IntegrationConnectionUsageArray : List<IntegrationConnectionUsage>
	{
		//----------------------------------------------------------------------
		public IntegrationConnectionUsageArray() : base() {}
		/// <summary>
		/// Preallocates capacity only; the list starts empty.
		/// </summary>
		public IntegrationConnectionUsageArray(int iCount) : base(iCount) {}
		public IntegrationConnectionUsageArray(List<IntegrationConnectionUsage> array) : base(array) {}

		//----------------------------------------------------------------------
		public IntegrationConnectionUsage FindUsageByConnection(AlfaReference connRef)
		{
			// Returns the first usage for the connection, or null if none matches.
			IntegrationConnectionUsage usage = 
				this.Find(usage1 => usage1.Connection.Equals(connRef));

			return usage;
		}
		//----------------------------------------------------------------------
		public IntegrationConnectionUsageArray FindUsagesByConnection(AlfaReference connRef)
		{
			// Returns a new list, possibly empty; later changes to it do not affect this one.
			IntegrationConnectionUsageArray array = 
				new IntegrationConnectionUsageArray(this.FindAll(usage => usage.Connection.Equals(connRef)));

			return array;
		}

		//----------------------------------------------------------------------
		public IntegrationConnectionUsageArray FindByObject(AlfaReference objRef)
		{
			IntegrationConnectionUsageArray usage = 
				new IntegrationConnectionUsageArray(this.FindAll(usage1 => usage1.Object.Equals(objRef)));

			return usage;
		}

		//----------------------------------------------------------------------
		public IntegrationConnectionUsageArray FindByObject(string connClass)
		{
			// Matches on ConnectionClass using ordinal string equality, not on the object.
			IntegrationConnectionUsageArray usage = 
				new IntegrationConnectionUsageArray(this.FindAll(usage1 => usage1.ConnectionClass.Equals(connClass)));

			return usage;
		}
		//----------------------------------------------------------------------
		public IntegrationConnectionUsage FindMaster()
		{
			// Returns the first usage flagged as master, or null.
			return Find(usage => usage.IsMaster);
		}

		//----------------------------------------------------------------------
		public AlfaRefArray GetConnectionReferences()
		{
			// Keeps list order and any duplicate connections.
			AlfaRefArray aRefArr = new AlfaRefArray();
			for(int i = 0;i < Count;i++)
				aRefArr.Add(this[i].Connection);

			return aRefArr;
		}
	}
}
