/*
 * Writes role assignments edited in a data workbench grid back to role records, and prepares the
 * display and selectable value ranges of object-state, status, icon and enum cells. A role cell
 * save enters SaveCellNewRoleValue, which hands multi-selections to SaveCellNewRoleValueMultiple.
 * Both look up the row's role type settings in the shared _roleTypeMap and query the role table
 * for existing records with the same object and role type. They then delete, create or update
 * records inside an optional transaction. CreateRolesTypeMap fills that map per row and role type
 * column, with GetPersOrgValue choosing the configuration row, so it must have run before the
 * single-value path reads the map. The cell setup methods set colours and translation tags, then
 * get a range through GetOrCreatePropertyRangeDs and let InterpretRangeCreationResult either
 * assign a filtered copy now or queue the cell in deferredRangesHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen.Exceptions;
using PrideRen.Model;

namespace PrideRen.DataWorkbench;

public partial class DataWorkbenchEditionManager
{
    /// <summary>
    /// Checks a selection of referenced objects against a role type's settings. It counts person
    /// and organisation unit references, ignoring other classes, and returns (false, translated
    /// message) on the first rule broken or (true, "") otherwise; persons are checked before
    /// organisation units. Example: two persons with IsPerson true and PersonPlurality false give
    /// the single-person message.
    /// </summary>
    private (bool, string) ValidateSingleSelectionRoleTypeClasses(AlfaRefImageArray? refImageArray, RoleTypeInfo rti)
    {
        AlfaClass personClass = Cntx.ModelSource.FindClassByName(RoleTypeInfo.PersonClassName);
        AlfaClass orgaUnitClass = Cntx.ModelSource.FindClassByName(RoleTypeInfo.OrgaUnitClassName);
        int numOfPersons = 0;
        int numOfOrgaUnits = 0;

        // With a null array, refImageArray?.Count is null and the comparison is false, so the loop
        // body never runs and the selection passes.
        for (int i = 0; i < refImageArray?.Count; i++)
        {
            if (refImageArray[i].ClassId == personClass.Id)
            {
                numOfPersons += 1;
            }
            else if (refImageArray[i].ClassId == orgaUnitClass.Id)
            {
                numOfOrgaUnits += 1;
            }
        }

        if (numOfPersons > 0)
        {
            if (!rti.IsPerson)
            {
                return (false, Tr.Translate(AlfaError.ErH_MISPLACED_CLASS));
            }
            
            if (!rti.PersonPlurality && numOfPersons > 1)
            {
                return (false, Tr.Translate(AlfaError.ErH_SINGLE_PERSON_SELECTION));
            }
        }

        if (numOfOrgaUnits > 0)
        {
            if (!rti.IsOrgaUnit)
            {
                return (false, Tr.Translate(AlfaError.ErH_MISPLACED_ORGAUNIT_CLASS));
            }
            
            if (!rti.OrgaUnitPlurality && numOfOrgaUnits > 1)
            {
                return (false, Tr.Translate(AlfaError.ErH_SINGLE_ORGAUNIT_SELECTION));
            }
        }

        return (true, "");
    }
    /// <summary>
    /// Saves a multi-selection role cell. The selected references are the wanted responsibles, and
    /// the existing role records for the row object and the column's role type are the current
    /// state. The method deletes records whose responsible was dropped and creates one per newly
    /// added responsible. Validation and the deletion guard run before any transaction is opened,
    /// so their exceptions leave no transaction to end.
    /// </summary>
    private void SaveCellNewRoleValueMultiple(
    string fullClassName,
    AlfaClass aSelectedRowClass,
    AlfaDataSet ds,
    AlfaQueryProperty qp,
    AlfaRefImageArrayValue aNewVal,
    AlfaDataSetRow aRow,
    int iCol)
    {
        AlfaReference activeProcessObject = aRow.Reference;
        AlfaDataSetCellInfo colInfo = aRow.GetCellInfo(iCol);
        AlfaClass roleClass = Cntx.ModelSource.FindClassByName(RoleClassName);

        // Without cell info there is nothing to update, so the method returns before touching the
        // map or the database.
        if (colInfo == null)
            return;

        // The map is built lazily here for every row reference of the data set, so the first
        // multi-selection save pays for all rows.
        if (_roleTypeMap == null)
        {
            CreateRolesTypeMap(ds, ds.GetRowReferences(), fullClassName, aSelectedRowClass);
        }
        
        var entryInformation = _roleTypeMap!.GetRoleTypeEntry(activeProcessObject, qp.Name);
        
        // Despite its name, this list is filled with the newly selected responsibles taken from
        // aNewVal.
        AlfaRefArray oldRolesResponsibles = new AlfaRefArray();

        if (aNewVal != null && aNewVal.Defined())
        {
            var (validationResult, errorMessage) = ValidateSingleSelectionRoleTypeClasses(aNewVal.Datum, entryInformation);

            if (!validationResult)
            {
                // An empty validation message falls back to the generic improper-assignment text.
                throw new PrideRenException(
                    !string.IsNullOrEmpty(errorMessage)
                        ? errorMessage
                        : Tr.Translate(AlfaError.ErH_UNPROPER_CLASS_ASSIGNMENT_ATTEMPT)
                );
            }
            
            for (int i = 0; i < aNewVal.Datum.Count; i++)
            {
                 oldRolesResponsibles.Add(aNewVal.Datum[i].Reference);
            }
        }

        // Each row of the query below fills oldRolesRefs and oldRolesNewResponsibles at the same
        // position, so a responsible and its role record share an index; responsibleToRef keeps
        // the last record seen for each responsible.
        ConcurrentDictionary<AlfaReference, AlfaReference> responsibleToRef = new ConcurrentDictionary<AlfaReference, AlfaReference>();
        AlfaRefArray oldRolesRefs = new AlfaRefArray();
        AlfaRefArray oldRolesNewResponsibles = new AlfaRefArray();

        string strRoleTableName = roleClass.DBTableName;
        string strSql08 = $"SELECT {strRoleTableName}.REFSTR, {strRoleTableName}.RESPONSIBLE FROM {strRoleTableName} ";
        strSql08 += $"WHERE ROLETYPE='{entryInformation.RoleTypeRef.ToString()}' AND OBJECT='{activeProcessObject.ToString()}' ";
        
        AlfaDataSet oldRolesDataSet = Cntx.ModelSource.GetDataSetSql(strSql08);

        for (int i = 0; i < oldRolesDataSet.Count; i++)
        {
            AlfaReference role = oldRolesDataSet.GetReference(i, "REFSTR");
            AlfaReference responsible = oldRolesDataSet.GetReference(i, "RESPONSIBLE");
            
            oldRolesRefs.Add(role);
            oldRolesNewResponsibles.Add(responsible);
            responsibleToRef[responsible] = role;
        }
        
        // When the role type disables deletion, every currently assigned responsible must stay in
        // the new selection; duplicates are removed first so repeats don't skew the count.
        // Example: existing A and B with new selection A and C give an intersection of one against
        // two, so the save is refused before any change.
        if (entryInformation.DisableDeletion)
        {
            oldRolesNewResponsibles.RemoveDuplications();
            oldRolesResponsibles.RemoveDuplications();
            
            if (oldRolesNewResponsibles.Intersect(oldRolesResponsibles).Count() < oldRolesNewResponsibles.Count)
            {
               throw new PrideRenException(Tr.Translate(AlfaError.ErH_MISPLACED_CLASS));
            }
        }
        
        bool bResult = false;

        // A transaction is opened only when the editor is set to open one and is not the bulk
        // editor; the finally block applies the same test, so start and end are paired.
        if (bOpenTransaction && !bIsBulkEditor)
        {
            Cntx.StartTransaction();
        }

        try
        {   
            // No value clears the role: every existing record for this object and role type is
            // deleted and the cell loses its reference.
            if (aNewVal == null || !aNewVal.Defined())
            {
                for (int i = 0; i < oldRolesRefs.Count; i++)
                {
                    Cntx.DeleteInstance(oldRolesRefs[i]);
                }

                colInfo.Reference = null!;
            }
            else
            {
                AlfaProperty? roleProp = null;
                
                // Existing responsibles still in the selection keep their record; for the others
                // the record read at the same index is deleted.
                for (int i = 0; i < oldRolesNewResponsibles.Count; i++)
                {
                    if (oldRolesResponsibles.Contains(oldRolesNewResponsibles[i]))
                    {
                        continue;
                    }
                    
                    Cntx.DeleteInstance(oldRolesRefs[i]);
                }

                // Only responsibles without an existing record get a new role instance, with
                // Object, RoleType and Responsible set through SetCellNewPropertValue.
                for (int i = 0; i < oldRolesResponsibles.Count; i++)
                {
                    if (oldRolesNewResponsibles.Contains(oldRolesResponsibles[i]))
                    {
                        continue;
                    }

                    var newRef = Cntx.CreateInstance(RoleClassName).Reference;
                    roleProp = roleClass.GetProperty("Object");
                    SetCellNewPropertValue(aSelectedRowClass, roleProp, new AlfaRefValue(activeProcessObject), newRef);
                    
                    roleProp = roleClass.GetProperty("RoleType");
                    SetCellNewPropertValue(aSelectedRowClass, roleProp, new AlfaRefValue(entryInformation.RoleTypeRef), newRef);
                    
                    roleProp = roleClass.GetProperty("Responsible");
                    SetCellNewPropertValue(aSelectedRowClass, roleProp, new AlfaRefValue(oldRolesResponsibles[i]), newRef);
                    
                    // The cell reference changes only when the first selected responsible needed a
                    // new record. Example: existing [A], new [A, B]: A is skipped at index 0, B is
                    // created at index 1, and colInfo.Reference stays as it was.
                    if (i == 0)
                    {
                        colInfo.Reference = oldRolesResponsibles[i];
                    }
                }
            }

            // bResult turns true only after all deletes and creates finished; an exception skips
            // it, so EndTransaction receives false.
            bResult = true;
            return;
        }
        catch (PropertyRangeValidationException)
        {
            // Range validation errors are rethrown without debug logging; any other exception is
            // logged first and then rethrown.
            throw;
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.Core, ex.Message);
            throw;
        }
        finally
        {
            if (bOpenTransaction && !bIsBulkEditor)
            {
                Cntx.EndTransaction(bResult);
            }
        }
    }
    
    
    #region roles
    /// <summary>
    /// Saves one role cell. A multi-selection value is delegated. Otherwise, the role record whose
    /// responsible matches the cell's current reference is updated, created or deleted, and any
    /// other records for this object and role type are removed. Unlike the multiple path, this one
    /// reads _roleTypeMap without building it, so CreateRolesTypeMap must have run first.
    /// </summary>
    private void SaveCellNewRoleValue(string fullClassName, AlfaClass aSelectedRowClass, AlfaDataSet ds, AlfaQueryProperty qp, AlfaValue aNewVal, AlfaDataSetRow aRow, int iCol)
    {
        // additional validation for role multiple selection
        if (aNewVal is AlfaRefImageArrayValue multipleSelection)
        {
            SaveCellNewRoleValueMultiple(fullClassName, aSelectedRowClass, ds, qp, multipleSelection, aRow, iCol);
            return;
        } 
        
        AlfaReference activeProcessObject = aRow.Reference;

        AlfaDataSetCellInfo colInfo = aRow.GetCellInfo(iCol);
        AlfaClass roleClass = Cntx.ModelSource.FindClassByName(RoleClassName);

        // When the row has no cell info for this column, nothing is saved and no transaction
        // starts.
        if (colInfo != null)
        {
            var entryInformation = _roleTypeMap!.GetRoleTypeEntry(activeProcessObject, qp.Name);
            // The responsible currently shown in the cell decides which existing record is kept
            // and reused.
            AlfaReference oldRoleResponsible = colInfo.Reference;
            AlfaReference oldRole = AlfaReference.Empty;

            string strRoleTableName = roleClass.DBTableName;
            string strSql = $"SELECT {strRoleTableName}.REFSTR, {strRoleTableName}.RESPONSIBLE FROM {strRoleTableName} ";
            strSql += $"WHERE ROLETYPE='{entryInformation.RoleTypeRef.ToString()}' AND OBJECT='{activeProcessObject.ToString()}' ";
            AlfaDataSet dsFind = Cntx.ModelSource.GetDataSetSql(strSql);
            AlfaRefArray oldRolesRefs = new AlfaRefArray();

            if (!AlfaDataSet.IsNullOrEmpty(dsFind))
            {
                for (int i = 0; i < dsFind.Count; i++)
                {
                    AlfaReference role = dsFind.GetReference(i, "REFSTR");
                    oldRolesRefs.Add(role);

                    // A record whose responsible equals the cell's reference becomes oldRole and
                    // is taken off the leftover list; all other records stay on it for deletion.
                    // An empty cell reference matches nothing, so every record becomes leftover.
                    if (!AlfaReference.IsNullOrEmpty(oldRoleResponsible) && dsFind.GetReference(i, "RESPONSIBLE") == oldRoleResponsible)
                    {
                        oldRole = role;
                        oldRolesRefs.Remove(oldRole);
                    }
                }
            }

            bool bResult = false;

            if (bOpenTransaction && !bIsBulkEditor)
            {
                Cntx.StartTransaction();
            }

            try
            {
                // Clearing the value deletes only the matched record here; leftovers are removed
                // after this branch.
                if (aNewVal == null || !aNewVal.Defined())
                {
                    if (!AlfaReference.IsNullOrEmpty(oldRole))
                    {
                        Cntx.DeleteInstance(oldRole);
                        colInfo.Reference = null!;
                    }
                }
                else
                {
                    AlfaProperty? roleProp = null;

                    // Without a matching record, a new role instance is created and bound to the
                    // row object and role type before its responsible is set.
                    if (AlfaReference.IsNullOrEmpty(oldRole))
                    {
                        oldRole = Cntx.CreateInstance(RoleClassName).Reference;

                        roleProp = roleClass.GetProperty("Object");
                        SetCellNewPropertValue(aSelectedRowClass, roleProp, new AlfaRefValue(activeProcessObject), oldRole);

                        roleProp = roleClass.GetProperty("RoleType");
                        SetCellNewPropertValue(aSelectedRowClass, roleProp, new AlfaRefValue(entryInformation.RoleTypeRef), oldRole);
                    }
                    else
                    {
                        // An existing record is fetched for update before its Responsible property
                        // is overwritten.
                        Cntx.GetInstanceForUpdate(oldRole);
                    }

                    roleProp = roleClass.GetProperty("Responsible");

                    SetCellNewPropertValue(aSelectedRowClass, roleProp, aNewVal, oldRole);

                    // A defined single value must be an AlfaRefImageValue, whose reference becomes
                    // the cell's. Example: the cell shows A, records exist for A and B, and the
                    // new value is C: record A gets responsible C, record B is deleted and the
                    // cell shows C.
                    colInfo.Reference = ((AlfaRefImageValue)aNewVal).Datum.Reference;
                }

                // Leftover records are deleted even after a new value was set; the cell reference
                // is cleared only when no new value was given.
                if (oldRolesRefs != null && oldRolesRefs.Count > 0)
                {
                    for (int i = 0; i < oldRolesRefs.Count; i++)
                    {
                        Cntx.DeleteInstance(oldRolesRefs[i]);
                    }

                    if (aNewVal == null || !aNewVal.Defined())
                    {
                        colInfo.Reference = null!;
                    }
                }

                bResult = true;
                return; 
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message);
                throw;
            }
            finally
            {
                if (bOpenTransaction && !bIsBulkEditor)
                {
                    Cntx.EndTransaction(bResult);
                }
            }
        }
    }

    /// <summary>
    /// Fills _roleTypeMap with one RoleTypeInfo per row reference and role type column, read from
    /// role type configuration for the given class or, when none is passed, for the aClass field.
    /// Nothing happens when no column of the data set is a RoleType property.
    /// </summary>
    public void CreateRolesTypeMap(AlfaDataSet ds, IEnumerable<AlfaReference> rowRefs, string fullClassName = "", AlfaClass alfaClass = null)
    {
        // Columns without a query property are dropped by the null-conditional test, and several
        // columns bound to the same role type name count once.
        string[] roleTypeColsNameUnique =
          Enumerable.Range(0, ds.Columns.Count)
              .Select(i => GetQueryProperty(ds, i, fullClassName))
              .Where(qp => qp?.Type == "RoleType")
              .Select(qp => qp.Name)
              .Distinct()
              .ToArray();

        if (roleTypeColsNameUnique.Length != 0)
        {
            AlfaRefArray rowAlfaRefArray = new AlfaRefArray(rowRefs);

            // An existing map is kept and extended, so rows or names from a later call join the
            // earlier entries.
            if (_roleTypeMap == null)
            {
                _roleTypeMap = new RoleTypeMap(rowAlfaRefArray.Count);
            }

            AlfaClass aClosestClass = alfaClass;

            if (alfaClass == null)
            {
                aClosestClass = aClass;
            }  

            // Each name is quoted for the IN list, with embedded single quotes doubled. Example:
            // Lead and Ops's become 'Lead','Ops''s'.
            string nameArr = string.Join(",", roleTypeColsNameUnique
                .Select(str => "'" + str.Replace("'", "''") + "'"));

            //get role type modes for class and all roleTypes required to the dataset
            AlfaSql sqlQuery = new AlfaSql("RoleType", $"RoleType.Name,RoleTypeConfig.PersonAvailable,RoleTypeConfig.OrgaUnitAvailable,ClassConfiguration.Stereotype,RoleTypeConfig.PersonPlurality,RoleTypeConfig.OrgaUnitPlurality,RoleTypeConfig.AllowDuplicated,RoleTypeConfig.DisableDeletion", "RoleType.Name");
            sqlQuery.Join = $" INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
            // The filter keeps only configurations of the chosen class for the collected role type
            // names.
            sqlQuery.Where = $"(AND ClassConfiguration.ClassName = '{aClosestClass.Name}' RoleType.Name IN ({nameArr}))";

            // GetPersOrgValue reads the name, person availability, organisation availability and
            // stereotype at positions 0 to 3 of each row, so the selected column order must be
            // kept; the remaining flags are found by column name.
            AlfaDataSet dsRoleTypes = Cntx.GetDataSet(sqlQuery);
            
            IDictionary<AlfaReference, string>? dictSt = null;

            // Stereotype names per row are fetched only for classes with stereotypes; a null
            // dictionary makes GetPersOrgValue ignore stereotypes.
            if (aClosestClass.HasStereotypes)
            {
                dictSt = Cntx.ModelSource.GetClassAndStereotypeName(rowAlfaRefArray);
            }

            foreach (string aName in roleTypeColsNameUnique)
            {
                foreach (AlfaReference objRef in rowAlfaRefArray)
                {
                    // For each row and name, the outer TryAdd supplies the row's entry and the
                    // inner one the info built by GetPersOrgValue. A role type whose info allows
                    // several responsibles is also recorded map-wide by name.
                    _roleTypeMap.TryAdd(objRef, () => new RoleTypeMapObjectEntry())
                        .TryAdd(
                            aName,
                            () =>
                            {
                                var roleTypeQueryResult = GetPersOrgValue(dictSt, dsRoleTypes, objRef, aName);

                                if (roleTypeQueryResult != null && roleTypeQueryResult.MultipleResponsiblesAllowed())
                                {
                                    _roleTypeMap.TryAddMultipleEntriesRoleType(aName);
                                }
                                
                                return roleTypeQueryResult;
                            }
                        );
                }
            }
        }
    }
    
    /// <summary>
    /// Builds the RoleTypeInfo for one row object and role type name. dsRowShort is a row with the
    /// name and supplies the RoleTypeRef; dsRow must also match the object's stereotype and
    /// supplies the flags. Returns null when no row has the name, or when stereotypes are in use
    /// but dictSt has no entry for the object.
    /// </summary>
    private RoleTypeInfo? GetPersOrgValue(IDictionary<AlfaReference, string>? dictSt, AlfaDataSet dsRoleTypes, AlfaReference objRef, string anRtName)
    {
        // Defaults apply when no fitting configuration row is found: persons allowed, organisation
        // units not, single selection, duplicates and the deletion lock off.
        bool bPersonAvailable = true;
        bool bOrgaUnitAvailable = false;
        bool bPersonPlurality = false;
        bool bOrgaUnitPlurality = false;
        bool bAllowDuplicated = false;
        bool bDisableDeletion = false;

        AlfaDataSetRow? dsRow = null;
        AlfaDataSetRow? dsRowShort = null;

        if (dictSt == null)
        {
            // Without stereotypes, the first row with the name supplies both the reference and the
            // flags.
            foreach (AlfaDataSetRow row in dsRoleTypes.Rows)
            {
                if (row.Values[0].ToString() == anRtName)
                {
                    dsRowShort = dsRow = row;
                    break;
                }
            }
        }
        else if (dictSt.ContainsKey(objRef))
        {
            // ParseClassName splits the full class name, and only its stereotype part is compared
            // with column 3.
            var (_, stereotype) = AlfaClass.ParseClassName(dictSt[objRef]);

            foreach (AlfaDataSetRow row in dsRoleTypes.Rows)
            {
                if (row.Values[0].ToString() == anRtName)
                {
                    // Every row with the name is remembered, so when no stereotype matches,
                    // dsRowShort is the last such row. Example: a single Lead row configured for
                    // stereotype X and an object of stereotype Y give a RoleTypeInfo with that
                    // row's reference and the default flags.
                    dsRowShort = row;

                    if (row.Values[3].ToString() == stereotype)
                    {
                        dsRow = row;
                        break;
                    }
                }
            }
        }

        if (dsRow != null)
        {
            AlfaValue? val = dsRow.Values[1];
            AlfaValue? val2 = dsRow.Values[2]; //"RoleTypeConfig.OrgaUnitAvailable"

            // A missing or undefined boolean cell counts as false, even for PersonAvailable, whose
            // default is true only when no row matched.
            bPersonAvailable = val != null && val.Defined() ? ((AlfaBoolValue)val).Datum : false;
            bOrgaUnitAvailable = val2 != null && val2.Defined() ? ((AlfaBoolValue)val2).Datum : false;

            AlfaValue? val3 = dsRow.Values[dsRoleTypes.GetColIndex("RoleTypeConfig.PersonPlurality")];
            AlfaValue? val4 = dsRow.Values[dsRoleTypes.GetColIndex("RoleTypeConfig.OrgaUnitPlurality")];
            AlfaValue? val5 = dsRow.Values[dsRoleTypes.GetColIndex("RoleTypeConfig.AllowDuplicated")];
            AlfaValue? val6 = dsRow.Values[dsRoleTypes.GetColIndex("RoleTypeConfig.DisableDeletion")];
            bPersonPlurality = val3 != null && val3.Defined() ? ((AlfaBoolValue)val3).Datum : false;
            bOrgaUnitPlurality = val4 != null && val4.Defined() ? ((AlfaBoolValue)val4).Datum : false;
            bAllowDuplicated = val5 != null && val5.Defined() ? ((AlfaBoolValue)val5).Datum : false;
            bDisableDeletion = val6 != null && val6.Defined() ? ((AlfaBoolValue)val6).Datum : false;
        }
        else
        {
            bPersonAvailable = true;
            bOrgaUnitAvailable = false;
            bPersonPlurality = false;
            bOrgaUnitPlurality = false;
            bAllowDuplicated = false;
            bDisableDeletion = false;
        }

        RoleTypeInfo? info = null;
        if (dsRowShort != null)
        {
            info = new RoleTypeInfo(anRtName, dsRowShort.Reference, bPersonAvailable, bOrgaUnitAvailable, bPersonPlurality, bOrgaUnitPlurality, bAllowDuplicated, bDisableDeletion);
        }

        return info;
    }
    #endregion
    
    /// <summary>
    /// Sets colours and display text for an object state cell and attaches its range of state
    /// names; only string values are accepted.
    /// </summary>
    private void SetupCellInfoForObjectStateProperty(AlfaDataSetCellInfo cellInfo, AlfaValue aVal, AlfaProperty prop, int stereotypeIndex, AlfaClass aSelectedRowClass, AlfaReference baseRef)
    {
        if (aVal.Type != AlfaValueType.String)
        {
            throw new ArgumentException($"Value must be of type String but passed {aVal.Type}.");
        }

        var (bgColor, borderColor, translationKey) = _valueFieldHelper.GetObjectStateEnumColorsAndText(aVal, stateColorsHash);
        
        // Colours are applied only when at least one is set and a translation key exists; each
        // colour is copied only if it is not empty, so earlier cell colours survive.
        if (bgColor != Color.Empty || borderColor != Color.Empty)
        {
            if (!string.IsNullOrEmpty(translationKey))
            {
                if (bgColor != Color.Empty)
                {
                    cellInfo.BgColor = bgColor;
                }
                if (borderColor != Color.Empty)
                {
                    cellInfo.BorderColor = borderColor;
                }

                // Read-only cells show a translation, with the value's translated string as tag
                // rather than the key.
                if (cellInfo.ReadOnly)
                {
                    cellInfo.SubType = AlfaDataSetColSubType.TRANSLATION;
                    cellInfo.Tag = aVal.ToTranslatedString();
                }
            }
        }

        // The range source is the lazily created object state names data set shared by all cells;
        // SetupRangeDataSet later works on a copy of it.
        var dsRangeResult = GetOrCreatePropertyRangeDs(aSelectedRowClass, prop, stereotypeIndex, false, _objectStateNamesDsLazy.Value, cellInfo.Col, baseRef);
        InterpretRangeCreationResult(dsRangeResult, cellInfo, baseRef, aVal, _objectStateNamesDsLazy.Value, SetupRangeDataSet, DataSetSelMode.Single);
    }
    
    /// <summary>
    /// Attaches a range according to the creation result. A deferred range queues the cell for
    /// later filling, a created range goes through datasetSetup now, and any other result leaves
    /// cellInfo.Range unchanged.
    /// </summary>
    private void InterpretRangeCreationResult(PropertyRangeCreationResult dsRangeResult, AlfaDataSetCellInfo cellInfo, AlfaReference baseRef,
        AlfaValue aVal, AlfaDataSet filterDataSet, Func<AlfaDataSet, AlfaValue, AlfaDataSet> datasetSetup, DataSetSelMode rowSelectionMode)
    {
        if (dsRangeResult.ReturnType == PropertyRangeCreationReturnType.DeferredRange)
        {
            var target = new DeferredRangeTargetInfo(cellInfo, baseRef, aVal, filterDataSet, datasetSetup, rowSelectionMode);
            // Cells waiting for the same range share one record keyed by HashKey. The first cell
            // creates it with the query text and a bag holding only itself; later cells add
            // themselves to the bag. The Lazy wrapper keeps a record from being built for an add
            // delegate whose result the dictionary discards, and .Value forces the kept one into
            // existence.
            var hashRecord = deferredRangesHash.AddOrUpdate(dsRangeResult.HashKey, 
                key => new Lazy<DeferredRangeHashRecord>(() => new DeferredRangeHashRecord(dsRangeResult.QueryText, new ConcurrentBag<DeferredRangeTargetInfo>(){target})),
                (key, val) =>
                {
                    val.Value.Cells.Add(target);
                    return val;
                }).Value;

            return;
        }
    
        if (dsRangeResult.ReturnType == PropertyRangeCreationReturnType.RangeCreated)
        {
            cellInfo.Range = datasetSetup(dsRangeResult.RangeDs, aVal);
        }
    }
    
    /// <summary>
    /// Returns a copy of the range with the row matching a defined string value preselected, or
    /// null for a null or empty range. Copying keeps the selection off the shared source; values of
    /// other types get the copy with nothing selected.
    /// </summary>
    private AlfaDataSet? SetupRangeDataSet(AlfaDataSet? dsRange, AlfaValue? aVal)
    {
        if (!AlfaDataSet.IsNullOrEmpty(dsRange))
        {
            AlfaDataSet filterDs = new AlfaDataSet();
            filterDs.CopyFrom(dsRange);
            
            if (aVal != null && aVal.Defined())
            {
                if (aVal is AlfaStrValue strVal)
                {
                    filterDs.Select(strVal.Datum, true);
                }
            }
            
            return filterDs;
        }

        return null;
    }

    /// <summary>
    /// Sets colours and text for a status cell from the status definition of the row's class
    /// including its stereotype, then attaches the class's status data set as range.
    /// </summary>
    private void SetupCellInfoForStatusProperty(AlfaClass selectedRowClass, AlfaDataSetCellInfo cellInfo, AlfaValue aVal, AlfaProperty prop, int stereotypeIndex, AlfaReference baseRef)
    {
        string className = AlfaClass.ToFullClassName(selectedRowClass.Name, GetClassStereotypeFromHash(stereotypeIndex, selectedRowClass.Name));

        var (fgColor, bgColor, borderColor, translationKey) = _valueFieldHelper.GetStatusColorsAndText(aVal, className, mngr, statusDefHash);
        
        // When any colour or key is present, all three colours are assigned, empty ones included,
        // replacing what the cell had; otherwise the cell keeps its colours.
        if (fgColor != Color.Empty || bgColor != Color.Empty || borderColor != Color.Empty || !string.IsNullOrEmpty(translationKey))
        {
            cellInfo.BgColor = bgColor;
            cellInfo.FgColor = fgColor;
            cellInfo.BorderColor = borderColor;

            if (cellInfo.ReadOnly)
            {
                cellInfo.SubType = AlfaDataSetColSubType.TRANSLATION;
                // Here the tag receives the translation key itself, unlike the object state setup,
                // which stores translated text.
                cellInfo.Tag = translationKey;
            }
        } 
        
        var dsRange = _valueFieldHelper.GetStatusDataset(className, mngr);
        var dsRangeResult = GetOrCreatePropertyRangeDs(selectedRowClass, prop, stereotypeIndex, false, dsRange, cellInfo.Col, baseRef);
        InterpretRangeCreationResult(dsRangeResult, cellInfo, baseRef, aVal,  dsRange, SetupRangeDataSet, DataSetSelMode.Single);
    }

    /// <summary>
    /// Offers class icons as the range of an icon cell; if the icon data set is null or empty the
    /// cell is left untouched.
    /// </summary>
    private void SetupCellInfoForIconProperty(AlfaDataSetCellInfo cellInfo, AlfaValue aVal)
    {
        AlfaDataSet dsRange = MakeIconsDataSet(AlfaIconType.IT_CLASS);
        if (!AlfaDataSet.IsNullOrEmpty(dsRange))
        {
            // The icon data set is assigned without copying, so the preselection below is made on
            // the same instance the cell holds.
            cellInfo.Range = dsRange;

            if (aVal != null && aVal.Defined() && aVal is AlfaStrValue strVal)
            {
                dsRange.Select(strVal.Datum, true);
            }
            
            cellInfo.Data = "";

            if (aVal != null && aVal.Defined())
            {
                // Cell data becomes the icon type, a colon and the value text; an undefined value
                // leaves it empty.
                cellInfo.Data = AlfaIconType.IT_CLASS + ":" + aVal.ToString();
            }

            RegisterColumnHeadersRange(dsRange, cellInfo.Col);
        }
    }

    /// <summary>
    /// Responsible for the setup of the rangeValues for an PropertyValue of an Enumtion
    /// </summary>
    /// <param name="cellInfo"></param>
    /// <param name="aVal"></param>
    /// <param name="prop"></param>
    /// <param name="stereotypeIndex"></param>
    /// <param name="selectedRowClass"></param>
    /// <param name="baseRef"></param>
    private void SetupCellInfoForEnumProperty( AlfaDataSetCellInfo cellInfo, AlfaValue aVal, AlfaProperty prop, int stereotypeIndex, AlfaClass selectedRowClass, AlfaReference baseRef)
    {
        // Only String, Integer and StringArray values are accepted and other types throw; array
        // values skip the colour and text setup and go straight to range creation.
        switch (aVal.Type)
        {
            case AlfaValueType.String:
            case AlfaValueType.Integer:
            case AlfaValueType.StringArray:
                if (aVal.Type != AlfaValueType.StringArray)
                {
                    var (bgColor, fgColor, borderColor, picture, text) = _valueFieldHelper.GetEnumColorPictureAndText(prop.EnumInfo, aVal);
                   
                    if (bgColor != Color.Empty)
                    {
                        cellInfo.BgColor = bgColor;
                    }
                    
                    if (fgColor != Color.Empty)
                    {
                        cellInfo.FgColor = fgColor;
                    }
                    
                    if (borderColor != Color.Empty)
                    {
                        cellInfo.BorderColor = borderColor;
                    }
                    
                    // A picture goes into the cell data, and read-only cells get the translation
                    // subtype and text whether or not there is a picture.
                    if (!string.IsNullOrEmpty(picture))
                    {
                        cellInfo.Data = picture;

                        if (cellInfo.ReadOnly)
                        {
                            cellInfo.SubType = AlfaDataSetColSubType.TRANSLATION;
                            cellInfo.Tag = text;
                        }
                    }
                    else if (cellInfo.ReadOnly)
                    {
                        cellInfo.SubType = AlfaDataSetColSubType.TRANSLATION;
                        cellInfo.Tag = text;
                    }

                    // An undefined value clears the data even if a picture was set above.
                    if (!aVal.Defined())
                    {
                        cellInfo.Data = "";
                    }
                }
                
                var dsRange = _valueFieldHelper.GetEnumDataset(prop.EnumInfo, true, false);
               
                var dsRangeResult = GetOrCreatePropertyRangeDs(selectedRowClass, prop, stereotypeIndex, false, dsRange, cellInfo.Col, baseRef);
                // Selection mode follows the property's declared type, not the value's:
                // StringArray properties let several rows be chosen.
                var rowSelectionMode = prop.Type == AlfaValueType.StringArray ? DataSetSelMode.Multiple : DataSetSelMode.Single;

                InterpretRangeCreationResult(dsRangeResult, cellInfo, baseRef, aVal, dsRange, SetupRangeForPropertyTypeCell, rowSelectionMode);
                break;
            default:
                throw new ArgumentException($"Value must be of type String or StringArray or Integer, but passed {aVal.Type}.");
        }
    }
    
    #region Setup range for cells of displayable type
    /// <summary>
    /// Returns a copy of the enum range with the current value preselected, or null for a null or
    /// empty range. Strings select by text, integers by the matching text in column 0, and any
    /// other value is cast to AlfaStrCValue and its Datum is selected.
    /// </summary>
    private AlfaDataSet? SetupRangeForPropertyTypeCell(AlfaDataSet? dsRange, AlfaValue? aVal)
    {
        if (!AlfaDataSet.IsNullOrEmpty(dsRange))
        {
            AlfaValueType type = aVal.Type;
            
            AlfaDataSet filterDs = new AlfaDataSet();
            filterDs.CopyFrom(dsRange);
            
            if (aVal != null && aVal.Defined())
            {
               
                if (type == AlfaValueType.String)
                {
                    AlfaStrValue sVal = (AlfaStrValue)aVal;
                    filterDs.Select(sVal.Datum, true);
                }
                else if (type == AlfaValueType.Integer)
                {
                    // Example: integer 3 becomes "3" and is searched in column 0; when no row
                    // holds it, the index is -1 and nothing is selected.
                    AlfaStrValue v = new AlfaStrValue(Convert.ToString(aVal.Datum));
                    int rowIndex = filterDs.FindRowIndexByValue(0, v);
                    
                    if (rowIndex != -1)
                    {
                        filterDs.Select(rowIndex, true);
                    }
                }
                else
                {
                    AlfaStrCValue? aVCVal = (AlfaStrCValue?)aVal;
                    filterDs.Select(aVCVal?.Datum, true);
                }
            }
            
            return filterDs;
        }

        return null;
    }
    #endregion
}
