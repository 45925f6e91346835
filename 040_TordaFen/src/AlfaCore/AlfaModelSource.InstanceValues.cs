/*
 * Resolves instance references to loaded instances, deletes, clears and copies instances, and
 * reads property values, including dotted paths, and writes them on this model source. Loading
 * checks memory, the active in-memory transaction and TmpInstanceHash first, and only the
 * references still unresolved are grouped by class and read from DB in per-class batches. Edits
 * run inside StartInMemoryTransaction/EndInMemoryTransaction pairs, committing on success and
 * rolling back when an exception escapes. Path reads follow Reference and ReferenceArray
 * properties hop by hop and return either one value or a typed array gathered from every instance
 * reached.
 */
using System;
using System.Data;
using AlfaCore.ModelSource.ModelSourceServices;
using QuanoLix;
namespace AlfaCore
{
	public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService
	{
		/// <summary>
		/// Fills each non-empty reference in place. UserGlobalData instances and negative ids come
		/// only from memory. Instances the active transaction deleted stay NotFound, and its own
		/// instances come from memory. Next the TmpInstanceHash cache is tried. Whatever is left is
		/// read from the database in one batch. bLock is not read here.
		/// </summary>
		public virtual void GetActualInstances(AlfaInstRefArray iRefs, bool bLock)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray(iRefs.Count);
			AlfaMemTransaction activeTransaction = GetActiveTransaction();
			for (int i = 0; i < iRefs.Count; i++)
			{
				if (iRefs[i].IsEmpty)
				{
					continue;
				}
				AlfaInstRef alfaInstRef = iRefs[i];
				// Clearing first means a reference that no step resolves ends with a null
				// Instance, not a stale one.
				alfaInstRef.Instance = null;
				AlfaInstance alfaInstance = FindInstanceInMemory(alfaInstRef);
				if (alfaInstance != null && alfaInstance.Class.Name.Equals("UserGlobalData"))
				{
					alfaInstRef.Instance = alfaInstance;
					alfaInstRef.Flag = IRFlag.Success;
					continue;
				}
				// NotFound is the default from here on; each branch below upgrades it to Success
				// only when it actually obtains an instance.
				alfaInstRef.Flag = IRFlag.NotFound;
				if (alfaInstRef.InstanceId < 0)
				{
					alfaInstRef.Instance = alfaInstance;
					if (alfaInstRef.Instance != null)
					{
						alfaInstRef.Flag = IRFlag.Success;
					}
					continue;
				}
				if (activeTransaction != null)
				{
					// A reference the transaction has deleted is left NotFound and is not reloaded
					// from the database, so deleted data cannot come back.
					if (activeTransaction.IsInstanceDeleted(alfaInstRef))
					{
						continue;
					}
					if (activeTransaction.IsTransactionInstance(alfaInstRef))
					{
						alfaInstRef.Instance = alfaInstance;
						if (alfaInstRef.Instance != null)
						{
							alfaInstRef.Flag = IRFlag.Success;
						}
						continue;
					}
				}
				if (TmpInstanceHash != null)
				{
					alfaInstRef.Instance = (AlfaInstance)TmpInstanceHash[alfaInstRef];
					if (alfaInstRef.Instance != null)
					{
						alfaInstRef.Flag = IRFlag.Success;
						continue;
					}
				}
				// Only references that no in-memory source could satisfy are queued for the
				// database read.
				alfaInstRefArray.Add(alfaInstRef);
			}
			if (alfaInstRefArray.Count == 0)
			{
				return;
			}
			// SetDataCulture returns the previous culture, which the finally block restores even
			// if the read throws.
			int num = SetDataCulture(-1);
			try
			{
				ReadInstancesFromDatabase(alfaInstRefArray);
			}
			finally
			{
				SetDataCulture(num);
			}
		}
		public AlfaRefArray GetToInstanceReferences(AlfaReference aRef)
		{
			return DB.GetToInstanceReferences(aRef);
		}
		/// <summary>
		/// Wraps a single reference in an array so it shares the batch path below.
		/// </summary>
		public void ReadInstanceFromDatabaseDirect(AlfaInstRef iRef)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray();
			alfaInstRefArray.Add(iRef);
			ReadInstancesFromDatabaseDirect(alfaInstRefArray);
		}
		/// <summary>
		/// Reads instances straight from DB without registering them in memory or TmpInstanceHash,
		/// then copies each loaded instance into every caller reference that Equals it, so
		/// duplicate caller entries all receive it.
		/// </summary>
		public void ReadInstancesFromDatabaseDirect(AlfaInstRefArray iRefs)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray(iRefs);
			alfaInstRefArray.RemoveDuplicates();
			while (alfaInstRefArray.Count > 0)
			{
				AlfaInstRefArray alfaInstRefArray2 = new AlfaInstRefArray();
				int classId = SortReferencesByClass(alfaInstRefArray, alfaInstRefArray2);
				// A zero class id means the batch just drained held references with class id 0;
				// they were already moved out, so the loop just moves on to the next class.
				if (classId == 0)
				{
					continue;
				}
				AlfaClass alfaClass = FindClassById(classId);
				// Classes that are unknown or have no table are skipped, so their references keep
				// whatever Instance they had.
				if (!(alfaClass == null) && alfaClass.HasTable)
				{
					DB.ReadInstances(alfaClass, alfaInstRefArray2);
					for (int i = 0; i < alfaInstRefArray2.Count; i++)
					{
						for (int j = 0; j < iRefs.Count; j++)
						{
							if (iRefs[j].Equals(alfaInstRefArray2[i]))
							{
								iRefs[j].Instance = alfaInstRefArray2[i].Instance;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Works on a copy so grouping can drain it without touching the caller's array. Each class
		/// batch is read from DB, then every loaded instance is registered in memory and cached in
		/// TmpInstanceHash.
		/// </summary>
		internal void ReadInstancesFromDatabase(AlfaInstRefArray iRefs)
		{
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray(iRefs);
			alfaInstRefArray.RemoveDuplications();
			while (alfaInstRefArray.Count > 0)
			{
				AlfaInstRefArray alfaInstRefArray2 = new AlfaInstRefArray();
				int classId = SortReferencesByClass(alfaInstRefArray, alfaInstRefArray2);
				if (classId == 0)
				{
					continue;
				}
				AlfaClass alfaClass = FindClassById(classId);
				if (!(alfaClass == null) && alfaClass.HasTable)
				{
					DB.ReadInstances(alfaClass, alfaInstRefArray2);
					for (int i = 0; i < alfaInstRefArray2.Count; i++)
					{
						// Counts every reference sent to the database, whether or not an instance
						// came back.
						instanceCount++;
						if (alfaInstRefArray2[i].Instance != null)
						{
							// AddInstanceIntoMemory's result replaces the loaded object, so the
							// reference ends up holding the instance that memory keeps for it.
							alfaInstRefArray2[i].Instance = AddInstanceIntoMemory(alfaInstRefArray2[i].Instance, true);
							// The cache is only added to, never overwritten, so an entry already
							// present for this reference wins.
							if (TmpInstanceHash != null && alfaInstRefArray2[i].Instance != null && !TmpInstanceHash.ContainsKey(alfaInstRefArray2[i]))
							{
								TmpInstanceHash.Add(alfaInstRefArray2[i], alfaInstRefArray2[i].Instance);
							}
						}
					}
				}
			}
			// Caller references that still have no instance, such as duplicates removed from the
			// working copy, are looked up in memory, where the batch loop registered what it
			// loaded.
			for (int j = 0; j < iRefs.Count; j++)
			{
				if (iRefs[j].Instance == null)
				{
					iRefs[j].Instance = FindInstanceInMemory(iRefs[j]);
				}
			}
		}
		/// <summary>
		/// Takes the class id of the first reference, moves every reference of that class into pool
		/// and returns that id, or 0 for an empty list. Scanning backwards lets RemoveAt run
		/// without shifting unvisited items. Example: class ids [5,7,5] return 5, pool gets items 2
		/// then 0, and [7] remains. Calling it repeatedly until references is empty yields one
		/// batch per class.
		/// </summary>
		public int SortReferencesByClass(AlfaRefArray references, AlfaRefArray pool)
		{
			int count = references.Count;
			int result = 0;
			if (count == 0)
			{
				return result;
			}
			result = references[0].ClassId;
			pool.Clear();
			for (int num = count - 1; num >= 0; num--)
			{
				if (result == references[num].ClassId)
				{
					pool.Add(references[num]);
					references.RemoveAt(num);
				}
			}
			return result;
		}
		/// <summary>
		/// Same grouping as the AlfaRefArray overload, applied to instance references.
		/// </summary>
		public int SortReferencesByClass(AlfaInstRefArray references, AlfaInstRefArray pool)
		{
			int count = references.Count;
			int result = 0;
			if (count == 0)
			{
				return result;
			}
			result = references[0].ClassId;
			pool.Clear();
			for (int num = count - 1; num >= 0; num--)
			{
				if (result == references[num].ClassId)
				{
					pool.Add(references[num]);
					references.RemoveAt(num);
				}
			}
			return result;
		}
		/// <summary>
		/// Same class grouping for instances; Reallocate sizes pool for the worst case in which
		/// every instance shares the first one's class.
		/// </summary>
		public int SortInstancesByClass(AlfaInstArray instances, AlfaInstArray pool)
		{
			int count = instances.Count;
			int result = 0;
			if (count == 0)
			{
				return result;
			}
			result = instances[0].ClassId;
			pool.Clear();
			pool.Reallocate(count);
			for (int num = count - 1; num >= 0; num--)
			{
				if (instances[num].ClassId == result)
				{
					pool.Add(instances[num]);
					instances.RemoveAt(num);
				}
			}
			return result;
		}
		/// <summary>
		/// A null or empty property list leaves the array in its current order.
		/// </summary>
		public void SortInstances(AlfaInstArray anArray, string aSortProps)
		{
			if ((aSortProps != null) && (aSortProps != ""))
			{
				anArray.SortByProperties(aSortProps);
			}
		}
		/// <summary>
		/// Groups relations by the class of their FromRef, using the same backward drain as
		/// SortReferencesByClass.
		/// </summary>
		public int SortRelationsByClass(AlfaRelationArray relations, AlfaRelationArray pool)
		{
			int count = relations.Count;
			int result = 0;
			if (count == 0)
			{
				return result;
			}
			result = relations[0].FromRef.ClassId;
			pool.Clear();
			pool.Reallocate(count);
			for (int num = count - 1; num >= 0; num--)
			{
				if (relations[num].FromRef.ClassId == result)
				{
					pool.Add(relations[num]);
					relations.RemoveAt(num);
				}
			}
			return result;
		}
		/// <summary>
		/// A positive id inside an active transaction is only recorded as deleted there. Any other
		/// case, including no transaction or an id of 0 or below, removes the instance from memory
		/// at once. Both paths return true.
		/// </summary>
		public bool DeleteInstance(AlfaReference aRef)
		{
			if (aRef.InstanceId > 0)
			{
				AlfaMemTransaction activeTransaction = GetActiveTransaction();
				if (activeTransaction != null)
				{
					activeTransaction.DeleteInstance(aRef);
					return true;
				}
			}
			RemoveInstanceFromMemory(aRef);
			return true;
		}
		/// <summary>
		/// All deletions share one in-memory transaction. It is committed only if the loop finished
		/// without any false result; an exception leaves success false, so the finally block ends
		/// without committing and the exception carries on.
		/// </summary>
		public bool DeleteInstances(AlfaRefArray aRefs)
		{
			StartInMemoryTransaction(true);
			bool flag2 = true;
			bool success = false;
			try
			{
				for (int i = 0; i < aRefs.Count; i++)
				{
					if (!DeleteInstance(aRefs[i]))
					{
						flag2 = false;
						break;
					}
				}
				success = true;
			}
			finally
			{
				EndInMemoryTransaction(flag2 && success, false);
			}
			return flag2;
		}
		public void DeleteInstanceCascade(AlfaReference aRef)
		{
			AlfaInstRef iRef = new AlfaInstRef(aRef);
			DeleteInstanceCascade(iRef);
		}
		/// <summary>
		/// Joins a transaction that is already active. Otherwise it opens its own and commits it
		/// only if the cascade completed.
		/// </summary>
		public void DeleteInstanceCascade(AlfaInstRef iRef)
		{
			AlfaMemTransaction activeTransaction = GetActiveTransaction();
			if (activeTransaction != null)
			{
				activeTransaction.DeleteInstanceCascade(iRef);
				return;
			}
			bool success = false;
			StartInMemoryTransaction(false);
			try
			{
				// GetActiveTransaction now returns the transaction just started, so it is not
				// null-checked.
				GetActiveTransaction().DeleteInstanceCascade(iRef);
				success = true;
			}
			finally
			{
				EndInMemoryTransaction(success, false);
			}
		}
		/// <summary>
		/// Clears every defined global property of the instance inside one transaction. Plain
		/// values are cleared directly. Reference values are removed one relation at a time through
		/// RemoveRelation, so each link is undone through the relation path rather than by emptying
		/// the value.
		/// </summary>
		public void ClearInstance(AlfaInstance anInst)
		{
			AlfaReference reference = anInst.Reference;
			StartInMemoryTransaction(true);
			try
			{
				AlfaStrArray globalPropertiesNames = anInst.Class.GetGlobalPropertiesNames();
				for (int i = 0; i < globalPropertiesNames.Count; i++)
				{
					AlfaValue value = anInst.GetValue(globalPropertiesNames[i]);
					if (value == null || !value.Defined())
					{
						continue;
					}
					if (!value.IsRefValue())
					{
						value.Clear();
						continue;
					}
					AlfaRefArray references = value.GetReferences();
					for (int j = 0; j < references.Count; j++)
					{
						RemoveRelation(reference, globalPropertiesNames[i], references[j]);
					}
				}
				// Commit happens only after every property was processed; any exception rolls back
				// and is rethrown.
				EndInMemoryTransaction(true, false);
			}
			catch (Exception val)
			{
				EndInMemoryTransaction(false, false);
				throw val;
			}
		}
		/// <summary>
		/// props is a comma-separated name list. Names missing on either instance, or whose value
		/// types differ, are skipped. Reference properties are synchronised by difference: with
		/// source {A,B} and target {B,C}, the relation to C is removed and one to A is added, while
		/// B is left alone.
		/// </summary>
		public void CopyInstance(AlfaInstance fromInst, AlfaInstance toInst, string props)
		{
			AlfaReference reference = toInst.Reference;
			StartInMemoryTransaction(true);
			try
			{
				AlfaStrArray alfaStrArray = new AlfaStrArray(props, ',');
				// An empty list means copy all global properties except those that are both
				// Private and shadow.
				if (alfaStrArray.Count == 0)
				{
					foreach (AlfaProperty globalProperty in fromInst.Class.GlobalProperties)
					{
						if (globalProperty.Accessibility != AlfaAccessibility.Private || !globalProperty.IsShadow)
						{
							alfaStrArray.Add(globalProperty.Name);
						}
					}
				}
				for (int i = 0; i < alfaStrArray.Count; i++)
				{
					AlfaValue value = fromInst.GetValue(alfaStrArray[i]);
					if (value == null)
					{
						continue;
					}
					AlfaValue value2 = toInst.GetValue(alfaStrArray[i]);
					if (value2 == null || value.Type != value2.Type)
					{
						continue;
					}
					// An undefined plain source value is still applied with Set; for references,
					// being undefined means every relation the target has on that property is
					// removed.
					if (!value.Defined())
					{
						if (!value.IsRefValue())
						{
							value2.Set(value);
							continue;
						}
						AlfaRefArray references = value2.GetReferences();
						for (int j = 0; j < references.Count; j++)
						{
							RemoveRelation(reference, alfaStrArray[i], references[j]);
						}
						continue;
					}
					if (!value.IsRefValue())
					{
						value2.Set(value);
						// After copying a defined plain value, automated translations for that
						// property are registered from the source instance onto the target.
						AlfaTranslationManager.RegisterAutomatedTranslationsFromInstance(this, toInst.Reference, fromInst.Reference, alfaStrArray[i]);
						continue;
					}
					AlfaRefArray references2 = value.GetReferences();
					AlfaRefArray references3 = value2.GetReferences();
					for (int k = 0; k < references3.Count; k++)
					{
						if (!references2.Contains(references3[k]))
						{
							RemoveRelation(reference, alfaStrArray[i], references3[k]);
						}
					}
					for (int l = 0; l < references2.Count; l++)
					{
						if (!references3.Contains(references2[l]))
						{
							AddRelation(reference, alfaStrArray[i], references2[l]);
						}
					}
				}
				EndInMemoryTransaction(bCommit: true, false);
			}
			catch (Exception val)
			{
				EndInMemoryTransaction(false, false);
				throw val;
			}
		}
		/// <summary>
		/// Collects the global properties that are Private and not shadow and copies only those
		/// through CopyInstance. When none match, nothing is called, because an empty list would
		/// make CopyInstance copy all properties.
		/// </summary>
		public void CopyInstancePublicProperties(AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaPropertyArray globalProperties = fromInst.Class.GlobalProperties;
			AlfaStrArray alfaStrArray = new AlfaStrArray();
			for (int i = 0; i < globalProperties.Count; i++)
			{
				AlfaProperty alfaProperty = globalProperties[i];
				if (alfaProperty.Accessibility == AlfaAccessibility.Private && !alfaProperty.IsShadow)
				{
					alfaStrArray.Add(alfaProperty.Name);
				}
			}
			if (alfaStrArray.Count != 0)
			{
				CopyInstance(fromInst, toInst, alfaStrArray.ToCommaString());
			}
		}
		/// <summary>
		/// Returns 0 when no database is attached; otherwise the count comes from DB.
		/// </summary>
		public long EnumerateReferences(AlfaClass aClass, AlfaRefArray aRefs)
		{
			if (DB == null)
			{
				return 0L;
			}
			return DB.EnumerateReferences(aClass, aRefs);
		}
		/// <summary>
		/// Uses the in-memory instance if there is one and otherwise loads it through GetInstance;
		/// an instance found by neither gives null.
		/// </summary>
		internal virtual AlfaValue GetPathValue(AlfaReference aRef, string path)
		{
			AlfaInstance alfaInstance = FindInstanceInMemory(aRef);
			if (alfaInstance != null)
			{
				return GetPathValue(alfaInstance, path);
			}
			alfaInstance = GetInstance(aRef);
			if (alfaInstance != null)
			{
				return GetPathValue(alfaInstance, path);
			}
			return null;
		}
		internal AlfaValue GetPathValue(AlfaInstance anInst, string path)
		{
			return GetPathValueAndRealInstance(anInst, path).Item2;
		}
		/// <summary>
		/// Walks a dotted path such as Owner.Address.City. Every segment before the last must be a
		/// Reference or ReferenceArray, or an exception is thrown. After each hop the targets are
		/// loaded with GetInstances and null instances are dropped. One instance reached by
		/// Reference hops only gives its single value; any ReferenceArray hop, or more than one
		/// instance, gives an array of the last property's values.
		/// </summary>
		public (AlfaInstance, AlfaValue) GetPathValueAndRealInstance(AlfaInstance anInst, string path)
		{
			int num = path.IndexOf('.');
			if (num == -1)
			{
				// A path without a dot is read directly, and the instance itself is returned as
				// the real instance.
				return (anInst, anInst.GetValue(path));
			}
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray();
			alfaInstRefArray.Add(anInst);
			AlfaInstRefArray alfaInstRefArray2 = new AlfaInstRefArray();
			char[] separator = new char[1] { '.' };
			string[] array = path.Split(separator);
			bool flag = true;
			for (int i = 0; i < array.Length - 1; i++)
			{
				for (int j = 0; j < alfaInstRefArray.Count; j++)
				{
					AlfaValue value = alfaInstRefArray[j].Instance.GetValue(array[i]);
					if (value == null)
					{
						throw new AlfaCoreException(string.Format(Tr.Translate("The property {0} does not exist in the class {1}."), array[i], anInst.Class.Name));
					}
					switch (value.Type)
					{
						case AlfaValueType.Reference:
							if (value.Defined())
							{
								alfaInstRefArray2.Add(((AlfaRefValue)value).Datum);
							}
							break;
						case AlfaValueType.ReferenceArray:
							if (value.Defined())
							{
								alfaInstRefArray2.Add(((AlfaRefCValue)value).Datum);
							}
							// Crossing a ReferenceArray marks the result as multi-valued even if
							// only one instance is reached.
							flag = false;
							break;
						default:
							throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not have the type Reference/ReferenceArray"), anInst.Class.Name, array[i]));
					}
				}
				alfaInstRefArray.Clear();
				if (alfaInstRefArray2.Count == 0)
				{
					// When no instance on this level points anywhere, the walk stops and the empty
					// set gives (null, null).
					break;
				}
				GetInstances(alfaInstRefArray2);
				alfaInstRefArray2.RemoveNullInstances();
				alfaInstRefArray.Set(alfaInstRefArray2);
				alfaInstRefArray2.Clear();
			}
			if (alfaInstRefArray.Count == 0)
			{
				return (null, null);
			}
			if (alfaInstRefArray.Count == 1 && flag)
			{
				AlfaInstance instance = alfaInstRefArray[0].Instance;
				return (instance, instance.GetValue(array[array.Length - 1]));
			}
			// The array type is fixed by the first defined value. Later values of another type are
			// skipped. Example: three instances with defined Real values 1.5, 2 and 3 give an
			// AlfaRealArray of three items.
			IAlfaArray alfaArray = null;
			AlfaValueType alfaValueType = AlfaValueType.Unknown;
			AlfaInstance item = null;
			for (int k = 0; k < alfaInstRefArray.Count; k++)
			{
				AlfaValue value2 = alfaInstRefArray[k].Instance.GetValue(array[array.Length - 1]);
				if (value2 == null || !value2.Defined())
				{
					continue;
				}
				if (alfaArray == null)
				{
					alfaValueType = value2.Type;
					switch (alfaValueType)
					{
						case AlfaValueType.Integer:
							alfaArray = new AlfaIntArray();
							break;
						case AlfaValueType.Real:
							alfaArray = new AlfaRealArray();
							break;
						case AlfaValueType.String:
						case AlfaValueType.Color:
							alfaArray = new AlfaStrArray();
							break;
						case AlfaValueType.DateTime:
						case AlfaValueType.Date:
						case AlfaValueType.Time:
							alfaArray = new AlfaDTArray();
							break;
						case AlfaValueType.Unknown:
							alfaArray = new AlfaStrArray();
							break;
						// Boolean values create no array, so a Boolean last segment comes back as
						// (item, null).
						case AlfaValueType.Boolean:
							break;
						case AlfaValueType.Reference:
							alfaArray = new AlfaRefArray();
							break;
						case AlfaValueType.ReferenceArray:
							alfaArray = new AlfaRefArray();
							break;
					}
				}
				if (value2.Type == alfaValueType)
				{
					// item ends up as the last instance whose value matched the chosen type, and
					// it is returned as the real instance.
					item = alfaInstRefArray[k].Instance;
					if (alfaArray is AlfaRefArray && value2.Type == AlfaValueType.ReferenceArray)
					{
						((AlfaRefArray)alfaArray).Add(((AlfaRefCValue)value2).Datum);
						continue;
					}
					if (alfaArray == null)
					{
						continue;
					}
					object datum = value2.Datum;
					if (datum == null)
					{
						alfaArray.AddItem(AlfaValue.GetUndefinedValue(alfaValueType));
					}
					else if (value2.Type == AlfaValueType.String)
					{
						alfaArray.AddItem(datum.ToString());
					}
					else
					{
						alfaArray.AddItem(datum);
					}
				}
			}
			if (alfaArray == null)
			{
				return (item, null);
			}
			return (item, AlfaValue.MakeValue(alfaArray));
		}
		/// <summary>
		/// Same walk as GetPathValueAndRealInstance, but it keeps positions. Null instances and
		/// undefined references become AlfaReference.Empty entries instead of being dropped. Empty
		/// results give a default value of resValType, and any type mismatch in the last segment
		/// throws instead of being skipped.
		/// </summary>
		public AlfaValue GetPathValueEx(AlfaInstance anInst, string path, AlfaValueType resValType)
		{
			int num = path.IndexOf('.', 0);
			if (num == -1)
			{
				return anInst.GetValue(path);
			}
			AlfaInstRefArray alfaInstRefArray = new AlfaInstRefArray();
			alfaInstRefArray.Add(anInst);
			AlfaInstRefArray alfaInstRefArray2 = new AlfaInstRefArray();
			char[] separator = new char[1] { '.' };
			string[] array = path.Split(separator);
			bool flag = true;
			for (int i = 0; i < array.Length - 1; i++)
			{
				for (int j = 0; j < alfaInstRefArray.Count; j++)
				{
					AlfaInstance instance = alfaInstRefArray[j].Instance;
					if (instance == null)
					{
						alfaInstRefArray2.Add(AlfaReference.Empty);
						continue;
					}
					AlfaValue value = instance.GetValue(array[i]);
					if (value == null)
					{
						throw new AlfaCoreException(Tr.Translate("The property does not exist:") + " " + array[i]);
					}
					switch (value.Type)
					{
						case AlfaValueType.Reference:
							if (value.Defined())
							{
								alfaInstRefArray2.Add(((AlfaRefValue)value).Datum);
							}
							else
							{
								alfaInstRefArray2.Add(AlfaReference.Empty);
							}
							break;
						case AlfaValueType.ReferenceArray:
							if (value.Defined())
							{
								alfaInstRefArray2.Add(((AlfaRefCValue)value).Datum);
							}
							flag = false;
							break;
						default:
							throw new AlfaCoreException(Tr.Translate("The property does not have the type Reference/ReferenceArray") + " " + array[i]);
					}
				}
				alfaInstRefArray.Clear();
				if (alfaInstRefArray2.Count == 0)
				{
					break;
				}
				GetInstances(alfaInstRefArray2);
				alfaInstRefArray.Set(alfaInstRefArray2);
				alfaInstRefArray2.Clear();
			}
			if (alfaInstRefArray.Count == 0)
			{
				// No instance reached gives an undefined value of the requested type.
				return AlfaValue.MakeValue(resValType);
			}
			if (alfaInstRefArray.Count == 1 && flag)
			{
				// A single slot can hold an Empty placeholder whose instance is null, which also
				// gives the default value.
				if (alfaInstRefArray[0].Instance != null)
				{
					return alfaInstRefArray[0].Instance.GetValue(array[array.Length - 1]);
				}
				return AlfaValue.MakeValue(resValType);
			}
			// Placeholders are dropped only now, just before the last property is read.
			alfaInstRefArray.RemoveNullInstances();
			IAlfaArray alfaArray = null;
			AlfaTrValueArray alfaTrValueArray = null;
			AlfaValueType alfaValueType = AlfaValueType.Unknown;
			for (int k = 0; k < alfaInstRefArray.Count; k++)
			{
				string text = array[array.Length - 1];
				AlfaValue value2 = alfaInstRefArray[k].Instance.GetValue(text);
				if (value2 == null)
				{
					throw new AlfaCoreException(Tr.Translate("The property does not exist:") + " " + text);
				}
				if (alfaArray == null)
				{
					alfaValueType = value2.Type;
					switch (alfaValueType)
					{
						case AlfaValueType.Integer:
							alfaArray = new AlfaIntArray();
							break;
						case AlfaValueType.Real:
							alfaArray = new AlfaRealArray();
							break;
						case AlfaValueType.String:
						case AlfaValueType.Color:
							alfaArray = new AlfaStrArray();
							// String and Color results also gather per-culture translations
							// alongside the plain values.
							alfaTrValueArray = new AlfaTrValueArray();
							break;
						case AlfaValueType.Unknown:
							alfaArray = new AlfaStrArray();
							break;
						case AlfaValueType.DateTime:
						case AlfaValueType.Date:
						case AlfaValueType.Time:
							alfaArray = new AlfaDTArray();
							break;
						case AlfaValueType.Boolean:
							break;
						case AlfaValueType.Reference:
							alfaArray = new AlfaRefArray();
							break;
						case AlfaValueType.ReferenceArray:
							alfaArray = new AlfaRefArray();
							break;
					}
				}
				if (value2.Type != alfaValueType)
				{
					throw new AlfaCoreException(Tr.Translate("The property does not match a previous type") + " " + text);
				}
				// Reference-typed last segments add an Empty entry for undefined values, so every
				// instance contributes one item.
				switch (value2.Type)
				{
					case AlfaValueType.Reference:
						if (value2.Defined())
						{
							((AlfaRefArray)alfaArray).Add(((AlfaRefValue)value2).Datum);
						}
						else
						{
							((AlfaRefArray)alfaArray).Add(AlfaReference.Empty);
						}
						continue;
					case AlfaValueType.ReferenceArray:
						if (value2.Defined())
						{
							((AlfaRefArray)alfaArray).Add(((AlfaRefCValue)value2).Datum);
						}
						else
						{
							((AlfaRefArray)alfaArray).Add(AlfaReference.Empty);
						}
						continue;
				}
				if (alfaArray == null)
				{
					continue;
				}
				object datum = value2.Datum;
				if (datum == null)
				{
					// An undefined value is stored as the undefined value for its type, so it
					// keeps its place in the array.
					alfaArray.AddItem(AlfaValue.GetUndefinedValue(alfaValueType));
				}
				else if (value2.Type == AlfaValueType.String)
				{
					alfaArray.AddItem(datum.ToString());
				}
				else
				{
					alfaArray.AddItem(datum);
				}
				// Only values whose translated data is an AlfaTrValueArray contribute
				// translations, and only when the result type is String or Color.
				if (alfaTrValueArray == null || value2.TranslatedDatum == null || !(value2.TranslatedDatum is AlfaTrValueArray))
				{
					continue;
				}
				AlfaTrValueArray alfaTrValueArray2 = (AlfaTrValueArray)value2.TranslatedDatum;
				for (int l = 0; l < alfaTrValueArray2.Count; l++)
				{
					AlfaTrValue alfaTrValue = alfaTrValueArray2[l];
					// Translations are merged per culture: the first value seen for a culture
					// creates its entry, and later values append to that entry's DatumArray.
					AlfaTrCValue obj = (AlfaTrCValue)alfaTrValueArray.FindByCulture(alfaTrValue.CultureID);
					if (obj == null)
					{
						obj = new AlfaTrCValue(alfaTrValue.CultureID);
						alfaTrValueArray.Add(obj);
					}
					obj.DatumArray.Add(alfaTrValue.Datum);
				}
			}
			if (alfaArray == null)
			{
				return AlfaValue.MakeValue(resValType);
			}
			AlfaValue alfaValue = AlfaValue.MakeValue(alfaArray);
			// Translations are attached only when at least one culture was collected.
			if (alfaTrValueArray != null && alfaTrValueArray.Count > 0)
			{
				alfaValue.TranslatedDatum = alfaTrValueArray;
			}
			return alfaValue;
		}
		/// <summary>
		/// Names in angle brackets are pseudo-properties; every other name is read as a path.
		/// &lt;StereotypeName&gt; works even when the class id is unknown, because it parses the
		/// name returned by GetClassAndStereotypeName.
		/// </summary>
		public AlfaValue GetValue(AlfaReference aRef, string aName)
		{
			AlfaClass alfaClass = FindClassById(aRef.ClassId);
			if (alfaClass != null && aName.Equals("<ClassName>"))
			{
				return new AlfaStrValue(alfaClass.Name);
			}
			if (alfaClass != null && aName.Equals("<ClassCaption>"))
			{
				return new AlfaStrValue(Tr.TranslateMM(alfaClass.Caption));
			}
			if (aName.Equals("<StereotypeName>"))
			{
				string className = GetClassAndStereotypeName(aRef);
				string stereoName = "";
				AlfaClass.ParseClassName(className, ref stereoName);
				return new AlfaStrValue(stereoName);
			}
			if (alfaClass != null && aName.Equals("<StereotypeCaption>"))
			{
				string className = GetClassAndStereotypeName(aRef);
				string stereoName = "";
				AlfaClass.ParseClassName(className, ref stereoName);
				// The stereotype's translated caption replaces the raw name only when the class
				// defines that stereotype; otherwise the raw name is returned.
				if (alfaClass.HasStereotypes)
				{
					int stereotypeIndex = alfaClass.GetStereotypeIndex(stereoName);
					if (stereotypeIndex != -1)
					{
						stereoName = Tr.TranslateMM(alfaClass.Stereotypes[stereotypeIndex].Caption);
					}
				}
				return new AlfaStrValue(stereoName);
			}
			return GetPathValue(aRef, aName);
		}
		/// <summary>
		/// Null instance gives null. The stereotype pseudo-properties read the instance's
		/// Stereotype property; if it is missing, &lt;StereotypeName&gt; gives an empty string
		/// value.
		/// </summary>
		public AlfaValue GetValue(AlfaInstance anInst, string aName)
		{
			if (anInst == null)
			{
				return null;
			}
			if (aName.Equals("<ClassName>"))
			{
				return new AlfaStrValue(anInst.Class.Name);
			}
			if (aName.Equals("<ClassCaption>"))
			{
				return new AlfaStrValue(Tr.TranslateMM(anInst.Class.Caption));
			}
			if (aName.Equals("<StereotypeName>"))
			{
				AlfaValue value = anInst.GetValue("Stereotype");
				if (value == null)
				{
					value = new AlfaStrValue();
				}
				return value;
			}
			if (aName.Equals("<StereotypeCaption>"))
			{
				string value = "";
				AlfaValue value2 = anInst.GetValue("Stereotype");
				if (value2 != null)
				{
					value = value2.ToString();
				}
				if (anInst.Class.HasStereotypes)
				{
					int stereotypeIndex = anInst.Class.GetStereotypeIndex(value);
					if (stereotypeIndex != -1)
					{
						value = Tr.TranslateMM(anInst.Class.Stereotypes[stereotypeIndex].Caption);
					}
				}
				return new AlfaStrValue(value);
			}
			return GetPathValue(anInst, aName);
		}
		/// <summary>
		/// These typed getters cast the path result directly: a value of another type throws
		/// InvalidCastException, while a null result passes through as null.
		/// </summary>
		public AlfaStrValue GetStrValue(AlfaReference aRef, string aName)
		{
			return (AlfaStrValue)GetPathValue(aRef, aName);
		}
		public AlfaIntValue GetIntValue(AlfaReference aRef, string aName)
		{
			return (AlfaIntValue)GetPathValue(aRef, aName);
		}
		public AlfaRealValue GetRealValue(AlfaReference aRef, string aName)
		{
			return (AlfaRealValue)GetPathValue(aRef, aName);
		}
		public AlfaBoolValue GetBoolValue(AlfaReference aRef, string aName)
		{
			return (AlfaBoolValue)GetPathValue(aRef, aName);
		}
		public AlfaDateTimeValue GetDateTimeValue(AlfaReference aRef, string aName)
		{
			return (AlfaDateTimeValue)GetPathValue(aRef, aName);
		}
		public AlfaRefValue GetRefValue(AlfaReference aRef, string aName)
		{
			return (AlfaRefValue)GetPathValue(aRef, aName);
		}
		public AlfaRefCValue GetRefCValue(AlfaReference aRef, string aName)
		{
			return (AlfaRefCValue)GetPathValue(aRef, aName);
		}
		public AlfaStrCValue GetStrCValue(AlfaReference aRef, string aName)
		{
			return (AlfaStrCValue)GetPathValue(aRef, aName);
		}
		public AlfaIntCValue GetIntCValue(AlfaReference aRef, string aName)
		{
			return (AlfaIntCValue)GetPathValue(aRef, aName);
		}
		public AlfaRealCValue GetRealCValue(AlfaReference aRef, string aName)
		{
			return (AlfaRealCValue)GetPathValue(aRef, aName);
		}
		public AlfaDateTimeCValue GetDateTimeCValue(AlfaReference aRef, string aName)
		{
			return (AlfaDateTimeCValue)GetPathValue(aRef, aName);
		}
		/// <summary>
		/// The reference overloads do nothing when GetInstance finds no instance, so a missing
		/// target causes no error. The instance overloads pass straight to AlfaInstance.PutValue.
		/// </summary>
		public void PutValue(AlfaReference aRef, string aName, AlfaValue aVal)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aVal);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, AlfaValue aVal)
		{
			anInst.PutValue(aName, aVal);
		}
		public void PutValue(AlfaReference aRef, string aName, object aVal)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aVal);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, object aVal)
		{
			anInst.PutValue(aName, aVal);
		}
		public void PutValue(AlfaReference aRef, string aName, string aStr)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aStr);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, string aStr)
		{
			anInst.PutValue(aName, aStr);
		}
		public void PutValue(AlfaReference aRef, string aName, int anInt)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, anInt);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, int anInt)
		{
			anInst.PutValue(aName, anInt);
		}
		public void PutValue(AlfaReference aRef, string aName, double aDouble)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aDouble);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, double aDouble)
		{
			anInst.PutValue(aName, aDouble);
		}
		public void PutValue(AlfaReference aRef, string aName, DateTime aDate)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aDate);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, DateTime aDate)
		{
			anInst.PutValue(aName, aDate);
		}
		public void PutValue(AlfaReference aRef, string aName, bool aBool)
		{
			AlfaInstance instance = GetInstance(aRef);
			if (instance != null)
			{
				instance.PutValue(aName, aBool);
			}
		}
		public void PutValue(AlfaInstance anInst, string aName, bool aBool)
		{
			anInst.PutValue(aName, aBool);
		}
	}
}
