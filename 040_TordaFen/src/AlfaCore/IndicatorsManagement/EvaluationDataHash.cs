/*
 * Caches evaluation types, their indicator types and those indicators' computation rules for a
 * model context, and answers lookups and filtered listings from that cache. Initialize fills the
 * reference-keyed dictionaries in a fixed order: evaluation types first, then the indicator types
 * linked to them, then the rules linked to indicators, and last the rule-to-indicator relations.
 * The lookup and listing methods read those dictionaries. Allowed profiles and per-class
 * evaluation-type datasets are built on first request and kept in concurrent dictionaries of Lazy
 * values. An item whose parent is not already cached is dropped rather than linked.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using QuanoLix;

namespace AlfaCore.IndicatorsManagement;

public class EvaluationDataHash
{
    #region Public's
    
    private bool _initalized;// признак загружены ли данные
    //функции получения данных о типах оценки и работы с кэшем

    internal EvaluationType GetEvaluationType(AlfaReference aRef)
    {
        // Returns null, not an exception, for a reference that Initialize did not cache.
        return this._evTypeHash.TryGetValue(aRef, out EvaluationType evType) ? evType : null;
    }

    internal IndicatorType GetIndicatorType(AlfaReference aRef)
    {
        // An indicator type is cached only when its evaluation type was found, so any other one
        // also gives null here.
        return this._indTypeHash.TryGetValue(aRef, out IndicatorType eIndType) ? eIndType : null;
    }

    internal void Initialize(IAlfaContext cntx)
    {
        // Flushes the model source's cached instances of the named class, and does nothing when
        // the context has no class by that name; both type classes are flushed before the queries
        // below.
        void flushClassData(string className)
        {
            AlfaClass iTasks = cntx.FindClassByName(className);
            if (iTasks is not null)
            {
                cntx.ModelSource.FlushClassInstances(iTasks);
            }
        }

        if (this._initalized)
        {
            return;
        }

        flushClassData("EvaluationType");
        flushClassData("IndicatorType");

        //Все типы оценки
        AlfaSql queryEvTypes = new AlfaSql("EvaluationType", EvaluationType.SqlAttributes, "Name");
        // Rows come ordered by Name; the global dictionary gets only types with IsGlobal set here,
        // and the indicator loop adds more below.
        AlfaDataSet typeDataSet = cntx.GetDataSet(queryEvTypes);

        //Типы оценки
        for (int i = 0; i < typeDataSet.Count; i++)
        {
            EvaluationType evType = new EvaluationType();
            evType.SetAttributes(typeDataSet, i);
            // Dictionary.Add throws if the same reference appears twice in the rows.
            this._evTypeHash.Add(typeDataSet[i].Reference, evType);
            if (evType.IsGlobal)
            {
                this._evTypeGlobalHash.Add(typeDataSet[i].Reference, evType);
            }
        }

        //Все типы показателей
        AlfaSql queryIndTypes = new AlfaSql("IndicatorType", IndicatorType.SqlAttributes, "EvaluationType, OrdinalNumber, Name");
        typeDataSet = cntx.GetDataSet(queryIndTypes);

        //получение единиц измерения для показателей
        string refSymblCurrency = "Currency.Symbol";
        string refSymblMU = "MeasurementUnit.Symbol";
        // Both joins use IndicatorType.MeasurementUnit, so one reference is matched against both
        // the MeasurementUnit and the Currency tables, and the symbol column of whichever table
        // holds it is filled.
        AlfaSql queryIndUnits = new AlfaSql("IndicatorType",
            $"IndicatorType.Name,{refSymblMU},{refSymblCurrency}",
            string.Empty)
        { Join = "LEFTJOIN MeasurementUnit ON IndicatorType.MeasurementUnit = MeasurementUnit.REFSTR " +
                 "LEFTJOIN Currency ON IndicatorType.MeasurementUnit = Currency.REFSTR"
        };

        AlfaDataSet ds_units = cntx.GetDataSet(queryIndUnits);

        // Lazy makes the default currency lookup run at most once, and only if some indicator type
        // asks for the default currency.
        var currencyDefault = new Lazy<string>(() =>
        {
            //проверка что об autofreeze при флаге useDefaultSymbol делать не надо, поэтому flush не делаем
            string symbol = IndicatorType.GetDefaultCurrencySymbol(cntx.ModelSource);
            return symbol;
        });


        //Показатели
        for (int i = 0; i < typeDataSet.Count; i++)
        {
            var indType = new IndicatorType();
            indType.SetAttributes(cntx, typeDataSet, i);

            //получение единицы измерения
            string measurementUnit = string.Empty;
            // The default-currency flag wins; otherwise a currency symbol beats a unit symbol. For
            // example, currency "USD" with unit "kg" gives "USD", an empty currency with "kg"
            // gives "kg", and both empty leave an empty string.
            if (typeDataSet.GetBool(i, "UseDefaultCurrencyAsMeasurementUnit"))
            {
                measurementUnit = currencyDefault.Value;
            }
            else
            {
                string sSymbolCurrency = ds_units.GetData(indType.Reference, refSymblCurrency).ToString();
                string sSymbolMU = ds_units.GetData(indType.Reference, refSymblMU).ToString();
                if (!string.IsNullOrEmpty(sSymbolCurrency))
                {
                    measurementUnit = sSymbolCurrency;//если валюта задана, выводим её, иначе единица измерения
                }
                else if (!string.IsNullOrEmpty(sSymbolMU))
                {
                    measurementUnit = sSymbolMU;
                }
            }
            indType.MeasurementUnitSuffix = AlfaQueryProperty.GetMeasurmentUnitDisplay(measurementUnit);

            // Indicator types with an empty or uncached evaluation type are skipped entirely: they
            // are not cached, not linked and cannot mark a type as global.
            AlfaReference aEvTypeRef = typeDataSet.GetReference(i, "EvaluationType");
            if (!aEvTypeRef.IsEmpty &&
                this._evTypeHash.TryGetValue(aEvTypeRef, out EvaluationType evType))
            {
                indType.EvaluationType = evType;
                evType.IndicatorTypes.Add(indType);
                this._indTypeHash.Add(typeDataSet[i].Reference, indType);
                // A global indicator type puts its evaluation type into the global dictionary even
                // when that type is not global itself; ContainsKey avoids a duplicate-key throw
                // when the type is already there.
                if (indType.IsGlobal && !this._evTypeGlobalHash.ContainsKey(aEvTypeRef))
                {
                    this._evTypeGlobalHash.Add(aEvTypeRef, evType);
                }
            }
        }

        // Local map from rule reference to rule, used only to resolve the relation rows below.
        var computationRulesHash = new Dictionary<AlfaReference, IndicatorTypeComputationRule>();

        //Все способы вычислений
        AlfaSql queryIndTypeCompRules = new AlfaSql("IndicatorTypeComputationRule", rule_attributes, "Name");
        typeDataSet = cntx.GetDataSet(queryIndTypeCompRules);

        //Получим способы вычислений в первую очередь
        for (int i = 0; i < typeDataSet.Count; i++)
        {
            var compRule = new IndicatorTypeComputationRule();

            AlfaReference aRef = typeDataSet.GetReference(i, "BaseIndicatorType");
            // A rule whose base indicator type is not cached is neither filled nor kept, so
            // relation rows pointing at it are ignored later.
            if (this._indTypeHash.TryGetValue(aRef, out IndicatorType indType))
            {
                compRule.SetAttributes(cntx, typeDataSet, i);
                indType.ComputationRules.Add(compRule);
                computationRulesHash.Add(typeDataSet[i].Reference, compRule);
            }
        }

        //Получим зависимости способов вычислений от типов показателей
        int refClassIdInd = cntx.GetClassId("IndicatorType");
        int refClassIdInt = cntx.GetClassId("IndicatorTypeComputationRule");
        // Selects IndicatorTypes relation rows from rules to indicator types by the "id-" prefix
        // of each reference. With rule class id 34 and indicator class id 12, the filter is
        // FROMREF like '34-%' and TOREF like '12-%'. InvariantCulture keeps the ids as plain
        // digits.
        string aSQL = string.Format(
            "SELECT FROMREF,TOREF FROM RELATIONS WHERE (FROMREF like '{0}-%' " +
            "AND PROPERTY = N'IndicatorTypes' AND TOREF like '{1}-%')",
             refClassIdInt.ToString(CultureInfo.InvariantCulture),
             refClassIdInd.ToString(CultureInfo.InvariantCulture));
        typeDataSet = cntx.ModelSource.GetDataSetSql(aSQL);

        for (int i = 0; i < typeDataSet.Count; i++)
        {
            //Получим ссылки
            AlfaReference aRefInd = typeDataSet.GetReference(i, "FROMREF");
            AlfaReference aRefType = typeDataSet.GetReference(i, "TOREF");

            //Получим объекты по ссылкам
            if (computationRulesHash.TryGetValue(aRefInd, out IndicatorTypeComputationRule compRule) &&
                this._indTypeHash.TryGetValue(aRefType, out IndicatorType iType))
            {
                //Установим связь
                compRule.IndicatorTypes.Add(iType);
            }
        }
    }

    /// <summary>
    /// Reads the UserProfiles array of an evaluation type from row 0, once per reference. Under a
    /// race GetOrAdd may build spare Lazy wrappers, but only the stored one runs, using that
    /// caller's context. No rows give an empty array, which is cached too.
    /// </summary>
    internal AlfaRefArray GetAllowedProfilesForEvaluationType(AlfaReference evTypeRef, IAlfaContext cntx) =>
        this._evTypeProfileHash.GetOrAdd(evTypeRef, _ => new Lazy<AlfaRefArray>(() =>
        {
            AlfaDataSet? dataset = cntx.GetDataSet(evTypeRef, "UserProfiles",
                string.Empty);
            if (dataset?.Count > 0)
            {
                return dataset.GetRefArray(0, "UserProfiles");
            }

            return new AlfaRefArray();
        })).Value;

    public AlfaDataSet GetAvaliableEvaluationTypes(string className, string propForConfRef, string indClassName,
        IAlfaContext cntx, string propNames)
    {
        // A fresh empty table, with no class lists passed, means the multi-class branch is never
        // taken from this overload.
        Hashtable hashConfRefArray_Flex = new Hashtable();
        return this.GetAvaliableEvaluationTypes(className, propForConfRef, indClassName, cntx,
        propNames, ref hashConfRefArray_Flex);
    }

    /// <summary>
    /// The result is cached by class name, indicator class, configuration property and propNames, so
    /// allClassNames and ccRefs from later calls do not change a cached result.
    /// </summary>
    public AlfaDataSet GetAvaliableEvaluationTypes(string className, string propForConfRef, string indClassName,
        IAlfaContext cntx, string propNames, ref Hashtable hashConfRefArray_Flex,
        AlfaStrArray? allClassNames  = null, AlfaRefArray? ccRefs = null)
    {
        // The finally block hands this working copy back through the ref parameter, even on an
        // exception, so a table built by the multi-class lookup reaches the caller. On a cache hit
        // the factory does not run and the caller's table comes back unchanged.
        Hashtable hashConfRefArray_Flex_Tmp = hashConfRefArray_Flex;
        try
        {
            // className "Task", indClassName "TaskInd", propForConfRef "Conf" and propNames
            // "Name,Code" give the key "Task:TaskInd:Conf:Name,Code"; indClassName is used only in
            // this key.
            string classNames = string.Join(':', className, indClassName, propForConfRef, propNames);
            return this._classEvalHash.GetOrAdd(classNames, _ =>
                new Lazy<AlfaDataSet>(() =>
            {
                //Отбор справочников
                AlfaRefArray refArr = new AlfaRefArray();
                // References come from one of three sources: GlobalIndicatorHost takes the global
                // dictionary, an empty class name takes every REFSTR in EVALUATIONTYPE, and any
                // other class goes through the configuration manager.
                if (className != "GlobalIndicatorHost")
                {
                    if (string.IsNullOrEmpty(className))
                    {
                        //Все типы оценки
                        AlfaDataSet dsEvTypes = cntx.ModelSource.GetDataSetSql("SELECT REFSTR FROM EVALUATIONTYPE");
                        refArr = dsEvTypes.GetColumnRefArray(0);
                    }
                    else
                    {
                        //Классы всего отбора, конфигурируемого параметром
                        ClassConfigurationManager classConfManager = new ClassConfigurationManager(cntx);

                        //Ссылки типов оценки, конфигурируемых параметром
                        if ((allClassNames is not null) && (ccRefs is not null))
                        {
                            // The multi-class table is built only when the caller passed none or
                            // an empty one; a filled table is reused and looked up by className.
                            if ((hashConfRefArray_Flex_Tmp is null) || (hashConfRefArray_Flex_Tmp.Count == 0))
                            {
                                hashConfRefArray_Flex_Tmp = classConfManager.GetConfRefArrayMultipleClasses(
                                    allClassNames, ccRefs, propForConfRef);
                            }

                            if (hashConfRefArray_Flex_Tmp is not null)
                            {
                                refArr = (AlfaRefArray)hashConfRefArray_Flex_Tmp[className];
                            }
                        }
                        else
                        {
                            refArr = classConfManager.GetConfRefArray(className, propForConfRef);
                        }
                    }
                }
                else
                {
                    foreach (AlfaReference oRef in this._evTypeGlobalHash.Keys)
                    {
                        refArr.Add(oRef);
                    }
                }

                // An empty reference set yields an empty dataset, and that empty result is cached
                // under the key as well.
                if (refArr.Count == 0)
                {
                    return new AlfaDataSet();
                }

                //запрашиваем данные
                AlfaDataSet dataSet = cntx.GetDataSet(refArr, propNames, "Name");

                if (dataSet.Count == 0)
                {
                    return dataSet;
                }

                //Проход по дата сету
                for (int i = dataSet.Count - 1; i >= 0; i--)
                {
                    //Ссылка записи
                    //проверяем, что тип оценки существует и имеет типы показателей
                    EvaluationType evType = this.GetEvaluationType(dataSet[i].Reference);
                    if (evType is null || evType.IndicatorTypes.Count == 0)
                    {
                        dataSet.Rows.RemoveAt(i);
                    }
                }

                // This dataset object is what every later caller with the same key receives.
                return dataSet;
            })).Value;
        }
        finally
        {
            hashConfRefArray_Flex = hashConfRefArray_Flex_Tmp;
        }
    }

    /// <summary>
    /// The returned sequence is lazy: lookups and the filter run when the caller enumerates it,
    /// against the dictionaries as they are at that time.
    /// </summary>
    internal IEnumerable<EvaluationType> GetAvailableEvaluationTypes(string className, string propForConfRef,
        IAlfaContext cntx, Func<EvaluationType, bool>? filter = null)
    {
        //отбор для типов оценки
        AlfaReference[] refs;
        if (className != "GlobalIndicatorHost")
        {
            // An empty class name returns every cached evaluation type, with neither the filter
            // nor the indicator-count check applied.
            if (string.IsNullOrEmpty(className))
            {
                return this.GetAllEvaluationTypes();
            }

            //получим объекты классов, конфигурирующих тип оценки
            ClassConfigurationManager ccManager = new ClassConfigurationManager(cntx);
            refs = ccManager.GetConfRefArray(className, propForConfRef)
                .Cast<AlfaReference>()
                .ToArray();
        }
        else
        {
            refs = this._evTypeGlobalHash.Keys.ToArray();
        }
        
        // A null filter accepts every evaluation type.
        Func<EvaluationType, bool> predicate = filter ?? (evt => true);
        var list = new List<EvaluationType>();
        foreach (var rw in refs)
        {
            EvaluationType evType = this.GetEvaluationType(rw);
            if (evType?.IndicatorTypes.Count > 0 && predicate(evType))
            {
                list.Add(evType);
            }
        }

        return refs
            .Select(rf => this.GetEvaluationType(rf))
            .Where(evt => evt is not null && evt.IndicatorTypes.Count > 0 && predicate(evt));
    }

    internal ICollection<EvaluationType> GetAllEvaluationTypes()
    {
        // Returns the dictionary's live value collection rather than a copy, so it reflects later
        // changes to the cache.
        return this._evTypeHash.Values;
    }

    #endregion
    #region Privat's

    /// <summary>
    /// Column list for the rule query, expanding to
    /// "BaseIndicatorType,Name,BaseClass,...,Description"; Initialize reads BaseIndicatorType from
    /// it to attach each rule.
    /// </summary>
    private const string rule_attributes =
        "BaseIndicatorType" + ",Name" +
        ",BaseClass,BaseProperty,Scaling,Queries" +
        ",ObjectComputationMethod,IndicatorTypeComputationMethod" +
        ",Assembly,AssemblyClass,AssemblyMethod" +
        ",Description";

    /// <summary>
    /// Keyed by row reference and filled only by Initialize.
    /// </summary>
    private Dictionary<AlfaReference, EvaluationType> _evTypeHash { get; } =
        new Dictionary<AlfaReference, EvaluationType>();

    private Dictionary<AlfaReference, IndicatorType> _indTypeHash { get; } =
        new Dictionary<AlfaReference, IndicatorType>();

    /// <summary>
    /// Per-key datasets from GetAvaliableEvaluationTypes; Lazy lets concurrent callers with the
    /// same key share one build.
    /// </summary>
    private ConcurrentDictionary<string, Lazy<AlfaDataSet>> _classEvalHash { get; } =
        new ConcurrentDictionary<string, Lazy<AlfaDataSet>>();


    private ConcurrentDictionary<AlfaReference, Lazy<AlfaRefArray>> _evTypeProfileHash { get; } =
        new ConcurrentDictionary<AlfaReference, Lazy<AlfaRefArray>>();

    /// <summary>
    /// Evaluation types flagged global, plus any that own a global indicator type; this is the
    /// source used for GlobalIndicatorHost.
    /// </summary>
    private Dictionary<AlfaReference, EvaluationType> _evTypeGlobalHash { get; } =
        new Dictionary<AlfaReference, EvaluationType>();

    #endregion
}
