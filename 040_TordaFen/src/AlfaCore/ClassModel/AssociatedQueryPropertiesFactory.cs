/*
 * Builds query properties for a class from its class configuration: one role-type property per
 * configured role type, and one indicator-type property per indicator type whose evaluation type
 * the configuration lists. The method first reads the ClassConfiguration row for the class and
 * stereotype. It then queries role types joined with their per-configuration settings, and finally
 * queries indicator types in chunks of evaluation-type references. Every query goes through the
 * dataset service as a text filter in the model's prefix syntax, with AND/OR written before their
 * operands, and the class and stereotype names are escaped before being placed in it.
 */
using QuanoLix;
using AlfaCore.ClassModelDefs;
using AlfaCore.Extensions;
using AlfaCore.ModelSource.ModelSourceServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlfaCore.ClassModel
{
    internal class AssociatedQueryPropertiesFactory: IAssociatedQueryPropertiesFactory
    {
        private readonly IAlfaClassesService _classesService;
        private readonly IAlfaDataSetService _datasetService;
        private readonly IAlfaDatabaseQueryService _queryService;
        private readonly EvaluationManager _evaluationManager;

        public AssociatedQueryPropertiesFactory(IAlfaClassesService classesService, 
            IAlfaDataSetService datasetService, IAlfaDatabaseQueryService queryService, EvaluationManager evaluationManager)
        {
            this._classesService=classesService;
            this._datasetService=datasetService;
            this._queryService=queryService;
            this._evaluationManager=evaluationManager;
        }

        /// <summary>
        /// Takes all three services from the session's user model source: the source itself serves
        /// as classes and dataset service, and its DB serves as query service.
        /// </summary>
        public AssociatedQueryPropertiesFactory(IUserSessionModelSourceAccessor msAccessor, EvaluationManager evaluationManager): 
            this(
                classesService: msAccessor.UserModelSource, 
                datasetService: msAccessor.UserModelSource, 
                queryService: msAccessor.UserModelSource.DB, 
                evaluationManager: evaluationManager
            )
        {
        }

        /// <summary>
        /// Columns fetched for each role type; the joined list is the show clause, and each name is
        /// later looked up by the same text with GetColIndex, so entries here and those strings
        /// must match.
        /// </summary>
        private static readonly string[] _roleTypePropNames = [ "RoleType.Name", 
            "RoleTypeConfig.PersonAvailable", "RoleTypeConfig.PersonPlurality", "RoleTypeConfig.OrgaUnitAvailable", 
            "RoleTypeConfig.OrgaUnitPlurality", "RoleTypeConfig.AllowDuplicated", "RoleTypeConfig.DisableDeletion", 
            "RoleTypeConfig.PropertyGroup"];

         private static readonly string _roleTypePropsList = string.Join(",", _roleTypePropNames);

        /// <summary>
        /// ClassConfiguration columns that hold evaluation-type references; GetIndTypeReferences
        /// walks them in this order to collect the references that select indicator types.
        /// </summary>
        private static readonly string[] _indicatorConfPropNames = [ "EvaluationTypes", "TimeSeriesEvaluationTypes",
            "AspectEvaluationTypes", "ProjectEvaluationTypes" ];

        private static readonly string _indConfPropsList =
                string.Join(",", _indicatorConfPropNames);

        /// <summary>
        /// The inner join keeps only indicator types with a matching evaluation type, which
        /// supplies EvaluationType.Name; the left joins keep indicator types that have no unit or
        /// currency.
        /// </summary>
        private static string indQueryJoin = string.Join(" ",
                "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR",
                "LEFTJOIN MeasurementUnit ON IndicatorType.MeasurementUnit = MeasurementUnit.REFSTR",
                "LEFTJOIN Currency ON IndicatorType.MeasurementUnit = Currency.REFSTR");

        private static readonly string[] _indicatorEntityPropNames = ["EvaluationType.Name", "IndicatorType.Name", 
                "IndicatorType.PropertyGroup"];
        private static readonly string _indicatorPropsList = string.Join(",", _indicatorEntityPropNames);

        /// <summary>
        /// Runs as an iterator: nothing, not even the argument check, happens until the result is
        /// first enumerated, and each new enumeration runs every query again. All role-type
        /// properties are yielded before any indicator-type property.
        /// </summary>
        public IEnumerable<AlfaQueryProperty> CreateRolesAndIndicatorsQueryPropertiesForClass(
            string baseClassName, string stereotypeName, string classAliasName,
            bool onlyWithPropertyGroup, 
            string evaluationNameAndIndicatorNameSeparator)
        {
            ArgumentException.ThrowIfNullOrEmpty(baseClassName, nameof(baseClassName));

            // A null alias becomes empty and a null separator becomes "/", but an empty separator
            // is kept, so "Cost" and "Budget" would join as "CostBudget".
            string classAlias = classAliasName ?? string.Empty;
            var sep = evaluationNameAndIndicatorNameSeparator ?? "/";

            var wb = new StringBuilder();
            var safeClassName = baseClassName.EscapeSqlString();
            // A null stereotype matches the class with any stereotype. An empty one matches rows
            // with no stereotype or with a stereotype equal to the class name, e.g. Server gives
            // (AND ClassName ='Server' (OR Stereotype IS NULL Stereotype = 'Server') ). Any other
            // value must match exactly.
            if (stereotypeName == null)
            {
                wb.Append("ClassName ='").Append(safeClassName).Append("'");
            }
            else if (stereotypeName == string.Empty)
            {
                wb
                    .Append("(AND ClassName ='").Append(safeClassName).Append("' (OR Stereotype IS NULL Stereotype = '")
                    .Append(safeClassName).Append("') )");
            }
            else
            {
                wb
                    .Append("(AND ClassName ='").Append(safeClassName).Append("'")
                    .Append(" Stereotype = '").Append(stereotypeName.EscapeSqlString()).Append("')");
            }

            var sql = new AlfaSql(aClassName: "ClassConfiguration", aShow: _indConfPropsList)
            {
                        Where = wb.ToString()
            };

            var evalTypesDs = this._datasetService.GetDataSet(sql);

            // Only the first configuration row selects the role types below, while
            // GetIndTypeReferences reads every returned row; with no row at all, nothing is
            // yielded.
            var configRef = evalTypesDs.GetRowReferences().FirstOrDefault();
            if (configRef is null)
            {
                yield break;
            }


            // Local iterator, so the references are read only when the chunking below enumerates
            // it.
            IEnumerable<AlfaReference> GetIndTypeReferences()
            {
                foreach (var indConfName in _indicatorConfPropNames)
                {
                    var colInd = evalTypesDs.GetColIndex(indConfName);
                    foreach (var reference in evalTypesDs.Rows.SelectMany(
                        (row) => row.GetCellReferences(colInd)))
                    {
                        yield return reference;
                    }
                }
            }


            // With onlyWithPropertyGroup set, this gives (AND
            // RoleTypeConfig.ClassConfiguration=<ref> RoleTypeConfig.PropertyGroup IS NOT NULL);
            // without it, only the configuration equality.
            var wbRoles = new StringBuilder();
            if (onlyWithPropertyGroup)
            {
                wbRoles.Append("(AND ");
            }
            wbRoles.Append("RoleTypeConfig.ClassConfiguration=").Append(configRef.ToSqlString());
            if (onlyWithPropertyGroup)
            {
                wbRoles.Append(" RoleTypeConfig.PropertyGroup IS NOT NULL)");
            }

            var roleTypesSql = new AlfaSql(aClassName: "RoleType", aShow: _roleTypePropsList, aSort: "RoleType.Name")
            {
                Join = "INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr",
                Where = wbRoles.ToString()
            };

            var roleTypesDs = this._datasetService.GetDataSet(roleTypesSql);
            // Computed once and passed to every role and indicator property yielded.
            var fullClassName = AlfaClass.ToFullClassName(baseClassName, stereotypeName);

            var roleTypeNameColInd = roleTypesDs.GetColIndex("RoleType.Name");
            var propGroupColInd = roleTypesDs.GetColIndex("RoleTypeConfig.PropertyGroup");
            var personAvailColIt = roleTypesDs.GetColIndex("RoleTypeConfig.PersonAvailable");
            var personPluralColIt = roleTypesDs.GetColIndex("RoleTypeConfig.PersonPlurality");
            var orgaAvailColInd = roleTypesDs.GetColIndex("RoleTypeConfig.OrgaUnitAvailable");
            var orgaPluralColInd = roleTypesDs.GetColIndex("RoleTypeConfig.OrgaUnitPlurality");
            var allowDuplColInd = roleTypesDs.GetColIndex("RoleTypeConfig.AllowDuplicated");
            var disallowDelColInd = roleTypesDs.GetColIndex("RoleTypeConfig.DisableDeletion");

            foreach (var row in roleTypesDs.Rows)
            {
                // Each true boolean column adds its flag, e.g. PersonAvailable and AllowDuplicated
                // true give PersonAllowed | SeveralRolesOfTypeAllowed.
                var roleTypeFlags = RoleTypeTraitsFlags.None;
                if (row.GetBool(personAvailColIt)) { roleTypeFlags |= RoleTypeTraitsFlags.PersonAllowed; }
                if (row.GetBool(personPluralColIt)) { roleTypeFlags |= RoleTypeTraitsFlags.SeveralPersonsAllowed; }
                if (row.GetBool(orgaAvailColInd)) { roleTypeFlags |= RoleTypeTraitsFlags.OrganizationUnitAllowed; }
                if (row.GetBool(orgaPluralColInd)) { roleTypeFlags |= RoleTypeTraitsFlags.SeveralOrganizationsAllowed; }
                if (row.GetBool(allowDuplColInd)) { roleTypeFlags |= RoleTypeTraitsFlags.SeveralRolesOfTypeAllowed; }
                if (row.GetBool(disallowDelColInd)) { roleTypeFlags |= RoleTypeTraitsFlags.DisableDeletingRole; }

                // The untranslated role-type name identifies the property; the translated one is
                // only its display text.
                yield return new RoleTypeQueryProperty(fullClassName, row.GetString(roleTypeNameColInd, bGetTranslated: false))
                {
                    ShowName = row.GetString(roleTypeNameColInd, bGetTranslated: true),
                    Reference = row.Reference,
                    ClassAlias = classAlias,
                    PropertyGroup = row.GetString(propGroupColInd, bGetTranslated: false),
                    RoleTypeTraits = roleTypeFlags
                };
            }

            // The query service splits the collected references into chunks, and each chunk drives
            // its own IndicatorType query, so indicators are yielded chunk by chunk.
            foreach (var indTypeRefsChunk in _queryService.GetSizeAwareSequenceChunksForInExpression(GetIndTypeReferences()))
            {
                var indWB = new StringBuilder();
                if (onlyWithPropertyGroup)
                {
                    indWB.Append("(AND IndicatorType.PropertyGroup IS NOT NULL ");
                }
                // For references r1 and r2 with onlyWithPropertyGroup set, this gives (AND
                // IndicatorType.PropertyGroup IS NOT NULL IndicatorType.EvaluationType CONTAINSOR
                // 'r1,r2').
                indWB.Append("IndicatorType.EvaluationType CONTAINSOR '")
                    .AppendJoin(",", indTypeRefsChunk.Select((rf) => rf.ToString()))
                    .Append("'");
                if (onlyWithPropertyGroup)
                {
                    indWB.Append(")");
                }

                // An empty sort leaves the row order to the data source.
                var indicatorTypeSql = new AlfaSql(aClassName: "IndicatorType", aShow: _indicatorPropsList, aSort: string.Empty)
                {
                    Join = indQueryJoin,
                    Where = indWB.ToString()
                };

                var std = this._datasetService.GetDataSet(indicatorTypeSql);

                var evalTypeNameColInd = std.GetColIndex("EvaluationType.Name");
                var indTypeNameColInd = std.GetColIndex("IndicatorType.Name");
                var indTypePropGroupColInd = std.GetColIndex("IndicatorType.PropertyGroup");

                foreach (var row in std.Rows)
                {
                    // The untranslated indicator-type name is both the key and the second half of
                    // the property name, e.g. evaluation "Cost", separator "/" and indicator
                    // "Budget" give name "Cost/Budget" and key "Budget"; ShowName joins the
                    // translated parts the same way.
                    var qualName = row.GetString(indTypeNameColInd, bGetTranslated: false);
                    var indType = this._evaluationManager.GetIndicatorType(row.Reference);
                    yield return new IndicatorTypeQueryProperty(fullClassName,
                           indicatorName: row.GetString(evalTypeNameColInd, bGetTranslated: false) + sep + qualName,
                           indicatorTypeKey: qualName,
                           indicatorTypeProperties: 
                                indType)
                    {
                        ShowName = row.GetString(evalTypeNameColInd, bGetTranslated: true) + sep + row.GetString(indTypeNameColInd, bGetTranslated: true),
                        Reference = row.Reference,
                        ClassAlias = classAlias,
                        PropertyGroup = row.GetString(indTypePropGroupColInd, bGetTranslated: false)
                    };
                }
            }
        }
    }
}
