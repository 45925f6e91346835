/*
 * Builds display strings and icon names for model references, and runs several server-side jobs on
 * the same model source. To resolve a reference's class and stereotype, the code tries three
 * places in order: the TmpInstanceHash table, then FindInstanceInMemory, and only then a query on
 * the class table. Indicator upserts and deletes each run inside a single database transaction
 * that commits only when every step succeeds. Icon lookups group references by class and query
 * them in batches, falling back to class icons on request. The solution guide map travels as
 * "reference|path|ticks" lines, read from the database and read from or written to a text file.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using QuanoLix;
using QuanoLix.Utilities;
using ObveVo;
using AlfaCore.ModelSource;

using Newtonsoft.Json;

namespace AlfaCore
{
	public partial class AlfaModelSource : AlfaCore.ModelSource.ModelSourceServices.IAlfaClassesService, AlfaCore.ModelSource.ModelSourceServices.IAlfaClassInstancesService,
		AlfaCore.ModelSource.ModelSourceServices.IAlfaTransactionsService,
		AlfaCore.ModelSource.ModelSourceServices.IAlfaDataSetService,
		AlfaCore.ModelSource.ModelSourceServices.IAlfaCultureService,
		AlfaCore.ModelSource.ModelSourceServices.IAlfaConditionExecutionService
	{
		/// <summary>
		/// Returns the class caption, or the class name when the caption is empty, optionally
		/// translated. When the class has both stereotypes and a table, the stereotype caption is
		/// appended after a colon. An unknown class id yields "".
		/// </summary>
		public string GetClassAndStereotypeCaption(QuanoLix.AlfaReference aRef, bool bTranslated = true)
		{
			AlfaClass cls = this.FindClassById(aRef.ClassId);
			if ((cls) == null)
				return "";

			string sRetVal = String.IsNullOrEmpty(cls.Caption) ? cls.Name : cls.Caption;
			if (bTranslated)
			{
				sRetVal = Tr.TranslateMM(sRetVal);
			}

			// Without stereotypes or a table there is nothing to look up, so the plain caption is
			// the final answer.
			if (!cls.HasStereotypes || !cls.HasTable)
				return sRetVal;

			AlfaValue val;
			AlfaInstance inst = null;
			// TmpInstanceHash may be null. When it is set, it is consulted before the in-memory
			// search, and a missing key gives null, which falls through to that search.
			if (TmpInstanceHash != null)
			{
				inst = (AlfaInstance)TmpInstanceHash[aRef];
			}
			if (inst == null)
			{
				inst = FindInstanceInMemory(aRef);
			}
			// Once an instance is found in memory, the database is never queried, even if that
			// instance has an empty Stereotype.
			if (inst != null)
			{
				val = inst.GetValue("Stereotype");
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					// The three-argument overload turns the raw stereotype value into its caption.
					// An empty result leaves the class caption alone, without a trailing colon.
					var sStereotypeCaption = GetClassAndStereotypeCaption(cls, val.ToString(), bTranslated);
					if (!string.IsNullOrEmpty(sStereotypeCaption))
						return sRetVal + ":" + sStereotypeCaption;
					else
						return sRetVal;
				}
				else
					return sRetVal;
			}

			// Database fallback reads the Stereotype column of the single row whose REFSTR matches
			// the reference string. No row or an empty value leaves the class caption unchanged.
			AlfaSql sqlGen = new AlfaSql(cls.Name, "Stereotype");
			sqlGen.Where = "REFSTR = '" + aRef.ToRefString() + "'";
			AlfaDataSet ds = GetDataSet(sqlGen);
			if (ds.Count > 0)
			{
				String sStereotype = ds.GetString(0, "Stereotype");
				if (sStereotype != "")
				{
					var sStereotypeCaption = GetClassAndStereotypeCaption(cls, sStereotype, bTranslated);
					if (!string.IsNullOrEmpty(sStereotypeCaption))
						return sRetVal + ":" + sStereotypeCaption;
					else
						return sRetVal;
				}
			}
			return sRetVal;
		}

		/// <summary>
		/// Given a list of AlfaReferences, returns a dictionary containing pairs of the form AlfaReference => Class and Stereotype names.
		/// </summary>
		public Dictionary<QuanoLix.AlfaReference, string> GetClassAndStereotypeName(IEnumerable<QuanoLix.AlfaReference> refs)
		{
			// Concurrent collections are needed because the Parallel.ForEach loops below write
			// from several threads. Because TryAdd keeps the first value, a reference that appears
			// twice in refs gets a single entry.
			ConcurrentDictionary<QuanoLix.AlfaReference, string> values = new ConcurrentDictionary<QuanoLix.AlfaReference, string>();
			ConcurrentBag<QuanoLix.AlfaReference> pendingRefs = new ConcurrentBag<QuanoLix.AlfaReference>();

			// Grouping by ClassId means FindClassById and the stereotype/table checks run once per
			// class rather than once per reference.
			foreach (var refsByClassIdGroup in refs.GroupBy(x => x.ClassId).ToDictionary(gdc => gdc.Key, gdc => gdc.ToList()))
			{
				AlfaClass aClass = this.FindClassById(refsByClassIdGroup.Key);
				var refsOfCurrentClass = refsByClassIdGroup.Value;

				// References of an unknown class map to "", and those of classes without
				// stereotypes or a table map to the bare class name.
				if (aClass == null)
				{
					refsOfCurrentClass.ForEach(aRef => values.TryAdd(aRef, ""));
					continue;
				}

				if (!aClass.HasStereotypes || !aClass.HasTable)
				{
					refsOfCurrentClass.ForEach(aRef => values.TryAdd(aRef, aClass.Name));
					continue;
				}

				// The first pass resolves each reference from memory in parallel. If CancelToken
				// is cancelled, Parallel.ForEach throws OperationCanceledException and the whole
				// call ends.
				System.Threading.Tasks.Parallel.ForEach(refsOfCurrentClass, new ParallelOptions() { CancellationToken = CancelToken }, currentRef =>
				{
					(bool FoundInMemory, string ElementClassAndStereotypeName) = this.GetClassAndStereotypeNameFromMemory(aClass, currentRef);

					if (FoundInMemory)
					{
						values.TryAdd(currentRef, ElementClassAndStereotypeName);
					}
					else
					{
						// References not held in memory are deferred to the batched database pass,
						// so no per-reference query happens here.
						pendingRefs.Add(currentRef);
					}
				});
			}

			// The second pass issues one SELECT per IN-list chunk produced by
			// DB.GetSizeAwareInExpressions for each class, instead of one query per reference.
			foreach (var pendingRefsByClassIdGroup in pendingRefs.GroupBy(x => x.ClassId).ToDictionary(gdc => gdc.Key, gdc => gdc.ToList()))
			{
				AlfaClass aClass = this.FindClassById(pendingRefsByClassIdGroup.Key);
				var refsToLoad = pendingRefsByClassIdGroup.Value;

				var sizeAwareInExpressions = DB.GetSizeAwareInExpressions(refsToLoad);
				foreach (string inExpression in sizeAwareInExpressions)
				{
					String sql = $"SELECT REFSTR,STEREOTYPE FROM {aClass.DBTableName} WHERE REFSTR IN ({inExpression})";
					AlfaDataSet ds = GetDataSetSql(sql);
					// Setting each row's Reference from the REFSTR column is what lets the
					// parallel loop key results by row.Reference.
					ds.SetRowReferenceFromColumn("REFSTR");

					Parallel.ForEach(ds.Rows, new ParallelOptions() { CancellationToken = CancelToken }, (row) =>
					{
						string sChosenName = aClass.Name;
						// Column 1 is STEREOTYPE from the SELECT above and is read translated,
						// whereas the memory path uses the untranslated value's ToString().
						string sStereotypeName = row.GetString(1, bGetTranslated: true);
						sChosenName = AlfaClass.ToFullClassName(sChosenName, sStereotypeName);
						values.TryAdd(row.Reference, sChosenName);
					});
				}
			}
			// Returns a plain Dictionary copy. A pending reference whose row is not returned by
			// the query has no entry at all.
			return values.ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		/// <summary>
		/// The bool tells the caller whether the string is final. An unknown class or a class
		/// without a table gives (true, ""), so no database lookup follows. An instance missing
		/// from memory gives (false, "").
		/// </summary>
		public (bool, string) GetImagePropertiesValueFromMemory(QuanoLix.AlfaReference aRef, string imageProps)
		{
			AlfaClass aClass = this.FindClassById(aRef.ClassId);
			if (aClass == null)
				return (true, "");
			if (!aClass.HasTable)
				return (true, "");

			AlfaInstance inst = null;
			if (TmpInstanceHash != null)
			{
				inst = (AlfaInstance)TmpInstanceHash[aRef];
			}
			if (inst == null)
			{
				inst = FindInstanceInMemory(aRef);
			}
			if (inst != null)
			{
				// imageProps is a comma-separated list of property names whose translated values
				// are joined with spaces. For example, "Name,Version" with Name "Pump" and an
				// empty Version gives "Pump " with a trailing space, because the separator is
				// added before the value is checked.
				AlfaStrArray properties = new AlfaStrArray(imageProps, ",");
				string tooltip = "";
				for (int i = 0; i < properties.Count; i++)
				{
					AlfaValue prop_val = inst.GetValue(properties[i]);

					if (!String.IsNullOrEmpty(tooltip))
						tooltip += " ";

					if (!AlfaValue.IsNullOrEmpty(prop_val))
						tooltip += prop_val.ToTranslatedString();
				}
				return (true, tooltip);
			}
			return (false, "");
		}
		/// <summary>
		/// Same memory lookup order as the caption method, but it builds "ClassName:Stereotype"
		/// from the raw value. It returns false only when no instance is in memory, which sends the
		/// reference to the database pass.
		/// </summary>
		private (bool FoundInMemory, string ClassAndStereotypeName) GetClassAndStereotypeNameFromMemory(AlfaClass aClass, QuanoLix.AlfaReference aRef)
		{
			AlfaInstance inst = null;
			if (TmpInstanceHash != null)
			{
				inst = (AlfaInstance)TmpInstanceHash[aRef];
			}
			if (inst == null)
			{
				inst = FindInstanceInMemory(aRef);
			}
			if (inst != null)
			{
				AlfaValue val = inst.GetValue("Stereotype");
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					return (true, aClass.Name + ":" + val.ToString());
				}
				else
					return (true, aClass.Name);
			}
			return (false, "");
		}
		/// <summary>
		/// A non-negative iStereotype is trusted and resolved through the class's stereotype list
		/// without touching any instance. Unlike the caption method, only HasStereotypes is
		/// checked, not HasTable.
		/// </summary>
		public string GetClassAndStereotypeName(QuanoLix.AlfaReference aRef, int iStereotype)
		{
			AlfaClass cls = this.FindClassById(aRef.ClassId);
			if ((cls) == null)
				return "";
			if (!cls.HasStereotypes)
				return cls.Name;

			AlfaValue val;
			AlfaInstance inst;
			if (iStereotype > -1)
			{
				String sStereotype = cls.GetStereotypeName(iStereotype);
				if (sStereotype != "")
					return cls.Name + ":" + sStereotype;
				else
					return cls.Name;
			}

			inst = null;
			if (TmpInstanceHash != null)
			{
				inst = (AlfaInstance)TmpInstanceHash[aRef];
			}
			if (inst == null)
			{
				inst = FindInstanceInMemory(aRef);
			}
			// An in-memory instance with an empty Stereotype skips the database query and drops to
			// the final class-level lookup below.
			if (inst != null)
			{
				val = inst.GetValue("Stereotype");
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					return cls.Name + ":" + val.ToString();
				}
			}
			else
			{

				AlfaSql sqlGen = new AlfaSql(cls.Name, "Stereotype");
				sqlGen.Where = "REFSTR = '" + aRef.ToRefString() + "'";
				AlfaDataSet ds = GetDataSet(sqlGen);
				if (ds.Count > 0)
				{
					String sStereotype = ds.GetString(0, "Stereotype");
					if (sStereotype != "")
					{
						return cls.Name + ":" + sStereotype;
					}
				}
			}
			// Reached when no stereotype value was found. It asks the class for the name at
			// iStereotype, which is negative on this path, and appends it only if non-empty.
			String sVal = cls.GetStereotypeName(iStereotype);
			if (sVal != "")
				return cls.Name + ":" + sVal;
			return cls.Name;
		}
		/// <summary>
		/// Server-variable substitution is delegated entirely to the alias and its
		/// ServerOptions.ServerVars; the second ApplyServerVarsToXml overload also forwards
		/// errorVars.
		/// </summary>
		public string ApplyServerVarsTo(System.String aString, bool bForUI = false)
		{
			return alias.ApplyServerVarsTo(aString, bForUI);
		}

		public String ApplyServerVarsToXml(string aXml, List<string> applied, List<string> errors, bool bAllowEmpty = false)
		{
			return alias.ServerOptions.ServerVars.ApplyToXml(aXml, applied, errors, bAllowEmpty);
		}

		public String ApplyServerVarsToXml(string aXml, List<string> applied, List<string> errors, List<string> errorVars, bool bAllowEmpty = false)
		{
			return alias.ServerOptions.ServerVars.ApplyToXml(aXml, applied, errors, errorVars, bAllowEmpty);
		}

		/// <summary>
		/// Switches culture only when the configured default is not Invariant, differs from the
		/// current MMCulture and exists in MMCultures. This avoids a needless or invalid
		/// ChangeCulture.
		/// </summary>
		public void SetUserExpandDefaultCulture()
		{
			int newCulture = this.MultiCultureManager.DefaultCulture.ConfigCulture;
			if (newCulture != AlfaMultiCultureManager.Invariant && newCulture != this.MMCulture && this.MultiCultureManager.MMCultures.Find(newCulture) != null)
				ChangeCulture(newCulture);
		}
		/// <summary>
		/// A missing user or missing UserSettings leaves newCulture as Invariant, which the check
		/// below treats as "do nothing".
		/// </summary>
		public void SetUserDefaultCulture()
		{
			int newCulture = AlfaMultiCultureManager.Invariant;
			if (this.user != null && this.user.UserSettings != null)
				newCulture = this.user.UserSettings.DefaultCulture;
			if (newCulture != AlfaMultiCultureManager.Invariant && newCulture != this.MMCulture && this.MultiCultureManager.MMCultures.Find(newCulture) != null)
				ChangeCulture(newCulture);
		}

		#region Transactions

		#region Webclient specific functions
		///<summary>
		/// Reads the solution guide map file stored in application server.
		/// The map file is a sorted array of strings, where each string contains reference, path and modification date.
		/// It is used to update browser cache.
		/// For webclient only!!
		/// For desktop client there are available remote calls to ReadSolutionGuideMap and SaveSolutionGuideMap
		/// </summary>
		public QuanoLix.AlfaStrArray ReadSystemSolutionGuideMap_40()
		{
			QuanoLix.AlfaStrArray aMap = new QuanoLix.AlfaStrArray(1000);

			// Any exception is logged and swallowed, so the caller receives whatever entries were
			// gathered, possibly none.
			try
			{
				AlfaSql syngsql = new AlfaSql("ALFA_IDOC_FOLDER", "PATH,CHANGE_DATE");
				// The verbatim string keeps the backslashes literal, and the trailing % makes LIKE
				// match every path under the solution guide folder.
				syngsql.Where = @"PATH LIKE 'IDOC:\SYSTEM\SOLUTION_GUIDE\%'";
				AlfaDataSet syngds = GetDataSet(syngsql);
				// With no folder rows, the document table is not queried and an empty map is
				// returned.
				if (syngds.Count == 0)
					return aMap;

				syngsql = new AlfaSql("ALFA_IDOCUMENT", "PATH,CHANGE_DATE");
				syngsql.Where = @"PATH LIKE 'IDOC:\SYSTEM\SOLUTION_GUIDE\%'";
				AlfaDataSet syngidds = GetDataSet(syngsql);
				// Appending the document rows to the folder rows lets one loop emit entries for
				// both tables.
				syngds.AddDataSet(syngidds, false);

				for (int i = 0; i < syngds.Count; i++)
				{
					DateTime dTime = syngds.GetDate(i, "CHANGE_DATE");
					// Each entry is reference, PATH and CHANGE_DATE ticks joined by "|". This is
					// the same line format the client map file stores and compares.
					string sData = syngds[i].Reference + "|" + syngds.GetString(i, "PATH") + "|" + dTime.Ticks;
					aMap.Add(sData);
				}

			}
			catch (System.Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
			}

			return aMap;
		}

		///<summary>
		/// Reads the solution guide map file stored on webclient side.
		/// The map file is a sorted array of strings, where each string contains reference, path and modification date.
		/// It is used to update browser cache.
		/// For webclient only!!
		/// For desktop client there are available remote calls to ReadSolutionGuideMap and SaveSolutionGuideMap.
		/// </summary>
		public Hashtable ReadClientSolutionGuideMap_40(string aPath)
		{
			Hashtable aHash = new Hashtable();
			StreamReader sr = null;
			try
			{
				// aPath is concatenated directly with the file name, so it must already end with a
				// directory separator.
				System.IO.FileInfo aFileInfo = new System.IO.FileInfo(aPath + "ALFA_SOLUTIONGUIDEMAP.TXT");
				if (!aFileInfo.Exists)
					return aHash;

				sr = aFileInfo.OpenText();
				while (!sr.EndOfStream)
				{
					// Each whole line becomes a key. Hashtable.Add throws on a duplicate line, and
					// the catch then logs it and returns only the lines read so far.
					aHash.Add(sr.ReadLine(), 1);
				}

			}
			catch (System.Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
			}
			finally
			{
				// The reader is closed in finally, so the file handle is released on the
				// early-success path as well as after an exception.
				if (sr != null)
					sr.Close();
			}
			return aHash;
		}

		///<summary>
		/// Writes the solution guide map file on webclient side.
		/// The map file is a sorted array of strings, where each string contains reference, path and modification date.
		/// It is used to update browser cache.
		/// For webclient only!!
		/// For desktop client there are available remote calls to ReadSolutionGuideMap and SaveSolutionGuideMap.
		/// </summary>
		public void WriteClientSolutionGuideMap_40(string aPath, QuanoLix.AlfaStrArray aMap)
		{
			StreamWriter sw = null;
			try
			{

				System.IO.FileInfo aFileInfo = new System.IO.FileInfo(aPath + "ALFA_SOLUTIONGUIDEMAP.TXT");
				// CreateText replaces any existing map file. Entries are written one per line in
				// the form ReadClientSolutionGuideMap_40 reads back.
				sw = aFileInfo.CreateText();
				for (int i = 0; i < aMap.Count; i++)
				{
					sw.WriteLine(aMap[i]);
				}
				sw.Flush();
			}
			catch (System.Exception e)
			{
				// Write failures are only logged; the caller gets no indication that the file is
				// missing or partial.
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
			}
			finally
			{
				if (sw != null)
					sw.Close();
			}

		}
		#endregion

		/// <summary>
		/// Inserts or updates the indicator identified by indicator type, object and aspect. An
		/// empty aspect matches rows whose ASPECT is NULL. A new indicator also gets an
		/// ALFA_INDICATOR_SCAN row pointing at it. All writes share one transaction, and the
		/// indicator reference is returned.
		/// </summary>
		public QuanoLix.AlfaReference UpdateIndicator(string aClassName, QuanoLix.AlfaReference anEvalType,
			QuanoLix.AlfaReference anIndType, QuanoLix.AlfaReference anAspect, QuanoLix.AlfaReference aSemRef, double dVal,
			string aSemVal, String aComment, DateTime aDate)
		{
			AlfaClass aIndClass = this.FindClassByName(aClassName);
			if (aIndClass == null || !(aIndClass.HasTable))
				throw new AlfaCoreException(String.Format(Tr.Translate("Class '{0}' does not exist or has no table."), aClassName));

			AlfaSql insql = new AlfaSql(aClassName, "");
			if (anAspect.IsEmpty)
			{
				// An empty aspect must match NULL because the insert below leaves ASPECT unset
				// when the aspect is empty.
				insql.Where = String.Format("(AND IndicatorType = '{0}' Object = '{1}' Aspect IS NULL)", anIndType, aSemRef);
			}
			else
			{
				insql.Where = String.Format("(AND IndicatorType = '{0}' Object = '{1}' Aspect = '{2}')", anIndType, aSemRef, anAspect);
			}
			// The existence check runs before StartTransaction. Everything after it is committed
			// by EndTransaction(true) only if bSuccess was reached.
			AlfaDataSet ds = GetDataSet(insql);

			DB.StartTransaction();
			bool bSuccess = false;
			try
			{
				QuanoLix.AlfaReference aRetVal = QuanoLix.AlfaReference.Empty;
				if (AlfaDataSet.IsNullOrEmpty(ds))
				{
					// Reserves one instance id. The reference built from the class id and that id
					// is written to both REFSTR and ALFA_INSTID.
					int iInstId = this.ReserveInstanceId(aIndClass, 1);
					aRetVal = new QuanoLix.AlfaReference(aIndClass.Id, iInstId);
					AlfaDbWriter writer = null;
					try
					{
						writer = DB.CreateWriter(DbWriteOperation.Insert);
						writer.Open(aIndClass.DBTableName);
						writer.AddRecord();
						int iFld = writer.GetFieldIndex("REFSTR");
						writer.PutStringField(iFld, aRetVal.ToString());

						iFld = writer.GetFieldIndex("INSTGUID");
						writer.PutStringField(iFld, QuanoLix.AlfaGuid.New());

						iFld = writer.GetFieldIndex("VALUE");
						// dVal is narrowed from double to float before it is stored.
						writer.PutFloatField(iFld, (float)dVal, 2);

						iFld = writer.GetFieldIndex("INDICATORTYPE");
						writer.PutStringField(iFld, anIndType.ToString());

						iFld = writer.GetFieldIndex("EVALUATIONTYPE");
						writer.PutStringField(iFld, anEvalType.ToString());

						iFld = writer.GetFieldIndex("OBJECT");
						writer.PutStringField(iFld, aSemRef.ToString());

						// A whitespace-only comment is not stored, so COMMENTS stays unset on
						// insert.
						if (aComment.Trim() != "")
						{
							iFld = writer.GetFieldIndex("COMMENTS");
							writer.PutStringField(iFld, aComment);
						}
						if (!(anAspect.IsEmpty))
						{
							iFld = writer.GetFieldIndex("ASPECT");
							writer.PutStringField(iFld, anAspect.ToString());
						}

						iFld = writer.GetFieldIndex("SEMANTICVALUE");
						writer.PutStringField(iFld, aSemVal);

						iFld = writer.GetFieldIndex("UPDATETIME");
						writer.PutDateTimeField(iFld, aDate);

						iFld = writer.GetFieldIndex("MANDATEMASK");
						writer.PutIntField(iFld, 1);

						iFld = writer.GetFieldIndex("ALFA_INSTID");
						writer.PutIntField(iFld, iInstId);

						writer.ApplyChanges();
					}
					finally
					{
						if (writer != null)
							writer.Close();
					}

					//Make an INDICATOR_SCAN record as well
					try
					{
						// The scan row's OBJECT is the new indicator's reference, and LAST_SCAN is
						// the current local time rather than aDate.
						AlfaClass aScanClass = this.FindClassByName("ALFA_INDICATOR_SCAN");
						iInstId = this.ReserveInstanceId(aScanClass, 1);
						QuanoLix.AlfaReference aScanRef = new QuanoLix.AlfaReference(aScanClass.Id, iInstId);
						writer = DB.CreateWriter(DbWriteOperation.Insert);
						writer.Open("ALFA_INDICATOR_SCAN");
						writer.AddRecord();
						int iFld = writer.GetFieldIndex("REFSTR");
						writer.PutStringField(iFld, aScanRef.ToString());

						iFld = writer.GetFieldIndex("INSTGUID");
						writer.PutStringField(iFld, QuanoLix.AlfaGuid.New());

						iFld = writer.GetFieldIndex("OBJECT");
						writer.PutStringField(iFld, aRetVal.ToString());

						iFld = writer.GetFieldIndex("LAST_SCAN");
						writer.PutDateTimeField(iFld, System.DateTime.Now);

						iFld = writer.GetFieldIndex("MANDATEMASK");
						writer.PutIntField(iFld, 1);

						iFld = writer.GetFieldIndex("ALFA_INSTID");
						writer.PutIntField(iFld, iInstId);

						writer.ApplyChanges();
					}
					finally
					{
						if (writer != null)
							writer.Close();
					}
				}
				else
				{
					// Only the first matching row is updated, even if several rows match.
					aRetVal = ds[0].Reference;
					// If GetInstance returns null, nothing is changed, yet the reference is still
					// returned and the transaction commits.
					AlfaInstance aInst = this.GetInstance(aRetVal);
					if (aInst != null)
					{
						aInst.PutValue("Value", dVal);
						aInst.PutValue("SemanticValue", aSemVal);
						aInst.PutValue("Comments", aComment);
						aInst.PutValue("UpdateTime", aDate);
						AlfaInstArray aList = new AlfaInstArray();
						aList.Add(aInst);
						DB.UpdateInstances(aList, false);

						// On the update path, the scan record is refreshed through
						// EvaluationManager instead of writing ALFA_INDICATOR_SCAN directly as the
						// insert path does.
						EvaluationManager.UpdateIndicatorScanInstance(this, aInst.Reference);
					}
				}

				bSuccess = true;
				return aRetVal;
			}
			finally
			{
				this.DB.EndTransaction(bSuccess);
			}
		}
		/// <summary>
		/// Deletes every row matching the indicator type, object and aspect, using the same
		/// empty-aspect-means-NULL rule as UpdateIndicator, inside one transaction.
		/// </summary>
		public void DeleteIndicator(string aClassName, QuanoLix.AlfaReference anIndType, QuanoLix.AlfaReference anAspect,
			QuanoLix.AlfaReference aSemRef)
		{
			AlfaClass aIndClass = this.FindClassByName(aClassName);
			if (aIndClass == null || !(aIndClass.HasTable))
				throw new AlfaCoreException(String.Format(Tr.Translate("Class '{0}' does not exist or has no table."), aClassName));

			DB.StartTransaction();
			bool bSuccess = false;
			try
			{
				if (!anAspect.IsEmpty)
				{
					string sql = String.Format("DELETE FROM {0} WHERE INDICATORTYPE = '{1}' AND OBJECT = '{2}' AND ASPECT = '{3}'",
						aIndClass.DBTableName, anIndType, aSemRef, anAspect);
					DB.ExecuteSql(sql);
				}
				else
				{
					string sql = String.Format("DELETE FROM {0} WHERE INDICATORTYPE = '{1}' AND OBJECT = '{2}' AND ASPECT IS NULL",
						aIndClass.DBTableName, anIndType, aSemRef);
					DB.ExecuteSql(sql);
				}
				bSuccess = true;
			}
			finally
			{
				this.DB.EndTransaction(bSuccess);
			}
		}

		/// <summary>
		/// Always returns true; any exception from UpdateDatabase propagates to the caller.
		/// </summary>
		public bool UpdateRemoteMetaModel(RemoteMetaModelUpdate mmUpdate)
		{
			mmUpdate.UpdateDatabase(this);
			return true;
		}

		public bool SynchronizeMetamodel()
		{
			return false;
		}

		public void TryClassTable(int aClassId, String aTableName)
		{
			DBSchemeManager manager = new DBSchemeManager(this);
			manager.TryDBClassTable(aClassId, aTableName, false);
		}

		/// <summary>
		/// Document-typed properties need no column, so the schema is left untouched. Otherwise the
		/// manager may replace aSql through the ref parameter.
		/// </summary>
		public void TryPropertyField(String aFieldName, QuanoLix.AlfaValueType aPropType, int aPropSize, ref String aSql)
		{
			// There is no need do extend DB scheme in rich documents for simple value
			if (aPropType == QuanoLix.AlfaValueType.Document)
				return;
			DBSchemeManager manager = new DBSchemeManager(this);
			manager.TryDBPropertyField(aFieldName, aPropType, aPropSize, ref aSql, false);
		}

		/// <summary>
		/// The settings are applied in memory first, including the solution's ObjectViewMode, so
		/// the values saved to the database are the new ones.
		/// </summary>
		public void ChangeUserSettings(AlfaUserSettings aSettings)
		{
			this.user.UserSettings.Set(aSettings);
			this.solution.ObjectViewMode = aSettings.ObjectViewMode;
			this.user.UserSettings.SaveIntoDatabase(this);
		}

		/// <summary>
		/// Reads every IMPORT scheme and keeps those marked AutoRun that need no import data. It
		/// orders them with TopologicalSort over AutoRunDependencies and runs each in turn. A
		/// scheme that fails to parse or import is logged and skipped without stopping the rest.
		/// </summary>
		public void ExecuteAutoRunADIFJobs(String execBy)
		{
			if (this.DB == null)
				throw new AlfaCoreException(Tr.Translate("ExecuteAutoRunADIFJobs can only be executed on a server alias with an assigned database."));
			List<ADIF_ImportScheme> schemesToRun = new List<ADIF_ImportScheme>();
			string sql = "SELECT NAME,XMLDEF,A_TYPE FROM ALFA_ADIF_SCHEME WHERE A_TYPE = 'IMPORT' ORDER BY NAME";
			AlfaDataSet ds = this.DB.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			for (int i = 0; i < ds.Count; i++)
			{
				ADIF_ImportScheme scheme = new ADIF_ImportScheme();
				try
				{
					scheme.ReadFromXml(ds.GetString(i, "XMLDEF"));
					if (!scheme.ImportDataRequired && scheme.AutoRun)
						schemesToRun.Add(scheme);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				}
			}
			if (schemesToRun.Count == 0)
				return;

			// The predicate is true when scheme1 lists scheme2's name among its
			// AutoRunDependencies.
			schemesToRun = schemesToRun.TopologicalSort((scheme1, scheme2) => scheme1.AutoRunDependencies.Contains(scheme2.Name));
			for (int i = 0; i < schemesToRun.Count; i++)
			{
				ADIF_ImportScheme scheme = schemesToRun[i];
				try
				{
					ADIF_Arguments args = new ADIF_Arguments();
					args.Verbose = false;
					args.Guid = AlfaGuid.New();
					args.Scheme = scheme.Name;
					ADIF_Import importWorker = new ADIF_Import();
					importWorker.Arguments = args;
					importWorker.SetContext(this.Context);
					string sArgsXml = args.GetXml();
					AlfaReference aUserRef = null;
					// The user reference is optional: any failure reaching ModelSource.User leaves
					// it null and the import still runs.
					try
					{
						aUserRef = this.DB.ModelSource.User.Reference;
					}
					catch (Exception) { }
					// The call record carries the scheme arguments as XML, execBy and the user.
					// GenerateUid gives it an id before DoImport consumes it.
					RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", sArgsXml, false, execBy, aUserRef);
					rpc.GenerateUid();
					importWorker.DoImport(rpc);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				}
			}
		}
		#endregion

		#region Instance icon
		/// <summary>
		/// Reads one icon field from the class table. With no property given, classes derived from
		/// Artifact that have an Icon property default to "Icon". An unknown class, a missing
		/// property or a missing row yields "".
		/// </summary>
		public string GetInstanceIcon(QuanoLix.AlfaReference aRef, String anIconProp = "")
		{
			String sVal = "";
			AlfaClass aClass = this.FindClassById(aRef.ClassId);
			if (aClass != null)
			{
				if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(anIconProp) && aClass.HasParent("Artifact") && aClass.HasProperty("Icon"))
				{
					anIconProp = "Icon";
				}

				if (!(QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(anIconProp)) && aClass.HasProperty(anIconProp))
				{
					string sField = aClass.DBFieldName(anIconProp);
					string sql = String.Format("SELECT {0} FROM {1} WHERE REFSTR = '{2}'", sField, aClass.DBTableName, aRef.ToRefString());
					AlfaDataSet ds = GetDataSetSql(sql);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						sVal = ds.GetString(0, sField);
					}
				}
			}
			return sVal;
		}

		/// For given aClassName it finds the icon name defined in AlfaClasses for this class. If not found it tries to find such icon for
		/// the class name without its stereotype.
		public string GetSettingsIconNameForClass(string aClassName)
		{
			// Looks up the full name first. For "Pump:Electric" with no Picture, ParseClassName
			// yields "Pump" and the non-empty stereotype triggers a second lookup. A name without
			// a stereotype gets no retry.
			String sVal = "";
			var settings = Solution.GetClassSettings(aClassName);
			if (settings != null)
				sVal = settings.Picture;
			if (sVal == "")
			{
				String sStereotype = "";
				aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);
				if (sStereotype != "")
				{
					settings = Solution.GetClassSettings(aClassName);
					if (settings != null)
						sVal = settings.Picture;
				}
			}
			return sVal;
		}

		public Hashtable GetInstanceIcons(AlfaRefArray refs)
		{
			return GetInstanceIcons(refs, false);
		}
		public Hashtable GetInstanceIcons(AlfaRefArray refs, bool bUseClassIconsIfNeeded)
		{
			Hashtable aHash = new Hashtable();
			if (refs.Count == 0)
				return aHash;
			// The loop below works on this copy, so the sorting helper receives its own array
			// rather than refs.
			AlfaRefArray aInputArray = new AlfaRefArray(refs.Count);
			for (int i = 0; i < refs.Count; i++)
			{
				QuanoLix.AlfaReference aRef = refs[i];
				aInputArray.Add(aRef);
			}

			// Lazy creates the ClassIconFinder only when a class-icon fallback is actually needed.
			Lazy<ClassIconFinder> classIconFinder = new Lazy<ClassIconFinder>(() => new ClassIconFinder(this));

			while (aInputArray.Count > 0)
			{
				AlfaRefArray aRefArray = new AlfaRefArray();
				// Each pass processes the references SortReferencesByClass places in aRefArray for
				// the returned class id. A zero id or an unknown class skips straight to the next
				// pass.
				int iClassId = this.SortReferencesByClass(aInputArray, aRefArray);
				if (iClassId == 0)
					continue;

				AlfaClass aClass = this.FindClassById(iClassId);
				if (aClass == null)
					continue;

				if (aClass.HasParent("Artifact") && aClass.HasProperty("Icon"))
				{
					string sIconProp = aClass.DBFieldName("Icon");
					// References are queried at most 500 per IN clause. For example, 1200
					// references give iStart values of 0, 500 and 1000, that is batches of 500,
					// 500 and 200.
					int iMaxCount = 500;
					int iStart = 0;
					while (iStart < aRefArray.Count)
					{
						AlfaRefArray aRefs = new AlfaRefArray();
						for (int i = iStart; i < aRefArray.Count && i < (iStart + iMaxCount); i++)
						{
							aRefs.Add(aRefArray[i]);
						}

						string sql = String.Format("SELECT REFSTR,{0} FROM {1} WHERE REFSTR IN {2}", sIconProp, aClass.DBTableName, aRefs.ToString_NativeSql());
						AlfaDataSet ds = GetDataSetSql(sql);
						if (!AlfaDataSet.IsNullOrEmpty(ds))
						{
							for (int i = 0; i < ds.Count; i++)
							{
								// Column 0 is REFSTR, parsed back into a reference so the icon can
								// be keyed by it.
								QuanoLix.AlfaReference aRef = new QuanoLix.AlfaReference(ds[i][0].ToString());
								string sVal = ds.GetString(i, sIconProp);
								if (bUseClassIconsIfNeeded && QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(sVal))
								{
									sVal = classIconFinder.Value.GetClassIconName(aRef);
								}
								aHash[aRef] = sVal;
							}
						}
						else if (bUseClassIconsIfNeeded)
						{
							foreach (QuanoLix.AlfaReference aRef in aRefs.Cast<QuanoLix.AlfaReference>())
							{
								aHash[aRef] = classIconFinder.Value.GetClassIconName(aRef);
							}
						}
						iStart += iMaxCount;
					}
				}
				else if (bUseClassIconsIfNeeded)
				{
					foreach (QuanoLix.AlfaReference aRef in aRefArray.Cast<QuanoLix.AlfaReference>())
					{
						aHash[aRef] = classIconFinder.Value.GetClassIconName(aRef);
					}
				}
			}

			return aHash;
		}
		#endregion

	}
}
