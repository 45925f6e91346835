/*
 * Keeps an in-memory cache of model instances in an AVL tree keyed by reference, and loads,
 * creates, looks up and removes instances through it and the database. Lookups try the cache first
 * and fall back to the database loaders, and creation reserves an ID, registers the instance with
 * the cache and the active transaction, and sets its mandate bit. The shared state is the
 * instanceTree cache, which single-reference operations lock, and guidRefMap, which maps GUID
 * strings to references. It also builds filtered, paged SQL reference queries, answers whether an
 * instance is referenced elsewhere, and produces the user tracking name stamped on new instances.
 */
using QuanoLix;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AlfaCore
{
	public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService
	{
		/// <summary>
		/// A stereotype may be embedded in the class name; ParseClassName strips it out. When that
		/// stereotype sets StatutoryLanguage, its value wins; otherwise the class flag applies, and
		/// a null class flag counts as false.
		/// </summary>
		public bool HasClassStatutoryLanguage(string aClassName)
		{
			string stereotypeName = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			AlfaClass alfaClass = FindClassByName(aClassName);
			if (alfaClass == null)
			{
				throw new AlfaModelSourceException(AlfaError.AE_UNDETERMINED_CLASS);
			}
			if (alfaClass.HasStereotypes && !string.IsNullOrWhiteSpace(stereotypeName))
			{
				AlfaStereotype alfaStereotype = alfaClass.Stereotypes.Find(stereotypeName);
				if (alfaStereotype != null && alfaStereotype.StatutoryLanguage.HasValue)
				{
					return alfaStereotype.StatutoryLanguage.Value;
				}
			}
			return alfaClass.StatutoryLanguage == true;
		}

		public void RescanClasses()
		{
			SourceManager.RescanClasses();
		}

		/// <summary>
		/// On a server with instance caching off, the instance is returned as is and nothing is
		/// cached. Otherwise the cache keeps one object per reference: when another object is
		/// already cached, its persistent data is refreshed from anInst and the cached object is
		/// returned, so callers must use the return value rather than anInst.
		/// </summary>
		public AlfaInstance AddInstanceIntoMemory(AlfaInstance anInst, bool bStrong)
		{
			if (IsServer && !bCacheInstances)
			{
				return anInst;
			}
			lock (instanceTree)
			{
				AvlInstance avlInstance = instanceTree.Find(anInst.Reference);
				if (avlInstance != null)
				{
					AlfaInstance instance = avlInstance.Instance;
					if (instance != null)
					{
						if (instance != anInst)
						{
							instance.LastUpdate = anInst.LastUpdate;
							instance.Mandates = anInst.Mandates;
							// Properties are matched by position, so anInst must have the same
							// property layout as the cached instance's class GlobalProperties.
							// Only persistent properties are copied; transient values on the
							// cached object are kept.
							for (int i = 0; i < instance.Properties.Count; i++)
							{
								if (instance.Class.GlobalProperties[i].IsPersistent)
								{
									instance.Properties[i].Set(anInst.Properties[i]);
									// The copied values came from the store, so their change flags
									// are cleared so that they do not count as pending edits.
									instance.Properties[i].ClearChanged();
								}
							}
							return instance;
						}
					}
					else
					{
						// A node whose instance is null is reused by attaching the new object to
						// it; the node's original strong flag is kept.
						avlInstance.Instance = anInst;
					}
				}
				else
				{
					instanceTree.Insert(new AvlInstance(anInst, bStrong));
				}
				return anInst;
			}
		}

		/// <summary>
		/// Instances of classes without a table, plus those of UserGlobalData, are collected first.
		/// The cache is then rebuilt from only these, so every other cached instance is dropped.
		/// </summary>
		public void RemoveAllPersistentInstancesFromMemory()
		{
			AlfaInstArray alfaInstArray = new AlfaInstArray(100);
			for (int i = 0; i < Classes.Count; i++)
			{
				AlfaClass alfaClass = Classes[i];
				if (!alfaClass.HasTable || alfaClass.Name.Equals("UserGlobalData", StringComparison.InvariantCultureIgnoreCase))
				{
					GetClassInstances(alfaClass, alfaInstArray);
				}
			}
			// The tree is replaced rather than emptied, and the kept instances are re-added with
			// bStrong true.
			instanceTree = new AlfaInstTree();
			for (int j = 0; j < alfaInstArray.Count; j++)
			{
				AddInstanceIntoMemory(alfaInstArray[j], true);
			}
		}

		/// <summary>
		/// Returns the instance that was removed, or null when the reference was not cached.
		/// </summary>
		public AlfaInstance RemoveInstanceFromMemory(AlfaReference aRef)
		{
			lock (instanceTree)
			{
				AvlInstance avlInstance = instanceTree.Find(aRef);
				if (avlInstance != null)
				{
					instanceTree.Remove(avlInstance);
					return avlInstance.Instance;
				}
				return null;
			}
		}

		public void RemoveInstanceFromMemory(AlfaInstance anInst)
		{
			lock (instanceTree)
			{
				AvlInstance avlInstance = instanceTree.Find(anInst.Reference);
				if (avlInstance != null)
				{
					instanceTree.Remove(avlInstance);
				}
			}
		}

		public AlfaInstance FindInstanceInMemory(AlfaReference aRef)
		{
			lock (instanceTree)
			{
				AvlInstance avlInstance = instanceTree.Find(aRef);
				if (avlInstance != null)
				{
					return avlInstance.Instance;
				}
				return null;
			}
		}

		public void GetClassInstances(AlfaClass aClass, AlfaInstArray instances)
		{
			instanceTree.GetClassInstances(aClass, instances);
		}

		/// <summary>
		/// Gathers the class's cached instances into a temporary array, then appends only their
		/// references to refs.
		/// </summary>
		public void GetClassInstances(AlfaClass aClass, AlfaRefArray refs)
		{
			AlfaInstArray alfaInstArray = new AlfaInstArray(1000);
			instanceTree.GetClassInstances(aClass, alfaInstArray);
			for (int i = 0; i < alfaInstArray.Count; i++)
			{
				refs.Add(alfaInstArray[i].Reference);
			}
		}

		/// <summary>
		/// Each dictionary in filter is one AND group of property conditions, and the groups are
		/// ORed together. Matching REFSTR values are appended to refs after optional paging. An
		/// unknown dataCulture is logged and falls back to LCID 1033.
		/// </summary>
		public void GetClassInstancesById(AlfaClass aClass, AlfaRefArray refs, List<IDictionary<string, object>> filter, string dataCulture, int limit, int offSet)
		{
			int lcid = 1033;
			try
			{
				lcid = new System.Globalization.CultureInfo(dataCulture).LCID;
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
				lcid = 1033;
			}
			// This query returns no rows and is used only for its column list, which tells whether
			// a localized column such as FIELD_1031 exists for the chosen culture.
			AlfaNativeSql sql = new AlfaNativeSql("SELECT * FROM " + aClass.TechName + " WHERE 1 = 0");
			AlfaDataSet dataSetSql = GetDataSetSql(sql);
			string property = "REFSTR";
			string aSqlStr = "SELECT " + property + " FROM " + aClass.TechName;
			aSqlStr += " WHERE 1 = 1 ";
			string text = "";
			if (filter != null)
			{
				foreach (IDictionary<string, object> item in filter)
				{
					IEnumerator<KeyValuePair<string, object>> enumerator = item.GetEnumerator();
					string str = "";
					while (enumerator.MoveNext())
					{
						AlfaProperty alfaProperty = null;
						// Keys are matched to property names case-insensitively; a key that names
						// no property adds no condition.
						for (int i = 0; i < aClass.GlobalProperties.Count; i++)
						{
							if (aClass.GlobalProperties[i].Name.ToUpper() == enumerator.Current.Key.ToUpper())
							{
								alfaProperty = aClass.GlobalProperties[i];
								break;
							}
						}
						if (alfaProperty != null)
						{
							// Values must be strings, because a non-string value makes this cast
							// throw. A '*' becomes the SQL '%' wildcard, and single quotes are
							// doubled.
							string value = (string)enumerator.Current.Value;
							if (!string.IsNullOrEmpty(value))
							{
								value = value.Replace("*", "%");
								value = value.Replace("'", "''");
								if (!string.IsNullOrEmpty(str))
								{
									str += " AND ";
								}
								// With a localized column, the localized text is matched, or the
								// base column is matched when the localized one is NULL. For
								// example, with culture de-DE (LCID 1031), field F and value Ab*,
								// the result is ( F_1031 LIKE 'Ab%' OR ( F_1031 IS NULL AND F LIKE
								// 'Ab%' )).
								if (dataSetSql.Columns.Contains(aClass.DBFieldName(alfaProperty) + "_" + lcid.ToString()))
								{
									str += "( ";
									str = str + aClass.DBFieldName(alfaProperty) + "_" + lcid.ToString() + " LIKE '" + value + "'";
									str += " OR ( ";
									str = str + aClass.DBFieldName(alfaProperty) + "_" + lcid.ToString() + " IS NULL AND " + aClass.DBFieldName(alfaProperty) + " LIKE '" + value + "'";
									str += " )) ";
								}
								else
								{
									str = str + aClass.DBFieldName(alfaProperty) + " LIKE '" + value + "'";
								}
							}
							else
							{
								// An empty or null value means the property must be NULL; for a
								// localized column only the localized column is tested.
								if (!string.IsNullOrEmpty(str))
								{
									str += " AND ";
								}
								if (dataSetSql.Columns.Contains(aClass.DBFieldName(alfaProperty) + "_" + lcid.ToString()))
								{
									str = str + aClass.DBFieldName(alfaProperty) + "_" + lcid.ToString() + " IS NULL ";
								}
								else
								{
									str = str + aClass.DBFieldName(alfaProperty) + " IS NULL ";
								}
							}
						}
					}
					if (!string.IsNullOrEmpty(str))
					{
						if (!string.IsNullOrEmpty(text))
						{
							text = text + " OR (" + str + ") ";
							continue;
						}
						text = text + "(" + str + ")";
					}
				}
			}
			string filterStr = "";
			if (!string.IsNullOrEmpty(text))
			{
				filterStr = " AND (" + text + ") ";
			}
			// A non-empty filter that produced no usable condition (only unknown keys, for
			// example) adds 1 = 0, so nothing is returned rather than every row.
			if (string.IsNullOrEmpty(filterStr) && filter != null && filter.Count > 0)
			{
				filterStr += " AND 1 = 0 ";
			}
			aSqlStr += filterStr;
			AlfaNativeSql sql2 = new AlfaNativeSql(aSqlStr);
			AlfaDataSet dataSetSql2 = GetDataSetSql(sql2);
			if (AlfaDataSet.IsNullOrEmpty(dataSetSql2))
			{
				return;
			}
			// With 10 rows, offSet 3 and limit 4 give rows 3 to 6. offSet 8 and limit 5 give end
			// 13, clamped to 10, so rows 8 and 9. An offSet of 12 clamps both bounds to 10, so no
			// rows are returned.
			if (limit > 0 || offSet > 0)
			{
				int startIdx = 0;
				if (offSet > 0)
				{
					startIdx = offSet;
				}
				else
				{
					offSet = 0;
				}
				if (startIdx > dataSetSql2.Count)
				{
					startIdx = dataSetSql2.Count;
				}
				int endIdx = dataSetSql2.Count;
				if (limit > 0)
				{
					endIdx = limit + offSet;
				}
				if (endIdx > dataSetSql2.Count)
				{
					endIdx = dataSetSql2.Count;
				}
				if (startIdx <= endIdx)
				{
					for (int j = startIdx; j < endIdx; j++)
					{
						refs.Add(dataSetSql2.GetReference(j, property));
					}
				}
			}
			else
			{
				for (int k = 0; k < dataSetSql2.Count; k++)
				{
					refs.Add(dataSetSql2.GetReference(k, property));
				}
			}
		}

		/// <summary>
		/// Clears the class's HasInMemInstances flag, then removes each cached instance of the
		/// class one by one through the locked remove.
		/// </summary>
		public void FlushClassInstances(AlfaClass aClass)
		{
			aClass.HasInMemInstances = false;
			AlfaInstArray alfaInstArray = new AlfaInstArray(10000);
			GetClassInstances(aClass, alfaInstArray);
			for (int i = 0; i < alfaInstArray.Count; i++)
			{
				RemoveInstanceFromMemory(alfaInstArray[i]);
			}
			alfaInstArray.Clear();
		}

		/// <summary>
		/// Only classes without a table are flushed; cached instances of tabled classes stay.
		/// </summary>
		public void FlushAllTempInstances()
		{
			for (int i = 0; i < Classes.Count; i++)
			{
				AlfaClass alfaClass = Classes[i];
				if (!alfaClass.HasTable)
				{
					alfaClass.HasInMemInstances = false;
					AlfaInstArray alfaInstArray = new AlfaInstArray(10);
					GetClassInstances(alfaClass, alfaInstArray);
					for (int j = 0; j < alfaInstArray.Count; j++)
					{
						RemoveInstanceFromMemory(alfaInstArray[j]);
					}
				}
			}
		}

		/// <summary>
		/// Drops the entire cache and asks the runtime to compact the large object heap once in a
		/// full collection.
		/// </summary>
		public void RemoveAllInstancesFromMemory()
		{
			instanceTree = new AlfaInstTree();
			System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
			GC.Collect();
		}

		/// <summary>
		/// Requires a local database connection (DB set) and throws otherwise. Table-less classes
		/// are left alone. Rows are deleted from the class table and from RELATIONS wherever either
		/// end belongs to the class, and then the cache for the class is flushed.
		/// </summary>
		public void EmptyClassTable(string aClassName)
		{
			if (DB == null)
			{
				throw new AlfaCoreException(Tr.Translate("This function can be accessed in local mode only."));
			}
			AlfaClass alfaClass = FindClassByName(aClassName);
			if (alfaClass == null)
			{
				throw new AlfaCoreException(Tr.Translate("The class has not been found: ") + aClassName);
			}
			if (!alfaClass.HasTable)
			{
				return;
			}
			string aSqlStr = "DELETE FROM " + alfaClass.DBTableName;
			ExecuteNativeSqlDirect(aSqlStr);
			// References in RELATIONS start with the class ID and a dash, so class 42 matches
			// '42-%' on either side.
			aSqlStr = "DELETE FROM RELATIONS WHERE FROMREF like '" + alfaClass.Id + "-%' OR TOREF like '" + alfaClass.Id + "-%'";
			ExecuteNativeSqlDirect(aSqlStr);
			FlushClassInstances(alfaClass);
		}

		/// <summary>
		/// The class's cached instances are flushed before rereading. Loaded instances are cached
		/// with bStrong false, and the return value is the array's size after the read, which
		/// includes anything already in instances.
		/// </summary>
		public long ReloadAllClassInstances(AlfaClass aClass, AlfaInstArray instances)
		{
			FlushClassInstances(aClass);
			if (DB != null)
			{
				DB.ReadAllInstances(aClass, instances);
				for (int i = 0; i < instances.Count; i++)
				{
					AddInstanceIntoMemory(instances[i], false);
				}
			}
			return instances.Count;
		}

		/// <summary>
		/// Only a tabled class is processed. Its cache is flushed, every row is read and cached
		/// with bStrong true, and HasInMemInstances is set once loading is complete. The count
		/// returned is the one reported by DB.ReadAllInstances.
		/// </summary>
		public long ReloadAllInstances(AlfaClass aClass)
		{
			long count = 0L;
			AlfaClassArray alfaClassArray = new AlfaClassArray();
			alfaClassArray.Add(aClass);
			AlfaInstArray alfaInstArray = new AlfaInstArray(10000);
			for (int i = 0; i < alfaClassArray.Count; i++)
			{
				AlfaClass alfaClass = alfaClassArray[i];
				if (alfaClass.HasTable)
				{
					FlushClassInstances(alfaClass);
					alfaClass.HasInMemInstances = false;
					count += DB.ReadAllInstances(alfaClass, alfaInstArray);
					for (int j = 0; j < alfaInstArray.Count; j++)
					{
						AddInstanceIntoMemory(alfaInstArray[j], true);
					}
					alfaClass.HasInMemInstances = true;
					alfaInstArray.Clear();
				}
			}
			return count;
		}

		public void ReloadInstances(AlfaRefArray refs)
		{
			Hashtable hashtable = new Hashtable();
			for (int i = 0; i < refs.Count; i++)
			{
				AlfaReference alfaReference = refs[i];
				if (!(hashtable[alfaReference.ClassId] is AlfaRefArray alfaRefArray))
				{
					alfaRefArray = new AlfaRefArray();
				}
				hashtable[alfaReference.ClassId] = alfaRefArray;
			}
			foreach (DictionaryEntry item in hashtable)
			{
				int classId = (int)item.Key;
				AlfaClass classRef = FindClassById(classId);
				if (!(classRef == null))
				{
					_ = classRef.HasTable;
				}
			}
		}

		public long CreateGuidReferenceMap(AlfaClass aClass, Hashtable aGuidRefMap)
		{
			return DB.CreateGuidReferenceMap(aClass, aGuidRefMap);
		}

		/// <summary>
		/// Adds the GUID-to-reference entries of every tabled class into aGuidRefMap and sums the
		/// counts the database reports.
		/// </summary>
		public long CreateGuidReferenceMap(Hashtable aGuidRefMap)
		{
			long count = 0L;
			for (int i = 0; i < Classes.Count; i++)
			{
				if (Classes[i].HasTable)
				{
					count += DB.CreateGuidReferenceMap(Classes[i], aGuidRefMap);
				}
			}
			return count;
		}

		public long CreateReferenceGuidMap(Hashtable aRefGuidMap)
		{
			long count = 0L;
			for (int i = 0; i < Classes.Count; i++)
			{
				if (Classes[i].HasTable)
				{
					count += DB.CreateReferenceGuidMap(Classes[i], aRefGuidMap);
				}
			}
			return count;
		}

		/// <summary>
		/// Returns false without touching guidRefMap when the database offers no GUID manager.
		/// Otherwise the map is cleared and refilled by the manager.
		/// </summary>
		public bool CacheGuidMap()
		{
			AlfaGuidManager alfaGuidManager = DB.CreateGuidManager();
			if (alfaGuidManager == null)
			{
				return false;
			}
			guidRefMap.Clear();
			return alfaGuidManager.CreateGuidRefMap(guidRefMap);
		}

		/// <summary>
		/// Refills guidRefMap class by class straight from the database and returns true whatever
		/// the counts are.
		/// </summary>
		public bool RebuildGuidMap()
		{
			guidRefMap.Clear();
			for (int i = 0; i < Classes.Count; i++)
			{
				if (Classes[i].HasTable)
				{
					CreateGuidReferenceMap(Classes[i], guidRefMap);
				}
			}
			return true;
		}

		public AlfaInstance GetInstanceByGuid(string aGuid)
		{
			// The Hashtable indexer yields null for an unknown GUID, so a missing entry returns
			// null instead of throwing.
			AlfaReference alfaReference = (AlfaReference)guidRefMap[aGuid];
			if (alfaReference != null)
			{
				return GetInstance(alfaReference);
			}
			return null;
		}

		public AlfaReference GetReferenceByGuid(string aGuid)
		{
			return (AlfaReference)guidRefMap[aGuid];
		}

		/// <summary>
		/// A cached instance supplies its GUID without a database call; otherwise the database is
		/// asked.
		/// </summary>
		public string GetGuidByReference(AlfaReference aRef)
		{
			AlfaInstance alfaInstance = FindInstanceInMemory(aRef);
			if (alfaInstance != null)
			{
				return alfaInstance.Guid;
			}
			return DB.GetGuidByReference(aRef);
		}

		/// <summary>
		/// Within an active transaction, a cached instance that the transaction tracks returns its
		/// current mask, which may not be saved yet. Otherwise the stored MANDATEMASK column is
		/// read, but only when the ALFA_MANDATE class exists. In every other case the result is 0.
		/// </summary>
		public int GetInstanceMandates(AlfaReference aRef)
		{
			AlfaMemTransaction activeTransaction = GetActiveTransaction();
			if (activeTransaction != null)
			{
				AlfaInstance alfaInstance = FindInstanceInMemory(aRef);
				if (alfaInstance != null && activeTransaction.IsTransactionInstance(aRef))
				{
					return alfaInstance.Mandates;
				}
			}
			if (DB != null)
			{
				AlfaClass alfaClass = FindClassByName("ALFA_MANDATE");
				if (alfaClass == null)
				{
					return 0;
				}
				alfaClass = FindClassById(aRef.ClassId);
				if (alfaClass == null)
				{
					return 0;
				}
				string aSqlStr = "SELECT MANDATEMASK FROM " + alfaClass.DBTableName + " WHERE REFSTR = '" + aRef + "'";
				AlfaDataSet dataSetSql = GetDataSetSql(aSqlStr);
				if (dataSetSql != null && dataSetSql.Count > 0)
				{
					return dataSetSql.GetInt(0, "MANDATEMASK");
				}
			}
			return 0;
		}

		public int ReserveInstanceId(int aClassId, int aCount)
		{
			return DB.ReserveInstanceId(aClassId, aCount);
		}

		public int ReserveInstanceId(AlfaClass aClass, int aCount)
		{
			return DB.ReserveInstanceId(aClass.Id, aCount);
		}

		/// <summary>
		/// Fills each entry's InstanceId with the database's reservation result for that entry's
		/// class and count.
		/// </summary>
		public void ReserveInstanceId(InstIdReservationArray anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
			{
				anArray[i].InstanceId = ReserveInstanceId(anArray[i].ClassId, anArray[i].Count);
			}
		}

		public void GenerateMMInfo()
		{
			AlfaMMInfoGenerator alfaMMInfoGenerator = new AlfaMMInfoGenerator(this);
			alfaMMInfoGenerator.UpdateInDatabase();
		}

		public string GetUserTrackingName()
		{
			return GetUserTrackingName(user);
		}

		public (AlfaReference, string) GetUserTrackingInfo()
		{
			string text = GetUserTrackingName(user);
			AlfaReference reference = user.Reference;
			LogHelper.WriteInfo(LogSubjects.Audit, "GetUserTrackingInfo - " + reference.ToRefString() + "-" + text);
			return (reference, text);
		}

		/// <summary>
		/// Unless the alias setting is USER_NAME, the user's TechName is preferred; an empty value
		/// falls back to Name. For example, with the setting USER_NAME, Name is always used.
		/// Without a user, or when both are empty, the fixed literal is returned.
		/// </summary>
		public string GetUserTrackingName(AlfaUser anUser)
		{
			string text = "";
			if (anUser != null)
			{
				if (alias.UserTrackingName != "USER_NAME")
				{
					text = anUser.TechName;
				}
				if (string.IsNullOrEmpty(text))
				{
					text = anUser.Name;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				text = "BRIRITOR_INTERN";
			}
			return text;
		}

		internal void CreateUpdateInfo(AlfaInstance anInst)
		{
			var (aReference, aUserName) = GetUserTrackingInfo();
			anInst.CreateUpdateInfo(aUserName, aReference, DateTime.Now, true);
		}

		/// <summary>
		/// All creates and updates share one database transaction. bCommit becomes true only after
		/// every instance succeeds, so an exception in any of them ends the transaction with false.
		/// References are returned in input order.
		/// </summary>
		public AlfaRefArray CreateOrUpdateInstances(AlfaInstArray instances)
		{
			DB.StartTransaction();
			bool bCommit = false;
			try
			{
				AlfaRefArray alfaRefArray = new AlfaRefArray();
				for (int i = 0; i < instances.Count; i++)
				{
					AlfaReference value = CreateOrUpdateInstance(instances[i]);
					alfaRefArray.Add(value);
				}
				bCommit = true;
				return alfaRefArray;
			}
			finally
			{
				DB.EndTransaction(bCommit);
			}
		}

		/// <summary>
		/// The first unique key of the class identifies the row, and every key property must have a
		/// defined value. With no match, a new ID and GUID are assigned and the instance is
		/// inserted. With a match, it takes the existing row's ID, GUID and mandate mask and is
		/// updated.
		/// </summary>
		private AlfaReference CreateOrUpdateInstance(AlfaInstance anInst)
		{
			AlfaClass alfaClass = FindClassById(anInst.ClassId);
			if (alfaClass == null)
			{
				throw new AlfaCoreException(Tr.Translate("The class has not been found."));
			}
			AlfaClassKey alfaClassKey = null;
			for (int i = 0; i < alfaClass.Keys.Count; i++)
			{
				if (alfaClass.Keys[i].Unique)
				{
					alfaClassKey = alfaClass.Keys[i];
					break;
				}
			}
			if (alfaClassKey == null)
			{
				throw new AlfaCoreException(Tr.Translate("The class does not have a unique class key."));
			}
			AlfaSql alfaSql = new AlfaSql(alfaClass.Name, "INSTGUID,MANDATEMASK");
			alfaSql.Where = "(AND";
			for (int j = 0; j < alfaClassKey.Content.Count; j++)
			{
				AlfaValue value = anInst.GetValue(alfaClassKey.Content[j]);
				if (value == null || !value.Defined())
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("The value of {0} is null or undefined."), alfaClassKey.Content[j]));
				}
				alfaSql.Where = alfaSql.Where + " " + alfaSql.CreateSearchItem(alfaClassKey.Content[j], value, bExact: true);
			}
			alfaSql.Where += ")";
			AlfaInstArray alfaInstArray = new AlfaInstArray();
			alfaInstArray.Add(anInst);
			AlfaDataSet dataSet = GetDataSet(alfaSql);
			if (dataSet.Count == 0)
			{
				anInst.Id = ReserveInstanceId(alfaClass, 1);
				anInst.Guid = AlfaGuid.New();
				DB.InsertInstances(alfaClass, alfaInstArray);
			}
			else
			{
				anInst.id = dataSet[0].Reference.InstanceId;
				anInst.Guid = dataSet.GetString(0, "INSTGUID");
				anInst.Mandates = dataSet.GetInt(0, "MANDATEMASK");
				DB.UpdateInstances(alfaInstArray, true, false);
			}
			return anInst.Reference;
		}

		public AlfaInstance CreateInstance(AlfaClass aClass, string aStereotype)
		{
			return CreateInstance(aClass, aStereotype, -1L);
		}

		public AlfaInstance CreateInstance(AlfaClass aClass, string aStereotype, long id)
		{
			AlfaInstance alfaInstance = CreateInstanceRaw(aClass, id);
			// An empty string skips the stereotype; the Solution hook then runs on the fully
			// prepared instance.
			if (aStereotype != "")
			{
				alfaInstance.SetStereotypeAndID(aStereotype);
			}
			Solution.AfterCreateInstance(alfaInstance);
			return alfaInstance;
		}

		public AlfaInstance CreateInstance(string aClassName)
		{
			AlfaClass alfaClass = FindClassByName(aClassName);
			if (alfaClass == null)
			{
				throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + aClassName);
			}
			return CreateInstance(alfaClass);
		}

		public AlfaInstance CreateInstance(AlfaClass aClass)
		{
			return CreateInstance(aClass, -1L);
		}

		public AlfaInstance CreateInstance(AlfaClass aClass, long anInstId)
		{
			AlfaInstance alfaInstance = CreateInstanceRaw(aClass, anInstId);
			Solution.AfterCreateInstance(alfaInstance);
			return alfaInstance;
		}

		/// <summary>
		/// An id of -1 asks the database to reserve one, and any result of 0 or below throws. The
		/// new instance gets creation info, is cached, and joins the active transaction.
		/// </summary>
		public AlfaInstance CreateInstanceRaw(AlfaClass aClass, long id)
		{
			if (id == -1)
			{
				id = ReserveInstanceId(aClass, 1);
			}
			if (id <= 0)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot reserve the instance ID for the class") + " " + aClass.Name);
			}
			AlfaInstance alfaInstance = aClass.CreateInstance(id);
			if (alfaInstance == null)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot create an object of the class") + " " + aClass.Name);
			}
			CreateUpdateInfo(alfaInstance);
			bool bIndicatorTmp = aClass.Name.StartsWith("ALFA_INDICATOR_SCAN_TMPF_") || aClass.Name.StartsWith("Indicator_TMPF_");
			bool bAddIntoMemory = true;
			// Instances of these temporary classes, which are recognized only when the class ID is
			// -1, are not cached; indicator scan temporaries are also kept out of the transaction.
			if (aClass.Id == -1 && (aClass.Name == "ALFA_VOC_OCCURRENCES_TMP" || aClass.Name == "ALFA_VOCABULARIES_TMP" || aClass.Name == "ALFA_SYS_VOCABULARY_TMP" || bIndicatorTmp))
			{
				bAddIntoMemory = false;
			}
			if (bAddIntoMemory)
			{
				AddInstanceIntoMemory(alfaInstance, bStrong: false);
			}
			if (!bIndicatorTmp)
			{
				GetActiveTransaction()?.CreateInstance(alfaInstance);
			}
			// The mandate mask gets the single bit for the current mandate: a CurrentMandate of 3
			// gives 2^3 = 8.
			if (user.CurrentMandate >= 1 && aClass.HasMandates)
			{
				alfaInstance.Mandates = (int)Math.Pow(2.0, user.CurrentMandate);
			}
			return alfaInstance;
		}

		public AlfaInstance CreateTmpInstance(AlfaClass aClass)
		{
			// MinId is decremented and the new value becomes the instance ID, so temporaries get
			// falling negative IDs: a MinId of -5 yields -6. No database reservation, creation
			// info or transaction registration happens.
			long instanceId = aClass.MinId -= 1;
			AlfaReference alfaReference = new AlfaReference(aClass.Id, (int)instanceId);
			AlfaInstance alfaInstance = FindInstanceInMemory(alfaReference);
			if (alfaInstance != null)
			{
				return alfaInstance;
			}
			alfaInstance = aClass.CreateInstance(instanceId);
			AddInstanceIntoMemory(alfaInstance, bStrong: false);
			return alfaInstance;
		}

		/// <summary>
		/// Returns the cached instance when the caller's ID is already in use, so repeated calls
		/// with the same ID share one object.
		/// </summary>
		public AlfaInstance CreateTmpInstance(AlfaClass aClass, int anInstId)
		{
			AlfaReference alfaReference = new AlfaReference(aClass.Id, anInstId);
			AlfaInstance alfaInstance = FindInstanceInMemory(alfaReference);
			if (alfaInstance != null)
			{
				return alfaInstance;
			}
			alfaInstance = aClass.CreateInstance(anInstId);
			AddInstanceIntoMemory(alfaInstance, bStrong: false);
			return alfaInstance;
		}

		/// <summary>
		/// Only applies to classes derived from UserObject and to a user with a non-empty name;
		/// otherwise null is returned. An existing row with the user's USER_NAME is returned. If
		/// there is none, a new instance is created, written to the database immediately and then
		/// cached.
		/// </summary>
		public AlfaInstance GetCreateUserPersonalObject(AlfaClass aClass)
		{
			if (!aClass.HasParent("UserObject"))
			{
				return null;
			}
			if (user == null || user.Name == "")
			{
				return null;
			}
			AlfaSql alfaSql = new AlfaSql(aClass.Name, "USER_NAME", "");
			alfaSql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(user.Name) + "'";
			AlfaDataSet dataSet = GetDataSet(alfaSql);
			if (dataSet.Count > 0)
			{
				return GetInstance(dataSet[0].Reference);
			}
			long instId = ReserveInstanceId(aClass, 1);
			if (instId <= 0)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot reserve the instance ID for the class") + " " + aClass.Name);
			}
			AlfaInstance alfaInstance = aClass.CreateInstance(instId);
			if (alfaInstance == null)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot create an object of the class") + " " + aClass.Name);
			}
			alfaInstance.PutValue("USER_NAME", user.Name);
			AlfaInstArray alfaInstArray = new AlfaInstArray();
			alfaInstArray.Add(alfaInstance);
			InsertInstancesIntoDatabase(alfaInstArray);
			AddInstanceIntoMemory(alfaInstance, bStrong: false);
			return alfaInstance;
		}

		public void SetTrLock(string aLockStr)
		{
		}

		internal void __SetTrLockMainSource(AlfaLock newLock)
		{
		}

		public bool RleaseTrLock(AlfaLock aLock, bool bCommit)
		{
			return true;
		}

		internal bool __ReleaseTrLockMainSource(AlfaLock aLock, bool bCommit)
		{
			return true;
		}

		public void SetLock(string aLockStr)
		{
		}

		internal void __SetLockMainSource(AlfaLock newLock)
		{
		}

		public void ReleaseLock(string aLockStr)
		{
		}

		internal void __ReleaseLockMainSource(AlfaLock aLock)
		{
		}

		public bool LockExists(string aLockStr)
		{
			return false;
		}

		public bool LockExists(string aLockStr, int aSession)
		{
			return false;
		}

		internal bool __LockExistsMainSource(string aLockStr, int aSession)
		{
			return true;
		}

		public bool KillLock(string aLockStr)
		{
			return true;
		}

		internal bool __KillLockMainSource(string aLockStr)
		{
			return true;
		}

		/// <summary>
		/// ClassId 0 yields null. Negative instance IDs denote in-memory temporaries, so only the
		/// cache is consulted for them. A positive ID missing from the cache is loaded through
		/// GetActualInstance.
		/// </summary>
		public AlfaInstance GetInstance(AlfaReference aRef)
		{
			if (aRef.ClassId == 0)
			{
				return null;
			}
			AlfaInstance alfaInstance = FindInstanceInMemory(aRef);
			if (aRef.InstanceId < 0)
			{
				return alfaInstance;
			}
			if (alfaInstance != null)
			{
				return alfaInstance;
			}
			AlfaInstRef iRef = new AlfaInstRef(aRef);
			GetActualInstance(iRef);
			return iRef.Instance;
		}

		/// <summary>
		/// First checks RELATIONS for rows pointing to aRef, then checks each persistent,
		/// non-static property that the class's relation info lists. It stops at the first hit, so
		/// the order only affects how many queries run.
		/// </summary>
		public bool IsInstanceReferenced(AlfaReference aRef)
		{
			string text = "SELECT COUNT(*) FROM RELATIONS WHERE TOREF = '" + aRef + "'";
			if (GetDataSetSql(text)[0].GetInt(0) > 0)
			{
				return true;
			}
			AlfaClass alfaClass = FindClassById(aRef.ClassId);
			if (alfaClass == null)
			{
				return false;
			}
			for (int i = 0; i < alfaClass.RelationsInfo.Count; i++)
			{
				ClassRelationInfo classRelationInfo = alfaClass.RelationsInfo[i];
				AlfaClass alfaClass2 = FindClassByName(classRelationInfo.ClassName);
				if (!(alfaClass2 == null))
				{
					AlfaProperty property = alfaClass2.GetProperty(classRelationInfo.PropName);
					if (property != null && !property.IsStatic && property.IsPersistent)
					{
						if (property.Type == AlfaValueType.Reference)
						{
							text = "SELECT COUNT(REFSTR) FROM " + alfaClass2.DBTableName + " WHERE " + alfaClass2.DBFieldName(property) + " = '" + aRef + "'";
							if (GetDataSetSql(text)[0].GetInt(0) > 0)
							{
								return true;
							}
						}
						if (property.Type == AlfaValueType.ReferenceArray)
						{
							// The stored reference-array text is matched with a space before the
							// reference, so an entry is found only when a space precedes it in the
							// stored value.
							text = "SELECT COUNT(REFSTR) FROM " + alfaClass2.DBTableName + " WHERE " + alfaClass2.DBFieldName(property) + " LIKE '% " + aRef + "%'";
							if (GetDataSetSql(text)[0].GetInt(0) > 0)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// When aClass is omitted it is looked up from the reference, and an unknown class gives
		/// false without a database call.
		/// </summary>
		public bool IsInstanceInDatabase(AlfaReference aRef, AlfaClass aClass = null)
		{
			if (aClass == null)
			{
				aClass = FindClassById(aRef.ClassId);
			}
			if (!(aClass == null))
			{
				return DB.IsInstanceInDatabase(aClass, aRef);
			}
			return false;
		}

		/// <summary>
		/// Follows the same rules as GetInstance(AlfaReference), but the result is also stored in
		/// iRef.Instance.
		/// </summary>
		public AlfaInstance GetInstance(AlfaInstRef iRef)
		{
			if (iRef.ClassId == 0)
			{
				iRef.Instance = null;
				return null;
			}
			iRef.Instance = FindInstanceInMemory(iRef);
			if (iRef.InstanceId < 0)
			{
				return iRef.Instance;
			}
			if (iRef.Instance != null)
			{
				return iRef.Instance;
			}
			GetActualInstance(iRef);
			return iRef.Instance;
		}

		/// <summary>
		/// Resolves from the cache first and sends only the misses with positive IDs to a single
		/// batched load. Negative-ID misses stay null.
		/// </summary>
		public void GetInstances(AlfaInstRefArray iRefs)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray();
			for (int i = 0; i < iRefs.Count; i++)
			{
				if (iRefs[i].ClassId == 0)
				{
					iRefs[i].Instance = null;
					continue;
				}
				iRefs[i].Instance = FindInstanceInMemory(iRefs[i]);
				if (iRefs[i].Instance == null && iRefs[i].InstanceId > 0)
				{
					alfaInstRefArray.Add(iRefs[i]);
				}
			}
			if (alfaInstRefArray.Count > 0)
			{
				GetActualInstances(alfaInstRefArray);
			}
		}

		public AlfaInstance GetActualInstance(AlfaReference aRef)
		{
			AlfaInstRef iRef = new AlfaInstRef(aRef);
			return GetActualInstance(iRef);
		}

		public AlfaInstance GetActualInstance(AlfaInstRef iRef)
		{
			return GetActualInstance(iRef, bLock: false);
		}

		public void GetActualInstances(AlfaInstRefArray iRefs)
		{
			GetActualInstances(iRefs, bLock: false);
		}

		/// <summary>
		/// Wraps the single reference in an array so that it goes through the batched loader; the
		/// result comes back through iRef.Instance.
		/// </summary>
		public AlfaInstance GetActualInstance(AlfaInstRef iRef, bool bLock)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray();
			alfaInstRefArray.Add(iRef);
			GetActualInstances(alfaInstRefArray, bLock);
			return iRef.Instance;
		}
	}
}
