/*
 * Design-time migration steps: every public method is tagged as an OnExecuteDesignScript handler
 * and receives a design helper whose model source it works on. UpdateBuckets and UpdateCurrency
 * change the metamodel by creating a class or renaming properties and then save it; UpdateBuckets
 * also copies existing project-to-bucket links into the new class. MigrateToMultiCurrency creates
 * one default currency instance and writes its reference into null CURRENCY columns of several
 * tables. UpdateToBeArchitecture fills PROJECT columns of solution tables from related objects
 * with SQL chosen per database driver. RemoveInvalidAsIsArchitectureDiagramRelations deletes
 * 'Diagrams' relations whose source is not the target diagram's MASTEROBJECT.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanMigration
{
	[AlfaClass("ScriptHandler")]
	public class ProjectManagementMigration : AlfaExecutable
	{
		/// <summary>
		/// Everything runs only while ProjectBucketAllocation does not exist, so once the class is
		/// created a later run does nothing, including the ITResource rename in the same block. The
		/// metamodel is saved before any data is read or written.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateBuckets(AlfaMMDesignHelper aHelper)
		{
			AlfaModelSource ms = aHelper.MS;
			AlfaClass projBucketsCl = ms.FindClassByName("ProjectBucketAllocation");

			if (projBucketsCl == null)
			{
				aHelper.CreateClass("ProjectBucketAllocation", true);
				// The class is looked up again after CreateClass because the AlfaClass is needed
				// for reserving ids and creating instances.
				projBucketsCl = ms.FindClassByName("ProjectBucketAllocation");
				aHelper.RenameClassProperty("ITResource", "Amount", "Count");

				aHelper.SaveMetaModel();

				// Only projects with a non-null BUCKET are read, and each returned row becomes one
				// allocation instance linking PRJ to BKT.
				string selSql = "SELECT REFSTR PRJ,BUCKET BKT FROM PROJECT WHERE BUCKET IS NOT NULL";
				var projBuckets = Cntx.ModelSource.GetDataSetSql(selSql);

				// With no rows the method returns here, but the new class, the rename and the
				// saved metamodel remain in place.
				if (AlfaDataSet.IsNullOrEmpty(projBuckets))
					return;

				// A block of Count + 1 ids is reserved and nextId is its first id; the loop uses
				// Count of them. For 3 rows, ids nextId, nextId+1 and nextId+2 are assigned.
				int nextId = ms.ReserveInstanceId(projBucketsCl, projBuckets.Count + 1);
				// succ becomes true only after every instance is created, so an exception mid-loop
				// reaches finally with false and the transaction is ended unsuccessfully.
				bool succ = false;
				Cntx.StartTransaction();

				try
				{
					for (int i = 0; i < projBuckets.Count; i++)
					{
						var inst = ms.CreateInstance(projBucketsCl, nextId++);
						inst.PutValue("Project", projBuckets.GetReference(i, "PRJ"));
						inst.PutValue("Bucket", projBuckets.GetReference(i, "BKT"));
						// Every copied row gets the same Allocation of 100, whatever its project
						// or bucket.
						inst.PutValue("Allocation", 100);
					}
					succ = true;
				}
				finally
				{
					ms.Context.EndTransaction(succ);
				}
			}
		}

		/// <summary>
		/// Renames Currency to CurrencyCode on ContractPayment and ContractBase and saves the
		/// metamodel; no data rows are touched here.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateCurrency(AlfaMMDesignHelper aHelper)
		{
			aHelper.RenameClassProperty("ContractPayment", "Currency", "CurrencyCode");
			aHelper.RenameClassProperty("ContractBase", "Currency", "CurrencyCode");
			
			aHelper.SaveMetaModel();
		}

		/// <summary>
		/// Uses two transactions in sequence: the first creates the currency instance and captures
		/// its reference; the second backfills tables with it. If the first throws, the exception
		/// leaves the method and the second is never started.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateToMultiCurrency(AlfaMMDesignHelper aHelper)
		{
			AlfaModelSource ms = aHelper.MS;

			AlfaClass monetaryUnitCl = ms.FindClassByName("Currency");

			var unitMngr = new AlfaCustomUnitManager();
			unitMngr.Init(ms);
			string mu = unitMngr.MonetaryUnit;

			// A null or empty monetary unit ends the method before any instance or table is
			// changed.
			if (string.IsNullOrEmpty(mu))
				return;

			AlfaReference muRef = AlfaReference.Empty;

			bool succ = false;
			Cntx.StartTransaction();

			try
			{
				// Name, Code and Symbol all receive the same monetary unit string, and the
				// instance is flagged as the default.
				var inst = ms.CreateInstance(monetaryUnitCl);
				inst.PutValue("Name", mu);
				inst.PutValue("Code", mu);
				inst.PutValue("Symbol", mu);
				inst.PutValue("EBC", true);
				inst.PutValue("IsDefault", true);

				muRef = inst.Reference;
				succ = true;
			}
			finally
			{
				ms.Context.EndTransaction(succ);
			}

			succ = false;
			Cntx.StartTransaction();

			try
			{
				// The reference is formatted into each statement's literal through string.Format.
				// Only rows whose CURRENCY is NULL change, so currencies already set stay as they
				// are.
				var ns = new AlfaNativeSql(string.Format("UPDATE BUDGETVALUE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE SKILLREQUEST SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE CASHOUTVALUE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE SPENDLIMIT SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE ITRESOURCE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE PROJECT SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE PROJECTTEMPLATE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE COSTCENTRE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);
				ns = new AlfaNativeSql(string.Format("UPDATE PROJECTGROUP SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", muRef));
				Cntx.ModelSource.ExecuteCommandSql(ns);

				succ = true;
			}
			finally
			{
				ms.Context.EndTransaction(succ);
			}
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateToBeArchitecture(AlfaMMDesignHelper aHelper)
		{
			AlfaModelSource ms = aHelper.MS;

			// SQL Server gets UPDATE ... FROM join syntax; every other driver gets a correlated
			// subquery. The subquery form has no outer WHERE, so it assigns every row, taking NULL
			// where no match is found.
			bool isMS = ms.DB.DriverType == AlfaDbDriverType.SqlServer;
			string sqlConstr;

			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONLOCALCOMPONENT SET PROJECT = SOLUTIONAPPLICATION.PROJECT FROM SOLUTIONAPPLICATION WHERE SOLUTIONLOCALCOMPONENT.OWNER = SOLUTIONAPPLICATION.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONLOCALCOMPONENT SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONAPPLICATION SA WHERE SLC.OWNER = SA.REFSTR)";

			// Statements run in a fixed order. Later ones read PROJECT values written by earlier
			// ones, and a later statement on the same table takes precedence where it matches.
			ms.ExecuteNativeSqlDirect(sqlConstr , true);

			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONLOCALCOMPONENT SET PROJECT = SOLUTIONCOMPONENT.PROJECT FROM SOLUTIONCOMPONENT WHERE SOLUTIONLOCALCOMPONENT.OWNER = SOLUTIONCOMPONENT.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONLOCALCOMPONENT SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONCOMPONENT SA WHERE SLC.OWNER = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONPLATFORM SET PROJECT = SOLUTIONAPPLICATION.PROJECT FROM SOLUTIONAPPLICATION WHERE SOLUTIONPLATFORM.OBJECT = SOLUTIONAPPLICATION.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONPLATFORM SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONAPPLICATION SA WHERE SLC.OBJECT = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);


			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONPLATFORM SET PROJECT = SOLUTIONCOMPONENT.PROJECT FROM SOLUTIONCOMPONENT WHERE SOLUTIONPLATFORM.OBJECT = SOLUTIONCOMPONENT.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONPLATFORM SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONCOMPONENT SA WHERE SLC.OBJECT = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);


			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SET PROJECT = SOLUTIONCOMPONENT.PROJECT FROM SOLUTIONCOMPONENT WHERE SOLUTIONBUSINESSSERVICE.PROVIDER = SOLUTIONCOMPONENT.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONCOMPONENT SA WHERE SLC.PROVIDER = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SET PROJECT = SOLUTIONAPPLICATION.PROJECT FROM SOLUTIONAPPLICATION WHERE SOLUTIONBUSINESSSERVICE.PROVIDER = SOLUTIONAPPLICATION.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONAPPLICATION SA WHERE SLC.PROVIDER = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			// Reads SOLUTIONLOCALCOMPONENT.PROJECT, which the first two statements have just
			// filled, so these must stay after them.
			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SET PROJECT = SOLUTIONLOCALCOMPONENT.PROJECT FROM SOLUTIONLOCALCOMPONENT WHERE SOLUTIONBUSINESSSERVICE.PROVIDER = SOLUTIONLOCALCOMPONENT.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONBUSINESSSERVICE SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONLOCALCOMPONENT SA WHERE SLC.PROVIDER = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			// Business data reaches its owning application through BUSINESSDATAUSAGE, with OBJECT
			// pointing at the user and DATA at the business data row. DISTINCT in the subquery
			// collapses several usages that share one project into a single value.
			if (isMS) // MS
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SET PROJECT = SOLUTIONAPPLICATION.PROJECT FROM SOLUTIONAPPLICATION, BUSINESSDATAUSAGE
							 WHERE SOLUTIONAPPLICATION.REFSTR = BUSINESSDATAUSAGE.OBJECT AND SOLUTIONBUSINESSDATA.REFSTR = BUSINESSDATAUSAGE.DATA";
			else
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SBD1 SET PROJECT = (select distinct SA.PROJECT 
                              FROM BUSINESSDATAUSAGE BDU, SOLUTIONAPPLICATION SA, SOLUTIONBUSINESSDATA SBD
                              where SA.REFSTR = BDU.OBJECT AND SBD.REFSTR = BDU.DATA AND SBD1.REFSTR =SBD.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			if (isMS) // MS
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SET PROJECT = SOLUTIONCOMPONENT.PROJECT FROM SOLUTIONCOMPONENT, BUSINESSDATAUSAGE
					       WHERE SOLUTIONCOMPONENT.REFSTR = BUSINESSDATAUSAGE.OBJECT AND SOLUTIONBUSINESSDATA.REFSTR = BUSINESSDATAUSAGE.DATA";
			else
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SBD1 SET PROJECT = (select distinct SA.PROJECT 
                              FROM BUSINESSDATAUSAGE BDU, SOLUTIONCOMPONENT SA, SOLUTIONBUSINESSDATA SBD
                              where SA.REFSTR = BDU.OBJECT AND SBD.REFSTR = BDU.DATA AND SBD1.REFSTR = SBD.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			if (isMS) // MS
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SET PROJECT = SOLUTIONLOCALCOMPONENT.PROJECT FROM SOLUTIONLOCALCOMPONENT, BUSINESSDATAUSAGE
							 WHERE SOLUTIONLOCALCOMPONENT.REFSTR = BUSINESSDATAUSAGE.OBJECT AND SOLUTIONBUSINESSDATA.REFSTR = BUSINESSDATAUSAGE.DATA";
			else
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SBD1 SET PROJECT = (select distinct SA.PROJECT 
                              FROM BUSINESSDATAUSAGE BDU, SOLUTIONLOCALCOMPONENT SA, SOLUTIONBUSINESSDATA SBD
                              where SA.REFSTR = BDU.OBJECT AND SBD.REFSTR = BDU.DATA AND SBD1.REFSTR = SBD.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			// Uses SOLUTIONBUSINESSSERVICE.PROJECT as filled by the three statements above, so its
			// place after them matters.
			if (isMS) // MS
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SET PROJECT = SOLUTIONBUSINESSSERVICE.PROJECT FROM SOLUTIONBUSINESSSERVICE, BUSINESSDATAUSAGE
					       WHERE SOLUTIONBUSINESSSERVICE.REFSTR = BUSINESSDATAUSAGE.OBJECT AND SOLUTIONBUSINESSDATA.REFSTR = BUSINESSDATAUSAGE.DATA";
			else
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SBD1 SET PROJECT = (select distinct SA.PROJECT 
                              FROM BUSINESSDATAUSAGE BDU, SOLUTIONBUSINESSSERVICE SA, SOLUTIONBUSINESSDATA SBD
                              where SA.REFSTR = BDU.OBJECT AND SBD.REFSTR = BDU.DATA AND SBD1.REFSTR = SBD.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			// Here the link is a RELATIONS row with PROPERTY 'Data', from an information flow
			// (FROMREF) to the business data (TOREF).
			if (isMS) // MS
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SET PROJECT = SOLUTIONINFORMATIONFLOW.PROJECT FROM SOLUTIONINFORMATIONFLOW, RELATIONS
					       WHERE SOLUTIONINFORMATIONFLOW.REFSTR = RELATIONS.FROMREF AND RELATIONS.TOREF = SOLUTIONBUSINESSDATA.REFSTR AND RELATIONS.PROPERTY = N'Data'";
			else
				sqlConstr = @"UPDATE SOLUTIONBUSINESSDATA SBD1 SET PROJECT = (select distinct SA.PROJECT 
                              FROM RELATIONS BDU, SOLUTIONINFORMATIONFLOW SA, SOLUTIONBUSINESSDATA SBD
                              where SA.REFSTR = BDU.FROMREF AND SBD.REFSTR = BDU.TOREF AND BDU.PROPERTY = N'Data' AND SBD1.REFSTR = SBD.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);

			// Runs last and reads the local component projects set at the start of the method.
			if (isMS) // MS
				sqlConstr = "UPDATE SOLUTIONSERVICE SET PROJECT = SOLUTIONLOCALCOMPONENT.PROJECT FROM SOLUTIONLOCALCOMPONENT WHERE SOLUTIONSERVICE.OWNER = SOLUTIONLOCALCOMPONENT.REFSTR";
			else
				sqlConstr = "UPDATE SOLUTIONSERVICE SLC SET PROJECT = (select SA.PROJECT FROM SOLUTIONLOCALCOMPONENT SA WHERE SLC.OWNER = SA.REFSTR)";

			ms.ExecuteNativeSqlDirect(sqlConstr, true);
		}

		/// <summary>
		/// Works through Cntx.ModelSource and the database's internal transaction instead of the
		/// helper. All matching relations are removed by a single DELETE built from their
		/// FROMREF/TOREF pairs.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RemoveInvalidAsIsArchitectureDiagramRelations(AlfaMMDesignHelper aHelper)
		{
			var ms = Cntx.ModelSource;

			string sql = @"
SELECT RELATIONS.FROMREF FROMREF, RELATIONS.TOREF TOREF FROM RELATIONS
INNER JOIN ASISARCHITECTUREDIAGRAM ON RELATIONS.TOREF = ASISARCHITECTUREDIAGRAM.REFSTR
WHERE PROPERTY = 'Diagrams' AND RELATIONS.FROMREF <> ASISARCHITECTUREDIAGRAM.MASTEROBJECT
";
			var relations = ms.GetDataSetSql(sql);
			
			// Returning on an empty result also avoids building a DELETE with an empty "()"
			// condition.
			if (AlfaDataSet.IsNullOrEmpty(relations))
				return;

			bool succ = false;
			ms.DB.StartTransactionInternal();

			try
			{
				string cond = "";
				for (int i = 0; i < relations.Count; i++)
				{
					// Single quotes are doubled so the values can sit inside SQL string literals.
					// A null value stays null and concatenates as an empty string.
					string fromref = relations.GetString(i, "FROMREF")?.Replace("'", "''");
					string toref = relations.GetString(i, "TOREF")?.Replace("'", "''");

					// Pairs are joined with OR. For two rows the result is "(FROMREF = 'a' AND
					// TOREF = 'b') OR (FROMREF = 'c' AND TOREF = 'd')".
					if (cond != "")
						cond += " OR ";

					cond += "(FROMREF = '" + fromref + "' AND TOREF = '" + toref + "')";
				}

				// PROPERTY='Diagrams' is repeated here so relations with the same endpoints but
				// another property are kept.
				cond = "PROPERTY='Diagrams' AND (" + cond + ")";

				sql = "DELETE FROM RELATIONS WHERE " + cond;
				ms.DB.ExecuteSql(sql);

				succ = true;
			}
			finally
			{
				// Ends the internal transaction unsuccessfully if the DELETE threw, since succ is
				// set only after it returns.
				ms.DB.EndTransactionInternal(succ);
			}
		}
	}
}
