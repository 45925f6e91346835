/*
 * Deletes model instances of the named classes from a script call. For each class in a
 * comma-separated list, rows are selected with the given query or with a generated select over the
 * class and the where clause, and then each row's instance is deleted. Every deletion runs in its
 * own in-memory transaction, committed on success and rolled back on failure, so a failing row is
 * logged and the rest continue. ICTObject, OrgaUnit, BusinessProcess and Person rows first go
 * through a type-specific delete step. Application and Assignment rows are only deleted. Errors
 * are logged at the row, class and whole-call level and are not rethrown.
 */
using System;

using QuanoLix;
using AlfaCore;
using ObdaLix;


namespace ITPlanSolution
{
	[AlfaClass("SolutionManagerHandler")]
	public class DeleteConsoleManager : SolutionUtility
	{
		[AlfaMethod("ScriptHandler", "OnExecuteScript")]
		public void Execute(AlfaLogWriter aLogWriter, string classNamesStr, string whereStatement, string aQuery)
		{
			// The model source and log writer are stored in inherited fields before any logging or
			// query takes place.
			ms = Cntx.ModelSource;
			logWriter = aLogWriter;

			try
			{
				AlfaStrArray classNames = new AlfaStrArray(classNamesStr, ',');

				for(int i = 0; i < classNames.Count; i++)
				{
					try
					{
						string className = classNames[i];;
						AlfaClass aClass = ms.FindClassByName(className);
						// An unknown class is logged and skipped, and the remaining classes are
						// still processed.
						if (aClass == null)
						{
							LogError("Briritor Class '" + className + "' not found. No operation is performed for this class.");
							continue;
						}

						AlfaDataSet results = null;
						// A non-empty query replaces the generated select and the where clause,
						// and it runs unchanged for every class in the list, so its rows are
						// deleted under whichever class branch is current.
						if (!string.IsNullOrEmpty(aQuery))
						{
							results = Cntx.ModelSource.GetDataSet(aQuery);
						}
						else
						{
							// The generated select lists only those of LevelID, Name, Version and
							// USER_NAME that the class has, filtered by the where clause.
							AlfaStrArray selCols = new AlfaStrArray();
							if (aClass.HasProperty("LevelID")) selCols.Add("LevelID");
							if (aClass.HasProperty("Name")) selCols.Add("Name");
							if (aClass.HasProperty("Version")) selCols.Add("Version");
							if (aClass.HasProperty("USER_NAME")) selCols.Add("USER_NAME");

							AlfaSql sqlObj = new AlfaSql(className, selCols.ToCommaString());
							sqlObj.Where = whereStatement;
							results = ms.GetDataSet(sqlObj);
						}

						// A class without a branch below is still queried, but nothing is deleted;
						// the default branch only logs an error.
						switch(className)
						{
							case "Application":
							{
								// With no rows, continue moves to the next class in the list and
								// skips the summary line.
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									// One transaction per row means a failure undoes only that
									// row's work.
									ms.StartInMemoryTransaction(true);
									
									try
									{
										AlfaReference ref1		= results[i1].Reference;
										ms.DeleteInstance(ref1);

										// The log text comes from the row values already read into
										// the data set, followed by the reference in parentheses.
										string src				= results.GetRefImage(i1, " ") + " (" + ref1 + ")";
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes application " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										// Ending the transaction with false rolls back this row
										// and closes it, so the next row can open its own; the
										// loop then goes on.
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								// The count covers all rows found, including any whose deletion
								// was rolled back.
								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							case "ICTObject":
							{
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									ms.StartInMemoryTransaction(true);

									try
									{
										AlfaReference ref1		= results[i1].Reference;
										
										// The delete handler runs inside the row's transaction and
										// before the instance is deleted, so an exception from
										// either rolls the row back.
										ICTObjectManager.OnDeleteICTObject(ms.Context, ref1);
										ms.DeleteInstance(ref1);

										string src				= results.GetRefImage(i1, " ") + " (" + ref1 + ")";
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes ict object " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							case "OrgaUnit":
							{
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									// Unlike the other branches, an empty OrgaUnit result is
									// logged only in verbose mode.
									if (logWriter.IsVerboseMode)
										LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									ms.StartInMemoryTransaction(true);
									
									try
									{
										AlfaReference ref1		= results[i1].Reference;
										
										OrgaUnitManager.OnDeleteOrganization(ms.Context, ref1);
										ms.DeleteInstance(ref1);

										string src				= results.GetRefImage(i1, " ") + " (" + ref1 + ")";
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes organization " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							case "BusinessProcess":
							{
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									ms.StartInMemoryTransaction(true);

									try
									{
										AlfaReference ref1		= results[i1].Reference;
										
										BusinessProcessManager.OnDeleteProcess(ms.Context, ref1);
										ms.DeleteInstance(ref1);

										string src				= results.GetRefImage(i1, " ") + " (" + ref1 + ")";
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes process " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							case "Person":
							{
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									ms.StartInMemoryTransaction(true);

									try
									{
										AlfaReference ref1		= results[i1].Reference;
										
										// The person's user entry is removed before the instance
										// itself is deleted, within the same transaction.
										ms.UserManager.RemoveUser(ref1);
										ms.DeleteInstance(ref1);

										// Here the log text is only the row image, without the
										// reference in parentheses.
										string src				= results.GetRefImage(i1, " ").Image;
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes person " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							case "Assignment":
							{
								if (AlfaDataSet.IsNullOrEmpty(results))
								{
									LogInfo("Results for Class " + className + " are not found. No operation is performed for this class.");
									continue;
								}
								 
								for(int i1 = 0; i1 < results.Count; i1++)
								{
									ms.StartInMemoryTransaction(true);

									try
									{
										AlfaReference ref1		= results[i1].Reference;
										ms.DeleteInstance(ref1);

										string src				= results.GetRefImage(i1, " ") + " (" + ref1 + ")";
										if (logWriter.IsVerboseMode)
											LogInfo(" deletes assignment " + src);

										ms.EndInMemoryTransaction(true, false);
									}
									catch(Exception ex)
									{
										ms.EndInMemoryTransaction(false, false);
										Log(ex);
									}
								}

								LogInfo(results.Count + " Results for Class " + className + " are found. delete statement is executed for this results.");
							}
							break;
							default:
							{
								LogError("Console delete for class " + className + " is not supported.");
							}
							break;
						}
					}
					catch(Exception ex)
					{
						// Catches a failure for one class, such as a failing query, so the next
						// class in the list still runs.
						Log(ex);
					}
				}
			}
			catch(Exception err)
			{
				Log(err);
			}
		}
	}
}
