/*
 * Recomputes indicator values for model objects and reports progress through the job log. Execute
 * either turns its arguments (or an XML configFile) into an ARIConfig for ExecuteConfig, or falls
 * back to ExecuteStandard for one class. ExecuteFlex resolves the evaluation and indicator types
 * to names and references with SQL lookups, then calls LoadDataAndExecuteStandard. That method
 * builds index-aligned lists of class entries and configuration references and runs an
 * EvaluationManager per entry on one dedicated connection. Every manager reports to OnCompute,
 * which shares iCount and currentEntry across runs. ARIConfig loads IndicatorEntry elements from a
 * Config XML element.
 */
using System;
using System.Linq;
using System.Collections;
using System.Data;
using AlfaCore;
using System.Xml;
using System.IO;
using QuanoLix;
namespace ITPlanSolution
{
	public class RescanIndicatorsJob : AlfaServerExecutable
	{
		/// <summary>
		/// LoadDataAndExecuteStandard appends each class's returned temporary tables here.
		/// </summary>
		public AlfaStrArray TmpTablesToRemove { get ; set ;} = new AlfaStrArray();
		public void Execute(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);
			try
			{
				StartLog();
				StartHartbeat(Tr.Translate("Process is working..."));
				ARIConfig aConfig = null;
				string aMessage = "";
				//Get class name
				string className = arguments["className"];
				if (!string.IsNullOrEmpty(className))
				{
					aMessage = string.Format(Tr.Translate("Specified Class: {0}."), className);
					WriteInfo(aMessage);
				}

				//Get evaluation type
				string anEvaluationType = arguments["evaluationType"];
				if (!string.IsNullOrEmpty(anEvaluationType))
				{
					aMessage = string.Format(Tr.Translate("Specified Evaluation Type: {0}."), anEvaluationType);
					WriteInfo(aMessage);
				}

				//Get indicator type
				string anIndicatorType = arguments["indicatorType"];
				if (!string.IsNullOrWhiteSpace(anIndicatorType))
				{
					aMessage = string.Format(Tr.Translate("Specified Indicator Type: {0}."), anIndicatorType);
					WriteInfo(aMessage);
					// Builds a single entry from the arguments. If the report is found, its query
					// later selects the objects in place of the class in GetEntryObjectsDataSet.
					aConfig = new ARIConfig();
					ARIIndicatorEntry aEntry = new ARIIndicatorEntry();
					aEntry.Name = "RescanIndicators";
					aEntry.ClassName = className;
					aEntry.EvaluationType = anEvaluationType;
					aEntry.IndicatorType = anIndicatorType;
					aConfig.Entries.Add(aEntry);
					//take also report if it is specified
					string reportRef = arguments["report"];
					if (!string.IsNullOrWhiteSpace(reportRef))
					{
						var report = ms.ReportManager.GetReport(reportRef);
						if(report != null)
						{
							aEntry.Query = report.Query;
						}
					}
				}
				// A configFile argument replaces any configuration built just above, so the
				// indicatorType entry is then dropped.
				string aConfigStr = arguments["configFile"];
				if (!string.IsNullOrEmpty(aConfigStr))
				{
					aConfig = new ARIConfig();
					aConfig.ReadXmlFromString(aConfigStr);
				}
				if (aConfig != null)
				{
					aMessage = Tr.Translate("Configuration has been provided.");
					WriteInfo(aMessage);
					ExecuteConfig(aConfig);
				}
				else
				{
					ExecuteStandard(className, anEvaluationType);
				}
				// The count and entry name come from OnCompute and the last processed entry, so
				// this reports the total across all entries.
				aMessage = string.Format(Tr.Translate("Executed for {0}: {1}"), currentEntry, iCount);
				WriteInfo(aMessage);
			}
			catch (Exception ex)
			{
				// Failures are only logged; the caller gets no exception.
				WriteError(ex);
			}
			finally
			{
				EndHartbeat();
				EndLog();
				EndExecute();
			}
		}

		public void ExecuteFlex(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);
			try
			{
				StartLog();
				StartHartbeat(Tr.Translate(AlfaLog.ADIF_JOB_RUNNING));
				string aMessage = "";
				//Get class name
				string className = arguments["class"];
				if (!string.IsNullOrEmpty(className))
				{
					aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_CLASS), className);
					WriteInfo(aMessage);
				}

				//Get bulk save
				bool aBulkSave = true;
				string bulkSave = arguments["bulkSave"];
				if (!string.IsNullOrEmpty(bulkSave))
				{
					if (bulkSave == "1")
					{
						aBulkSave = true;
					}
					else if (bulkSave == "0")
					{
						aBulkSave = false;
					}
					else if (!bool.TryParse(bulkSave, out aBulkSave))
					{
						throw new Exception(string.Format(Tr.Translate("Invalid value in @BulkSave parameter {0}"), bulkSave));
					}
				}

				//Get Object Reference
				string anObject = arguments["object"];
				AlfaReference anObjRef = null;
				if (!string.IsNullOrEmpty(anObject))
				{
					aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_OBJECT), anObject);
					WriteInfo(aMessage);
					// A bad object reference stops the whole run before anything is computed.
					if(!AlfaReference.TryParse(anObject, out anObjRef))
					{
						throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_OBJECT_REFERENCE));
					}
				}

				//Get ObjectList
				string sObjList = arguments["objectList"];
				AlfaRefArray refObjList = null;
				if (!string.IsNullOrEmpty(sObjList))
				{
					aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_OBJECTS), sObjList);
					WriteInfo(aMessage);
					try
					{
						refObjList = new AlfaRefArray(sObjList);
					}
					catch (Exception)
					{
						throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_OBJECT_REFERENCE));
					}
				}
				//Get evaluationTypeRef
				string anEvalTypeRefStr = arguments["evaluationTypeRef"];
				AlfaReference anEvalTypeRef = null;
				string anEvalTypeName = "";
				// evaluationTypeRef wins over evaluationTypeName. Either way the other half (name
				// or reference) is looked up in EVALUATIONTYPE, and an unknown value throws.
				if (!string.IsNullOrEmpty(anEvalTypeRefStr))
				{
					aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_EVALUATION_TYPE), anEvalTypeRefStr);
					WriteInfo(aMessage);

					if (AlfaReference.TryParse(anEvalTypeRefStr, out anEvalTypeRef))
					{
						string sqlNameByRef = "SELECT NAME FROM EVALUATIONTYPE WHERE REFSTR = '" + anEvalTypeRef + "'";
						AlfaDataSet dsNameByRef = Cntx.ModelSource.GetDataSetSql(sqlNameByRef);
						if (dsNameByRef.Count == 0)
						{
							throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_EVALUATION_TYPE));
						}
						else
						{
							anEvalTypeName = dsNameByRef.GetString(0, "NAME");
						}

                    }
					else
					{
						throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_EVALUATION_TYPE));
					}
				}
				else
				{
					anEvalTypeName = arguments["evaluationTypeName"];
					anEvalTypeRef = null;
					if (!string.IsNullOrEmpty(anEvalTypeName))
					{
						aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_EVALUATION_TYPE), anEvalTypeName);
						WriteInfo(aMessage);
						// Single quotes are doubled so the name stays inside the SQL string
						// literal.
						string sqlRefByName = "SELECT REFSTR FROM EVALUATIONTYPE WHERE NAME = '" + anEvalTypeName.Replace("'", "''") + "'";
						AlfaDataSet dsRefByName = Cntx.ModelSource.GetDataSetSql(sqlRefByName);
						if (dsRefByName.Count == 0)
						{
							throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_EVALUATION_TYPE));
						}
						else
						{
							anEvalTypeRef = dsRefByName.GetReference(0, "REFSTR");
						}
					}
				}

				string anIndTypeRefStr = arguments["indicatorType"];
				AlfaReference anIndTypeRef = null;
				// indicatorType must be a reference. The join also requires the indicator's
				// evaluation type to match any evaluation type already given, so a mismatched pair
				// finds no row and throws.
				if (!string.IsNullOrWhiteSpace(anIndTypeRefStr))
				{
					aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_SPECIFIED_INDICATOR_TYPE), anIndTypeRefStr);
					WriteInfo(aMessage);
					if (!AlfaReference.TryParse(anIndTypeRefStr, out anIndTypeRef))
					{
						throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_INDICATOR_TYPE));
					}
					string sqlQuery = "SELECT I.NAME, I.EVALUATIONTYPE, E.NAME AS EV_NAME ";
					sqlQuery += " FROM INDICATORTYPE I, EVALUATIONTYPE E ";
					sqlQuery += " WHERE E.REFSTR = I.EVALUATIONTYPE AND I.REFSTR = '" + anIndTypeRef + "'";
					if (!AlfaReference.IsNullOrEmpty(anEvalTypeRef))
					{
						sqlQuery += " AND I.EVALUATIONTYPE = '" + anEvalTypeRef + "'";
					}
					var ds = Cntx.ModelSource.GetDataSetSql(sqlQuery);
					if (ds.Count == 0)
					{
						throw new Exception(Tr.Translate(AlfaError.ADIF_ERROR_INVALID_INDICATOR_TYPE));
					}
					//get the name of the Indicator Type
					anIndTypeRefStr = ds.GetString(0, "NAME");
					if (AlfaReference.IsNullOrEmpty(anEvalTypeRef))
					{
						anEvalTypeRef = ds.GetReference(0, "EVALUATIONTYPE");
					}
					// The evaluation type name is always taken from the indicator type's row, even
					// when one was passed in.
					anEvalTypeName = ds.GetString(0, "EV_NAME");

				}
				//*************LOAD DATA AND EXECUTE**************
				Hashtable queryTextHash = new Hashtable();
				LoadDataAndExecuteStandard(className, anEvalTypeName, anEvalTypeRef, anIndTypeRefStr, anIndTypeRef, anObjRef, refObjList, ref queryTextHash, aBulkSave);
				//*************LOAD DATA AND EXECUTE END***********
				aMessage = string.Format(Tr.Translate(AlfaLog.ADIF_TOTAL_COMPUTED_INDICATORS), iCount);
				WriteInfo(aMessage);
			}
			catch (Exception ex)
			{
				WriteError(ex);
			}
			finally
			{
				EndHartbeat();
				EndLog();
				EndExecute();
			}
		}
		/// <summary>
		/// Name shown in progress messages, set before each class or entry is computed.
		/// </summary>
		private string currentEntry = "";
		/// <summary>
		/// Works out which class entries to compute and runs EvaluationManager for each of them in
		/// turn on one shared database connection. Objects narrow the class list, and an explicit
		/// class gives a single entry. Otherwise the entries are GlobalIndicatorHost plus every
		/// configured class tied to the evaluation type. classStereoList and classConfigIdList grow
		/// in step, so index i in one matches index i in the other. finalQueryTextHash is not read
		/// or written here.
		/// </summary>
		public void LoadDataAndExecuteStandard(string aClassName, string anEvalType, AlfaReference evTypeRef, string anIndType,  AlfaReference indTypeRef, AlfaReference anObjectRef, AlfaRefArray objectListArray, ref Hashtable finalQueryTextHash, bool bBulkSave = true)
        {
			//*************GET CLASS LIST**********************
			//here get the class list for which applies this indicator
			AlfaStrArray aClassList = null;
			// aClassList stays null when no object is given, meaning no class restriction. Objects
			// whose class is not found add "-".
			if (!AlfaReference.IsNullOrEmpty(anObjectRef))
			{
				aClassList = new AlfaStrArray();
				AlfaClass cl = Cntx.FindClassById(anObjectRef.ClassId);
				if (cl != null)
				{
					aClassList.Add(cl.Name);
				}
				else
				{
					aClassList.Add("-");
				}
			}
			if (objectListArray != null && objectListArray.Count > 0)
			{
				if (aClassList == null)
				{
					aClassList = new AlfaStrArray();
				}
				for (int iObject = 0; iObject < objectListArray.Count; iObject++)
				{
					if (!AlfaReference.IsNullOrEmpty(objectListArray[iObject]))
					{
						AlfaClass cl = Cntx.FindClassById(objectListArray[iObject].ClassId);
						if (cl != null)
						{
							aClassList.Add(cl.Name);
						}
						else
                        {
							aClassList.Add("-");
						}
					}
					else
					{
						aClassList.Add("-");
					}
				}
			}
			if (aClassList != null)
			{
				// Several objects of one class give just one class name.
				aClassList.RemoveDuplications();
			}

			string aStereotype = "";
			string aClass = "";
			AlfaStrArray classStereoList = new AlfaStrArray();
			AlfaRefArray classConfigIdList = new AlfaRefArray();

			//*************CLASS LIST PROCESS****************
			if (!string.IsNullOrEmpty(aClassName))
			{
				classStereoList.Add(aClassName);
				aClass = AlfaClass.ParseClassName(aClassName, ref aStereotype);
				if (aClassList != null)
				{
					if (!aClassList.Contains(aClass))
					{
						string aStr = string.Format(
							Tr.Translate("The specified class '{0}' is invalid."), aClass);
						WriteError(aStr);
					}
				}
				AlfaClass classInstance = ms.FindClassByName(aClass);
				if (classInstance == null)
				{
					string aStr = string.Format(
						Tr.Translate("The specified class '{0}' is invalid."), aClass);
					WriteError(aStr);
					return;
				}
				//if it is not the global host we need to check if we can run it for this class
				if (aClassName != "GlobalIndicatorHost")
				{
					var cfgMgr = new ClassConfigurationManager(ms.Context);
					AlfaReference cfgObjRef = cfgMgr.GetConfigurationObject(aClass);
					classConfigIdList.Add(cfgObjRef);
					//CHECK MANDATORY EXECUTION
					if (cfgObjRef.IsEmpty)
					{
						string aStr = string.Format(
							Tr.Translate("The specified class '{0}' is invalid."), aClass);
						WriteError(aStr);
						return;
					}
					if (aStereotype != "")
					{
						AlfaStereotype aStereo = classInstance.Stereotypes.Find(aStereotype);
						if(aStereo == null)
						{
							string aStr = string.Format(
								Tr.Translate("The specified class '{0}' does not contain stereotype '{1}'."),
								aClass, aStereotype);
							WriteError(aStr);
							return;
						}
					}
				}
				else
				{
					classConfigIdList.Add(AlfaReference.Empty);
				}
            }
			else
			{
				// GlobalIndicatorHost always comes first, with an empty configuration reference.
				classStereoList.Add("GlobalIndicatorHost");
				classConfigIdList.Add(AlfaReference.Empty);
				//find the classes associated with the Evaluation Types
				string sql = "SELECT C.CLASSNAME, C.STEREOTYPE, C.REFSTR, C.MANDATEMASK" +
					" FROM CLASSCONFIGURATION C, RELATIONS R \r\n ";
				sql += " WHERE C.REFSTR = R.FROMREF AND R.PROPERTY = 'EvaluationTypes' \r\n";
				if (!AlfaReference.IsNullOrEmpty(evTypeRef))
				{
					sql += " AND R.TOREF = '" + evTypeRef + "' \r\n";
				}
				// Grouping collapses repeated relation rows, so each configuration appears once.
				sql += " GROUP BY C.CLASSNAME, C.STEREOTYPE, C.REFSTR, C.MANDATEMASK";
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
				for(int iDs = 0; iDs < ds.Count; iDs ++)
				{
					string aClassN = ds.GetString(iDs, "CLASSNAME");
					string aStereo = ds.GetString(iDs, "STEREOTYPE");
					AlfaReference refStr = ds.GetReference(iDs, "REFSTR");
					// Classes outside the object-derived list and classes missing from the model
					// are skipped. Other rows are kept only if they have a configuration reference
					// and no stereotype or a stereotype the class really has, and are stored as
					// "Class:Stereotype".
					if (aClassList != null && (!aClassList.Contains(aClassN)))
					{
						continue;
					}
					AlfaClass classI = ms.FindClassByName(aClassN);
					if (classI == null)
                    {
						continue;
                    }
					if (aClassN == "GlobalIndicatorHost" || 
						(!refStr.IsEmpty && 
						(string.IsNullOrEmpty(aStereo) || classI.Stereotypes.Find(aStereo) != null)))
                    {
						if (!string.IsNullOrEmpty(aStereo))
						{
							classStereoList.Add(aClassN + ":" + aStereo);
						}
                        else
						{
							classStereoList.Add(aClassN);
						}
						classConfigIdList.Add(refStr);
					}
				}
            }
			AlfaDatabase db = null;
            // Each class's manager uses this connection, with a secondary model source over ms;
            // the finally block closes it.
            if (classStereoList.Count > 0)
            {
				db = Cntx.ModelSource.CreateSpecificDbConnectionForADIFExecution();
				db.ModelSource = new AlfaSecondaryModelSource(this.ms);
			}
			
			//*************CLASS LIST PROCESS END***********
			try
			{
				Hashtable queryTextHash = new Hashtable();

				//Now the filter by class has been done
				for (int aIndex = 0; aIndex < classStereoList.Count; aIndex++)
				{
					//do the loading per class
					string classAux = classStereoList[aIndex];
					currentEntry = classAux;
					// A fresh manager per class, all wired to the same OnCompute, so iCount keeps
					// counting across classes.
					EvaluationManager evManager = new EvaluationManager(ms.Context);
					evManager.ComputeIndicators = true;
					evManager.OnCompute += OnCompute;
					if(db != null)
                    {
						evManager.SetInternalDbForADIFExecution(db);
					}
					AlfaStrArray errList = new AlfaStrArray(1000);
					try
					{
						// A lone object is wrapped into a list on the first pass, and later passes
						// reuse that list. When both are given, only the list is passed on.
						if (!AlfaReference.IsNullOrEmpty(anObjectRef) && objectListArray == null)
						{
							objectListArray = new AlfaRefArray();
							objectListArray.Add(anObjectRef);
						}
						// queryTextHash is shared by all classes in this call, while
						// queryTextHashAux starts empty for each class. The full entry and
						// configuration lists travel with the current entry.
						Hashtable queryTextHashAux = new Hashtable();
						AlfaStrArray tmpTables = evManager.ComputeAutoIndicatorsForClass(
                            classAux, anEvalType, errList, ref queryTextHashAux,
                            ref queryTextHash, evTypeRef, indTypeRef, objectListArray,
                            true, bBulkSave, true, classStereoList, classConfigIdList, false);
						if(tmpTables != null)
                        {
							TmpTablesToRemove.Add(tmpTables);
                        }
                    }
					catch (Exception ex)
					{
						// A failure in one class is logged and the loop moves on to the next
						// class; the collected errList lines follow.
						WriteError(ex);
					}

					for (int i = 0; i < errList.Count; i++)
					{
						WriteError(errList[i]);
					}
				}
			}
			finally
			{
				// The connection is closed even when the loop is left by an exception.
				if (db != null)
				{
					db.Close();
					db = null;
				}
			}
		}
		/// <summary>
		/// Applies the same class, configuration and stereotype checks as the explicit-class path
		/// in LoadDataAndExecuteStandard. It then makes one ComputeAutoIndicatorsForClass call on
		/// the manager's own connection, with no object list.
		/// </summary>
		public void ExecuteStandard(string aClassName, string anEvalType)
		{
			if (rpc.IsRemote)
			{
				Cntx.LogWriter = this;
			}

			string aStereotype = "";
			string aClass = AlfaClass.ParseClassName(aClassName, ref aStereotype);
			AlfaClass classInstance = ms.FindClassByName(aClass);
			if (classInstance == null)
			{
				string aStr = string.Format(
					Tr.Translate("The specified class '{0}' is invalid."), aClass);
				WriteError(aStr);
				return;
			}
			//if it is not the global host we need to check if we can run it for this class
			if (aClassName != "GlobalIndicatorHost")
			{
				var cfgMgr = new ClassConfigurationManager(ms.Context);
				AlfaReference cfgObjRef = cfgMgr.GetConfigurationObject(aClass);
				//CHECK MANDATORY EXECUTION
				if (cfgObjRef.IsEmpty)
				{
					string aStr = string.Format(
						Tr.Translate("The specified class '{0}' is invalid."), aClass);
					WriteError(aStr);
					return;
				}
				if (aStereotype != "")
				{
					AlfaStereotype aStereo = classInstance.Stereotypes.Find(aStereotype);
					if (aStereo == null)
					{
						string aStr = string.Format(
							Tr.Translate("The specified class '{0}' does not contain stereotype '{1}'."),
							aClass, aStereotype);
						WriteError(aStr);
						return;
					}
				}
			}
			currentEntry = aClassName;
			EvaluationManager evManager = new EvaluationManager(ms.Context);
			evManager.OnCompute += OnCompute;
			AlfaStrArray errList = new AlfaStrArray(1000);
			try
			{
				evManager.ComputeAutoIndicatorsForClass(aClassName, anEvalType, errList, false);
			}
			catch (Exception ex)
			{
				WriteError(ex);
			}
			for (int i = 0; i < errList.Count; i++)
			{
				WriteError(errList[i]);
			}
		}

		/// <summary>
		/// Returns the references of indicator types under one evaluation type name, narrowed to
		/// one indicator name when given. For example, evaluation "Risk" with no indicator name
		/// returns all of Risk's types, and a null evaluation type compares against ''.
		/// </summary>
		private AlfaRefArray GetIndicatorTypes(string anEvalType, string anIndType)
		{
			AlfaSql aSql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			aSql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			aSql.Where = "(AND EvaluationType.Name = '" + (anEvalType ?? "").Replace("'", "''") + "'";
			if (!string.IsNullOrEmpty(anIndType))
			{
				aSql.Where += " IndicatorType.Name = '" + anIndType.Replace("'", "''") + "'";
			}
			aSql.Where += ")";
			return ms.GetDataSet(aSql).GetRowsReferences();
		}
		/// <summary>
		/// One EvaluationManager serves all entries. For each entry the indicator types are chosen
		/// by evaluation type (preferred) or by class, and only computable ones are kept. The
		/// entry's objects are then fetched and each one is computed against that set.
		/// </summary>
		public void ExecuteConfig(ARIConfig aConfig)
		{
			if (rpc.IsRemote)
			{
				Cntx.LogWriter = this;
			}
			ClassConfigurationManager cfgMgr = new ClassConfigurationManager(ms.Context);
			EvaluationManager evManager = new EvaluationManager(ms.Context);
			evManager.OnCompute += OnCompute;
			for (int i = 0; i < aConfig.Entries.Count; i++)
			{
				ARIIndicatorEntry aEntry = aConfig.Entries[i];
				string aMessage = string.Format(Tr.Translate("Process entry '{0}'"), aEntry.Name);

				// IsEmpty marks an entry with neither a class name nor a query.
				if (aEntry.IsEmpty)
				{
					//skip entry
					WriteError(Tr.Translate("Entry in configuration file does not define ClassName or Query. Entry has been skipped."));
					continue;
				}
				AlfaRefArray indTypeRefArray = new AlfaRefArray();
				if (!string.IsNullOrEmpty(aEntry.EvaluationType))
				{
					indTypeRefArray = GetIndicatorTypes(aEntry.EvaluationType, aEntry.IndicatorType);
				}
				else if (!string.IsNullOrEmpty(aEntry.ClassName))
				{
					// A named indicator type keeps only the types whose stored name it is.
					AlfaDataSet aDsIndTypes = evManager.GetAvaliableIndicatorTypes(aEntry.ClassName, string.IsNullOrEmpty(aEntry.IndicatorType)
						? null
						: (Func<IndicatorType, bool>)(it => it.NameInvariant == aEntry.IndicatorType));
					if (!AlfaDataSet.IsNullOrEmpty(aDsIndTypes))
					{
						indTypeRefArray = aDsIndTypes.GetRowsReferences();
					}
				}
				IndicatorTypeArray indTypes = new IndicatorTypeArray();
				for (int j = 0; j < indTypeRefArray.Count; j++)
				{
					IndicatorType indType = evManager.GetIndicatorType(indTypeRefArray[j]);
					if (indType != null && indType.IsComputable)
					{
						indTypes.Add(indType);
					}
				}
				// An entry with no computable indicator types is skipped with a warning, not an
				// error.
				if (indTypes.Count == 0)
				{
					aMessage = Tr.Translate("No indicator types have been found for rescan.");
					WriteWarning(aMessage);
					continue;
				}
				// An error in one entry is logged and the next entry still runs.
				try
				{
					AlfaDataSet aDS = GetEntryObjectsDataSet(aEntry);
					if (AlfaDataSet.IsNullOrEmpty(aDS))
					{
						continue;
					}
					for (int iEntry = 0; iEntry < aDS.Count; iEntry++)
					{
						evManager.ComputeAutoIndicator(aDS[iEntry].Reference, indTypes);
					}
				}
				catch (Exception ex)
				{
					WriteError(ex);
				}
			}
		}
		/// <summary>
		/// A query wins over a class name. "Class:Stereotype" is split, and the part written into
		/// className becomes a Stereotype filter. With neither set it returns null, which the
		/// caller skips.
		/// </summary>
		AlfaDataSet GetEntryObjectsDataSet(ARIIndicatorEntry anEntry)
		{
			currentEntry = anEntry.Name;
			if (!string.IsNullOrEmpty(anEntry.Query))
			{
				AlfaCore.GeneralQueryExecutor exec = new PrideRen.CustomReportExecutor(ms);
				var aResult = exec.ExecuteQuery(anEntry.Query, "", AlfaReference.Empty, AlfaReference.Empty);
				string aMessage = string.Format(Tr.Translate("Get entry '{0}' objects for rescan"), anEntry.Name);
				WriteInfo(aMessage);
				return aResult;
			}
			else if (!string.IsNullOrEmpty(anEntry.ClassName))
			{
				string className = "";
				string aClass = AlfaClass.ParseClassName(anEntry.ClassName, ref className);
				AlfaSql aSql = new AlfaSql(aClass, "");
				if (!string.IsNullOrEmpty(className))
				{
					aSql.Where = "Stereotype = '" + className.Replace("'", "''") + "'";
				}
				AlfaDataSet aDS = ms.GetDataSet(aSql);
				string aMsg = string.Format(Tr.Translate("Get entry '{0}' objects for rescan."), anEntry.Name);
				WriteInfo(aMsg);
				return aDS;
			}
			return null;
		}
		/// <summary>
		/// Counts every OnCompute callback over this job instance's lifetime; it is never reset
		/// between entries or classes.
		/// </summary>
		int iCount = 0;
		protected void OnCompute(string aStr)
		{
			iCount++;
			// Logs only on multiples of 100. A run of 250 logs at 100 and 200, and the caller
			// reports the final 250.
			if (iCount % 100 == 0)
			{
				aStr = string.Format(Tr.Translate("Executed for {0}: {1}"), currentEntry, iCount);
				WriteInfo(aStr);
			}
		}
	}
	/// <summary>
	/// Holds IndicatorEntry items read from a Config XML element.
	/// </summary>
	public class ARIConfig
	{
		private ARIIndicatorEntryArray entries = new ARIIndicatorEntryArray();
		public ARIConfig()
		{
		}
		public ARIIndicatorEntryArray Entries
		{
			get
			{
				return entries;
			}
		}
		/// <summary>
		/// Throws when the file is missing. Otherwise it hands the first Config element to
		/// ReadXml(XmlReader) and stops at the next end element it meets.
		/// </summary>
		public void ReadXml(string aFileName)
		{
			FileInfo fileInfo = new FileInfo(aFileName);
			if (!fileInfo.Exists)
			{
				throw new AlfaSolutionException(Tr.Translate("File does not exist:") + " " + aFileName);
			}
			FileStream aStream = null;
			XmlTextReader aReader = null;
			try
			{
				aStream = fileInfo.OpenRead();
				aReader = new XmlTextReader(aStream);
				// A null resolver keeps the reader from loading external entities or DTDs.
				aReader.XmlResolver = null;
				while (aReader.Read())
				{
					switch (aReader.NodeType)
					{
						case XmlNodeType.Element:
							if (aReader.Name.Equals("Config"))
							{
								ReadXml(aReader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
			}
		}
		public void ReadXmlFromString(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
			{
				return;
			}
			MemoryStream aStream = null;
			StreamWriter streamWriter = null;
			XmlTextReader aReader = null;
			try
			{
				aStream = new MemoryStream();
				// The text is written into memory and the stream is rewound, so the reader starts
				// at its first byte.
				streamWriter = new StreamWriter(aStream);
				streamWriter.Write(aStr);
				streamWriter.Flush();
				aStream.Position = 0;
				aReader = new XmlTextReader(aStream);
				aReader.XmlResolver = null;
				while (aReader.Read())
				{
					switch (aReader.NodeType)
					{
						case XmlNodeType.Element:
							if (aReader.Name.Equals("Config"))
							{
								ReadXml(aReader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				if (aReader != null)
				{
					aReader.Close();
				}
			}
		}
		/// <summary>
		/// An empty Config element adds nothing. Each IndicatorEntry parses itself and is appended
		/// in document order; other elements are ignored.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name.Equals("IndicatorEntry"))
						{
							ARIIndicatorEntry aEntry = new ARIIndicatorEntry();
							aEntry.ReadXml(reader);
							entries.Add(aEntry);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name.Equals(""))
						{
							return;
						}
						break;
				}
			}
		}
	}
}
