/*
 * Keeps, for each design object, a set of alternative configurations keyed by workspace ID,
 * together with the ID of the active one. It moves these sets between ALFA_WS_CONFIG rows, XML and
 * the objects themselves. ReadFromDatabase rebuilds the list through UpdateConfig, and the Update
 * and Merge methods edit sets and raise their New and Changed flags. SaveIntoDatabase writes only
 * the flagged entries back and then clears the flags. FindConfigSet is the lookup used throughout;
 * it matches only XmlObject defs, by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using System.Xml;
using QuanoLix.Utilities;


namespace AlfaCore
{
	public class DefMultipleConfigManager
	{
        public const string DEFMULTIPLECONFIG_CLASS = "ALFA_WS_CONFIG";
		public const string XMLTAG = "AlfaMultiWSConfigurations";
		AlfaModelSource _ms;
		public const string colName_OBJECT_TYPE = "OBJECT_TYPE";
		public const string colName_OBJECT_NAME = "OBJECT_NAME";
		public const string colName_WORKSPACE = "WORKSPACE";
		public const string colName_CONTENT = "CONTENT";
		public const string colName_PRIORITY = "PRIORITY";
		public const string colName_ACTIVE = "ACTIVE";

		/// <summary>
		/// ReadFromDatabase and ReadXml replace this list rather than clear it, so a list obtained
		/// earlier from DefConfigSets keeps its old contents.
		/// </summary>
		List<DefConfigSet> _lstDefConfigSet = new List<DefConfigSet>();

		public List<DefConfigSet> DefConfigSets
		{
			get { return _lstDefConfigSet; }
		}

		public DefMultipleConfigManager(AlfaModelSource aMS)
		{
			_ms = aMS;
		}

		public DefMultipleConfigManager()
		{
		}


		public void ReadFromDatabase()
		{
			_lstDefConfigSet = new List<DefConfigSet>();
			try
			{
				// A missing configuration class is not an error; the list simply stays empty. Any
				// other exception is logged and leaves the sets that were read up to that row.
				AlfaClass cls_SWSConfig = _ms.FindClassByName(DEFMULTIPLECONFIG_CLASS);

				if (cls_SWSConfig == null)
				{
					LogHelper.WriteWarning(LogSubjects.General, "The class " + DEFMULTIPLECONFIG_CLASS + " has not been found");
					return;
				}

				AlfaStrArray arSel = new AlfaStrArray();
				arSel.Add(colName_OBJECT_TYPE);
				arSel.Add(colName_OBJECT_NAME);
				arSel.Add(colName_WORKSPACE);
				arSel.Add(colName_CONTENT);
                arSel.Add(colName_PRIORITY);
				arSel.Add(colName_ACTIVE);

				AlfaSql sql = new AlfaSql(cls_SWSConfig.Name, arSel.ToCommaString(), "");
				AlfaDataSet ds = _ms.GetDataSet(sql);

				if (ds == null || ds.Rows == null || !ds.Rows.Any())
				{
					return;
				}

				int iColIdx_ObjType = ds.GetColIndex(colName_OBJECT_TYPE);
				int iColIdx_ObjName = ds.GetColIndex(colName_OBJECT_NAME);
				int iColIdx_WrkSpace = ds.GetColIndex(colName_WORKSPACE);
				int iColIdx_Content = ds.GetColIndex(colName_CONTENT);
                int iColIdx_Priority = ds.GetColIndex(colName_PRIORITY);
                int iColIdx_Active = ds.GetColIndex(colName_ACTIVE);

				// Rows of any type other than XmlObject are skipped. Each row's content becomes a
				// fresh AlfaXmlObject that is passed to UpdateConfig with the row reference, so a
				// first entry for a workspace is flagged neither New nor Changed. Rows that share
				// a name end up in one set.
				ds.Rows.ForEach(row =>
								{
									string sType = row.GetString(iColIdx_ObjType, true);
									string sName = row.GetString(iColIdx_ObjName, true);
									string sWrkSpace = row.GetString(iColIdx_WrkSpace, true);
									string sContent = row.GetString(iColIdx_Content, true);
                                    int iPriority = row.GetInt(iColIdx_Priority);
                                    bool bActive = row.GetBool(iColIdx_Active);

									if (string.Equals(sType, "XmlObject", StringComparison.OrdinalIgnoreCase))
									{
										AlfaXmlObject xmlobj = new AlfaXmlObject();

										XmlSerializableUtils.ReadXml(xmlobj, sContent);
                                        UpdateConfig(xmlobj, sWrkSpace, row.Reference);
                                        // The ACTIVE column sets the set's ActiveID; if several
                                        // rows of one set are active, the last one read wins.
                                        if (bActive)
                                        {
                                            FindConfigSet(xmlobj).ActiveID = sWrkSpace;
                                        }
									}
								}
					);

			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
			}


		}

		public void SaveIntoDatabase()
		{
            // An open transaction belonging to the caller is reused and left for the caller to
            // end. Otherwise an in-memory transaction is started here and committed or rolled back
            // in finally, according to bSucceeded.
            bool isSelfTransaction = _ms.GetActiveTransaction() == null;
            if (isSelfTransaction)
                _ms.StartInMemoryTransaction(true);
			bool bSucceeded = true;
			List<Action> clearFlags = new List<Action>();
			try
			{
				_lstDefConfigSet.ForEach(anDefCnfSet =>
				{
					// A set without the Changed flag is skipped entirely, even when one of its
					// configurations is flagged.
					if (!anDefCnfSet.Changed)
						return;
					// The flags are cleared only after the save has succeeded, so a failure part
					// way leaves this set marked changed.
					clearFlags.Add(() => anDefCnfSet.Changed = false);
					foreach (var item in anDefCnfSet.Configurations)
					{

						if (item.Value.New || item.Value.Changed)
						{
							AlfaInstance ai = null;
							// A new entry gets a new instance, and its reference is stored back on
							// the DefConfig so that a later save updates the same row. A changed
							// entry loads its existing row for update.
							if (item.Value.New)
							{
                                ai = _ms.Context.CreateInstance(DEFMULTIPLECONFIG_CLASS);
								item.Value.Reference = ai.Reference;
								DefConfig newCfg = item.Value;
								clearFlags.Add(() => newCfg.New = false);
							}
							else if (item.Value.Changed)
							{
								ai = _ms.GetInstanceForUpdate(item.Value.Reference);
							}

							ai.PutValue(colName_OBJECT_TYPE, anDefCnfSet.Owner.GetDefType());
							ai.PutValue(colName_OBJECT_NAME, ((IDefAttributes)anDefCnfSet.Owner).Name);
							ai.PutValue(colName_WORKSPACE, item.Value.ID);
							ai.PutValue(colName_CONTENT, item.Value.Config_Design);
							ai.PutValue(colName_PRIORITY, item.Value.Priority);
                            // Only the entry whose ID matches ActiveID, ignoring case, is written
                            // as active. For example, ActiveID "ws1" marks the "WS1" row true and
                            // every other row false, and an empty ActiveID makes every row false.
                            bool bActive = !string.IsNullOrWhiteSpace(anDefCnfSet.ActiveID) && anDefCnfSet.ActiveID.Equals(item.Value.ID,StringComparison.OrdinalIgnoreCase);
                            ai.PutValue(colName_ACTIVE, bActive);
							DefConfig savedCfg = item.Value;
							clearFlags.Add(() => savedCfg.Changed = false);
						}
					}
				}
					);
			}
			catch (Exception)
			{
				// Within its own transaction the method returns normally and only rolls back;
				// within a caller's transaction the exception is passed on to the caller.
				bSucceeded = false;
				if (!isSelfTransaction)
					throw;
			}
			finally
			{
				if (isSelfTransaction)
                    _ms.EndInMemoryTransaction(bSucceeded, false);
			}
			if (bSucceeded)
				clearFlags.ForEach(clear => clear());

		}

		/// <summary>
		/// Sets are merged one at a time in list order, so a later set for the same owner merges
		/// into what the earlier one produced.
		/// </summary>
		public void MergeConfigSets(List<DefConfigSet> lstSrcConfigSets)
		{
			if (!lstSrcConfigSets.Any())
				return;
			lstSrcConfigSets.ForEach(item => MergeConfigSets(item));
		}

		/// <summary>
		/// Copy can be both ways src -> dest and dest->src
		/// </summary>
		/// <param name="anSrcConfigSet"></param>
		public void MergeConfigSets(DefConfigSet anSrcConfigSet)
		{

            // The merge works on a copy made by CopyTo rather than on the source set. The copy's
            // ActiveID is cleared, so the active ID comes from the local set or from priority.
            DefConfigSet anIncomingConfigSet = new DefConfigSet(anSrcConfigSet.Owner);
            XmlSerializableUtils.CopyTo(anSrcConfigSet, anIncomingConfigSet);
            anIncomingConfigSet.ActiveID = String.Empty;


			// A local ActiveID is preferred; the priority lookup keeps it while it names a
			// licensed workspace and otherwise picks from the incoming configurations.
			DefConfigSet anFoundConfigSet = FindConfigSet(anIncomingConfigSet.Owner);
            string sFoundActiveWSID = anFoundConfigSet != null && !string.IsNullOrWhiteSpace(anFoundConfigSet.ActiveID) ? anFoundConfigSet.ActiveID : string.Empty;
            // We need to save flag IsEmpty of ActiveID as this dependes on context (when merging checked out design, we need to store original Active ID.
            bool bFoundActiveWSID_IsEmpty = String.IsNullOrWhiteSpace(sFoundActiveWSID);
            // We need to ensure that active configuration will be setup always
			sFoundActiveWSID = FindActiveWSIDBasedonPriority(anIncomingConfigSet, sFoundActiveWSID);
			//Copy configurations
			//There are 2 cases here: currnet configset is not found, or it has been found
			if (anFoundConfigSet == null)
			{
                anIncomingConfigSet.Changed = true;
                anIncomingConfigSet.StoreCurDef = bFoundActiveWSID_IsEmpty;

				// if anIncomingConfigSet hasn't been found then we gonna create a new one and one-by-one copy config items
				anIncomingConfigSet.Configurations.DoForEach(item => { item.Value.New = true; });

				// A set not yet held is added with the chosen active ID and with every
				// configuration flagged New, so the save inserts a row for each.
				anIncomingConfigSet.ActiveID = sFoundActiveWSID;
				_lstDefConfigSet.Add(anIncomingConfigSet);
			}
			else
			{
				// We just need to copy itmes to anFoundConfigSet config collection
				anFoundConfigSet.Changed = true;
                anFoundConfigSet.StoreCurDef = bFoundActiveWSID_IsEmpty;
                anFoundConfigSet.ActiveID = sFoundActiveWSID;
                anIncomingConfigSet.Configurations.DoForEach(srcItm =>
				{
					// At the moment we just replace one by one items
                    if (anFoundConfigSet.Configurations.ContainsKey(srcItm.Key))
                    {
                        // An existing workspace entry keeps its DefConfig and database reference;
                        // only its Config is replaced and flagged, so the save updates the
                        // existing row.
                        anFoundConfigSet.Configurations[srcItm.Key].Changed = true;
                        anFoundConfigSet.Configurations[srcItm.Key].Config = srcItm.Value.Config;
                    }
                    else
                    {
                        // An unknown workspace takes the incoming DefConfig object itself, and
                        // flagging it New makes the save insert a fresh row for it.
                        anFoundConfigSet.Configurations.Add(srcItm.Key, srcItm.Value);
                        anFoundConfigSet.Configurations[srcItm.Key].New = true;
                    }

				}
					);
			}
		}


		public void WriteXml(AlfaXmlWriter writer)
		{
			if (_lstDefConfigSet == null || !_lstDefConfigSet.Any())
				return;

			writer.WriteStartElement(XMLTAG);
			_lstDefConfigSet.ForEach(item => item.WriteXml(writer));
			writer.WriteEndElement();

		}

		public void ReadXml(XmlReader reader)
		{
			// An empty element leaves the current list untouched. Otherwise the list is replaced
			// and reading continues up to the matching end tag.
			if (reader.IsEmptyElement)
			{
				return;
			}

			_lstDefConfigSet = new List<DefConfigSet>();
			while (reader.Read())
			{
				// End of my element
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
				{
					return;
				}
				if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name.Equals("DefConfigSet", StringComparison.OrdinalIgnoreCase))
					{
						// This is not true undelying def, we just gonna store 
                        DefConfigSet lstCnfigSetInMemory = new DefConfigSet(new AlfaXmlObject());
						lstCnfigSetInMemory.ReadXml(reader);
						string sName = string.Empty;
						// Every entry is visited, so the owner takes the name of the last
						// configuration's object, and a set without entries keeps an empty name.
						// Each Config must be an AlfaXmlObject, or the cast throws.
						lstCnfigSetInMemory.Configurations.DoForEach(item => sName = ((AlfaXmlObject)item.Value.Config).Name);

						((IDefAttributes)lstCnfigSetInMemory.Owner).Name = sName;

						_lstDefConfigSet.Add(lstCnfigSetInMemory);
					}
				}
			}
		}

		public DefConfigSet FindConfigSet(IDefMultipleConfigurable aDefSrc)
		{
			string strType = aDefSrc.GetDefType();

			DefConfigSet anFoundConfigSet = null;
			// Returns the first set whose owner's name equals aDefSrc's name, ignoring case, and
			// only when aDefSrc's def type is XmlObject; for any other type the result is null. A
			// match is returned at the start of the next iteration or after the loop.
			foreach (DefConfigSet item in _lstDefConfigSet)
			{
				if (anFoundConfigSet != null)
				{
					return anFoundConfigSet;
				}

				if (string.Equals(strType, "XmlObject", StringComparison.OrdinalIgnoreCase))
				{
					if (string.Equals(((AlfaXmlObject)item.Owner).Name, ((IDefAttributes)aDefSrc).Name, StringComparison.OrdinalIgnoreCase))
					{
						anFoundConfigSet = item;
					}
				}
			}
			return anFoundConfigSet;
		}

        public bool IsActiveCustom(IDefMultipleConfigurable aDef)
        {
            DefConfigSet setDef = FindConfigSet(aDef);
            if(setDef == null)
                return false;

            // A missing set counts as not custom. An empty ActiveID counts as custom, as does
            // "Custom" in any case.
            return setDef.ActiveID.IsEmptyOrNull() || setDef.ActiveID.Equals("Custom",StringComparison.InvariantCultureIgnoreCase);
        }

        public void UpdateDef(IDefMultipleConfigurable aDef, DefConfig aCnfg)
        {
            // aDef must already have a set. The chosen configuration is copied onto aDef and
            // becomes the active ID, aDef becomes the set's owner, and every entry is flagged so
            // that the save rewrites each row's ACTIVE value.
            DefConfigSet setDef = FindConfigSet(aDef);
            XmlSerializableUtils.CopyTo(aCnfg.Config, aDef);

            setDef.ActiveID = aCnfg.ID;
            setDef.Changed = true;
            aCnfg.Changed = true;
            setDef.Owner = aDef;

            setDef.Configurations.DoForEach(cfg => cfg.Value.Changed = true);
            aCnfg.TechInfo.ChangeTechInfo();
        }

        public void UpdateBackupConfig(IDefMultipleConfigurable aDef, bool bResetConfigID = false)
        {
            DefConfigSet setDef = FindConfigSet(aDef);
            if (setDef == null)
                return;

            setDef.Changed = true;

			// The "Custom" entry is replaced by a fresh snapshot of aDef's current state. Reusing
			// the stored entry's reference makes a save update that row instead of inserting
			// another.
			DefConfig anConfigDef = new DefConfig(aDef) { ID = "Custom", Config = aDef.CreateDefConfig() };

			((IIxviDexInfo)aDef).TechInfo.ChangeTechInfo();
            XmlSerializableUtils.CopyTo(aDef, anConfigDef.Config);

            if (!setDef.Configurations.ContainsKey("Custom"))
            {
                DefConfig configDef = new DefConfig(aDef);
                configDef.ID = "Custom";
                setDef.Configurations.Add("Custom", configDef);
            }
            else
            {
                anConfigDef.Reference = setDef.Configurations["Custom"].Reference;
            }

            // New is true exactly when the stored "Custom" entry, possibly the placeholder added
            // just above, has an empty reference.
            anConfigDef.New = setDef.Configurations["Custom"].Reference.IsEmpty;
            anConfigDef.Changed = true;
            setDef.Configurations["Custom"] = anConfigDef;

            // Clearing ActiveID and flagging every entry makes the next save write ACTIVE as false
            // on all rows.
            if (bResetConfigID)
            {
                setDef.ActiveID = string.Empty;
                setDef.Configurations.DoForEach(config => config.Value.Changed = true);
            }
        }


        public void ResetBackupConfigToDef(IDefMultipleConfigurable aDef)
        {
            DefConfigSet setDef = FindConfigSet(aDef);
            setDef.ActiveID = "";
            if (setDef.Configurations.ContainsKey("Custom"))
            {
                XmlSerializableUtils.CopyTo(setDef.Configurations["Custom"].Config, aDef);
            }
        }

		public void UpdateConfig(IDefMultipleConfigurable aDef, string configID, AlfaReference anRef = null)
		{
			DefConfigSet setDef = FindConfigSet(aDef);
			if (setDef == null)
			{
				setDef = new DefConfigSet(aDef);
				_lstDefConfigSet.Add(setDef);
			}
			// The set starts out changed only when no reference is given, for example
			// UpdateConfig(def, "WS1") called from code, and not when ReadFromDatabase passes a
			// row reference.
			setDef.Changed = anRef == null || anRef.IsEmpty;

			DefConfig defInfo = setDef.FindById(configID);
			if (defInfo == null)
			{
				defInfo = new DefConfig(aDef) { ID = configID, Config = aDef.CreateDefConfig() };
				XmlSerializableUtils.CopyTo(aDef, defInfo.Config);

				defInfo.Reference = anRef;
				// For a new entry, a non-empty reference gives New false and Changed false, as for
				// a loaded row. A null reference gives New true and Changed true. An empty but
				// non-null reference gives New true and Changed false.
				defInfo.New = anRef != null && !anRef.IsEmpty ? false : true;
				defInfo.Changed = anRef == null ? true : false;

				defInfo.TechInfo.ChangeTechInfoAsCreated(false);

				setDef.Configurations.Add(configID, defInfo);
			}
			else
			{
				// An existing entry always gets aDef's current state copied over it and is
				// flagged, even when a reference is passed.
				setDef.Changed = true;
                defInfo.TechInfo.ChangeTechInfo();
				defInfo.Changed = true;

				XmlSerializableUtils.CopyTo(aDef, defInfo.Config);
			}
		}

        public string FindActiveWSIDBasedonPriority(DefConfigSet anDefConfigSet, string sActiveWSID)
        {
            // The given ID is kept when the set has no configurations, when the ID names a
            // licensed workspace, or when it is empty and the license does not support design
            // workspaces.
            if (anDefConfigSet == null || anDefConfigSet.Configurations == null || !anDefConfigSet.Configurations.Any())
                return sActiveWSID;

            if (!String.IsNullOrWhiteSpace(sActiveWSID) && _ms.LicenseManager.ProductScopeManager.LicenseWorkspaces.Contains(sActiveWSID))
                return sActiveWSID;

            if (String.IsNullOrWhiteSpace(sActiveWSID) && !_ms.LicenseManager.CurrentLicense.SupportWorkspaces_Design)
                return sActiveWSID;


            // Otherwise the licensed configuration with the lowest Priority is chosen; for
            // example, A=2 and B=1 gives B. OrderBy is stable, so ties keep their enumeration
            // order. With no licensed configuration, the input ID is returned unchanged.
            var licensedCfgs = anDefConfigSet.Configurations.Where(itmCnfg => _ms.LicenseManager.ProductScopeManager.LicenseWorkspaces.Contains(itmCnfg.Key));

            var order = licensedCfgs.OrderBy(itmCnfg => itmCnfg.Value.Priority);

            if (order != null && order.Any())
            {
                sActiveWSID = order.First().Key;
            }

            return sActiveWSID;
        }
    }
}
