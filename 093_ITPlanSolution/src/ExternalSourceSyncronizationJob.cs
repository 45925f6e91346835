/*
 * Synchronizes database objects of mapped classes with external sources. Execute selects sources
 * from the pool and source arguments and opens a connector for each. For every class mapping it
 * runs three steps in order: OnBeforeSynchronize (BeforeSync SQL, or by default flagging all rows
 * as deleted), SynchronizeSource (copying external values onto matched instances and clearing the
 * flag), then OnAfterSynchronize (AfterSync SQL). Rows the source no longer returns therefore keep
 * the deleted flag. bOpenDbTransaction is set once per run and tells every write whether the job
 * must manage its own transaction.
 */
using System;
using System.Diagnostics;
using System.Collections; 
using System.Linq; 
using System.Text; 
using System.Xml; 

using QuanoLix; 
using AlfaCore;


namespace ITPlanSolution
{
	public class ExternalSourceSyncronizationJob : AlfaServerExecutable
	{
		// Fields.
		private bool bIgnoreDomain = true;
		/// <summary>
		/// True when no database transaction was open at the start; it is passed to each direct SQL
		/// call and decides whether ExecuteSqlCommand opens its own transaction.
		/// </summary>
		private bool bOpenDbTransaction;


		// Public Methods.
		// ==================================================
		public ExternalSourceSyncronizationJob()
		{
		}

		// Methods.
		// ==================================================
		public void Execute(RemoteProcedureCall aRPC)
		{
			this.BeginExecute(aRPC);
			try
			{
				this.StartLog();
				this.StartHartbeat(Tr.Translate("Process is working..."));
				string sourceName = this.arguments["source"];
				string poolName = this.arguments["pool"];
				string disposeAfterQuery = this.arguments["disposeafterquery"];
				// Read on each run; when true, Person USER_NAME keys lose any domain prefix before
				// the external lookup in SynchronizeSource.
				bIgnoreDomain = ms.GetServerOptions().IgnoreUserDomain;
				// Captured before any write, so it reflects the caller's state and not a
				// transaction opened by this job.
				bOpenDbTransaction = ms.DB.Transaction == null;

				// Write argument to log file.
				string arg = Tr.Translate("Command arguments: ");
				if (!string.IsNullOrEmpty(sourceName)) { arg = arg + "source=" + sourceName + " "; }
				if (!string.IsNullOrEmpty(poolName)) { arg = arg + "pool=" + poolName + " "; }
				if (!string.IsNullOrEmpty(disposeAfterQuery)) { arg = arg + "disposeafterquery=" + disposeAfterQuery + " "; }
				this.WriteInfo(arg);

				// Get the external source or sources that are to be synchronized.
				AlfaExternalSourceArray aExtSources = GetExternalSources(poolName, sourceName);
				// A pool with no sources is returned as an empty list, so this check is still
				// needed.
				if (aExtSources.Count == 0)
				{
					throw new Exception(Tr.Translate("No external sources that are defined in the XML ExternalSourceConfiguration have been found."));
				}

				for (int i = 0; i < aExtSources.Count; i++)
				{
					AlfaExternalSource extSource = aExtSources[i];

					AlfaExternalSourceConnector connector = GetExternalSourceConnecter(extSource, disposeAfterQuery);
					if (connector == null)
					{
						throw new Exception(string.Format(Tr.Translate("Cannot create connector to external source {0}."), new object[] { extSource.Name }));
					}

					// The option is applied after Open and lowercased first; "True" becomes
					// "true". A value XmlConvert cannot read, such as "yes", is only written to
					// the debug log.
					connector.Open();
					if (!string.IsNullOrEmpty(disposeAfterQuery))
					{
						try
						{
							connector.DisposeAfterQuery = XmlConvert.ToBoolean(disposeAfterQuery.ToLowerInvariant());
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug((LogSubjects)1L, ex.Message, ex, false, "Execute", "C:\\a\\1\\s\\Solution\\ITPlan\\Jobs\\ExternalSourceSyncronizationJob.cs", 65);
						}
					}

					// The finally closes the connector even when a mapping throws; that exception
					// then ends the run and skips any remaining sources.
					try
					{
						for (int j = 0; j < extSource.Objects.Count; j++)
						{
							AlfaExternalObject anObj = extSource.Objects[j];
							if (string.IsNullOrEmpty(anObj.AlfaClass))
							{
								WriteWarning(Tr.Translate("Class mapping with empty class definition found in external source definition. The class mapping has been ignored."));
							}
							else
							{
								// Set before the three steps so the connector works against this
								// mapping.
								connector.ClassMapping = anObj;

								OnBeforeSynchronize(connector, anObj);
								SynchronizeSource(connector, anObj);
								OnAfterSynchronize(connector, anObj);
							}
						}
					}
					finally
					{
						connector.Close();
					}
				}

			}
			catch (Exception ex)
			{
				// Errors are written to the job log and are not rethrown.
				this.WriteError(ex);
			}
			finally
			{
				this.EndHartbeat();
				this.EndLog();
				this.EndExecute();
			}
		}

		/// <summary>
		/// Selection depends on the arguments. Pool plus source gives that one source from the
		/// pool. A pool alone gives all its sources. A source alone is looked up among the
		/// manager's top-level sources. With neither, the first top-level source is used, or else
		/// the first source of the first pool. A named lookup that fails throws.
		/// </summary>
		protected virtual AlfaExternalSourceArray GetExternalSources(string aPool, string aSource)
		{
			AlfaExternalSourceManager lSrcManager = this.Cntx.ModelSource.ExternalSourceManager;

			// Find in pools.
			if (!String.IsNullOrEmpty(aPool))
			{
				AlfaExternalSourcePool lPool = lSrcManager.SourcePools.Find(aPool);
				if (lPool == null)
				{
					throw new Exception(string.Format(Tr.Translate("External Source Pool {0} definition is not found in briritor. No synchronization is done."), new object[] { aPool }));
				}

				//  Get external source.
				if (!String.IsNullOrEmpty(aSource))
				{
					AlfaExternalSource lSrc = lPool.Sources.Find(aSource);
					if (lSrc == null)
					{
						throw new Exception(string.Format(Tr.Translate("External source {0} was not found in pool definition {1} in Briritor. The data was not synchronized."), aSource, aPool));
					}

					return new AlfaExternalSourceArray { lSrc };
				}

				// Return whole pool.
				return lPool.Sources;
			}

			// Find specific source.
			if (!String.IsNullOrEmpty(aSource))
			{
				AlfaExternalSource lSrc = lSrcManager.Sources.Find(aSource);
				if (lSrc == null)
				{
					throw new Exception(String.Format(Tr.Translate("External source {0} was not found in Briritor. The data was not synchronized."), new object[] { aSource }));
				}

				return new AlfaExternalSourceArray { lSrc };
			}

			// Example: with no top-level sources and a first pool holding [A, B], only A is
			// synchronized.
			AlfaExternalSource lSource = null;
			if (lSrcManager.Sources.Count > 0)
			{
				lSource = lSrcManager.Sources[0];
			}
			else if (lSrcManager.SourcePools.Count > 0)
			{
				AlfaExternalSourcePool lPool = lSrcManager.SourcePools[0];
				if (lPool.Sources.Count > 0)
				{
					lSource = lPool.Sources[0];
				}
			}

			if (lSource == null)
			{
				throw new Exception(Tr.Translate("An external source definition has not been found in Briritor. Synchronization has not been executed."));
			}
			return new AlfaExternalSourceArray { lSource };
		}

		/// <summary>
		/// Throws instead of returning null. Before returning, the new connector's ModelSource is
		/// set to this job's model source.
		/// </summary>
		protected virtual AlfaExternalSourceConnector GetExternalSourceConnecter(AlfaExternalSource extSource, string aDisposeConnector)
		{
			AlfaExternalSourceConnector connector = this.ms.ExternalSourceManager.CreateConnectorObject(extSource, ms);
			if (connector == null)
			{
				throw new Exception(Tr.Translate("An external source access error has occurred. External source connecter cannot be created."));
			}
			connector.ModelSource = this.ms;
			return connector;
		}

		/// <summary>
		/// BeforeSync SQL commands, when the mapping has any, replace the default step; empty or
		/// inactive ones are skipped. Only without them, and only when the mapping names a
		/// deleted-flag property, are all rows of the class flagged. SynchronizeSource later clears
		/// the flag on rows the source still returns.
		/// </summary>
		protected void OnBeforeSynchronize(AlfaExternalSourceConnector aConnector, AlfaExternalObject anObj)
		{
			AlfaSqlStatementArray sqlCommands = anObj.SqlCommands.GetByType("BeforeSync");

			if (sqlCommands.Count != 0)
			{
				for (int i = 0; i < sqlCommands.Count; i++)
				{
					AlfaSqlStatement cmd = sqlCommands[i];
					if (!string.IsNullOrEmpty(cmd.Text) && cmd.IsActive)
					{
						this.ExecuteSqlCommand(cmd);
					}
				}
				return;
			}

			if (string.IsNullOrEmpty(anObj.AlfaDeletedFlagProperty))
			{
				return;
			}

			AlfaClass cls = this.Cntx.FindClassByName(anObj.AlfaClass);
			if (cls == null || !cls.HasTable)
			{
				return;
			}

			AlfaProperty prop = cls.GetProperty(anObj.AlfaDeletedFlagProperty);
			// The flag must be a stored, non-static Boolean, because the statement below writes 1
			// into its column.
			if (prop == null || !prop.IsPersistent || prop.IsStatic || prop.Type != AlfaValueType.Boolean)
			{
				this.WriteWarning(string.Format(Tr.Translate("Property '{0}.{1}' does not exist or has an invalid property type definition. No objects are marked for deletion."), new object[]
				{
					cls.Name,
					anObj.AlfaDeletedFlagProperty
				}));
				return;
			}

			// Example: table T with flag column DEL gives "UPDATE T SET DEL = 1 WHERE (DEL IS NULL
			// OR DEL = 0)", so rows already flagged are not rewritten.
			string statement = string.Format("UPDATE {0} SET {1} = 1 WHERE ({1} IS NULL OR {1} = 0)", cls.DBTableName, cls.DBFieldName(prop));
			if (cls.HasProperty("EXTERNAL_SOURCE"))
			{
				// Limits the marking to rows of this source so rows from other sources keep their
				// flag; single quotes in the name are doubled for the SQL literal.
				statement = statement + " AND (EXTERNAL_SOURCE = '" + (aConnector.Source.Name ?? "").Replace("'", "''") + "')";
			}
			this.Cntx.ModelSource.ExecuteNativeSqlDirect(statement, this.bOpenDbTransaction);
		}

		/// <summary>
		/// For each target row from GetObjectsToSynchronize, it builds a key condition from the
		/// mapping's key attributes and queries the external source with it. The connector then
		/// copies the first external row onto the loaded instance. Changed instances are saved in
		/// batches; rows without external data are left untouched.
		/// </summary>
		protected void SynchronizeSource(AlfaExternalSourceConnector aConnector, AlfaExternalObject anObj)
		{
			AlfaClass cls = this.Cntx.FindClassByName(anObj.AlfaClass);
			if (cls == null || !cls.HasTable)
			{
				this.WriteWarning(string.Format(Tr.Translate("The following class does not exist or have a database table: '{0}'"), new object[] { anObj.AlfaClass }));
				return;
			}

			AlfaDataSet dsObjects = this.GetObjectsToSynchronize(anObj, aConnector.Source.Name);
			if (AlfaDataSet.IsNullOrEmpty(dsObjects))
			{
				this.WriteInfo(Tr.Translate("No objects have been found in target database for update..."));
				return;
			}

			string msg = string.Format(Tr.Translate("Update target objects using mapping: '{0}' -> '{1}'"), new object[] {
				anObj.GetMappingExternalNames().ToCommaString(),
				anObj.GetMappingPropertyNames().ToCommaString()
			});
			this.WriteInfo(msg);

			int lUpdateCnt = 0;
			int lScanCnt = 0;
			// Batch buffer; it is flushed once it reaches 200 instances.
			AlfaInstArray lInstances = new AlfaInstArray(201);
			for (int i = 0; i < dsObjects.Count; i++)
			{
				// Get properties that identify the object.
				AlfaReference objRef = dsObjects[i].Reference;
				AlfaStrArray lKeyPropNames = new AlfaStrArray();
				AlfaStrArray lTargetKeys = new AlfaStrArray();
				// Key names and values are added in the same order so the connector can pair them;
				// the condition uses ExternalName, while the value is read through the mapped
				// property.
				for (int j = 0; j < anObj.Attributes.Count; j++)
				{
					if (anObj.Attributes[j].IsKey)
					{
						lKeyPropNames.Add(anObj.Attributes[j].ExternalName);
						AlfaValue lVal = dsObjects.GetValue(i, anObj.Attributes[j].AlfaProperty);
						if( cls.Name.Equals("Person") && anObj.Attributes[j].AlfaProperty.Equals("USER_NAME") && bIgnoreDomain)
						{
							AlfaStrArray domainToConvert = new AlfaStrArray(lVal.ToString(), '\\'); //Domain\UserName
							if(domainToConvert.Count > 1)
							{
								lTargetKeys.Add(domainToConvert[1]);
							}
							else
							{
								lTargetKeys.Add(domainToConvert[0]); //then there was no domain data.
							}
						}
						else
						{
							lTargetKeys.Add(lVal.ToString());
						}						
						
					}
				}

				// Create condition to get objects from external source.
				string queryCond = aConnector.GetConditionStatement(lKeyPropNames, lTargetKeys, false);

				// Get values from external source.
				AlfaDataSet dsExternal = aConnector.GetExternalSourceDataSet(anObj.AlfaClass, queryCond);
				if (AlfaDataSet.IsNullOrEmpty(dsExternal))
				{
					continue;
				}

				try
				{
					// Loaded by the reference of the target row; a missing instance is skipped and
					// not counted as scanned.
					AlfaInstance lInst = ms.GetInstance(objRef);
					if (lInst == null)
					{
						continue;
					}
					++lScanCnt;
					
					// When UpdateBriritorInstance returns false the instance is not queued.
					// Because the source still returned it, its deleted flag is cleared and
					// EXTERNAL_SOURCE is set directly in the database.
					if (!aConnector.UpdateBriritorInstance(dsExternal, 0, lInst))
					{
						AlfaObjectUpdateSql lUpdateSql = new AlfaObjectUpdateSql(lInst.Class.Name, lInst.Reference);
						// Uses the mapping's flag name as-is; skipped when no flag property is
						// configured.
						if (!string.IsNullOrEmpty(anObj.AlfaDeletedFlagProperty))
						{
							lUpdateSql.Update = string.Format("{0} = 0", anObj.AlfaDeletedFlagProperty);
							this.ms.ExecuteCommandSqlDirect(lUpdateSql, bOpenDbTransaction);
						}
						if (cls.HasProperty("EXTERNAL_SOURCE"))
						{
							lUpdateSql = new AlfaObjectUpdateSql(lInst.Class.Name, lInst.Reference);
							// Example: source "O'Net" produces EXTERNAL_SOURCE = 'O''Net'.
							lUpdateSql.Update = string.Format("{0} = '" + (aConnector.Source.Name ?? "").Replace("'", "''") + "'", "EXTERNAL_SOURCE");
							this.ms.ExecuteCommandSqlDirect(lUpdateSql, bOpenDbTransaction);
						}
						continue;
					}
					// The instance is updated. Write the flag false it not false in the property.
					if (!string.IsNullOrEmpty(anObj.AlfaDeletedFlagProperty))
					{
						// Changed instances get the flag cleared in memory, and the value is saved
						// with the batch.
						lInst.PutValue(anObj.AlfaDeletedFlagProperty, false);
					}
					++lUpdateCnt;
					lInstances.Add(lInst);
				}
				catch (Exception ex)
				{
					// A failure on one row is logged as a warning, and the loop goes on with the
					// next row.
					WriteWarning(ex);
				}

				// Flush instances to server.
				if (lInstances.Count >= 200)
				{
					this.Cntx.ModelSource.UpdateInstancesDirect(lInstances, false, bOpenDbTransaction);
					lInstances.Clear();
				}
			}

			// Write to database.
			if (lInstances.Count > 0)
			{
				this.Cntx.ModelSource.UpdateInstancesDirect(lInstances, false, bOpenDbTransaction);
				lInstances.Clear();
			}

			// The scanned count covers loaded instances that had external data; the updated count
			// covers only those the connector reported as changed.
			msg = string.Format(Tr.Translate("{0} records of class {1} have been scanned.  {2} records from external source '{3}' have been updated."), lScanCnt, anObj.AlfaClass, lUpdateCnt, aConnector.Source.Name);
			this.WriteInfo(msg);
		}

		/// <summary>
		/// Returns the target rows, each a reference plus key values, to synchronize. With
		/// GetSyncObjects SQL commands, their results are merged and deduplicated by reference.
		/// Otherwise a query selects rows whose keys are all non-null and that belong to this
		/// source or to none. Returns null when the class is unknown or the mapping has no key.
		/// </summary>
		protected virtual AlfaDataSet GetObjectsToSynchronize(AlfaExternalObject anEntry, string aSourceName)
		{
			AlfaClass cls = this.ms.FindClassByName(anEntry.AlfaClass);
			if (cls == null)
			{
				return null;
			}

			AlfaStrArray lKeyNames = anEntry.GetKeyPropertyNames();
			if (lKeyNames.Count == 0)
			{
				WriteWarning(string.Format(Tr.Translate("The following class has no properties defined for the class key: '{0}'"), new object[] { anEntry.AlfaClass }));
				return null;
			}

			string msg = string.Format(Tr.Translate("Get objects to synchronize using the mapping key '{0}' and the condition: '{1}'."), lKeyNames.ToCommaString(), anEntry.AdditionalCondition);
			this.WriteInfo(msg);
			AlfaDataSet lResult = null;

			AlfaSqlStatementArray sqlCommands = anEntry.SqlCommands.GetByType("GetSyncObjects");
			if (sqlCommands.Count != 0)
			{
				Hashtable deduper = new Hashtable();
				// Columns must match exactly and in order; for example, keys NAME,CODE require
				// "REFSTR,NAME,CODE".
				string expectedCols = "REFSTR," + lKeyNames.ToCommaString();
				for (int i = 0; i < sqlCommands.Count; i++)
				{
					// Check if the command is active.
					AlfaSqlStatement cmd = sqlCommands[i];
					if (string.IsNullOrEmpty(cmd.Text) || !cmd.IsActive)
					{
						continue;
					}

					// Execute.
					this.WriteInfo(Tr.Translate("Get objects to synchronize using: ") + cmd.Text + "...");
					AlfaDataSet ds = this.ms.DB.GetDataSet(cmd.Text);
					if (AlfaDataSet.IsNullOrEmpty(ds))
					{
						continue;
					}

					// Check the return colum name.
					if (!ds.Columns.ToCommaString().Equals(expectedCols))
					{
						throw new Exception(String.Format(Tr.Translate("The SQL statement must return a dataset with the following columns: {0}"), expectedCols));
					}

					// Change the reference.
					for (int j = 0; j < ds.Count; j++)
					{
						// The first column holds the reference as a string. It replaces the row's
						// reference only when it is non-empty and of this class.
						AlfaReference objRef = new AlfaReference(ds[j].GetString(0, true));
						if (!objRef.IsEmpty && objRef.ClassId == cls.Id)
						{
							ds[j].Reference = objRef;
						}
					}

					// The first non-empty result becomes the result set and seeds the reference
					// table; later results add only references not yet seen.
					if (lResult == null)
					{
						lResult = ds;
						for (int j = 0; j < ds.Count; j++)
						{
							deduper[ds[j].Reference] = true;
						}
					}
					else
					{
						for (int j = 0; j < ds.Count; j++)
						{
							// Rows whose reference was already added are dropped.
							if(!deduper.ContainsKey(ds[j].Reference))
							{
								deduper[ds[j].Reference] = true;
								lResult.Rows.Add(ds[j]);
							}
						}
					}
				}

				// Null when every command was inactive or returned nothing, which
				// SynchronizeSource reports as no objects found.
				return lResult;
			}

			AlfaSql query = new AlfaSql(anEntry.AlfaClass, lKeyNames.ToCommaString());
			// Builds a prefix-notation condition. Example: keys A,B on a class with
			// EXTERNAL_SOURCE and source S give "(AND A IS NOT NULL B IS NOT NULL (OR
			// EXTERNAL_SOURCE IS NULL EXTERNAL_SOURCE = 'S'))".
			query.Where = "(AND";
			for (int i = 0; i < lKeyNames.Count; i++)
			{
				query.Where = query.Where + " " + lKeyNames[i] + " IS NOT NULL";
			}
			if (cls.HasProperty("EXTERNAL_SOURCE"))
			{
				query.Where = query.Where + " (OR EXTERNAL_SOURCE IS NULL EXTERNAL_SOURCE = '" + (aSourceName ?? "").Replace("'", "''") + "')";
			}
			query.Where += ")";

			return ms.GetDataSet(query);
		}

		/// <summary>
		/// Runs the mapping's active, non-empty AfterSync SQL commands; without any, nothing
		/// happens.
		/// </summary>
		protected void OnAfterSynchronize(AlfaExternalSourceConnector aConnector, AlfaExternalObject anEntry)
		{
			AlfaSqlStatementArray sqlCommands = anEntry.SqlCommands.GetByType("AfterSync");
			if (sqlCommands.Count != 0)
			{
				for (int i = 0; i < sqlCommands.Count; i++)
				{
					AlfaSqlStatement cmd = sqlCommands[i];
					if (!string.IsNullOrEmpty(cmd.Text) && cmd.IsActive)
					{
						this.ExecuteSqlCommand(cmd);
					}
				}
			}
		}

		/// <summary>
		/// Executes the SQL statement, in its own transaction if no transaction was open.
		/// </summary>
		/// <param name="aCmd">The statement to execute.</param>
		private void ExecuteSqlCommand(AlfaSqlStatement aCmd)
		{
			// Set only after ExecuteSql returns, so an exception ends the job's own transaction
			// with false and then propagates.
			bool commitTransaction = false;
			try 
			{
				if (bOpenDbTransaction)
				{
					this.ms.DB.StartTransactionInternal();
				}
				this.WriteInfo(aCmd.Text + "...");
				this.ms.DB.ExecuteSql(aCmd.Text);
				commitTransaction = true;
			}
			finally
			{
				if (bOpenDbTransaction)
				{
					this.ms.DB.EndTransactionInternal(commitTransaction);
				}
			}
		}
	}
}
