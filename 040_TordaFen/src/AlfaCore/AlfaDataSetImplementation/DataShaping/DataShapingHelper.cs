/*
 * Filters, sorts, groups and counts dataset rows through the DevExtreme DataSourceLoader. Each
 * public entry point builds load options and passes them through PreprocessOptionsAndInstances,
 * which rewrites the filter tree and collects parent row IDs. It then narrows the rows to those
 * IDs and runs ApplyLoadOptions. That method gives the model source, dataset and boolean settings
 * to the shared compiler accessor for one Load call and clears them afterwards. When the preload
 * option is on and the object column appears in the filter, sort or group, the instances behind
 * the rows are loaded in one batch first.
 */
using QuanoLix;
using MibeNor;
using MibeNor.Model.Configuration;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class DataShapingHelper
    {
        private readonly AlfaDataSetRowAccessorCompilerWrapper _compilerAccessor;
        private readonly BooleanRangeHelper _boolHelper = new BooleanRangeHelper();
        private readonly DataLoadingOptionsProcessor _dataLoadingOptionsProcessor;
        private readonly bool _canPreloadInstances;

        public DataShapingHelper(AlfaDataSetRowAccessorCompilerWrapper compilerAccessor,
            DataLoadingOptionsProcessor dataLoadingOptionsProcessor,
            IOptions<BriritorRuntimeOptions> rtOptions)
        {
            _compilerAccessor = compilerAccessor;
            _dataLoadingOptionsProcessor = dataLoadingOptionsProcessor;
            // True only when the options, their value and the experimental flag are all present
            // and set; a null rtOptions or Value gives false.
            _canPreloadInstances = rtOptions?.Value?.ExperimentalFeatures.PreloadDWBInstancesIfUsedInDataShaping == true;
        }

        private IEnumerable<AlfaDataSetRow> ApplyParentRowsFilter(IEnumerable<AlfaDataSetRow> source, ISet<int> parentRowIDs)
        {
            // An empty set means no parent term was extracted, so every row passes. Otherwise a
            // row is kept when its ParentRowId equals any collected ID; for example, {5, 7} keeps
            // the children of both 5 and 7.
            if (parentRowIDs.Count == 0)
                return source;

            return source.Where(row => parentRowIDs.Contains(row.ParentRowId));
        }

        public AlfaReference[] GetFilteredDataRowReferences(IList filterDefiniton, AlfaDataSet ds, AlfaModelSource modelSource)
        {
            // A null dataset gives an empty array rather than an exception.
            if (ds == null)
                return Array.Empty<AlfaReference>();

            var loadOptions = new DataSourceLoadOptionsBase
            {
                Filter = filterDefiniton,
                StringToLower = true
            };

            var boolConfig = _boolHelper.ConfigureBooleanShaping(bCompareAsBoolean: false);

            // Must run before loading: it rewrites loadOptions.Filter in place and returns the
            // parent IDs used to pre-filter the rows.
            var parentRowIDs = PreprocessOptionsAndInstances(loadOptions, ds.IsTree, ds, modelSource);

            var results = ApplyLoadOptions(ApplyParentRowsFilter(ds.TraverseAllRows(), parentRowIDs), ds, loadOptions, boolConfig, modelSource);

            // Matching rows that share a reference collapse into one entry; a result whose data is
            // not enumerable gives an empty array.
            return results?.data is IEnumerable en
                ? en.Cast<AlfaDataSetRow>().Select(row => row.Reference).Distinct().ToArray()
                : Array.Empty<AlfaReference>();
        }

        public DataShapingResult ShapeDataSet(IEnumerable<AlfaDataSetRow> source, AlfaDataSet ds, DatasetDataDemandParameters args, AlfaModelSource modelSource)
        {
            ArgumentNullException.ThrowIfNull(ds, nameof(ds));
            ArgumentNullException.ThrowIfNull(args, nameof(args));
            ArgumentNullException.ThrowIfNull(modelSource, nameof(modelSource));

            var result = ShapeDataSetImpl(source, ds, args, modelSource, isCountQuery: false);
            IEnumerable<AlfaDataSetRow> rows = null;
            List<DataShapingSelectorElement> selectValues = null;

            // handle both regular and select queries
            var en = result.data.GetEnumerator();
            // The first element decides the kind of result: a row fills Rows, and anything else is
            // taken as a Group and fills SelectorValues. Later elements must be of the same kind,
            // because the casts throw otherwise.
            if (en.MoveNext())
            {
                var elem = en.Current;
                Action<object> fillAction;
                if (elem is AlfaDataSetRow)
                {
                    var list = new List<AlfaDataSetRow>();
                    rows = list;
                    fillAction = obj => list.Add((AlfaDataSetRow)obj);
                }
                else
                {
                    List<DataShapingSelectorElement> selectList = new();
                    selectValues = selectList;
                    fillAction = obj => selectList.Add(MakeSelectElement((Group)obj));
                }
                fillAction(elem);
                while (en.MoveNext())
                    fillAction(en.Current);
            }
            else
                rows = new List<AlfaDataSetRow>();

            return new DataShapingResult
            {
                Rows = rows,
                SelectorValues = selectValues,
                Summary = (object[])result.summary,
                GroupCount = result.groupCount,
                TotalCount = result.totalCount
            };
        }

        public int GetTotalCount(AlfaDataSet ds, DatasetDataDemandParameters args, AlfaModelSource modelSource)
        {
            ArgumentNullException.ThrowIfNull(ds, nameof(ds));
            ArgumentNullException.ThrowIfNull(args, nameof(args));
            ArgumentNullException.ThrowIfNull(modelSource, nameof(modelSource));
            // Counts over all rows of the dataset rather than a caller-supplied sequence, with
            // IsCountQuery set.
            return ShapeDataSetImpl(ds.TraverseAllRows(), ds, args, modelSource, isCountQuery: true).totalCount;
        }

        private (DataSourceLoadOptionsBase loadOptions, ISet<int> parentRowIDs) PrepareLoadOptions(DatasetDataDemandParameters args, bool isTree, AlfaDataSet ds, AlfaModelSource modelSource)
        {
            DataSourceLoadOptionsBase loadOptions = DataLoadingUtilities.MakeDataSourceLoadOptions(args);

            var parentRowIDs = PreprocessOptionsAndInstances(loadOptions, isTree, ds, modelSource);
            return (loadOptions, parentRowIDs);
        }

        private LoadResult ShapeDataSetImpl(IEnumerable<AlfaDataSetRow> source, AlfaDataSet ds, DatasetDataDemandParameters args, AlfaModelSource modelSource, bool isCountQuery)
        {
            var boolConfig = args.BooleanConfiguration;
            ArgumentNullException.ThrowIfNull(boolConfig, nameof(boolConfig));
            // When booleans are not compared as booleans, both presentation strings are required,
            // so a missing one fails here before any options are built.
            if (!boolConfig.CompareAsBoolean)
            {
                ArgumentNullException.ThrowIfNull(boolConfig.BooleanTruePresentation, "boolConfig.BooleanTruePresentation");
                ArgumentNullException.ThrowIfNull(boolConfig.BooleanFalsePresentation, "boolConfig.BooleanFalsePresentation");
            }

            var (loadOptions, parentRowIDs) = PrepareLoadOptions(args, ds.IsTree, ds, modelSource);
            // Set after preparation, so the rewritten options carry the count flag into Load.
            loadOptions.IsCountQuery = isCountQuery;

            return ApplyLoadOptions(ApplyParentRowsFilter(source, parentRowIDs), ds, loadOptions, args.BooleanConfiguration, modelSource);
        }


        private LoadResult ApplyLoadOptions(IEnumerable<AlfaDataSetRow> source, AlfaDataSet ds, DataSourceLoadOptionsBase loadOptions, DataShapingBooleanConfiguration boolConfig, AlfaModelSource modelSource)
        {
            // StringToLower defaults to true when unset. The accessor holds this call's model
            // source, dataset and boolean settings, and the finally block clears them even when
            // Load throws.
            _compilerAccessor.SetCompilerData(modelSource, ds, loadOptions.StringToLower ?? true, boolConfig);
            try
            {
                return DataSourceLoader.Load(source, loadOptions);
            }
            finally
            {
                _compilerAccessor.ClearCompilerData();
            }
        }

        /// <summary>
        /// Returns a replacement for one binary filter term: the descriptor itself, a new
        /// descriptor, a nested list expression, or null when an anyof, noneof or between operand
        /// is not a JArray of the expected shape. An exact "=" against the translated blank text
        /// becomes "=" against the empty string.
        /// </summary>
        private object CustomizeBinaryOperation(DataLoadingOptionsProcessor.BinaryFilterOperationDescriptor bfd, string blankValuesStr)
        {
            // special replacement for empty and blank presentation text 
            if (bfd.operation == "=" && Convert.ToString(bfd.operand) == blankValuesStr)
            {
                return new DataLoadingOptionsProcessor.BinaryFilterOperationDescriptor(bfd.accessor, bfd.operation, string.Empty);
            }

            // pairs and choices customization (replacing of unsupported operators by supported ones)
            switch (bfd.operation.ToLower(CultureInfo.InvariantCulture))
            {
                // Operator names are matched after lowercasing, so AnyOf also expands.
                case "anyof":
                    // Example: status anyof [a, b] becomes [[status, =, a], or, [status, =, b]],
                    // while noneof uses <> joined by and.
                    return ExpandChoiceExpression(bfd.accessor, bfd.operand, "=", "or");
                case "noneof":
                    return ExpandChoiceExpression(bfd.accessor, bfd.operand, "<>", "and");
                case "between":
                    return ConvertBetweenOperation(bfd.accessor, bfd.operand);
            }

            return bfd;
        }

        /// <summary>
        /// Turns an inclusive range into two comparisons: between [10, 20] becomes [[acc, &gt;=,
        /// 10], and, [acc, &lt;=, 20]]. An operand that is not a two-element JArray gives null.
        /// </summary>
        private object ConvertBetweenOperation(string accessor, object operand)
        {
            if (!(operand is JArray arr))
                return null;
            var pair = arr.ToObject<object[]>();
            if (pair == null || pair.Length != 2)
                return null;

            var criteria1 = new ArrayList
            {
                accessor,
                ">=", 
                pair[0]
            };
            var criteria2 = new ArrayList
            {
                accessor,
                "<=",
                pair[1]
            };

            var value = new ArrayList
            {
                criteria1,
                "and",
                criteria2
            };
            return value;
        }

        private IList ExpandChoiceExpression(string accessor, object choice, string comparisonOp, string unionOp)
        {
            if (!(choice is JArray arr))
                return null;
            var items = arr.ToObject<object[]>();
            // Capacity is n comparisons plus n - 1 joiners, for example 5 for three items;
            // Math.Max keeps it at 0 for an empty array, which gives an empty expression.
            var expr = new ArrayList(Math.Max(items.Length + items.Length - 1, 0));
            foreach (var item in items)
            {
                var operationArr = new ArrayList
                {
                    accessor,
                    comparisonOp,
                    item
                };
                if (expr.Count > 0)
                    expr.Add(unionOp);
                expr.Add(operationArr);
            }
            return expr;
        }

        private ISet<int> PreprocessOptionsAndInstances(DataSourceLoadOptionsBase loadOptions, bool isTree, AlfaDataSet ds, AlfaModelSource modelSource)
        {
            // Translated text of the empty-and-blank choice, which CustomizeBinaryOperation
            // compares against filter operands.
            string blankValues = Tr.Translate(AlfaUIControlTexts.CONTROL_EMPTY_AND_BLANK);
            var parentIDs = new HashSet<int>();
            bool bObjectIDPresent = false;
            // Maps the client name parentId to the row property ParentRowId and passes every other
            // accessor through.
            var accessorModificationFunc = (string accessor) =>
            {
                if (accessor == "parentId")
                    return "ParentRowId";
                return accessor;
            };
            // Applies the same mapping, but also records whether the c_object column appears in
            // the filter, which decides the preload below.
            var accessorModificationFuncForExperiment = (string accessor) =>
            {
                accessor = accessorModificationFunc(accessor);
                if (accessor == "c_object")
                    bObjectIDPresent = true;
                return accessor;
            };

            if (loadOptions.Filter != null)
            {
                loadOptions.Filter = _dataLoadingOptionsProcessor.VisitAllFilterExpressions(
                        loadOptions.Filter,
                        accessor => _canPreloadInstances
                            ? accessorModificationFuncForExperiment(accessor)
                            : accessorModificationFunc(accessor),
                        isTree
                            ? (bfd) =>
                            {
                                // Both spellings are checked, so the term is caught whether or not
                                // the accessor was renamed first. For a tree, an integer parent
                                // equality such as parentId = 5 adds 5 to the set and returns null
                                // in place of the term. A non-integer operand goes through normal
                                // customization.
                                if ((bfd.accessor == "parentId" || bfd.accessor == "ParentRowId")
                                    && bfd.operation == "="
                                    && int.TryParse(Convert.ToString(bfd.operand), out int parent_obj))
                                {
                                    parentIDs.Add(parent_obj);
                                    return null;
                                }
                                return CustomizeBinaryOperation(bfd, blankValues);
                            }
                            : (bfd) =>
                            {
                                // For a flat dataset, only a parent equality to -1 is replaced by
                                // null; other parent values are customized like any other term.
                                if ((bfd.accessor == "parentId" || bfd.accessor == "ParentRowId")
                                    && bfd.operation == "="
                                    && Convert.ToString(bfd.operand) == "-1")
                                {
                                    return null;
                                }
                                return CustomizeBinaryOperation(bfd, blankValues);
                            });
            }

            // check sort array as well; note that Group automatically includes Sort
            if (_canPreloadInstances)
            {
                // Sort and group selectors are checked only when the filter did not already
                // mention c_object.
                if (!bObjectIDPresent)
                {
                    var sortInfo = loadOptions.Sort;
                    if (sortInfo != null)
                    {
                        if (sortInfo.Any(si => si.Selector == "c_object"))
                            bObjectIDPresent = true;
                    }

                    if (!bObjectIDPresent)
                    {
                        var groupInfo = loadOptions.Group;
                        if (groupInfo != null)
                        {
                            if (groupInfo.Any(gi => ((SortingInfo)gi).Selector == "c_object"))
                                bObjectIDPresent = true;
                        }
                    }
                }
                if (bObjectIDPresent)
                {
                    // Loads the instances for all row references in one call, and skips the call
                    // when the dataset returns no references.
                    var rowReferences = ds.GetRowsReferences();
                    if (rowReferences.Count > 0)
                        modelSource.GetInstances(new AlfaInstRefArray(rowReferences));
                }
            }

            // Empty when no filter was given, when the dataset is not a tree, or when no integer
            // parent equality was found.
            return parentIDs;
        }

        private static DataShapingSelectorElement MakeSelectElement(Group gr) => new()
        {
            Key = gr.key,
            Count = gr.count
        };
    }
}
