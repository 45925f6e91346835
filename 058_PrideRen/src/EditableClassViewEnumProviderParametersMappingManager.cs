/*
 * Maps a report query's parameters to the input controls of a view, so that an enum provider's
 * query can run with values taken from those controls. InitializeMappingContext captures one entry
 * per input control, plus one entry for the data set's selection, and returns them as an opaque
 * object. Create builds a manager for a report and runs Init, which parses the query for parameter
 * names. For each name that the enum provider maps to a control in that saved context, Init stores
 * a copy of that control's entry. The two overrides then turn the stored entries into
 * QueryParameterMappingContext objects, and a master-object mapping takes precedence when one
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;

namespace PrideRen
{
    public class EditableClassViewEnumProviderParametersMappingManager: CustomReportExecutor
    {
        /// <summary>
        /// Describes one input source. ParamName stays unset until Init assigns it to a copy.
        /// </summary>
        private class MapEntry
        {
            internal string ParamName { get; set; }
            internal string SourceName { get; set; }
            internal bool AreWildCardStrings { get; set; }
            internal bool IsMandatory { get; set; }
            internal string ControlCaption { get; set; }
            internal string ControlType { get; set; } = String.Empty;
            internal AlfaValueType ControlDefinedValueType { get; set; } = AlfaValueType.Unknown;
            internal AlfaValue ControlValue { get; set; }

            /// <summary>
            /// MemberwiseClone already copies the strings, flags and enums. ControlValue is
            /// replaced with GetCopy so that the copy does not share a value object with the saved
            /// context. A null value stays null.
            /// </summary>
            internal MapEntry Copy()
            {
                var x = (MapEntry)this.MemberwiseClone();
                x.ControlValue = ControlValue?.GetCopy();
                return x;
            }
        }

        /// <summary>
        /// Lets callers hold the captured entries as a plain object and pass them back to Create
        /// later.
        /// </summary>
        private class MappingContext
        {
            internal ICollection<MapEntry> MapEntries { get; set;}
        }

        public static object InitializeMappingContext(AlfaView aView, AlfaDataSet aSourceObjectDataSet)
        {
            // Values are read from the view when ToArray runs, so the context is a snapshot taken
            // at this call. It is not re-read when Init runs. Grouping again by SourceName keeps
            // source names unique under ParameterNamesComparer, which Init's ToDictionary relies
            // on.
            var mapEntries = GetInputSources(aView, new AlfaRefCValue(aSourceObjectDataSet.Selection)).GroupBy(e => e.SourceName, ParameterNamesComparer)
                                                                                   .Select(g => g.First())
                                                                                   .ToArray();
            return new MappingContext { MapEntries = mapEntries };
        }

        private static MappingContext GetMappingContext(object aSavedContext)
        {
            // Returns null for a null argument or an object of any other type, and Init then
            // treats the saved context as having no entries.
            return aSavedContext as MappingContext;
        }

        private readonly AlfaModelSource _ms;
        private string _sqlText;
        /// <summary>
        /// Keyed by query parameter name. Only parameters that resolved to a saved entry are
        /// present.
        /// </summary>
        private Dictionary<string, MapEntry> _map;

        private
        EditableClassViewEnumProviderParametersMappingManager(AlfaModelSource aMs, AlfaReport aReport):
            base(aMs, AlfaDbRestrictedUserType.Report, aReport)
        {
            _ms = aMs;
            _sqlText = aReport.Query;
            // Uses the same comparer as every other name lookup in this class, so names match
            // consistently.
            _map = new Dictionary<string, MapEntry>(ParameterNamesComparer);
        }

        /// <summary>
        /// Source name of the pseudo-entry that carries the data set's selection as a reference
        /// value.
        /// </summary>
        private const string SelectionParameterName = ":SELECTION";

        private static IEnumerable<MapEntry> GetInputSources(AlfaView aView, AlfaValue aSelection)
        {
            // AreWildCardStrings can be true only for "Edit" controls whose definition allows
            // wildcards. IsMandatory is true only when Presence is Always. The selection entry is
            // appended last.
            var res = aView.TraverseControls()
                           .Where(c => c.IsInputControl)
                           .Select(c => new MapEntry {
                                                       SourceName              = c.Name, 
                                                       AreWildCardStrings      = c.ControlDef.AllowWildCard && (c.Type == "Edit"),
                                                       ControlType             = c.Type,
                                                       ControlDefinedValueType = c.ControlDef.ValueType,
                                                       IsMandatory             = (c.ControlDef.Presence == QuanoLix.PropPresence.Always),
                                                       ControlCaption          = c.Caption,
                                                       ControlValue            = aView.GetCntxValue(c.Name)})
                           .Concat(new MapEntry {SourceName              = SelectionParameterName, 
                                                 ControlType             = "CheckedComboBox",
                                                 ControlDefinedValueType = AlfaValueType.Reference,
                                                 ControlValue            = aSelection}.ToEnumerable());
            // Keeps the first entry for each name. A control whose name equals ":SELECTION" under
            // the comparer therefore wins over the selection entry.
            return res.GroupBy(e => e.SourceName, ParameterNamesComparer).Select(g => g.First());
        }

        public static IEnumerable<string> GetInputSourceNamesFromDefs(AlfaViewDef aViewDef)
        {
            // Control names are sorted, and the selection name is appended after the sorted list
            // rather than sorted with it.
            return aViewDef.TraverseControlDefs()
                           .Where(c => c.IsInputControl)
                           .Select(c => c.Name)
                           .OrderBy(n => n)
                           .Concat(SelectionParameterName.ToEnumerable());
        }

        private static IEnumerable<string> GetDistinctParamNames(IEnumerable<string> aSource)
        {
            return aSource.GroupBy(s => s, ParameterNamesComparer).Select(g => g.First());
        }

        public static IEnumerable<string> GetParameterNames(string aQueryText, AlfaModelSource aMs)
        {
            // The query text chooses the parser: AQL text goes through the query object, anything
            // else through the native SQL parser. In both cases duplicate names are dropped.
            return AlfaSqlParser.IsAQL(aQueryText) ? GetDistinctParamNames(GetAQLPartameterNames(aQueryText, aMs)) :
                                                     GetDistinctParamNames(GetNativeSQLPartameterNames(aQueryText, aMs));
        }

        private static IEnumerable<string> GetAQLPartameterNames(string aQueryText, AlfaModelSource aMs)
        {
            var sqlq = AlfaSqlParser.GetParser(aQueryText, aMs).CreateQuery(aQueryText);
            // Match case is turned off on the search root before the class name is taken from it.
            sqlq.SearchRoot.SetMatchCase(false);

            // For a standard query the search root name is the class name. Otherwise the root name
            // is treated as an alias and looked up in ClassAliasList.
            string className = sqlq.IsStandardQuery ? sqlq.SearchRoot.Name : (string)sqlq.ClassAliasList[sqlq.SearchRoot.Name];

            var sourceClass = aMs.FindClassByName(className);
            if (sourceClass == null)
                throw new AlfaSolutionException(Tr.Translate("Class") + ": \"" + className + "\" " + Tr.Translate("not found."));

            // The search root is prepared against the resolved class before parameter names are
            // collected from the query.
            sqlq.PrepareSearchRoot(sourceClass);

            var parameterNames = new AlfaStrArray();
            sqlq.GetParameterNames(parameterNames);

            return parameterNames.AsEnumerable();
        }

        private static IEnumerable<string> GetNativeSQLPartameterNames(string aQueryText, AlfaModelSource aMs)
        {
            var sql = new AlfaNativeSql(aQueryText);
            var parser = new NativeSqlParser(aMs);
            parser.Parse(sql.Statement, false);
            return parser.GetParams().Select(p => p.Name);
        }

        private void Init(EditableClassViewReportDef.EditableClassViewEnumProvider anEnumProvider, object aSavedMappingContext)
        {
            // The map is rebuilt from scratch on each call.
            _map.Clear();
            var mappingContext = GetMappingContext(aSavedMappingContext);
            // With no usable saved context the lookup is empty, so every parameter is left
            // unmapped.
            var mapEntriesSource = (mappingContext != null) 
                                   ? mappingContext.MapEntries.ToDictionary(e => e.SourceName, ParameterNamesComparer) 
                                   : new Dictionary<string, MapEntry>(ParameterNamesComparer);

            // A parameter is left out of _map when the provider has no mapping for it, when the
            // mapped control name is empty, or when that control is not in the saved context. The
            // overrides then produce nothing for it.
            foreach (var paramName in GetParameterNames(_sqlText, _ms).Distinct(ParameterNamesComparer))
            {
                var paramMapping = anEnumProvider.GetMappingForParameter(paramName);
                MapEntry entry;
                if ((paramMapping != null) && (!paramMapping.InputControlName.IsEmptyOrNull()) && mapEntriesSource.TryGetValue(paramMapping.InputControlName, out entry))
                {
                    // Each parameter gets its own copy. For example, two parameters mapped to the
                    // same control end up with two separate entries and two separate values.
                    entry = entry.Copy();
                    entry.ParamName = paramName;
                    _map.Add(paramName, entry);
                }
            }
        }

        /// <summary>
        /// The constructor is private, so this is the only way to get a manager, and it guarantees
        /// that Init runs before the overrides use _map.
        /// </summary>
        public static EditableClassViewEnumProviderParametersMappingManager Create(AlfaModelSource aMs, AlfaReport aReport, EditableClassViewReportDef.EditableClassViewEnumProvider anEnumProvider, object aSavedMappingContext)
        {
            var mapper = new EditableClassViewEnumProviderParametersMappingManager(aMs, aReport);
            mapper.Init(anEnumProvider, aSavedMappingContext);
            return mapper;
        }

        /// <summary>
        /// Walks every parameter name of every AQL parameter. A name that occurs in several
        /// parameters yields a mapping each time.
        /// </summary>
        protected override IEnumerable<QueryParameterMappingContext> PrepareAQLParameterMappings(AlfaView aView, IEnumerable<AlfaQueryParam> aParameters, AlfaReference aMasterReference)
        {
            foreach (var p in aParameters)
                foreach (string parameterName in p.Parameters)
                {
                    var mappingContext = TryCreatingMasterObjectParamMapping(parameterName, aMasterReference);
                    // A mapping from TryCreatingMasterObjectParamMapping is used first. Otherwise
                    // the parameter needs an entry in _map with a non-empty SourceName. For the
                    // hint, wildcard handling takes precedence over the mask: an entry with
                    // AreWildCardStrings true on a parameter with IsMandateMask true gets
                    // WildCardIfInputString.
                    if (mappingContext != null)
                        yield return mappingContext;
                    else if (_map.TryGetValue(parameterName, out var e) && !e.SourceName.IsEmptyOrNull())
                        yield return new QueryParameterMappingContext {
                                                                        ParameterName           = parameterName,
                                                                        ControlCaption          = e.ControlCaption,
                                                                        IsValueMandatory        = e.IsMandatory,
                                                                        ParameterValue          = e.ControlValue,
                                                                        ProcessingHint          = e.AreWildCardStrings ? ParameterProcessingHint.WildCardIfInputString
                                                                                                                       : (p.IsMandateMask ? ParameterProcessingHint.MandateMask
                                                                                                                                          : ParameterProcessingHint.None),
                                                                        SourceControlType       = e.ControlType,
                                                                        SourceControlDefinedValueType = e.ControlDefinedValueType};
                }
        }

        protected override IEnumerable<QueryParameterMappingContext> PrepareNativeSQLParamMappings(AlfaView aView, IEnumerable<NativeSqlParam> aParams, AlfaReference aMasterReference)
        {
            // Native parameters are reduced to the first occurrence of each name, so each name
            // yields at most one mapping.
            foreach (var p in aParams.GroupBy(p => p.Name, ParameterNamesComparer).Select(g => g.First()))
            {
                var paramName = p.Name;
                var mappingContext = TryCreatingMasterObjectParamMapping(paramName, aMasterReference);
                // System parameters can still receive a master-object mapping, but they are never
                // mapped to a control entry. The hint is chosen the same way as in the AQL
                // override.
                if (mappingContext != null)
                    yield return mappingContext;
                else if (!p.IsSystemParameter && _map.TryGetValue(paramName, out var e) && !e.SourceName.IsEmptyOrNull())
                    yield return new QueryParameterMappingContext {
                                                                    ParameterName           = paramName,
                                                                    ControlCaption          = e.ControlCaption,
                                                                    IsValueMandatory        = e.IsMandatory,
                                                                    ParameterValue          = e.ControlValue,
                                                                    ProcessingHint          = e.AreWildCardStrings ? ParameterProcessingHint.WildCardIfInputString
                                                                                                                   : (p.IsMandateMask ? ParameterProcessingHint.MandateMask
                                                                                                                                      : ParameterProcessingHint.None),
                                                                    SourceControlType       = e.ControlType,
                                                                    SourceControlDefinedValueType = e.ControlDefinedValueType};
            }
        }

    }
}
