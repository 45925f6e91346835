/*
 * Works out which classes and which range query limit the values of a class property, and checks
 * new values against those limits. The per-class settings for a property name are used first, and
 * the property model is used only when the settings give nothing.
 * ValidateAlfaValueAgainstRangeDefinitions sends string-like values to the string path and
 * reference-kind values to the reference path. Both paths resolve the property from the class of
 * the first base reference and load class settings for each base reference. They group base
 * references by range query definition and run each query either once or per slice of base
 * references. All failures are gathered per base reference and then thrown together as one
 * PropertyRangeValidationException with a translated message.
 */
using ACfg = QuanoLix;
using ACr = AlfaCore;
using AMs = AlfaCore.ModelSource;
using AMss = AlfaCore.ModelSource.ModelSourceServices;
using ASys = System;
using SCol = System.Collections;
using SClg = System.Collections.Generic;
using SLnq = System.Linq;

using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Exceptions;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RangeQueryDefinition = AlfaCore.ClassModel.RangeQueryDefinitionForClassProperty;

namespace PrideRen.InplaceEditing {
  public class PropertyRangeHelper {
    /// <summary>
    /// Query parameter that instance-dependent range queries must contain; each execution binds it
    /// to one slice of base references produced by the database query service.
    /// </summary>
    public const string BASES_PARAM_NAME = "@BASES";

    private readonly ACr.IGeneralQueryExecutorFactory _executorFactory;
    private readonly AMss.IAlfaClassInstancesService _classInstancesService;
    private readonly AMss.IAlfaClassesService _classesService;
    private readonly ACr.IAlfaContext _context;
    private readonly AMss.IAlfaDatabaseQueryService _dbQueryService;
    private readonly AMss.IAlfaClassSettingsService _classSettingsService;

    /// <summary>
    /// Every service is taken from the user's model source; the same object serves as both the
    /// class instances service and the classes service.
    /// </summary>
    public PropertyRangeHelper(AMss.IUserSessionModelSourceAccessor msAccessor, ACr.IGeneralQueryExecutorFactory executorFactory) {
      _executorFactory = executorFactory;
      _classInstancesService = msAccessor.UserModelSource;
      _classesService = msAccessor.UserModelSource;
      _context = msAccessor.UserModelSource.Context;
      _dbQueryService = msAccessor.UserModelSource.DB;
      _classSettingsService = msAccessor.UserModelSource.Solution;
    }

    /// <summary>
    /// Lets each service be supplied separately instead of through a session accessor.
    /// </summary>
    internal PropertyRangeHelper(ACr.IGeneralQueryExecutorFactory executorFactory, AMss.IAlfaClassInstancesService classInstancesService,
      AMss.IAlfaClassesService classesService, ACr.IAlfaContext context, AMss.IAlfaDatabaseQueryService dbQueryService, AMss.IAlfaClassSettingsService classSettingsService) {
      _executorFactory = executorFactory;
      _classInstancesService = classInstancesService;
      _classesService = classesService;
      _context = context;
      _dbQueryService = dbQueryService;
      _classSettingsService = classSettingsService;
    }

    /// <summary>
    /// Resolution order: explicit SelectableClasses from the class settings, then SelectableClasses
    /// from the property model, then, only when bIncludeDefault is set, names derived from the
    /// property's TypeInfo. Each step runs only if the earlier ones gave null or an empty array.
    /// The result may be null. The provider is called lazily and can be called twice.
    /// </summary>
    public string[] TryGetSelectableClassNamesForClassProperty(string propertyName, ASys.Func<ACr.AlfaProperty> propetyProvider, ACfg.AlfaClassSettings classSettings, bool bIncludeDefault) {
      // Null class settings give null here; with duplicate property names, the first matching
      // entry wins.
      ACfg.AlfaClassPropSettings propSettingsForSelectableClasses = classSettings?.Properties.FirstOrDefault(prop => prop.PropName == propertyName);
      string[] selectableClassNames = null;

      if(propSettingsForSelectableClasses?.SelectableClasses != null) {
        selectableClassNames = propSettingsForSelectableClasses.SelectableClasses.ToArray();
      }// if

      if(selectableClassNames == null || selectableClassNames.Length == 0) {
        // The provider is only evaluated when the settings list no selectable classes.
        ACr.AlfaProperty propertyInfo = propetyProvider();

        if(propertyInfo?.SelectableClasses != null) {
          selectableClassNames = propertyInfo.SelectableClasses.ToArray();
        }// if
      }// if

      if(bIncludeDefault) {
        if(selectableClassNames == null || selectableClassNames.Length == 0) {
          ACr.AlfaProperty propertyInfo = propetyProvider();

          // A null property or an empty TypeInfo leaves the result as it was, which can be null or
          // empty.
          if(propertyInfo != null && propertyInfo.TypeInfo.Count > 0) {
            SClg.HashSet<string> collectedTypes = new SClg.HashSet<string>();

            // Type names that do not resolve to a class are dropped by WhereNotNull.
            foreach(ACr.AlfaClass type in propertyInfo.TypeInfo
                                                      .Select(ty => _classesService.FindClassByName(ty))
                                                      .WhereNotNull()) {
              string className = type.Name;

              // A stereotyped class contributes one full name per stereotype and not its bare
              // name; a class with two stereotypes adds two entries. The HashSet merges duplicates
              // across several TypeInfo entries.
              if(type.HasStereotypes) {
                collectedTypes.UnionWith(type.Stereotypes.Select(stt => ACr.AlfaClass.ToFullClassName(className, stt.Name)));
              } else {
                collectedTypes.Add(className);
              }// if
            }// foreach 

            // If TypeInfo names exist but none resolve, this gives an empty array rather than
            // null.
            selectableClassNames = collectedTypes.ToArray();
          }// if
        }// if
      }// if

      return selectableClassNames;
    }// TryGetSelectableClassNamesForClassProperty(..)

    /// <summary>
    /// The native query wins over the Briritor query when it is non-empty, and the settings win
    /// over the property model. The dependency flag always comes from the same source as the chosen
    /// query, because the model branch overwrites it. Returns null when no source gives a non-empty
    /// query.
    /// </summary>
    public RangeQueryDefinition TryGetRangeQueryDefinitionForClassProperty(string propertyName, ASys.Func<ACr.AlfaProperty> propetyProvider, ACfg.AlfaClassSettings classSettings) {
      ACfg.AlfaClassPropSettings propSettingsForQuery = classSettings?.Properties.FirstOrDefault(prop => prop.PropName == propertyName);
      string queryDefinition = null;
      bool bIsInstanceDependent = false;

      if(propSettingsForQuery != null) {
        queryDefinition = string.IsNullOrEmpty(propSettingsForQuery.RangeAsNativeQuery) ? propSettingsForQuery.RangeAsBriritorQuery : propSettingsForQuery.RangeAsNativeQuery;
        bIsInstanceDependent = propSettingsForQuery.EnableDependingRangeQuery;
      }// if

      // Reached both when there are no settings and when the settings define no query.
      if(string.IsNullOrEmpty(queryDefinition) == true) {
        ACr.AlfaProperty propertyInfo = propetyProvider();

        if(propertyInfo != null) {
          queryDefinition = string.IsNullOrEmpty(propertyInfo.RangeAsNativeQuery) ? propertyInfo.RangeAsBriritorQuery : propertyInfo.RangeAsNativeQuery;
          bIsInstanceDependent = propertyInfo.EnableDependingRangeQuery;
        }// if
      }// if

      if(string.IsNullOrEmpty(queryDefinition) == false) {
        return new RangeQueryDefinition(queryDefinition, bIsInstanceDependent);
      }// if

      return null;
    }// TryGetRangeQueryDefinitionForClassProperty(..)

    /// <summary>
    /// Delegates directly to the class settings service; selector resolution rules live there.
    /// </summary>
    public string TryGetSelectorNameForClassProperty(string propertyName, string className, ASys.Func<ACr.AlfaProperty> propProvider) {
      return _classSettingsService.GetClassPropertySelector(className, propertyName, propProvider);
    }// TryGetSelectorNameForClassProperty(..)

    /// <summary>
    /// Delegates directly to the class settings service, like the selector lookup above.
    /// </summary>
    public bool ShouldHideClassPropertySelector(string propertyName, string className, ASys.Func<ACr.AlfaProperty> propProvider) {
      return _classSettingsService.ShouldHideClassPropertySelector(className, propertyName, propProvider);
    }// ShouldHideClassPropertySelector(..)

    #region validation related

    /// <summary>
    /// Checks the referenced values in two stages: first against selectable class names, then
    /// against range queries. Problems are recorded per base reference and only thrown at the end,
    /// so the exception lists every failure. Several cases return without validating: an empty base
    /// set, an unknown class and a missing property.
    /// </summary>
    public void ValidateReferenceValuesAgainstRangeDefinitions(SClg.IEnumerable<AlfaReference> referencesToValidate, string propertyName, SClg.IEnumerable<AlfaReference> baseReferences) {
      if (string.IsNullOrWhiteSpace(propertyName)) throw new ASys.ArgumentException("Value cannot be null or white space.", nameof(propertyName));
      // Duplicates are removed so each base reference is checked and reported once.
      AlfaReference[] baseRefArray = baseReferences.Distinct().ToArray();

      if(baseRefArray.Length == 0) {
        return; //if no instances have been selected, no value could actually be set
      }// if

      // The property is resolved from the first base reference's class only and is then used for
      // every base reference.
      AlfaClass alfaClass = _classesService.FindClassById(baseRefArray[0].ClassId);

      if(alfaClass == null) {
        return; //if given ref is from an unknown class, no valid property can be determined
      }// if

      ACr.AlfaProperty alfaProperty = alfaClass.GetProperty(propertyName);

      if(alfaProperty == null) {
        return; //if there is no such property fo the given class, no validation can be performed...
      }// if

      AlfaReference[] instRefArray      = referencesToValidate.Distinct().ToArray();
      // One lookup covers base and validated references alike; the dictionary is keyed by
      // reference and gives the full class name including any stereotype.
      var allQualifiedClassNames        = _classesService.GetClassAndStereotypeName(baseRefArray.Concat(instRefArray));
      // Settings are fetched per base reference because base instances with different stereotypes
      // can carry different property settings.
      var classSettingsForBaseRefs      = baseRefArray.ToDictionary(br => br, br => _context.GetClassSettings(allQualifiedClassNames[br]));
      // Maps each base reference to the set of values rejected for it.
      var failedRefs                    = new SClg.Dictionary<AlfaReference, SClg.HashSet<AlfaReference>>();

      //ref values first
      foreach(AlfaReference br in baseRefArray) {
        // bIncludeDefault is false, so without explicitly configured selectable classes the class
        // check is skipped entirely rather than falling back to TypeInfo.
        string[] selectableClassNames = TryGetSelectableClassNamesForClassProperty(propertyName, () => alfaProperty, classSettingsForBaseRefs[br], false);

        if(selectableClassNames != null && selectableClassNames.Length > 0) {
          // A selectable name that parses with a stereotype must equal the reference's full name
          // exactly. A plain name accepts the class itself or any class that has it as a parent,
          // whatever the stereotype.
          var brClassInfo = selectableClassNames.Select(cln => (cln, isExactClassName: !string.IsNullOrEmpty(ACr.AlfaClass.ParseClassName(cln).StereotypeName)))
                                                .ToArray();

          foreach(AlfaReference instRef in instRefArray) {
            // A validated reference with no entry in the name lookup falls through and is recorded
            // as a failure.
            if(allQualifiedClassNames.TryGetValue(instRef, out var fqcn)) {
              string refClassNameNoStereotype = ACr.AlfaClass.ParseClassName(fqcn).ClassName;
              if(brClassInfo.Any(el => el.isExactClassName ? el.cln == fqcn : IsSubclassOf(el.cln, refClassNameNoStereotype))) {
                continue;
              }//if
            }//if

            // The failure is keyed by the base reference, even though the helper's parameter is
            // named instRef.
            MakeFailureEntry(br, instRef);
          }//foreach
        }//if
      }//foreach

      //string/SC values afterwards, if they need querying, esp. for "dependant ranges" this is more complex... 
      var queryDefToRefMap = baseRefArray
                              .Select(br => (br, qd: TryGetRangeQueryDefinitionForClassProperty(propertyName, () => alfaProperty, classSettingsForBaseRefs[br])))
                              .Where(item => item.qd != null)
                              .GroupBy(item => item.qd)
                              .ToDictionary(gr => gr.Key, gr => gr.Select(itm => itm.br).ToArray());

      // Each distinct definition is executed for its group of base references, so base references
      // sharing a definition need only one pass.
      foreach((RangeQueryDefinition qd, AlfaReference[] baseRefs) in queryDefToRefMap) {
        // This branch yields (base reference, rejected value) pairs directly.
        if(qd.IsInstanceDepentent) { //base refs are needed to execute the query
          foreach((AlfaReference instRef, AlfaReference failedRef) in ValidateReferenceValuesByInstanceDependentQuery(qd.QueryDefinition,
                                                                                                                       instRefArray, baseRefs)) {
            MakeFailureEntry(instRef, failedRef);
          }//foreach
        }// if
        else { //base refs are not needed to execute the query
          // The invariant query runs once, and every rejected reference is charged to every base
          // reference in the group.
          IEnumerable<AlfaReference> refsByQuery = ValidateReferenceValuesByInvariantQuery(qd.QueryDefinition, instRefArray);

          foreach(AlfaReference failedRef in refsByQuery) {
            foreach(AlfaReference instRef in baseRefs) {
              MakeFailureEntry(instRef, failedRef);
            }//foreach
          }//foreach
        }// else
      }//foreach

      // Failures from both stages are reported together in one exception.
      if(failedRefs.Any()) {
        IEnumerable<PropertyRangeValidationException.InvalidRange> invalidRanges = failedRefs.Select(fr => {
                                                                                                        AlfaReference baseRef= fr.Key;
                                                                                                        object[] alfaRefArray= fr.Value.ToArray();

                                                                                                        return new PropertyRangeValidationException.InvalidRange(baseRef, alfaRefArray);
                                                                                                      });
        // The message lists the distinct rejected references; the InvalidRange entries keep the
        // mapping per base reference.
        throw new PropertyRangeValidationException(AlfaValueType.Reference, invalidRanges, MakeValidationFailedMessage(failedRefs));
      }// if

      return;

      #region local helpers

      // Creates the set on the first failure of a base reference; the HashSet keeps a value
      // rejected by both stages from being listed twice.
      void MakeFailureEntry(AlfaReference instRef, AlfaReference failedRef) {
        if(failedRefs.TryGetValue(instRef, out SClg.HashSet<AlfaReference> failedList) == false) {
          failedList = new SClg.HashSet<AlfaReference>();
          failedRefs.Add(instRef, failedList);
        }// if

        failedList.Add(failedRef);
      }//MakeFailureEntry(..)

      // Equal names count as a match before the parent chain is consulted.
      bool IsSubclassOf(string allowedClassName, string classNameToValidate) {
        if(allowedClassName == classNameToValidate) {
          return true; //not strictly speaking IsSubclassOf
        }// if

        ACr.AlfaClassArray parents = new ACr.AlfaClassArray();
        // All ancestors of the validated class are collected into parents; the result of the name
        // lookup is used without a null check.
        _classesService.FindClassByName(classNameToValidate).GetAllParents(parents); 

        // Succeeds when the allowed name is among the collected ancestors.
        return parents.Contains(allowedClassName);
      }//IsSubclassOf(..)

      #endregion local helpers
    }// ValidateReferenceValuesAgainstRangeDefinitions(..)

    /// <summary>
    /// Flattens the rejected references across all base references, removes duplicates, resolves
    /// them to display images and joins those with CRLF. Exactly one rejected reference selects the
    /// singular message, and any other count selects the plural one.
    /// </summary>
    private string MakeValidationFailedMessage(SClg.Dictionary<AlfaReference, SClg.HashSet<AlfaReference>> invalidRangeValues) {
      AlfaReference[] failRefArray = invalidRangeValues.SelectMany(vv => vv.Value).Distinct().ToArray();

      AlfaRefArray rfs = new AlfaRefArray();
      rfs.AddRange(failRefArray);
      AlfaRefImageArray refImages = _classInstancesService.GetRefImages(rfs);

      string failImagesStr = string.Join("\r\n", refImages.Select(img => img.Image));

      if(failRefArray.Length != 1) {
        return string.Format(ACr.Tr.Translate(AlfaError.eConfRangeReferencesInvalidMessage), failImagesStr);
      }// if
      else {
        return string.Format(ACr.Tr.Translate(AlfaError.eConfRangeReferenceInvalidMessage), failImagesStr);
      }// else
    }// MakeValidationFailedMessage(..)

    /// <summary>
    /// String counterpart of the reference message: the values are joined as they are, with no
    /// image lookup, and singular or plural is chosen the same way.
    /// </summary>
    private string MakeValidationFailedMessage(SClg.Dictionary<AlfaReference, SClg.HashSet<string>> invalidRangeValues) {
      string[] failedVals = invalidRangeValues.SelectMany(vv => vv.Value).Distinct().ToArray();
      string failedValsStr = string.Join("\r\n", failedVals);

      if(failedVals.Length != 1) {
        return string.Format(ACr.Tr.Translate(AlfaError.eConfRangeReferencesInvalidMessage), failedValsStr);
      }// if
      else {
        return string.Format(ACr.Tr.Translate(AlfaError.eConfRangeReferenceInvalidMessage), failedValsStr);
      }// else
    }// MakeValidationFailedMessage(..)

    /// <summary>
    /// Entry point for a single new value: undefined values pass, string-like types go to the
    /// string check, and reference kinds go to the reference check. Every other type passes
    /// unchecked.
    /// </summary>
    public void ValidateAlfaValueAgainstRangeDefinitions(ACr.AlfaValue newValue, string propertyName, SClg.IEnumerable<AlfaReference> baseReferences) {
      if(newValue.Defined() == false) {
        return;
      }// if

      switch(newValue.Type) {
        case AlfaValueType.String:
        case AlfaValueType.Text:
        case AlfaValueType.EnumString: {
          // An enum string value is split into its strings, each validated separately. String and
          // Text are validated as their single ToString form.
          string[] strsToValidate = newValue.Type == AlfaValueType.EnumString ? ((AlfaStrCValue)newValue).Datum.ToArray() : new string[] { newValue.ToString() };

          ValidateStringValuesAgainstRangeDefinitions(strsToValidate, propertyName, baseReferences);
          break;
        }// case

        default:
          // Non-reference types that are not string-like fall out of the switch without
          // validation.
          if(AlfaProperty.IsRerefenceKindPropertyType(newValue.Type)) {
            AlfaReference[] refVals;

            // Each supported reference shape is reduced to a plain reference array; image values
            // contribute only their references.
            switch(newValue) {
              case AlfaRefValue aVal:             refVals = new AlfaReference[] { aVal.Datum };                                        break;
              case AlfaRefCValue cVal:            refVals = cVal.Datum.Cast<AlfaReference>().ToArray();                                break;
              case AlfaRefImageValue imgVal:      refVals = new AlfaReference[] { imgVal.Datum.Reference};                             break;
              case AlfaRefImageArrayValue imgAVal:refVals = imgAVal.Datum.Select(el => el.Reference).ToArray();                        break;
              // A reference-kind type whose runtime value matches none of the four shapes is
              // rejected here instead of being skipped.
              default: throw new ASys.InvalidOperationException($"Unexpected value type: {newValue.Type}.");
            }//switch

            ValidateReferenceValuesAgainstRangeDefinitions(refVals, propertyName, baseReferences);
          }// if

          break;
      }// switch
    }// ValidateAlfaValueAgainstRangeDefinitions(..)

    /// <summary>
    /// Same flow as the reference validation but without the selectable class stage; only range
    /// queries can reject strings.
    /// </summary>
    public void ValidateStringValuesAgainstRangeDefinitions(SClg.IEnumerable<string> stringsToValidate, string propertyName, SClg.IEnumerable<AlfaReference> baseReferences) {
      if (string.IsNullOrWhiteSpace(propertyName)) throw new ASys.ArgumentException("Value cannot be null or white space.", nameof(propertyName));

      AlfaReference[] baseRefArray = baseReferences.Distinct().ToArray();
      if(baseRefArray.Length == 0) {
        return; //if no instances have been selected, no value could actually be set
      }// if

      AlfaClass alfaClass = _classesService.FindClassById(baseRefArray[0].ClassId);
      if (alfaClass == null) {
        return; //if given ref is from an unknown class, no valid property can be determined
      }// if

      ACr.AlfaProperty alfaProperty = alfaClass.GetProperty(propertyName);
      if(alfaProperty == null) {
        return; //if there is no such property fo the given class, no validation can be performed...
      }// if

      var stringsToValidateArray         = stringsToValidate.ToArray();
      // Only base references need qualified names here, since strings have no class.
      var allQualifiedClassNamesDict     = _classesService.GetClassAndStereotypeName(baseRefArray);
      var classSettingsForBaseRefs       = baseRefArray.ToDictionary(br => br, br => _context.GetClassSettings(allQualifiedClassNamesDict[br]));
      // Maps each base reference to the strings rejected for it.
      var failedVals                     = new SClg.Dictionary<AlfaReference, SClg.HashSet<string>>();

      //string values, if they need querying, esp. for "dependant ranges" this is more complex... 
      var queryDefToRefMap = baseRefArray
                              .Select(br => (br, qd: TryGetRangeQueryDefinitionForClassProperty(propertyName, () => alfaProperty, classSettingsForBaseRefs[br])))
                              .Where(item => item.qd != null)
                              .GroupBy(item => item.qd)
                              .ToDictionary(gr => gr.Key, gr => gr.Select(itm => itm.br).ToArray());

      foreach((RangeQueryDefinition qd, AlfaReference[] baseRefs) in queryDefToRefMap) {
        if(qd.IsInstanceDepentent) { //base refs are needed to execute the query
          foreach((AlfaReference instRef, string failedVal) in ValidateStringValuesByInstanceDependentQuery(qd.QueryDefinition,
                                                                                                             stringsToValidateArray, baseRefs)) {
            // Pairs come back already tied to the base reference they failed for.
            MakeFailureEntry(instRef, failedVal);
          }//foreach
        }// if
        else { //base refs are not needed to execute the query
          // One execution serves the whole group; each rejected string is charged to every base
          // reference in it.
          IEnumerable<string> refsByQuery = ValidateStringValuesByInvariantQuery(qd.QueryDefinition, stringsToValidateArray);

          foreach(string failedVal in refsByQuery) {
            foreach(AlfaReference instRef in baseRefs) {
              MakeFailureEntry(instRef, failedVal);
            }//foreach
          }//foreach
        }// else
      }//foreach

      // Nothing is thrown when no definition exists or all strings pass.
      if(failedVals.Any()) {
        var invalidRanges = failedVals.Select(fr => {
                                                        AlfaReference instRef = fr.Key;
                                                        object[] failedVals = fr.Value.ToArray();

                                                        return new PropertyRangeValidationException.InvalidRange(instRef, failedVals);
                                                      });
        // The exception is tagged as String even when the value was Text or EnumString.
        throw new PropertyRangeValidationException(AlfaValueType.String, invalidRanges, MakeValidationFailedMessage(failedVals));
      }// if

      return;

      #region local helpers

      // Same lazy set creation as the reference variant; repeated failures collapse.
      void MakeFailureEntry(AlfaReference instRef, string failedVal) {
        if(failedVals.TryGetValue(instRef, out SClg.HashSet<string> failedList) == false) {
          failedList = new SClg.HashSet<string>();
          failedVals.Add(instRef, failedList);
        }// if

        failedList.Add(failedVal);
      }//MakeFailureEntry(..)

      #endregion local helpers
    }// ValidateStringValuesAgainstRangeDefinitions(..)

    /// <summary>
    /// Reads allowed strings from the first result column.
    /// </summary>
    private SClg.IEnumerable<string> ValidateStringValuesByInvariantQuery(string queryDefinition, string[] sourceVals) {
      return ValidateValuesByInvariantQuery(queryDefinition, sourceVals, (row, idx)=> row.GetString(idx, true));
    }// ValidateStringValuesByInvariantQuery(..)

    /// <summary>
    /// Runs the query once with no parameters and returns the source values that are missing from
    /// the first column of all rows. Except works as a set and is evaluated lazily: source {A, B,
    /// B, C} against rows {A, C} yields B once when enumerated.
    /// </summary>
    private SClg.IEnumerable<T> ValidateValuesByInvariantQuery<T>(string queryDefinition, T[] sourceVals, ASys.Func<AlfaDataSetRow, int, T> valueGetter) {
      var gqe = _executorFactory.CreateGeneralQueryExecutor(AlfaDbRestrictedUserType.Undefined);
      gqe.SetRowReference = false;

      // The query executes here, when the method is called; the row projection and the comparison
      // run only when the caller enumerates.
      var dbData   = gqe.ExecuteQuery(queryDefinition, string.Empty, AlfaReference.Empty, AlfaReference.Empty);
      var valueSet = dbData.Rows.Select(row => valueGetter(row, 0));

      return sourceVals.Except(valueSet);
    }//ValidateValuesByInvariantQuery(..)

    /// <summary>
    /// Iterator, so no query runs until the caller enumerates. Rows must carry a base reference in
    /// column 0 and an allowed value in column 1. For each slice, rows are grouped by base
    /// reference and the source values absent from a group are reported for it. Example: sources
    /// {A, B}; rows (r1, A), (r2, A), (r2, B); requested r1, r2, r3 yields (r1, B), (r3, A), (r3,
    /// B).
    /// </summary>
    private SClg.IEnumerable<(AlfaReference, T)> ValidateValuesByInstanceDependentQuery<T>(string queryDefinition, T[] sourceVals, SClg.IEnumerable<AlfaReference> baseReferences, ASys.Func<AlfaDataSetRow, int, T> valueGetter) {
      // Removes duplicates and tracks which base references have not yet returned any row.
      SClg.HashSet<AlfaReference> brHash = new SClg.HashSet<AlfaReference>(baseReferences);

      var gqe = _executorFactory.CreateGeneralQueryExecutor(AlfaDbRestrictedUserType.Undefined);
      gqe.SetRowReference = false;

      // Base references are split into IN expressions sized by the database query service, and the
      // query is executed once per expression with @BASES bound to it.
      foreach (string bSliceStr in _dbQueryService.GetSizeAwareInExpressions(brHash.ToArray())) {
        //sliced execution of several statements mit IN (.., .., ) and one occurance of :BASES
        NameValueCollection queryParams = new NameValueCollection {
          { BASES_PARAM_NAME, bSliceStr }
        };
        var dbData = gqe.ExecuteQuery(queryDefinition, string.Empty, AlfaReference.Empty, AlfaReference.Empty, queryParams);

        // Each group holds every allowed value the query returned for one base reference in this
        // slice.
        foreach (var baseRefValSet in dbData.Rows.GroupBy(row => row.GetReference(0), row => valueGetter(row, 1))) {
          AlfaReference baseRef = baseRefValSet.Key;

          foreach (T val in sourceVals.Except(baseRefValSet)) { //compare source & target
            yield return (baseRefValSet.Key, val);
          }// foreach

          // A base reference that returned rows is dropped from the set, so it is not treated as
          // empty below.
          brHash.Remove(baseRef);
        }// foreach
      }// foreach

      //the remaining base references got no rows, so all their values are reported
      foreach (AlfaReference baseRef in brHash) {
        // A base reference with no rows at all has every source value reported for it; with no
        // source values it reports nothing.
        foreach (T val in sourceVals) {
          yield return (baseRef, val);
        }// foreach
      }// foreach
    }//ValidateValuesByInstanceDependentQuery(..)


    /// <summary>
    /// String variant: column 0 is read as a reference and column 1 as a string.
    /// </summary>
    private SClg.IEnumerable<(AlfaReference instRef, string failedVal)> ValidateStringValuesByInstanceDependentQuery(string queryDefinition, string[] sourceVals, SClg.IEnumerable<AlfaReference> baseReferences) {
      return ValidateValuesByInstanceDependentQuery(queryDefinition, sourceVals, baseReferences, (row, idx) => row.GetString(idx, true));
    }//ValidateStringValuesByInstanceDependentQuery(..)

    /// <summary>
    /// Reference variant of the single-run check, reading allowed references from column 0.
    /// </summary>
    private SClg.IEnumerable<AlfaReference> ValidateReferenceValuesByInvariantQuery(string queryDefinition, AlfaReference[] sourceRefs) {
      return ValidateValuesByInvariantQuery(queryDefinition, sourceRefs, (row, idx) => row.GetReference(idx));
    }// ValidateReferenceValuesByInvariantQuery(..)

    /// <summary>
    /// Reference variant of the per-slice check: column 0 is the base reference and column 1 is an
    /// allowed reference.
    /// </summary>
    private SClg.IEnumerable<(AlfaReference,AlfaReference)> ValidateReferenceValuesByInstanceDependentQuery(string queryDefinition, AlfaReference[] sourceRefs, SClg.IEnumerable<AlfaReference> baseReferences) {
      return ValidateValuesByInstanceDependentQuery(queryDefinition, sourceRefs, baseReferences, (row, idx) => row.GetReference(idx));
    }// ValidateReferenceValuesByInstanceDependentQuery(..)

    #endregion validation related
  }// class
}// namespace
