/*
 * Keeps an in-memory list of global filter parameter definitions and syncs it with instances of
 * the ALFA_GLOBALFILTERPARAM_DEF class in a model source. Each row stores a NAME and an XML
 * PARAMDEFINITION. The lookup methods load lazily by calling ReadFromDatabase whenever the list is
 * empty. That method clears the list and loads every row, then adds UserGlobalData properties
 * marked as global filter parameters that are not yet listed, saving if any were added. Edits go
 * through AddObject and RemoveObject, and the parameterless SaveIntoDatabase deletes queued
 * references and writes new or changed items in one in-memory transaction.
 */
using System;
using System.Xml;
using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.GlobalFilterParams;
using System.Data;

namespace AlfaCore
{
	public class AlfaGlobalFilterParamDefManager : IAlfaXmlSerializable
	{
		#region Classes
		public const string CLASS_NAME = "ALFA_GLOBALFILTERPARAM_DEF";
		#endregion // Classes

		#region Private Fields

		// Model source
		private AlfaModelSource _MS;
		/// <summary>
		/// Holds both stored and unsaved entries; an entry whose Reference is empty has no database
		/// instance yet.
		/// </summary>
		private List<GlobalFilterParameter> _lstGlobalFilterParams = new List<GlobalFilterParameter>();
		public const string col_NAME = "NAME";
		public const string col_PARAMDEFINITION = "PARAMDEFINITION";
        #endregion // Private Fields

        /// <summary>
        /// Returns the live list, so callers that add to or remove from it change the manager
        /// directly, unlike GetAllGlobalFilterResources.
        /// </summary>
        public List<GlobalFilterParameter> GlobalFilterParametersDef
        {
            get
            {
                return _lstGlobalFilterParams;
            }
            set
            {
                if (_lstGlobalFilterParams != value)
                {
                    _lstGlobalFilterParams = value;
                }
            }
        }

        #region Constructors

        public AlfaGlobalFilterParamDefManager(AlfaModelSource ms)
        {
            _MS = ms;
        }

		#endregion // Constructors

		#region Public Mehods
		public void Clear()
		{
            _lstGlobalFilterParams.Clear();
		}

		/// <summary>
		/// Null is ignored and duplicate names are not checked. The entry is not marked Changed,
		/// but a new entry is still saved because its Reference is empty.
		/// </summary>
		public void AddObject(GlobalFilterParameter obj)
		{
			if (obj != null)
			{
				GlobalFilterParameter anGlobParam = obj;
				_lstGlobalFilterParams.Add(anGlobParam);
			}
		}

        /// <summary>
        /// Filled by RemoveObject with references of stored entries, and consumed then cleared by
        /// the parameterless SaveIntoDatabase.
        /// </summary>
        public AlfaRefArray RemovedObjects = new AlfaRefArray();

        /// <summary>
        /// Saves only this entry, then reloads the whole list. Parameter objects held by callers
        /// become detached, and unsaved edits to other entries are dropped by the Clear inside
        /// ReadFromDatabase.
        /// </summary>
        public void UpdateObject(GlobalFilterParameter obj)
		{
            SaveIntoDatabase(obj);
            ReadFromDatabase();
		}

        public GlobalFilterParameter GetGlobalFilterParameterInfo(string sGlobalFilterName)
        {
            if (string.IsNullOrEmpty(sGlobalFilterName))
            {
                return null;
            }
            // An empty list triggers a reload, so when the database has no rows every call queries
            // it again.
            if (!_lstGlobalFilterParams.Any())
                ReadFromDatabase();
            
            // Unlike IsGlobalFilterParameter, the match here is case-sensitive; the first entry
            // matching either Name or parameterName wins.
            return _lstGlobalFilterParams.Find(item => string.Equals(item.Name, sGlobalFilterName) || string.Equals(item.parameterName, sGlobalFilterName));
        }

        public GlobalFilterParameter GetGlobalFilterParameterInfo(AlfaReference anInputRef)
        {
            if (AlfaReference.IsNullOrEmpty(anInputRef))
            {
                return null;
            }
			if (_lstGlobalFilterParams == null || _lstGlobalFilterParams.Count <= 0)
				ReadFromDatabase();

			return _lstGlobalFilterParams.Find(item => object.Equals(item.Reference, anInputRef));
        }

        /// <summary>
        /// Returns a new list holding the same entry objects. Adding to or removing from the result
        /// leaves the manager alone, but editing an entry affects it.
        /// </summary>
        public List<GlobalFilterParameter> GetAllGlobalFilterResources()
        {
            if (!_lstGlobalFilterParams.Any())
                ReadFromDatabase();

            List<GlobalFilterParameter> lstGlobalFilterParams = new List<GlobalFilterParameter>();
            _lstGlobalFilterParams.ForEach(item =>
            {
                lstGlobalFilterParams.Add(item);
            });
            return lstGlobalFilterParams;
        }
		/// <summary>
		/// obj must not be null, since its Reference is read after removal. Only entries already
		/// stored are queued for deletion and logged.
		/// </summary>
		public void RemoveObject(GlobalFilterParameter obj)
		{
			_lstGlobalFilterParams.Remove( obj);
			if (! obj.Reference.IsEmpty)
			{
                RemovedObjects.Adjoin(obj.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(obj);
			}
		}

		/// <summary>
		/// Populates the manager by all global parameters from database
		/// </summary>
        public void ReadFromDatabase()
        {
            // Clear runs first, so any unsaved additions or edits in the list are lost on every
            // reload.
            Clear();
            // Without the class in the model, the list stays empty and the UserGlobalData step is
            // skipped.
            if (!_MS.Classes.Contains(CLASS_NAME))
            {
                return;
            }
            AlfaSql anSql = new AlfaSql(CLASS_NAME, "NAME,PARAMDEFINITION", col_NAME);
            AlfaDataSet ds = _MS.GetDataSet(anSql);
            for (int i = 0; i < ds.Count; i++)
            {
                GlobalFilterParameter anGlobParam = ReadObject(ds, i);
                if (anGlobParam != null)
                {
                    AddObject(anGlobParam);
                }
            }
            // This step may call SaveIntoDatabase, so a read can also write to the database.
            ConstructGlobalParamsFromUserGlobalData();
        }
		/// <summary>
		/// Saves all global parameters into database
		/// </summary>
		public void SaveIntoDatabase()
		{
			// completedOk becomes true only after every delete and save has run. If any throws,
			// the finally block ends the transaction with false.
			_MS.StartInMemoryTransaction(true);
			bool completedOk = false;
			try
			{
				// Delete removed objects
				for (int i = 0; i < RemovedObjects.Count; i++)
				{
					AlfaReference refObj = RemovedObjects[i];
					_MS.DeleteInstance(refObj);
				}
				// Cleared once all queued deletions are issued, so a later save does not delete
				// them again.
				RemovedObjects.Clear();
				// Save other
				for (int i = 0; i < _lstGlobalFilterParams.Count; i++)
				{
					SaveIntoDatabase((GlobalFilterParameter)_lstGlobalFilterParams[i]);
					// The flag is reset after each save so the next batch skips entries that are
					// unchanged and stored.
					_lstGlobalFilterParams[i].Changed = false;
				}
				completedOk = true;
			}
			finally
			{
				_MS.EndInMemoryTransaction(completedOk, false);
			}
		}

        /// <summary>
        /// Saves global parameter into database
        /// </summary>
		public void SaveIntoDatabase(GlobalFilterParameter obj)
		{
            // Unchanged stored entries are skipped, and an entry with an empty Reference is always
            // saved whatever its Changed flag. This overload does not reset Changed; only the
            // batch save does.
            if (!obj.Changed && !obj.Reference.IsEmpty)
                return;
            _MS.StartInMemoryTransaction(true);
            bool completedOk = false;
            try
            {
                AlfaInstance anInstance = null;
                if (obj.Reference.IsEmpty)
                {
                    anInstance = _MS.Context.CreateInstance(CLASS_NAME);
                    // The new reference is written back so later saves update this instance
                    // instead of creating another.
                    obj.Reference = anInstance.Reference;
                }
                else
                {
                    anInstance = _MS.GetInstanceForUpdate(obj.Reference);
                }
                anInstance.PutValue(col_NAME, obj.Name);
                // The full definition goes into PARAMDEFINITION as XML, while the name is also
                // kept in its own NAME column.
                string sDeffinition = DefAttributesExtensions.WriteXml(obj);
                anInstance.PutValue(col_PARAMDEFINITION, sDeffinition);
                completedOk = true;
            }
            finally
            {
                _MS.EndInMemoryTransaction(completedOk, false);
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so the caller gets no signal if serialization fails
        /// partway.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            try
            {
                writer.WriteStartElement("AlfaGlobalFilterParamDefManager");
                string sData = XmlSerializableUtils.SerializeToXml(_lstGlobalFilterParams, System.Text.Encoding.UTF8);
                XmlSerializableUtils.WriteString(writer, "GlobalFilterParameters", sData, false);
                writer.WriteEndElement();
            }
            catch (Exception anException)
            {
                LogHelper.WriteError(LogSubjects.General, anException.Message, anException, false);
            }
        }

        /// <summary>
        /// Reads the serialized list from the current node's first attribute. With no attributes,
        /// the existing list is kept unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                if (reader.AttributeCount <= 0)
                {
                    return;
                }
                reader.MoveToAttribute(0);
                // The list is replaced before parsing, so if deserialization throws, the manager
                // is left with an empty list and the error is only logged.
                _lstGlobalFilterParams = new List<GlobalFilterParameter>();
                string sData = reader.Value;
                if (!string.IsNullOrWhiteSpace(sData))
                {
                    List<GlobalFilterParameter> lstGParams = XmlSerializableUtils.DeserializeFromXml<List<GlobalFilterParameter>>(sData);
                    if (lstGParams.Count > 0)
                    {
                        _lstGlobalFilterParams.AddRange(lstGParams);
                    }
                }
                // Entries without a usable Reference get Empty and are marked Changed, so the next
                // save creates fresh instances for them. Entries that carry a reference keep it.
                _lstGlobalFilterParams?.ForEach(gfp =>
                {
                    if (gfp.Reference != null && !gfp.Reference.IsEmpty)
                        return;
                    gfp.Reference = AlfaReference.Empty;
                    gfp.Changed = true;
                });
            }
            catch (Exception anException)
            {
                LogHelper.WriteError(LogSubjects.General, anException.Message, anException, false);
            }
        }

        /// <summary>
        /// The suffix is always appended to the original name, using a case-sensitive comparison.
        /// With "Region" and "Region_1" present, "Region_1" is tried and taken, so the result is
        /// "Region_2".
        /// </summary>
        public string GetUniqueName(string aName)
        {
            string newName = aName;
            int count = 1;
            while (_lstGlobalFilterParams.Exists(t => t.Name == newName))
            {
                newName = aName + "_" + count.ToString();
                count++;
            }
            return newName;
        }
                
        public void UpdateFilterPrefix(GlobalFilterParameters anGlobFilterParam)
        {
        }

        public string GetControlType(string sValueType, string sValueSubType)
        {
            return string.Empty;
        }

        /// <summary>
        /// Matches either name ignoring case, and loads lazily like the other lookups.
        /// </summary>
        public bool IsGlobalFilterParameter(string sPropName)
        {
            if (!_lstGlobalFilterParams.Any())
            {
                ReadFromDatabase();
            }
            GlobalFilterParameter anMatchingParam = _lstGlobalFilterParams.Find(
                                                             item => string.Equals(sPropName, item.parameterName, StringComparison.OrdinalIgnoreCase) 
                                                                  || string.Equals(sPropName, item.Name, StringComparison.OrdinalIgnoreCase));

            return anMatchingParam != null;
        }
        
        /// <summary>
        /// Reads both prefixes from a newly constructed GlobalFilterParameters; the custom prefix
        /// wins unless it is null or whitespace.
        /// </summary>
        public string GetGlobalFilterPrefix()
        {
            GlobalFilterParameters anGlobFilterParam = new GlobalFilterParameters();
            if (string.IsNullOrWhiteSpace(anGlobFilterParam.customPrefix))
                return anGlobFilterParam.defaultPrefix;
            return anGlobFilterParam.customPrefix;
        }

        /// <summary>
        /// Matches source entries to target entries by Name, ignoring case. A missing entry is
        /// copied only when bStandard is set or the source entry is Standard. An existing entry is
        /// overwritten always when bStandard is set, otherwise only when both sides are Standard.
        /// Every copy is marked Changed so the next save persists it.
        /// </summary>
        public void MergeContent(AlfaGlobalFilterParamDefManager srcManager, bool bReplace, bool bStandard)
        {
            List<GlobalFilterParameter> anSrcList = srcManager._lstGlobalFilterParams;

            anSrcList.ForEach((GlobalFilterParameter srcObj) =>
            {
                GlobalFilterParameter aTrgtObj = _lstGlobalFilterParams.Find(item => string.Equals(item.Name, srcObj.Name, StringComparison.OrdinalIgnoreCase));
                if (aTrgtObj == null)
                {
                    if (bStandard || srcObj.Accessibility == AlfaAccessibility.Standard)
                    {
                        aTrgtObj = new GlobalFilterParameter();
                        XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, aTrgtObj);
                        aTrgtObj.Changed = true;
                        _lstGlobalFilterParams.Add(aTrgtObj);
                    }
                }
                else
                {
                    if (bStandard)
                    {
                        XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, aTrgtObj);
                        aTrgtObj.Changed = true;
                        return;
                    }
                    switch (aTrgtObj.Accessibility)
                    {
                        case AlfaAccessibility.HiddenFromGUI:
                            break;
                        case AlfaAccessibility.Standard:
                            if (srcObj.Accessibility == AlfaAccessibility.Standard)
                            {
                                XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, aTrgtObj);
                                aTrgtObj.Changed = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            });
            
            // Without bReplace, target entries absent from the source are kept.
            if (!bReplace)
                return;
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = _lstGlobalFilterParams.Count - 1; i >= 0; i--)
            {
                GlobalFilterParameter aTempl = _lstGlobalFilterParams[i];
                if (anSrcList.Find(item => string.Equals(item.Name, aTempl.Name, StringComparison.OrdinalIgnoreCase)) != null)
                    continue;
                // && binds tighter than ||. With bStandard, non-Standard extras are removed;
                // without it, Standard extras are removed.
                if (bStandard && aTempl.Accessibility != AlfaAccessibility.Standard || !bStandard && aTempl.Accessibility == AlfaAccessibility.Standard)
                {
                    _lstGlobalFilterParams.RemoveAt(i);
                    // Called after RemoveAt so a stored entry's reference is still queued for
                    // deletion and logged.
                    RemoveObject(aTempl);
                }
            }
        }

		#endregion // Public Mehods

		#region private helpers
        private GlobalFilterParameter ReadObject(AlfaDataSet ds, int iRow)
        {
            string sName = ds.GetString(iRow, col_NAME);
            GlobalFilterParameter anGlobParam = new GlobalFilterParameter
            {
            };
            if (anGlobParam != null)
            {
                // The row's reference ties the entry to its instance, so later saves update that
                // row.
                anGlobParam.Reference = ds[iRow].Reference;

                string sValue = ds.GetString(iRow, col_PARAMDEFINITION);
                if (!string.IsNullOrWhiteSpace(sValue))
                {
                    //Read XML deffinition of Global Filter Parameter
                    XmlSerializableUtils.ReadXml(anGlobParam, sValue);
                }
            }
            return anGlobParam;
        }

        //This method reads any missing global parameters from the user global data which are not registered as global parameters.
        private void ConstructGlobalParamsFromUserGlobalData()
        {
            // With no UserGlobalData class, no parameters are added and nothing is saved.
            AlfaClass anUserGlobalDataClass = _MS.FindClassByName("UserGlobalData");
            if (anUserGlobalDataClass == null)
                return;
            GlobalFilterParameters anInstGlobalFilter = new GlobalFilterParameters();
            bool bGlobalParamsFound = false;
            foreach (AlfaProperty aProp in anUserGlobalDataClass.Properties)
            {
                if (aProp.Accessibility == AlfaAccessibility.GlobalFilterParameter)
                {
                    GlobalFilterParameter anNewGlobalParam = new GlobalFilterParameter
                    {
                        Name = aProp.Name,
                        valueType = aProp.Type
                    };
                    // The parameter name is derived from the property name, and an existing entry
                    // matching either name, ignoring case, blocks the addition.
                    anNewGlobalParam.parameterName = anInstGlobalFilter.GetParameterName(aProp.Name);

                    GlobalFilterParameter nTemp = _lstGlobalFilterParams.Find(item =>
                                                     string.Equals(item.parameterName, anNewGlobalParam.parameterName, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(item.Name, anNewGlobalParam.Name, StringComparison.OrdinalIgnoreCase));

                    if (nTemp == null)
                    {
                        _lstGlobalFilterParams.Add(anNewGlobalParam);
                        bGlobalParamsFound = true;
                    }
                }
            }

            // Saving gives the added entries instances, so later reads load them from the table
            // instead of rebuilding them.
            if (bGlobalParamsFound && _lstGlobalFilterParams.Any())
            {
                SaveIntoDatabase();
            }
        }
        #endregion // private helpers

        #region ITorlafenXmlSerializable Members

        /// <summary>
        /// Uses the class name as the XML element tag.
        /// </summary>
        public string XmlElementTag
        {
            get
            {
                return CLASS_NAME;
            }
        }

        #endregion
    }
}
