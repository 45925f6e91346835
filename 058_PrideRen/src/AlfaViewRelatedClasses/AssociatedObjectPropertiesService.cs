/*
 * Loads, caches and saves the indicator and role values shown by a view's value controls for one
 * base object. PrefetchAssociatedPropertiesValues builds one UNION query for indicators and one
 * for roles, each row tagged with the control ID, and stores the results in two dictionaries keyed
 * by that ID. SetControlValueForIndicator, SetControlValueForRole and SaveUpdatedIndicatorValue
 * read those dictionaries, so they depend on a prior prefetch for the same controls. Clear empties
 * both caches. The two save methods write changes inside an in-memory transaction that is
 * committed only when every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModel;
using AlfaCore.Extensions;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.AutoSuggestLists;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace PrideRen.AlfaViewRelatedClasses;

internal class AssociatedObjectPropertiesService : IAssociatedObjectPropertiesService
{
    #region Private static

    /// <summary>
    /// Placeholders: {0} is the escaped control ID, {1} the base object reference, {2} the
    /// indicator type reference and {3} one indicator table name. The control ID comes back as
    /// column CTRLID, so each row of the UNION can be mapped back to its control.
    /// </summary>
    private static readonly string _indSelectTemplate =
        "SELECT '{0}' CTRLID, IND.REFSTR REFSTR,IND.VALUE VALUE,IND.SEMANTICVALUE SEMVALUE " +
            "FROM {3} IND WHERE OBJECT = '{1}' AND INDICATORTYPE = '{2}' AND ASPECT IS NULL";

    /// <summary>
    /// Same scheme as the indicator template: {0} is the control ID echoed as CTRLID, {1} the base
    /// object and {2} the role type reference taken from the control definition.
    /// </summary>
    private static readonly string _roleSelectTemplate =
        "SELECT '{0}' CTRLID, RESPONSIBLE FROM ROLE WHERE OBJECT = '{1}' AND ROLETYPE = '{2}'";

    /// <summary>
    /// Formatted in SaveUpdatedRoleValue, with the role type reference as {0} and the base object
    /// reference as {1}, both in their SQL string form.
    /// </summary>
    private static readonly string _roleValuesSqlWhere =
        "(AND RoleType = {0} Object = {1})";

    #endregion

    #region Constructors

    public AssociatedObjectPropertiesService(
            IAlfaClassesService alfaClassesService, IIndicatorVisualizationService indicatorVisualizationService,
            IAlfaDataSetService datasetService, IAlfaClassInstancesService classInstanceService,
            IAutoSuggestSearchListFactory autoSuggestSearchListFactory, IAlfaTransactionsService transactionService)
    {
        _alfaClassesService = alfaClassesService;
        _indicatorVisualizationService = indicatorVisualizationService;
        _datasetService = datasetService;
        _classInstanceService = classInstanceService;
        _autoSuggestSearchListFactory = autoSuggestSearchListFactory;
        _transactionService = transactionService;

        // Table names are resolved on first use, not in the constructor. Class names that
        // FindClassByName cannot resolve are dropped. If none resolve, no indicator query is ever
        // built.
        _indicatorDBTablesNames = new(() => AlfaQueryProperty.QueryPropertyIndicatorClasses
            .Select(cln => alfaClassesService.FindClassByName(cln)?.DBTableName).WhereNotNull().ToArray());
    }

    /// <summary>
    /// Every dependency comes from the user's model source. Its Solution serves as the indicator
    /// visualization service.
    /// </summary>
    public AssociatedObjectPropertiesService(IUserSessionModelSourceAccessor msAccessor,
                                             IAutoSuggestSearchListFactory autoSuggestSearchListFactory)
        : this(msAccessor.UserModelSource, msAccessor.UserModelSource.Solution, msAccessor.UserModelSource,
               msAccessor.UserModelSource, autoSuggestSearchListFactory, msAccessor.UserModelSource)
    {
    }

    #endregion

    #region Methods

    public void PrefetchAssociatedPropertiesValues(IEnumerable<AlfaControl> controlsToRescan, AlfaReference baseReference)
    {
        StringBuilder indicatorSqlBuilder = new();
        StringBuilder roleSqlBuilder = new();

        // Only descendants yielded by TraverseChildControls whose Type is "ValueControl" are
        // queried. Controls with another SubType are ignored.
        foreach (var indValueControl in controlsToRescan.SelectMany(cs => cs.TraverseChildControls()).Where(ct => ct.Type == "ValueControl"))
        {
            string escapedControlID = indValueControl.Id.EscapeSqlString();

            // The indicator type reference comes from the control definition when present.
            // Otherwise it is looked up through the visualization named by IndicatorType. A
            // control with neither is skipped.
            if (indValueControl.SubType == INDICATOR_CLASS_NAME)
            {
                AlfaReference indTypeReference = ((AlfaObjectDef)indValueControl.ControlDef).Reference;
                if (AlfaReference.IsNullOrEmpty(indTypeReference))
                {
                    var indTypeString = indValueControl.ControlDef.ValueControlDef.IndicatorType;

                    if (string.IsNullOrEmpty(indTypeString))
                        continue;

                    // Indicator visualization doesn't contain a reference to the indicator class since storing this information
                    // was felt to be redundant (there should be one instance of indicator visualization pointing to specific 
                    // indicator type which itself should already point to one and only indicator class as the validation should 
                    // enforce it). However indicator type doesn't know about the classes that can be used to store its values.
                    // This is different from roles where instances of both Person and OrgaUnit can be provided. Therefore 
                    // the actual indicator type is not defined in terms of the reference to the specific class like in the 
                    // case of roles, but in terms of the name that should be the same for all the classes that can be used 
                    // to store indicator values. It is assumed therefore that indicator visualization of a given type will 
                    // point to the same indicator class no matter what. This approach in turn requires not to define 
                    // requested indicator type in terms of its name, but in terms of its reference. Hence we need to
                    // load the visualization here to get the reference.
                    var indVisualization =
                        _indicatorVisualizationService.GetIndicatorVisualization(indTypeString);

                    // A missing visualization leaves the reference null, so the check below skips
                    // this control.
                    indTypeReference = indVisualization?.IndTypeRef;
                }

                // Each indicator control contributes one SELECT per indicator table. For example,
                // three controls and two tables give six SELECTs joined by five UNIONs.
                if (!AlfaReference.IsNullOrEmpty(indTypeReference))
                    BuildSqlQueryForIndicatorType(indicatorSqlBuilder, escapedControlID, baseReference, indTypeReference);
            }
            else if (indValueControl.SubType == ROLE_CLASS_NAME)
            {
                //  If we've already added a role query to the string builder, add a union.
                if (roleSqlBuilder.Length > 0)
                    roleSqlBuilder.AppendLine("UNION");

                // One SELECT per role control. Three role controls give three SELECTs joined by
                // two UNIONs.
                roleSqlBuilder.AppendLine(string.Format(_roleSelectTemplate, escapedControlID, baseReference, 
                                                        ((AlfaObjectDef)indValueControl.ControlDef).Reference));
            }
        }

        if (indicatorSqlBuilder.Length > 0)
        {
            // Load the values from data base.
            AlfaDataSet? indDataset = _datasetService.GetDataSetSql(indicatorSqlBuilder.ToString());
            // Column indices are looked up by the aliases defined in _indSelectTemplate.
            int controlIdCol = indDataset.GetColIndex("CTRLID");
            int indicatorRefCol = indDataset.GetColIndex("REFSTR");
            int valueCol = indDataset.GetColIndex("VALUE");
            int semValueCol = indDataset.GetColIndex("SEMVALUE");

            foreach (var ind in indDataset.Rows)
            {
                IndicatorValue indVal = new(ind.GetReference(indicatorRefCol), ind.GetString(semValueCol, true),
                                            ind.GetReal(valueCol));
                // Entries are overwritten, not cleared first. If several rows share a control ID,
                // the last row read wins, and entries from earlier prefetches for other IDs stay.
                _indicatorsHash[ind.GetString(controlIdCol, false)] = indVal;
            }
        }

        if (roleSqlBuilder.Length > 0)
        {
            var roleDataset = _datasetService.GetDataSetSql(roleSqlBuilder.ToString());

            var respColIndex = roleDataset.GetColIndex("RESPONSIBLE");
            var ctrlIdColIndex = roleDataset.GetColIndex("CTRLID");

            // Rows are grouped by control ID, so one role control maps to all of its responsibles,
            // for example {"ctl1": [personA, unitB]}.
            var rolesGroupedRows = roleDataset.Rows.GroupBy(row => row.GetString(ctrlIdColIndex, false)).
                // This makes the type convertable to dictionary without IGrouping
                Select(gr => new KeyValuePair<string, AlfaReference[]>(gr.Key,
                       gr.Select(row => row.GetReference(respColIndex)).ToArray())).
                ToDictionary();

            // We need the hash of references and images to reduce the number of service calls.
            // Load images corresponding to the references.
            var refImages = _classInstanceService.GetRefImages(new(rolesGroupedRows.Values.SelectMany(v => v).Distinct())).
                                                  ToDictionary(rim => rim.Reference);

            foreach (var grp in rolesGroupedRows)
            {
                // The indexer is used, so every responsible reference must have an entry among the
                // images returned above.
                var imagesInGroup = grp.Value.Select(rf => refImages[rf]).ToArray();
                _rolesHash[grp.Key] = imagesInGroup;
            }
        }
    }

    /// <summary>
    /// Appends to the shared builder rather than returning a string. The UNION check therefore also
    /// links queries coming from different controls.
    /// </summary>
    private void BuildSqlQueryForIndicatorType(StringBuilder indicatorSqlBuilder, string escapedControlID,
                                               AlfaReference baseReference, AlfaReference indTypeReference)
    {
        foreach (var indClassTable in _indicatorDBTablesNames.Value)
        {
            //  If we've already added an indicator query to the string builder, add a union.
            if (indicatorSqlBuilder.Length > 0)
                indicatorSqlBuilder.AppendLine("UNION");

            indicatorSqlBuilder.AppendLine(string.Format(_indSelectTemplate, escapedControlID, baseReference,
                                                         indTypeReference, indClassTable));
        }
    }

    /// <summary>
    /// Resets Picture and Data first, so a control without a cached value is shown empty rather
    /// than keeping an earlier value.
    /// </summary>
    public void SetControlValueForIndicator(AlfaControl control)
    {
        if (control.ControlDef is not IndicatorValueControlDef indicatorValueControlDef)
            throw new ArgumentException("Only controls of subtype indicator are accepted.");

        IndicatorType? indType = indicatorValueControlDef.IndicatorTypeProperties;

        control.Picture = string.Empty;
        control.Data = string.Empty;

        string semValue;

        if (_indicatorsHash.TryGetValue(control.Id, out IndicatorValue? foundIndicator))
        {
            semValue = foundIndicator.SemanticValue;
        }
        else
        {
            semValue = string.Empty;
        }

        control.Data = semValue;

        var indicatorIcons = ((IndicatorVisualization)indType).Icons;

        if (indicatorIcons is not null && !string.IsNullOrEmpty(semValue))
        {
            // The icon is picked by ordinal equality between its caption and the semantic value.
            // With no match, Picture stays empty.
            string? foundIconPicture = indicatorIcons.Cast<IndicatorTypeIcon>().FirstOrDefault(ic => string.Equals(ic?.caption, semValue))?.picture;

            if (foundIconPicture is not null)
                control.Picture = foundIconPicture;
        }

        var rangeablePropertiesDataSet = indType.RangeDataSet;
        if (rangeablePropertiesDataSet is not null)
        {
            // The range dataset is copied into a new AlfaDataSet. SelectAll(false) is applied to
            // that copy and not to indType.RangeDataSet.
            AlfaDataSet rangeDataSet = new();
            rangeDataSet.CopyFrom(rangeablePropertiesDataSet);

            rangeDataSet.SelectAll(false);
            indicatorValueControlDef.RangeDataset = rangeDataSet;
        }

    }

    /// <summary>
    /// Without a cached entry, the control keeps the empty picture value set below.
    /// </summary>
    public void SetControlValueForRole(AlfaControl control)
    {
        if (control.ControlDef.SubType != ROLE_CLASS_NAME)
            throw new ArgumentException("Only controls of subtype role are accepted.");

        control.UserData = AlfaValue.MakeValue(AlfaValueType.Picture);

        if (!_rolesHash.TryGetValue(control.Id, out IList<AlfaRefImage>? roleRefImages))
            return;

        // The images are wrapped in an AlfaRefImageArray inside a Picture-typed value, matching
        // the empty default.
        AlfaRefImageArrayValue refImagesVal = (AlfaRefImageArrayValue)AlfaValue.MakeValue(AlfaValueType.Picture);
        ((AlfaValue)refImagesVal).Set(new AlfaRefImageArray(roleRefImages));

        control.UserData = refImagesVal;
    }

    /// <summary>
    /// The searchable classes follow the role type traits: Person, OrgaUnit, both, or neither. With
    /// neither flag, the returned list has no search classes.
    /// </summary>
    public AutoSuggestList CreateSuggestorForRole(AlfaControl control)
    {
        if (control.ControlDef is not RoleValueControlDef roleControlDef)
            throw new ArgumentNullException(nameof(roleControlDef));

        RoleTypeTraitsFlags roleControlDefTraits = roleControlDef.RoleTypeTraits;
        List<string> searcheableClassesNames = new();

        if (roleControlDefTraits.HasFlag(RoleTypeTraitsFlags.PersonAllowed))
            searcheableClassesNames.Add(PERSON_CLASS_NAME);

        if (roleControlDefTraits.HasFlag(RoleTypeTraitsFlags.OrganizationUnitAllowed))
            searcheableClassesNames.Add(ORGAUNIT_CLASS_NAME);

        AutoSuggestSearchList personListControlProvider = _autoSuggestSearchListFactory.Create();
        personListControlProvider.ClassSearchData.AddRange(searcheableClassesNames.
                           Select((el) => new AutoSuggestSearchList.SearcheableClassData(el, null)));

        return personListControlProvider;
    }

    public void SaveUpdatedRoleValue(AlfaControl control, string[] vals, AlfaReference baseObjectReference)
    {
        // Converts the strings to references and drops empty ones before delegating to the
        // overload below.
        SaveUpdatedRoleValue(control, vals.Select(vl => new AlfaReference(vl)).
                                            Where(vref => !AlfaReference.IsNullOrEmpty(vref)), baseObjectReference);
    }

    /// <summary>
    /// Compares the requested responsibles with the Role instances stored for this role type and
    /// object. It checks traits and then, in one transaction, deletes the removed roles and creates
    /// the added ones. For example, stored {A, B} and requested {B, C} delete A's role instance and
    /// create one for C.
    /// </summary>
    public void SaveUpdatedRoleValue(AlfaControl control, IEnumerable<AlfaReference> vals, AlfaReference baseObjectReference)
    {
        if (control.ControlDef is not RoleValueControlDef roleValueControlDef)
            throw new ArgumentNullException(nameof(roleValueControlDef));

        RoleTypeTraitsFlags roleTypeTraits = roleValueControlDef.RoleTypeTraits;

        AlfaSql getExistingValuesSql = new(ROLE_CLASS_NAME, ROLE_RESPONSIBLE_PROPERTY_NAME, string.Empty) {
            Where = string.Format(_roleValuesSqlWhere, ((AlfaObjectDef)roleValueControlDef).Reference.ToSqlString(), baseObjectReference.ToSqlString())
        };

        var existingSetRows = _datasetService.GetDataSet(getExistingValuesSql);
        // Each pair holds the Role instance reference and its responsible, which is the first
        // selected column. The instance reference is what gets deleted.
        var existingVals = existingSetRows.Rows.Select(row => (row.Reference, row.GetReference(0))).ToArray();

        // The set removes duplicates, so the same responsible requested twice counts once below
        // and is added at most once.
        var newVals = vals.Where(vref => !AlfaReference.IsNullOrEmpty(vref)).ToHashSet();
        var deletedVals = existingVals.Where(cv => !newVals.Contains(cv.Item2)).Select(cv => cv.Reference).ToArray();

        // This check runs before any change is made, so a forbidden removal leaves the stored
        // roles untouched.
        if (roleTypeTraits.HasFlag(RoleTypeTraitsFlags.DisableDeletingRole) && deletedVals.Length != 0)
            throw new PrideRenException(Tr.Translate(AlfaError.R_PurgeNotPermitted));

        // Counts responsibles per class ID. For example, two persons and one unit give {personId:
        // 2, unitId: 1}. Without SeveralRolesOfTypeAllowed, that persons count of 2 throws below.
        Dictionary<int, int> classesCounts = newVals.GroupBy(val => val.ClassId).
                                                    Select(gr => (gr.Key, gr.Count())).
                                                    ToDictionary();

        // Check traits.
        int personClassId = _alfaClassesService.FindClassByName(PERSON_CLASS_NAME).Id;
        int orgaUnitClassId = _alfaClassesService.FindClassByName(ORGAUNIT_CLASS_NAME).Id;

        foreach (var classIdStorageCount in classesCounts)
        {
            var classId = classIdStorageCount.Key;
            var classStorageCount = classIdStorageCount.Value;

            if (classId == personClassId)
            {
                if (!roleTypeTraits.HasFlag(RoleTypeTraitsFlags.PersonAllowed))
                    throw new PrideRenException(Tr.Translate(AlfaError.R_PersonNotPermittedForRoleType));

                if (!roleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralRolesOfTypeAllowed) && classStorageCount > 1)
                    throw new PrideRenException(Tr.Translate(AlfaError.R_MultiplicityNotPermitted));
            }
            else if (classId == orgaUnitClassId)
            {
                if (!roleTypeTraits.HasFlag(RoleTypeTraitsFlags.OrganizationUnitAllowed))
                    throw new PrideRenException(Tr.Translate(AlfaError.R_OrgaUnitNotPermittedForRoleType));

                if (!roleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralOrganizationsAllowed) && classStorageCount > 1)
                    throw new PrideRenException(Tr.Translate(AlfaError.R_MultipleResponsiblesNotPermitted));
            }
            else
            {
                // A responsible of any class other than Person or OrgaUnit aborts the save before
                // anything is written.
                throw new InvalidOperationException($"Unexpected instance of class ID '{classId}' in the role set.");
            }
        }

        var addedVals = newVals.Except(existingVals.Select(cv => cv.Item2)).ToArray();

        // The Role class is only looked up when there is something to create.
        AlfaClass? roleClass = addedVals.Length > 0 ? _alfaClassesService.FindClassByName(ROLE_CLASS_NAME) : null;

        // Returning here means no transaction is started when the sets already match.
        if (deletedVals.Length == 0 && addedVals.Length == 0)
            return; // Nothing to do

        // commit becomes true only after every delete and create has run. Any exception in between
        // ends the transaction with false.
        _transactionService.StartInMemoryTransaction(true);
        bool commit = false;

        try
        {
            // Do it within one big transaction so the invalid state will not be stored when operation fails.
            foreach (var deleted in deletedVals)
                _classInstanceService.DeleteInstance(deleted);

            foreach (var added in addedVals)
            {
                AlfaInstance newInst = _classInstanceService.CreateInstance(roleClass);

                newInst.PutValue(ROLE_TYPE_PROPERTY_NAME, ((AlfaObjectDef)roleValueControlDef).Reference);
                newInst.PutValue(ROLE_OBJECT_PROPERTY_NAME, baseObjectReference);
                newInst.PutValue(ROLE_RESPONSIBLE_PROPERTY_NAME, added);
            }

            commit = true;
        }
        finally
        {
            _transactionService.EndInMemoryTransaction(commit);
        }
    }

    /// <summary>
    /// Saves the new value of an indicator.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <param name="val">The new value.</param>
    /// <param name="baseObjectReference">The object reference</param>
    /// <exception cref="QuanoLix.AlfaSolutionException">Thrown when the value is ill-defined.</exception>
    public void SaveUpdatedIndicatorValue(AlfaControl control, string val, AlfaReference baseObjectReference)
    {
        // Handles three cases: a cached value with an empty input deletes the stored instance, a
        // cached value with a non-empty input updates it, and no cached value creates a new
        // Indicator instance. An empty input with no cached value returns without committing.
        if (control.ControlDef is not IndicatorValueControlDef indValueControlDef)
            throw new ArgumentNullException(nameof(indValueControlDef));

        IndicatorType indType = indValueControlDef.IndicatorTypeProperties;

        bool commit = false;
        // The early returns inside the try still pass through the finally block. For a delete,
        // commit is set to true first, so EndInMemoryTransaction receives true.
        _transactionService.StartInMemoryTransaction(true);

        try
        {
            AlfaInstance? indicatorInstance;

            if (_indicatorsHash.TryGetValue(control.Id, out IndicatorValue? foundIndicatorValue))
            {
                if (string.IsNullOrEmpty(val))
                {
                    // Empty value means the user requested removal of the corresponding property.
                    _classInstanceService.DeleteInstance(foundIndicatorValue.Reference);
                    commit = true;
                    return;
                }
                else
                    indicatorInstance = _classInstanceService.GetInstanceForUpdate(foundIndicatorValue.Reference);
            }
            else
            {
                if (string.IsNullOrEmpty(val)) // Nothing to store
                    return;

                // A new instance is linked to the base object, indicator type, name and evaluation
                // type. An updated instance keeps its existing links and only has its time and
                // values rewritten.
                indicatorInstance = _classInstanceService.CreateInstance(INDICATOR_CLASS_NAME);

                indicatorInstance.PutValue(ROLE_OBJECT_PROPERTY_NAME, baseObjectReference);
                indicatorInstance.PutValue("IndicatorType", indType.Reference);
                indicatorInstance.PutValue("Name", ((IndicatorVisualization)indType).Name);
                indicatorInstance.PutValue("EvaluationType", indType.EvaluationType.Reference);
            }

            indicatorInstance.PutValue("UpdateTime", DateTime.Now);
            indicatorInstance.PutValue("SemanticValue", val);

            // If the value has the range data set associated, we don't want to bother about locale while saving the real value; otherwise we'll store.
            double realVal;
            // With a range dataset, the numeric value comes from indType.GetNumericValue.
            // Otherwise the text is parsed with double.TryParse using the current culture, so
            // "3.5" or "3,5" is accepted depending on that culture.
            if (indType.RangeDataSet is not null)
                realVal = indType.GetNumericValue(val);
            else if (!double.TryParse(val, out realVal))
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid indicator value {0}"), val));

            // If the throw above happens, commit is still false and the transaction ends without
            // storing the partial instance.
            indicatorInstance.PutValue("Value", realVal);

            commit = true;
        }
        finally
        {
            _transactionService.EndInMemoryTransaction(commit);
        }
    }

    /// <summary>
    /// Empties both caches. Until the next prefetch, the set methods show empty values and
    /// SaveUpdatedIndicatorValue treats every control as having no stored indicator.
    /// </summary>
    public void Clear()
    {
        _indicatorsHash.Clear();
        _rolesHash.Clear();
    }

    #endregion

    #region Private fields

    private const string PERSON_CLASS_NAME = "Person";
    private const string ORGAUNIT_CLASS_NAME = "OrgaUnit";
    private const string ROLE_CLASS_NAME = "Role";
    private const string ROLE_TYPE_PROPERTY_NAME = "RoleType";
    private const string ROLE_OBJECT_PROPERTY_NAME = "Object";
    private const string ROLE_RESPONSIBLE_PROPERTY_NAME = "Responsible";
    private const string INDICATOR_CLASS_NAME = "Indicator";

    private readonly IAlfaClassesService _alfaClassesService;
    private readonly IIndicatorVisualizationService _indicatorVisualizationService;
    private readonly IAlfaDataSetService _datasetService;
    private readonly IAlfaClassInstancesService _classInstanceService;
    private readonly IAutoSuggestSearchListFactory _autoSuggestSearchListFactory;
    private readonly IAlfaTransactionsService _transactionService;
    /// <summary>
    /// Holds the database table names of the classes listed in
    /// AlfaQueryProperty.QueryPropertyIndicatorClasses.
    /// </summary>
    private readonly Lazy<string[]> _indicatorDBTablesNames;

    /// <summary>
    /// Keyed by control ID. It holds the indicator instance reference, semantic value and numeric
    /// value read during the last prefetch.
    /// </summary>
    private readonly Dictionary<string, IndicatorValue> _indicatorsHash = new();
    /// <summary>
    /// Keyed by control ID. It holds the reference images of all responsibles assigned to that role
    /// control.
    /// </summary>
    private readonly Dictionary<string, IList<AlfaRefImage>> _rolesHash = new();

    #endregion
}
