/*
 * Imports selected data set rows into instances of the class named by the manager's class mapping,
 * either updating a matching instance or creating a new one. ProcessSelectedItems gets key columns
 * from GetKeyColumns and candidate matches from FetchExistingRecordsFromDB. It sends matched rows
 * through ProcessAlfaClassInstance and unmatched rows through CreateRecordsIntoDB.
 * ProcessAlfaClassInstance fills the manager's dtProdAlfaObj_IDs and SubClassObjDetails, and
 * ProcessSelectedItems resets both on each run. Afterwards, UpdatePostSubClassProcessing uses
 * SubClassObjDetails to link owners to subclass objects, and UpdatePostTimeStatusProcessing sets
 * state and dates from the manager's TimeStatuses.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Drawing.Design;

using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;


namespace ITPlanSolution
{
	public class ITPediaADIFClassProcessor
	{
		private IAlfaContext _cntx;
		/// <summary>
		/// Only this entry's attributes are scanned for key columns, so only they decide whether a
		/// row matches an existing instance.
		/// </summary>
		private ADIF_ImportEntry _anPrimaryEntry;
		/// <summary>
		/// The lifecycle entry passed to the constructor; its attributes are copied onto instances
		/// like the primary ones but never act as match keys.
		/// </summary>
		private ADIF_ImportEntry _anSecondaryEntry;

		private string _StartdateCol = "StartDate";
		private string _EndateCol = "EndDate";

		private string _ObjectStateCol = "ObjectState";
		private string _ITPSyncCol = "ITP_SYNC";
		private ITPediaManager _aITPediaMgr;

		public ITPediaADIFClassProcessor(IAlfaContext Cntx, ITPediaManager aITPediaMgr, ADIF_ImportEntry anPrimaryEntry, ADIF_ImportEntry anLifeCycleEntry)
		{
			_cntx = Cntx;
			_anPrimaryEntry = anPrimaryEntry;
			_anSecondaryEntry = anLifeCycleEntry;
			_aITPediaMgr = aITPediaMgr;
		}

		/// <summary>
		/// A missing mapping, blank class name, null data set or empty selection returns early and
		/// changes nothing, including the manager's per-run dictionaries.
		/// </summary>
		public void ProcessSelectedItems(AlfaDataSet dsWithCurrentSelection)
		{
			if (_aITPediaMgr.aClassMapping == null || _aITPediaMgr.aClassMapping.Attributes == null || !_aITPediaMgr.aClassMapping.Attributes.Any())
			{
				return;
			}
			//validate parameters
			if (string.IsNullOrWhiteSpace(_aITPediaMgr.aClassMapping.ClassName) || dsWithCurrentSelection == null)
				return;

			AlfaRefArray dsSelectionRefs = dsWithCurrentSelection.GetSelection();
			if (dsSelectionRefs == null || !dsSelectionRefs.Any())
				return;

			AlfaClass anCurClass = _cntx.FindClassByName(_aITPediaMgr.aClassMapping.ClassName);

			var dtKeyColmns = GetKeyColumns(_aITPediaMgr.aClassMapping);

			//need to find the existing records
			var dsExisting = FetchExistingRecordsFromDB(dsWithCurrentSelection, dtKeyColmns, anCurClass);

			List<AlfaReference> lstrefsToCreate = new List<AlfaReference>();
			// Reset before any row is processed, because ProcessAlfaClassInstance adds to both for
			// every matched or created row.
			_aITPediaMgr.dtProdAlfaObj_IDs = new Dictionary<AlfaReference, AlfaValue>();
			_aITPediaMgr.SubClassObjDetails = new Dictionary<string, List<ITPediaSubclassStatus>>();

			for (int idx = 0; idx < dsWithCurrentSelection.Rows.Count; idx++)
			{
				//if a record is new, add to create
				if (dsWithCurrentSelection[idx].IsSelected)
				{
					// With no candidate rows every selected row is new; dsExisting is null when
					// there are no key columns or no selected row has a defined key.
					if (dsExisting == null || dsExisting.Count == 0 || dsExisting.Rows.Count == 0)
					{
						lstrefsToCreate.Add(dsWithCurrentSelection[idx].Reference);
						continue;
					}
					var refTofetch = AlfaReference.Empty;
					// A candidate matches only when every key column compares equal as text
					// ignoring case; an undefined value on either side is skipped without
					// counting, so it blocks a match. Example: keys Name and Version, row db/2
					// against candidate DB/2 gives dupCount 2 of 2. The first matching candidate
					// wins.
					for (int idx2 = 0; idx2 < dsExisting.Rows.Count; idx2++)
					{
						if (!refTofetch.IsEmpty) break;
						int dupCount = 0;
						foreach (var aKey in dtKeyColmns)
						{
							var aVal = dsExisting.GetValue(idx2, aKey.Key);
							if (!aVal.Defined()) continue;
							var lcVal = dsWithCurrentSelection.GetValue(idx, aKey.Value);
							if (!lcVal.Defined()) continue;
							if (aVal.ToString().Equals(lcVal.ToString(), StringComparison.OrdinalIgnoreCase))
							{
								dupCount++;
							}
						}
						if (dupCount == dtKeyColmns.Count)
						{
							// Column 0 is REFSTR, the first column selected by the fetch query.
							refTofetch = dsExisting[idx2].GetReference(0);
						}
					}
					if (refTofetch.IsEmpty)
						lstrefsToCreate.Add(dsWithCurrentSelection[idx].Reference);
					else
					{
						// Matched rows are updated with bNew false, so ITP_SYNC is not written for
						// them.
						var itsExistAlfaInst = _cntx.GetInstanceForUpdate(refTofetch);
						ProcessAlfaClassInstance(itsExistAlfaInst, dsWithCurrentSelection, idx);
					}
				}
			}
			//add new records
			CreateRecordsIntoDB(dsWithCurrentSelection, anCurClass, lstrefsToCreate);
		}

		/// <summary>
		/// Writes the subclass object reference into each recorded owner instance. The base-class
		/// property used for a subclass is the one whose TypeInfo text contains the subclass name.
		/// Entries whose anObjRef is still empty are skipped.
		/// </summary>
		public void UpdatePostSubClassProcessing()
		{
			Dictionary<string, string> dtBaseClassRefProp = new Dictionary<string, string>();
			//fetch the parent/owner class reference property, on which the associated subclass exists
			_cntx.ModelSource.GetClassProperties(_aITPediaMgr.aClassMapping.ClassName).DoForEach(p =>
			{
				_aITPediaMgr.SubClassesInfo.DoForEach(aSubClassinfo =>
				{
					if (p.TypeInfo.Contains(aSubClassinfo.sClassName))
					{
						dtBaseClassRefProp.Add(aSubClassinfo.sClassName, p.Name);
					}
				});
			});

			_aITPediaMgr.SubClassObjDetails.DoForEach(itmSubClass =>
			{
				itmSubClass.Value.ForEach(obj => {
					if (obj.anObjRef.IsEmpty)
						return;
					obj.lstOwnerReference.ForEach(ownerref => {
						var lcInstance = _cntx.GetInstanceForUpdate(ownerref.Reference);
						var aBaseClassRefProp = dtBaseClassRefProp.First(dtItem => dtItem.Key.Equals(itmSubClass.Key,
						 StringComparison.OrdinalIgnoreCase)).Value;
						lcInstance.PutValue(aBaseClassRefProp, obj.anObjRef);
					});
				});
			});
		}

		/// <summary>
		/// For each time status with an owner, sets the owner to the plan state, writes whichever
		/// dates are set (DateTime.MinValue means unset), then may move it to active or retired by
		/// comparing with the local clock.
		/// </summary>
		public void UpdatePostTimeStatusProcessing()
		{
			_aITPediaMgr.TimeStatuses.ForEach(itmTimeStatus =>
			{
				if (itmTimeStatus.Owner.IsEmpty)
					return;

				//we are here only if valid time stamps are available
				//so modify currents object status based on time stamps
				//so initially set the plan state here
				var instObj = _cntx.GetInstanceForUpdate(itmTimeStatus.Owner);

				var objSate = ObjectStateManager.GetPlanStateName(_cntx);
				instObj.PutValue(_ObjectStateCol, objSate);

				if (itmTimeStatus.StartDate != DateTime.MinValue)
				{
					instObj.PutValue(_StartdateCol, itmTimeStatus.StartDate);
				}

				if (itmTimeStatus.EndDate != DateTime.MinValue)
				{
					instObj.PutValue(_EndateCol, itmTimeStatus.EndDate);
				}

				// With neither date set, the plan state just written stays.
				if (itmTimeStatus.StartDate == DateTime.MinValue && itmTimeStatus.EndDate == DateTime.MinValue)
					return;

				var lcCurrTime = DateTime.Now;
				//if current time lies between start and end date, then lifecycle is active
				if ((itmTimeStatus.StartDate <= lcCurrTime && (itmTimeStatus.EndDate >= lcCurrTime || itmTimeStatus.EndDate == DateTime.MinValue)))
				{
					objSate = ObjectStateManager.GetActiveStateName(_cntx);
				}
				//end date is valid and earlier than current date, lifecycle is retired
				else if (itmTimeStatus.EndDate != DateTime.MinValue && itmTimeStatus.EndDate < lcCurrTime)
				{
					objSate = ObjectStateManager.GetRetiredStateName(_cntx);
				}
				instObj.PutValue(_ObjectStateCol, objSate);
			});
		}


		/// <summary>
		/// Copies one data set row onto an instance through the class mapping and records subclass
		/// owner links. It serves both matched instances and new ones (bNew true).
		/// </summary>
		private void ProcessAlfaClassInstance(AlfaInstance anInstance, AlfaDataSet dsWithCurrentSelection, int iRowdx, bool bNew = false)
		{
			ArrayList arrimportItem = new ADIF_AttributeArray();
			arrimportItem.AddRange(_anPrimaryEntry.Attributes);
			arrimportItem.AddRange(_anSecondaryEntry.Attributes);

			// Cleared on each call so an ID or name captured from an earlier row cannot be paired
			// with this row.
			_aITPediaMgr.SubClassesInfo.ForEach(item =>
			{
				item.ITPObjID_tmpval = string.Empty;
				item.ITPObjName_tmpval = string.Empty;
			});

			foreach (ADIF_Attribute anAttrib in arrimportItem)
			{
				// One ADIF column may map to several class attributes, so every mapping whose
				// ItpAttr equals the DBColumn is written.
				var itmAttributeMapping = _aITPediaMgr.aClassMapping.Attributes.FindAll(item => string.Equals(item.ItpAttr, anAttrib.DBColumn,
					StringComparison.OrdinalIgnoreCase));
				if (itmAttributeMapping != null && itmAttributeMapping.Any())
				{
					foreach (var itmAttr in itmAttributeMapping)
					{
						// Reads PropertyName when set, otherwise Column; GetKeyColumns uses the
						// same rule, so matching and copying read the same data set column.
						string sprop = string.IsNullOrWhiteSpace(anAttrib.PropertyName) ? anAttrib.Column : anAttrib.PropertyName;
						AlfaValue anAlfaVal = dsWithCurrentSelection.GetValue(iRowdx, sprop);
						if (!anAlfaVal.Defined()) continue;
						anInstance.PutValue(itmAttr.AlfaAttr, anAlfaVal);

						if (string.Equals(anAttrib.DBColumn, _aITPediaMgr.sLifeCycleKeyCol, StringComparison.OrdinalIgnoreCase))
						{
							// Only the first lifecycle key value seen for an instance is kept.
							if (!_aITPediaMgr.dtProdAlfaObj_IDs.ContainsKey(anInstance.Reference))
							{
								_aITPediaMgr.dtProdAlfaObj_IDs.Add(anInstance.Reference, anAlfaVal);
							}
						}

						_aITPediaMgr.SubClassesInfo.ForEach(item =>
						{
							if (string.Equals(anAttrib.DBColumn, item.colITPObjID, StringComparison.OrdinalIgnoreCase))
							{
								item.ITPObjID_tmpval = anAlfaVal.Datum.ToString();
							}

							if (string.Equals(anAttrib.DBColumn, item.colITPObjName, StringComparison.OrdinalIgnoreCase))
							{
								item.ITPObjName_tmpval = anAlfaVal.Datum.ToString();
							}
						});
					}
				}
			}

			//only for new objects
			if (bNew)
				anInstance.PutValue(_ITPSyncCol, true);
			anInstance.CreateUpdateInfo(_aITPediaMgr.aUserInfo.Item2, _aITPediaMgr.aUserInfo.Item1, DateTime.Now, bNew);



			_aITPediaMgr.SubClassesInfo.ForEach(item =>
			{
				//add when only valid ids and names are available
				if (string.IsNullOrWhiteSpace(item.ITPObjID_tmpval) || string.IsNullOrWhiteSpace(item.ITPObjName_tmpval))
					return;

				if (!_aITPediaMgr.SubClassObjDetails.ContainsKey(item.sClassName))
				{
					_aITPediaMgr.SubClassObjDetails.Add(item.sClassName,new List<ITPediaSubclassStatus>() { });
				}

				_aITPediaMgr.SubClassObjDetails.DoForEach(dctitem =>
				{
					if (!string.Equals(dctitem.Key, item.sClassName, StringComparison.OrdinalIgnoreCase))
						return;
					// Subclass objects are merged by ID ignoring case, so rows sharing an ID
					// become extra owners of one ITPediaSubclassStatus rather than separate
					// entries.
					var aItemStatus = dctitem.Value.Find(itmSubClass => string.Equals(item.ITPObjID_tmpval, itmSubClass.sObjID, StringComparison.OrdinalIgnoreCase));
					if (aItemStatus != null)
					{
						aItemStatus.lstOwnerReference.Add(anInstance);
						return;
					}
					dctitem.Value.Add(new ITPediaSubclassStatus
					{
						sObjID = item.ITPObjID_tmpval,
						sObjName = item.ITPObjName_tmpval,
						lstOwnerReference = new List<AlfaInstance>() {
							anInstance
					}
					});
				});
			});
		}



		/// <summary>
		/// Creates one instance for each row whose reference is listed, in data set order. It uses
		/// a block of instance IDs reserved up front for the list count and advanced by one per
		/// instance.
		/// </summary>
		private void CreateRecordsIntoDB(AlfaDataSet dsWithCurrentSelection, AlfaClass anCurClass,
			List<AlfaReference> lstrefsToCreate)
		{
			if (lstrefsToCreate == null || !lstrefsToCreate.Any())
				return;

			AlfaInstArray addArray = new AlfaInstArray(ITPediaManager.iInstancePageSize);
			AlfaInstance currentInstance;

			var bInTransaction = _cntx.ModelSource.DB.IsInTransaction;

			var lcCnt = lstrefsToCreate.Count;
			var thisId = _cntx.ModelSource.ReserveInstanceId(anCurClass, lcCnt);

			for (int idx = 0; idx < dsWithCurrentSelection.Rows.Count; idx++)
			{
				if (!lstrefsToCreate.Contains(dsWithCurrentSelection[idx].Reference))
					continue;
				currentInstance = anCurClass.CreateInstance(thisId);
				_aITPediaMgr.NewBaseInstances.Add(currentInstance.Reference);
				ProcessAlfaClassInstance(currentInstance, dsWithCurrentSelection, idx, true);
				addArray.Add(currentInstance);
				// Instances are inserted in pages; with a page size of 50, 120 new rows go in as
				// 50, 50 and the remaining 20 after the loop. bInTransaction passes on the
				// database's current transaction state.
				if (addArray.Count == ITPediaManager.iInstancePageSize)
				{
					_cntx.ModelSource.InsertInstancesIntoDatabase(addArray, bInTransaction);
					addArray.Clear();
				}
				thisId++;
			}

			if (addArray.Count > 0)
			{
				_cntx.ModelSource.InsertInstancesIntoDatabase(addArray, bInTransaction);
				addArray.Clear();
			}
		}

		/// <summary>
		/// Maps each mapped class attribute (key) to its data set column (value), for primary-entry
		/// attributes flagged IsKey. An empty result turns matching off, so every selected row is
		/// created.
		/// </summary>
		private Dictionary<string, string> GetKeyColumns(ITPediaClassMapping aClassMapping)
		{

			Dictionary<string, string> dtKeyColmns = new Dictionary<string, string>();

			foreach (ADIF_Attribute anAttrib in _anPrimaryEntry.Attributes)
			{
				if (anAttrib.IsKey)
				{
					var lcAttrMapping = aClassMapping.Attributes.FindAll(item => string.Equals(item.ItpAttr, anAttrib.DBColumn,
					StringComparison.OrdinalIgnoreCase));
					if (lcAttrMapping != null && lcAttrMapping.Any())
					{
						foreach (var itmAttr in lcAttrMapping)
						{
							string sprop = string.IsNullOrWhiteSpace(anAttrib.PropertyName) ? anAttrib.Column : anAttrib.PropertyName;
							dtKeyColmns.Add(itmAttr.AlfaAttr, sprop);
						}
					}
				}
			}

			return dtKeyColmns;
		}

		//method to fetch existing records based on parent entry attribute settings
		private AlfaDataSet FetchExistingRecordsFromDB(AlfaDataSet dsWithCurrentSelection, Dictionary<string, string> dtKeyColmns, AlfaClass anCurClass)
		{
			if (dtKeyColmns == null || !dtKeyColmns.Any())
				return null;


			// Each selected row adds an AND group of its defined keys, with single quotes doubled.
			// Example: keys Name and Version, row A'B and 2, gives (Name = 'A''B' AND Version =
			// '2'). Groups missing a key match more broadly, but the caller still requires every
			// key to be equal.
			List<string> lstOrConditions = new List<string>();
			for (int idx = 0; idx < dsWithCurrentSelection.Rows.Count; idx++)
			{
				if (!dsWithCurrentSelection[idx].IsSelected)
					continue;
				List<string> lstConditions = new List<string>();
				foreach (var aKey in dtKeyColmns)
				{
					var aVal = dsWithCurrentSelection.GetValue(idx, aKey.Value);
					if (!aVal.Defined()) continue;
					lstConditions.Add($"{aKey.Key} = '{aVal.ToString().Replace("'", "''")}'");
				}
				// A selected row with every key undefined adds no group, since it cannot match.
				if (lstConditions.Count == 0)
					continue;
				var aClause = "(" + string.Join(" AND ", lstConditions) + ")";
				lstOrConditions.Add(aClause);
			}
			// Returning null here sends every selected row to creation.
			if (lstOrConditions.Count == 0)
				return null;
			var sFetchConditions = string.Join(" OR ", lstOrConditions);

			var lstSelect = new List<string>(dtKeyColmns.Keys);

			var lcMoreSel = (lstSelect.Count > 0) ? (", " + string.Join(",", lstSelect)) : string.Empty;

			// REFSTR comes first so the caller can read each candidate's reference from column 0;
			// the key columns follow for the value comparison.
			var sSQLTemplate = $"Select REFSTR {lcMoreSel} From {anCurClass.DBTableName} where ({sFetchConditions})";

			LogHelper.WriteDebug(LogSubjects.Query, "Finding duplicate records with  : " + sSQLTemplate);
			return _cntx.ModelSource.GetDataSetSql(sSQLTemplate);
		}

	}
}
