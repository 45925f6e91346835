/*
 * Turns a presentation object's query text into an executed report data set, using either an AQL
 * path or a native SQL path. Both paths map each query parameter to a
 * QueryParameterMappingContext. They do this by finding the filter control whose SQL parameter
 * name matches, preferring the hosting view, or by reading a context value when no control
 * matches. The mapping's ProcessingHint then decides how the value is rendered: master object
 * reference, context-only value such as BASES, mandate mask, wildcard text or plain control value.
 * Parameter names compare with one leading '@' or ':' ignored and letter case ignored. The class
 * also builds control user hints and navigate-to-report events.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.GlobalFilterParams;

namespace PrideRen
{
    public partial class CustomReportExecutor : GeneralQueryExecutor
    {
        private static readonly char[] _parameterPrefixes = new[] { '@', ':' };
        public static readonly IEqualityComparer<string> ParameterNamesComparer = new TextualParamNamesComparer();

        public static string TextualParamName(string aName)
        {
            if (aName.IsEmptyOrNull())
            {
                return aName;
            }
            if (_parameterPrefixes.Contains(aName[0]))
            {
                return aName.Substring(1);
            }
            return aName;
        }

        /// <summary>
        /// Per-parameter record produced by the Prepare methods and consumed by
        /// ProcessAQLParameters, ProcessNativeSQLParameters and the two Convert methods.
        /// ParameterValue is not fixed: the BASES branches overwrite it with the global value or a
        /// subselect string before it is rendered.
        /// </summary>
        protected class QueryParameterMappingContext
        {
            public string ParameterName { get; set; }

            public string? ControlCaption { get; set; }

            public AlfaValue? ParameterValue { get; set; }

            public string? SourceControlType { get; set; }

            /// <summary>
            /// In the AQL path this comes from the control definition's ValueType, then the value's
            /// own type, then Unknown. In the native path a matching class property's type can
            /// replace it. Only ConvertAlfaValueToSQLParamValue reads it, to decide whether a value
            /// is quoted.
            /// </summary>
            public AlfaValueType SourceControlDefinedValueType { get; set; }

            public ParameterProcessingHint ProcessingHint { get; set; }

            /// <summary>
            /// True when the control definition's Presence is Always. If the converted value then
            /// comes out empty, both Process methods throw an AlfaSolutionException naming
            /// ControlCaption instead of dropping the parameter.
            /// </summary>
            public bool IsValueMandatory { get; set; }
        }

        /// <summary>
        /// Tells the Process and Convert methods which rendering rule to apply. When the Prepare
        /// methods choose a hint, MasterObjectReference is tested first, ContextOnlyValue applies
        /// when no filter control matches, and MandateMask takes precedence over
        /// WildCardIfInputString.
        /// </summary>
        protected enum ParameterProcessingHint
        {
            None,
            /// <summary>
            /// Text from an Edit control is wrapped with wildcards when it contains none already.
            /// </summary>
            WildCardIfInputString,
            /// <summary>
            /// Reference selections from checked controls are turned into a mask by
            /// GetMandateMaskFromReferences instead of being joined as a list.
            /// </summary>
            MandateMask,
            /// <summary>
            /// Set only for a parameter named MASTEROBJECT; its value is always an AlfaRefValue,
            /// which the Process methods cast without checking.
            /// </summary>
            MasterObjectReference,
            /// <summary>
            /// No filter control matched the name, so the value comes from the view context or, for
            /// BASES, from the view's Globals.
            /// </summary>
            ContextOnlyValue,
        }

        #region Internal classes, TextualParamNamesComparer, etc.

        /// <summary>
        /// Equals strips one prefix from each name and compares with invariant-culture
        /// case-insensitive rules. GetHashCode hashes the stripped name, so prefixed and unprefixed
        /// spellings land together in the set and dictionary that use ParameterNamesComparer.
        /// </summary>
        private class TextualParamNamesComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return string.Equals(TextualParamName(x), TextualParamName(y), StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                // A null name is hashed as an empty string, so null keys do not throw here.
                obj ??= string.Empty;

                return TextualParamName(obj).GetHashCode();
            }
        }

        #endregion

        #region Background Tasks

        /// <summary>
        /// Adapts a running Task and its CancellationTokenSource to IRunningTaskProxy. Both
        /// properties must be assigned before CancelTask or Stop is called, because neither method
        /// checks them for null.
        /// </summary>
        class ExecutingQueryProxy : IRunningTaskProxy
        {
            internal Task Task { get; set; }

            public CancellationTokenSource TokenSource { get; set; }

            /// <summary>
            /// Signals the token first and only then waits zero milliseconds using that same token.
            /// Waiting on an already cancelled token raises OperationCanceledException, and this
            /// and any other exception are logged under Jobs and swallowed. The method reports true
            /// whether or not the task actually stopped.
            /// </summary>
            public bool CancelTask()
            {
                try
                {
                    TokenSource.Cancel();
                    Task.Wait(0, TokenSource.Token);
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.Jobs, "CheckAsyncTask-CancelTask:", e);
                }

                return true;
            }

            public double GetTaskProgress()
            {
                // No progress is tracked for these tasks, so callers always see zero.
                return 0;
            }

            /// <summary>
            /// Stop disposes the token source without cancelling it first. Any failure is logged
            /// and the result is still true, so callers that need the task to end should call
            /// CancelTask before Stop.
            /// </summary>
            public bool Stop()
            {
                try
                {
                    TokenSource.Dispose();
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.Jobs, "AsyncTask-Dispose:", e);
                }
                return true;
            }
        }

        #endregion
        /// <summary>
        /// Read only in ExecuteNativeQuery. When row references were taken from the first column,
        /// that column is removed after the instructions run, unless this property is set to false.
        /// </summary>
        public bool RemoveRefColumn { get; set; } = true;

        public CustomReportExecutor(AlfaModelSource aMS) : base(aMS)
        {
        }

        /// <summary>
        /// The restricted-user object type and the optional object are handed to the base
        /// constructor. ExecuteNativeQuery later obtains a database-specific model source from
        /// dbRestrObjType and dbRestrObj.
        /// </summary>
        public CustomReportExecutor(AlfaModelSource aMS, AlfaDbRestrictedUserType objType, IAlfaDbRestrictedObject obj = null) : base(aMS, objType, obj)
        {
        }

        protected static QueryParameterMappingContext TryCreatingMasterObjectParamMapping(string aParamName, AlfaReference aMasterReference)
        {
            if (!ParameterNamesComparer.Equals("MASTEROBJECT", aParamName))
            {
                return null;
            }
            var aref = AlfaReference.IsNullOrEmpty(aMasterReference) ? new AlfaReference(9999, 1, 0) : aMasterReference;

            return new QueryParameterMappingContext
                   {
                       ParameterName = aParamName,
                       ProcessingHint = ParameterProcessingHint.MasterObjectReference,
                       ParameterValue = new AlfaRefValue(aref)
                   };
        }

        #region AQL Params

        /// <summary>
        /// The master object check runs first, so a MASTEROBJECT parameter never reaches the
        /// control lookup. Without a matching control, the context string for the parameter name is
        /// wrapped in an AlfaStrValue, so later steps can call ToString on it. With a control, the
        /// value is read from the context under the control's name rather than the parameter name.
        /// </summary>
        private QueryParameterMappingContext CreateAQLParameterMapping(AlfaView aView, string paramName, AlfaReference aMasterReference, bool bIsMandateMask)
        {
            var lretVal = TryCreatingMasterObjectParamMapping(paramName, aMasterReference);

            if (lretVal != null)
            {
                return lretVal;
            }

            var (filterView, filterControl) = GetFilterViewAndControl(aView, paramName);

            if (filterControl == null)
            {
                return new QueryParameterMappingContext
                       {
                           ParameterName = paramName,
                           ParameterValue = new AlfaStrValue(filterView.GetCntxStrValue(paramName)),
                           ProcessingHint = ParameterProcessingHint.ContextOnlyValue
                       };
            }

            // Wildcards need both the executor-level bAutoWildCard flag and a control definition
            // that allows them. A missing ControlDef counts as not allowed.
            var isWildCardParameter = bAutoWildCard && filterControl.ControlDef?.AllowWildCard == true;

            var parameter = filterView.GetCntxValue(filterControl.Name);

            return new QueryParameterMappingContext
                   {
                       ParameterName = paramName,
                       ParameterValue = parameter,
                       ProcessingHint = bIsMandateMask
                           ? ParameterProcessingHint.MandateMask
                           : isWildCardParameter
                               ? ParameterProcessingHint.WildCardIfInputString
                               : ParameterProcessingHint.None,
                       SourceControlType = filterControl.Type,
                       SourceControlDefinedValueType = filterControl.ControlDef?.ValueType ?? parameter?.Type ?? AlfaValueType.Unknown,
                       ControlCaption = filterControl.Caption ?? string.Empty,
                       IsValueMandatory = filterControl.ControlDef.Presence == PropPresence.Always
                   };
        }

        /// <summary>
        /// The hosting view is searched first, and when it holds the control that view is returned
        /// with it. Otherwise aView is searched and returned even when the control stays null, and
        /// callers treat that case as a context-only value read from aView.
        /// </summary>
        private (AlfaView ctrlView, AlfaControl ctrl) GetFilterViewAndControl(AlfaView aView, string paramName)
        {
            AlfaControl filterCtrl = null;
            //Check if the obj view represents a standard filter wrapper
            if (aView.HostingView != null)
            {
                filterCtrl = aView.HostingView.FindControlBySqlParamName(paramName);
            }
            AlfaView filterView = filterCtrl != null ? aView.HostingView : aView;
            if (filterCtrl == null)
            {
                filterCtrl = filterView.FindControlBySqlParamName(paramName);
            }

            return (filterView, filterCtrl);
        }

        protected virtual IEnumerable<QueryParameterMappingContext> PrepareAQLParameterMappings(AlfaView aView, IEnumerable<AlfaQueryParam> aParameters, AlfaReference aMasterReference)
        {
            ISet<string> alreadyProcessedParamNames = new HashSet<string>(ParameterNamesComparer);

            foreach (var param in aParameters)
            {
                foreach (var paramName in param.Parameters.Where(pn => !alreadyProcessedParamNames.Contains(pn)))
                {
                    alreadyProcessedParamNames.Add(paramName);

                    var paramMapping = CreateAQLParameterMapping(aView, paramName, aMasterReference, param.IsMandateMask);
                    yield return paramMapping;
                }
            }
        }

        /// <summary>
        /// Collects rendered values into a NameValueCollection and applies them in a single
        /// SetParameters call at the end. A parameter whose value renders empty is removed from the
        /// query instead of being bound, unless its control is mandatory, in which case an
        /// exception is thrown.
        /// </summary>
        public void ProcessAQLParameters(AlfaSqlQuery aSqlQuery, AlfaView aView, AlfaReference aBaseRef, AlfaReference aMasterObjectRef)
        {
            var queryParams = new NameValueCollection();

            foreach (var paramMapping in PrepareAQLParameterMappings(aView, aSqlQuery.GetParameters(), aMasterObjectRef))
            {
                var phint = paramMapping.ProcessingHint;
                var paramName = paramMapping.ParameterName;
                var paramVal = paramMapping.ParameterValue;

                if (phint == ParameterProcessingHint.MasterObjectReference)
                {
                    // The master reference goes in as its reference string; these mappings never
                    // reach the converter.
                    queryParams.Add(paramName, ((AlfaRefValue)paramMapping.ParameterValue).Datum.ToRefString());
                    continue;
                }

                if (phint == ParameterProcessingHint.ContextOnlyValue)
                {
                    // BASES is matched by plain string equality, so only the exact spellings
                    // "@BASES" and ":BASES" take this branch. Any other context parameter keeps
                    // its context string.
                    string ParameterValuestr = "";

                    if (paramName == "@BASES" || paramName == ":BASES")
                    {
                        var bsval = aView.Globals[paramName];
                        var bases = bsval as AlfaRefCValue;
                        if (bases != null)
                        {
                            // An empty or missing list is replaced by one holding only
                            // AlfaReference.Empty, so the temporary table query is always built
                            // from at least one entry. Item1 of the result is used as the table
                            // name in a subselect that becomes the parameter text. Item2 is stored
                            // as pre-query text, and HasTmpBases is set on the query.
                            if (aSqlQuery.UseTmpForBasesParam)
                            {
                                AlfaRefArray BasesToQ = bases.Datum;
                                if (BasesToQ == null || BasesToQ.Count == 0)
                                {
                                    BasesToQ = new AlfaRefArray();
                                    BasesToQ.Add(AlfaReference.Empty);
                                }

                                var resultTuple = ms.DB.GetTemporaryTableQuery(BasesToQ, false);
                                string tmpquery = resultTuple.Item2.ToString();
                                ParameterValuestr = " SELECT VALUE FROM  "+ resultTuple.Item1 + " ";

                                paramMapping.ParameterValue = new AlfaStrValue(ParameterValuestr);
                                paramVal = paramMapping.ParameterValue;

                                aSqlQuery.HasTmpBases = true;
                                aSqlQuery.BasesParamTmpPreQueryText = tmpquery;

                            }
                            else
                            {
                                // Without a temporary table, the mapping takes the raw global
                                // value and the parameter text becomes the collection's IN-clause
                                // string.
                                paramMapping.ParameterValue = (AlfaValue)bsval;
                                paramVal = (AlfaValue)bsval;
                                ParameterValuestr = bases.ToSqlInClauseString();
                            }

                        }
                    }

                    // Reached for non-BASES context values, and for BASES when the global is not
                    // an AlfaRefCValue; the value's ToString is used as the text.
                    if (String.IsNullOrEmpty(ParameterValuestr))
                        ParameterValuestr = paramVal.ToString();


                    // Blank context text removes the parameter's items from the query rather than
                    // binding an empty value.
                    if (ParameterValuestr.HasContent())
                    {
                        queryParams.Add(paramName, ParameterValuestr);
                    }
                    else
                    {
                        aSqlQuery.RemoveItemsByParameter(paramName);
                    }
                }
                else
                {
                    // Control-backed values go through ConvertAlfaValueToAQLParamValue. An empty
                    // result removes the items, or throws first when the control is mandatory.
                    var paramValue = ConvertAlfaValueToAQLParamValue(paramMapping);

                    if (paramValue.HasContent())
                    {
                        queryParams.Add(paramName, paramValue);
                    }
                    else
                    {
                        if (paramMapping.IsValueMandatory)
                        {
                            throw new AlfaSolutionException(Tr.Translate("Search value for " + paramMapping.ControlCaption + " must be defined."));
                        }
                        aSqlQuery.RemoveItemsByParameter(paramName);
                    }
                }
            }

            // SetParameters is skipped entirely when every parameter was removed or nothing was
            // collected.
            if (queryParams.Count > 0)
            {
                aSqlQuery.SetParameters(queryParams, true);
            }
        }

        #region Parse errors handling

        /// <summary>
        /// The steps run in a fixed order: object preprocessing, parametrizing with the base and
        /// context references, parsing, resolving the search root's class, PrepareSearchRoot, then
        /// mandates, record limit and parameters. A query without a search root, or whose class
        /// cannot be found, raises a PrideRenException instead of returning.
        /// </summary>
        public AlfaSqlQuery CreateBriritorQuery(AlfaPresentationObject anObject, string anSql, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            anSql = anObject.PreprocessQuery(anSql);

            AlfaView lview = null;
            // A view uses itself; any other presentation object uses its View for control and
            // context lookups.
            if (anObject is AlfaView)
                lview = (AlfaView)anObject;
            else
                lview = anObject.View;

            anSql = AlfaSql.GetParametrizedSql(ms, anSql, aBaseRef, aContextRef);

            var lsqlParser = AlfaSqlParser.GetParser(anSql, ms);

            var lSqlQuery = lsqlParser.CreateQuery(anSql);

            if (lSqlQuery == null || lSqlQuery.SearchRoot == null)
            {
                throw new PrideRenException(Tr.Translate("An error has occurred in initializing the Briritor query. Please try to run the Briritor query again."));
            }

            AlfaClass lClass = null;
            // A standard query names the class directly in its search root. Otherwise the root
            // name is an alias, looked up in ClassAliasList to get the class name.
            if (lSqlQuery.IsStandardQuery)
            {
                lClass = ms.FindClassByName(lSqlQuery.SearchRoot.Name);
            }
            else
            {
                lClass = ms.FindClassByName((string)lSqlQuery.ClassAliasList[lSqlQuery.SearchRoot.Name]);
            }

            if (lClass == null)
            {
                throw new PrideRenException(string.Format(Tr.Translate("Class {0} has not been found."), lSqlQuery.SearchRoot.Name));
            }

            lSqlQuery.PrepareSearchRoot(lClass);

            lSqlQuery.Mandates = ms.Context.UserMandateMask;
            lSqlQuery.MaxRecCount = maxRecCount;

            // Parameters are bound only after the search root is prepared and mandates and the
            // record limit are set. Case-insensitive matching and AutoDSInfo are turned on
            // afterwards.
            ProcessAQLParameters(lSqlQuery, lview, aBaseRef, anObject.MasterReference);

            lSqlQuery.SearchRoot.SetParameterMatchCase(false);

            lSqlQuery.AutoDSInfo = true;

            return lSqlQuery;
        }

        /// <summary>
        /// Renders a control value as AQL text. Null or empty values, control types not listed, and
        /// value types a branch does not accept all return an empty string, which
        /// ProcessAQLParameters treats as no value. For Edit, dates, date-times, reals and currency
        /// are used as they are; other text is wrapped only when wildcards are allowed and it has
        /// no '*', so "abc" becomes "*abc*" while "ab*" stays.
        /// </summary>
        protected string ConvertAlfaValueToAQLParamValue(QueryParameterMappingContext aParamCtx)
        {
            AlfaValue aVal = aParamCtx.ParameterValue;
            string sControlType = aParamCtx.SourceControlType;
            bool bAllowWildCard = aParamCtx.ProcessingHint == ParameterProcessingHint.WildCardIfInputString;
            bool bMandateMask = aParamCtx.ProcessingHint == ParameterProcessingHint.MandateMask;

            if (AlfaValue.IsNullOrEmpty(aVal))
                return string.Empty;


            string s = string.Empty;

            AlfaValueType aValType = aVal.Type;
            switch (sControlType)
            {
                case ControlTypeNames.Edit:

                    if (aValType == AlfaValueType.Date ||
                        aValType == AlfaValueType.DateTime ||
                        aValType == AlfaValueType.Real ||
                        aValType == AlfaValueType.Currency)

                    {
                        s = aVal.ToString();
                        break;
                    }

                    s = aVal.ToString();
                    if (bAllowWildCard && !string.IsNullOrEmpty(s) && s.IndexOf("*") == -1)
                        s = "*" + s + "*";
                    break;

                // Only a Boolean value yields "true" or "false"; any other type leaves the result
                // empty.
                case ControlTypeNames.CheckBox:
                    if (aValType != AlfaValueType.Boolean)
                        break;

                    if (((AlfaBoolValue)aVal).Datum)
                        s = "true";
                    else
                        s = "false";
                    break;

                // A reference renders through ToString unless it is empty. A string renders as it
                // is. Any other value type gives an empty result.
                case ControlTypeNames.ComboBox:
                case ControlTypeNames.RadioButtonGroup:
                    if (aValType == AlfaValueType.Reference)
                    {
                        AlfaReference ref_ = ((AlfaRefValue)aVal).Datum;
                        if (ref_.IsEmpty)
                            break;

                        s = ref_.ToString();
                        break;
                    }

                    if (aValType == AlfaValueType.String)
                        s = aVal.ToString();

                    break;

                case ControlTypeNames.CheckedComboBox:
                case ControlTypeNames.CheckedListBox:
                    // References become either a mandate mask or a comma list of ToRefString
                    // values with empty references skipped. String arrays are trimmed and blank
                    // entries dropped, so [" a ", " ", "b"] becomes "a,b". A single string is
                    // loaded through AlfaStrArray.Set and cleaned the same way.
                    if (aValType == AlfaValueType.Reference || aValType == AlfaValueType.ReferenceArray)
                    {
                        AlfaRefArray refArray = aVal.GetReferences();
                        if (bMandateMask)
                        {
                            s = GetMandateMaskFromReferences(refArray, ms);
                            break;
                        }

                        s = string.Join(",", refArray.Where(r => !r.IsEmpty).Select(r => r.ToRefString()));
                        break;
                    }

                    if (aValType == AlfaValueType.StringArray)
                    {
                        AlfaStrArray array = ((AlfaStrCValue)aVal).Datum;
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim()).Where(s2 => s2.HasContent()));
                        break;
                    }

                    if (aValType == AlfaValueType.String)
                    {
                        AlfaStrArray array = new AlfaStrArray();
                        array.Set(aVal.ToString());
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim()).Where(s2 => s2.HasContent()));

                        break;
                    }

                    if (aValType == AlfaValueType.String)
                    {
                        AlfaStrArray array = new AlfaStrArray(((AlfaStrValue)aVal).Datum, ',');
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim()).Where(s2 => s2.HasContent()));
                    }

                    break;

                // Only a non-empty reference produces text. Other value types keep ref2 empty and
                // give an empty result.
                case ControlTypeNames.EditSearch:
                    AlfaReference ref2 = AlfaReference.Empty;
                    if (aValType == AlfaValueType.Reference)
                    {
                        ref2 = ((AlfaRefValue)aVal).Datum;
                    }

                    if (ref2.IsEmpty)
                        break;

                    s = ref2.ToString();
                    break;
                // Same rule as EditSearch: a non-empty reference renders through ToString,
                // anything else renders empty.
                case ControlTypeNames.RoleEditSearch:
                    AlfaReference ref3 = AlfaReference.Empty;
                    if (aValType == AlfaValueType.Reference)
                    {
                        ref3 = ((AlfaRefValue)aVal).Datum;
                    }

                    if (!ref3.IsEmpty)
                    {
                        s = ref3.ToString();
                    }
                    break;
            }
            return s;
        }

        #endregion

        #endregion

        #region Native SQL Params

        /// <summary>
        /// Lazy iterator over parameters the caller has already de-duplicated. The master object
        /// check comes first. System parameters other than BASES are skipped and so keep whatever
        /// the parser gave them. When no control matches, the raw context value for the parameter
        /// name is kept as it is, unlike the AQL path, which wraps it as a string.
        /// </summary>
        protected virtual IEnumerable<QueryParameterMappingContext> PrepareNativeSQLParamMappings(AlfaView aView, IEnumerable<NativeSqlParam> aParams, AlfaReference aMasterReference)
        {
            foreach (var param in aParams)
            {
                var paramName = param.Name;

                var paramMapping = TryCreatingMasterObjectParamMapping(paramName, aMasterReference);

                if (paramMapping != null)
                {
                    yield return paramMapping;
                    continue;
                }

                if (param.IsSystemParameter && !param.IsBasesParameter)
                {
                    continue;
                }

                var (filterView, filterControl) = GetFilterViewAndControl(aView, paramName);

                if (filterControl == null)
                {
                    var parameterMapping = new QueryParameterMappingContext
                                           {
                                               ParameterName = paramName,
                                               ParameterValue = filterView.GetCntxValue(paramName),
                                               ProcessingHint = ParameterProcessingHint.ContextOnlyValue
                                           };
                    yield return parameterMapping;
                    continue;
                }

                // The control's declared type is the default. A property of the parameter's class
                // replaces it, unless the name starts with "@NSQL_" or the property is "REFSTR",
                // so quoting follows the column being compared.
                AlfaValueType aValueType = filterControl.ControlDef.ValueType;

                var cls = ms.FindClassByName(param.ClassName);

                // The property lookup happens only when the class resolves, and a missing property
                // leaves the control's type in place.
                if (cls != null && !param.Name.StartsWith("@NSQL_") && !"REFSTR".Equals(param.PropertyName))
                {
                    var prop = cls.GetProperty(param.PropertyName);
                    if (prop != null)
                    {
                        aValueType = prop.Type;
                    }
                }

                var isWildCardParameter = bAutoWildCard && filterControl.ControlDef?.AllowWildCard == true;

                var parameterMap = new QueryParameterMappingContext
                                   {
                                       ParameterName = paramName,
                                       ParameterValue = filterView.GetCntxValue(filterControl.Name),
                                       ProcessingHint = param.IsMandateMask
                                           ? ParameterProcessingHint.MandateMask
                                           : isWildCardParameter
                                               ? ParameterProcessingHint.WildCardIfInputString
                                               : ParameterProcessingHint.None,
                                       SourceControlType = filterControl.Type,
                                       SourceControlDefinedValueType = aValueType,
                                       ControlCaption = filterControl.Caption ?? string.Empty,
                                       IsValueMandatory = filterControl.ControlDef.Presence == PropPresence.Always
                                   };
                yield return parameterMap;
            }
        }

        /// <summary>
        /// Parameters are grouped under ParameterNamesComparer, and the first of each group goes
        /// into a dictionary using the same comparer, so a mapping's name finds its parameter
        /// whatever prefix or case it has. Whether the statement is a stored procedure decides the
        /// format: stored procedures receive unquoted ref strings, while ad-hoc SQL receives SQL
        /// literals.
        /// </summary>
        protected void ProcessNativeSQLParameters(AlfaNativeSql aSqlQuery, NativeSqlParser aParser, AlfaView aView, AlfaReference aBaseRef, AlfaReference aMasterObjectRef)
        {
            NativeSqlParamArray aParams = aParser.GetParams();

            IDictionary<string, NativeSqlParam> idxParams = aParams
                                                            .GroupBy(p => p.Name, ParameterNamesComparer)
                                                            .ToDictionary(g => g.Key, g => g.First(), ParameterNamesComparer);

            // Only the isStoredProcedure flag of the returned tuple is used.
            bool isStoredProc = NativeSqlParser.IsStoredProcedure(aSqlQuery.Statement).isStoredProcedure;

            // Remains empty unless a temporary table placeholder is created for BASES; it is used
            // after SetVars to rename the placeholder.
            var refstringByBasesParams = "";

            foreach (var paramMapping in PrepareNativeSQLParamMappings(aView, idxParams.Values, aMasterObjectRef))
            {
                NativeSqlParam aParam = idxParams[paramMapping.ParameterName];

                var phint = paramMapping.ProcessingHint;
                var paramName = paramMapping.ParameterName;
                var paramVal = paramMapping.ParameterValue;

                if (phint == ParameterProcessingHint.MasterObjectReference)
                {
                    var aref = ((AlfaRefValue)paramMapping.ParameterValue).Datum;
                    // Stored procedures get the ref string; plain SQL gets the reference as an SQL
                    // literal.
                    aParam.Value = isStoredProc ? aref.ToRefString() : aref.ToSqlString();
                }
                else if (phint == ParameterProcessingHint.ContextOnlyValue)
                {
                    // specific for BASES
                    if (paramName == "@BASES" || paramName == ":BASES")
                    {
                        // The view's global replaces the context value only when it actually is an
                        // AlfaValue.
                        var bsval = aView.Globals[paramName];
                        if (bsval is AlfaValue)
                        {
                            paramMapping.ParameterValue = (AlfaValue)bsval;
                            paramVal = (AlfaValue)bsval;
                        }
                    }

                    // An empty context value leaves the parameter's existing Value untouched.
                    if (!AlfaValue.IsNullOrEmpty(paramVal))
                    {
                        if (paramVal is AlfaRefCValue collection)
                        {
                            // With temporary tables, only BASES in a non-stored-procedure
                            // statement is rewritten. It gets a subselect over a fresh "TMPBASES_"
                            // plus GUID name, and the collection is loaded with CreateDataTable.
                            // Other collections under this option keep their Value.
                            if (aSqlQuery.UseTmpForBasesParam)
                            {
                                    //@BASES and @References IN/NOT IN is specific case
                                if((paramName == "@BASES" || paramName == ":BASES") && !isStoredProc )
                                {
                                    refstringByBasesParams = "TMPBASES_" + AlfaGuid.New();
                                    aParam.Value = " SELECT REFSTR FROM " + refstringByBasesParams + " ";

                                    aSqlQuery.HasTmpBases = true;
                                    aSqlQuery.CreateDataTable(collection);
                                }
                            }
                            else
                            {
                                // Without temporary tables, any reference collection is inlined as
                                // an IN-clause string.
                                aParam.Value = collection.ToSqlInClauseString();
                            }
                        }
                        else if (paramVal is AlfaDateTimeValue dtv)
                        {
                            // Context dates are formatted with the en-GB short date pattern, day
                            // before month, and then passed through GetSqlString and quoted as an
                            // N'' literal.
                            var dtStr = dtv.Datum.ToString("d", new CultureInfo("en-GB"));
                            aParam.Value = "N'" + AlfaSql.GetSqlString(dtStr) + "'";
                        }
                        else
                        {
                            aParam.Value = "N'" + AlfaSql.GetSqlString(paramVal.ToString()) + "'";
                        }
                    }
                    continue;
                }
                else
                {
                    // Control-backed value. A mandatory control with an empty result throws before
                    // any assignment is made.
                    var paramValue = ConvertAlfaValueToSQLParamValue(paramMapping, isStoredProc);

                    if (paramMapping.IsValueMandatory && paramValue.IsEmptyOrNull())
                    {
                        throw new AlfaSolutionException(Tr.Translate("Search value for " + paramMapping.ControlCaption + " must be defined."));
                    }

                    // For stored procedures, a value is written only when the converted value is
                    // non-blank and the parameter's Value is still blank, so a value already
                    // present is kept. For plain SQL the converted value always overwrites, even
                    // when it is empty.
                    if (isStoredProc)
                    {
                        // let the Instructions overwrite the parameter value, if any
                        if (!string.IsNullOrWhiteSpace(paramValue) && !string.IsNullOrEmpty(paramValue)
                                                        && (string.IsNullOrWhiteSpace(aParam.Value) || string.IsNullOrEmpty(aParam.Value)))
                            aParam.Value = paramValue;
                    }
                    else
                    {
                        aParam.Value = paramValue;
                    }
                    
                }
            }

            // All collected values are applied to the statement together with the base and master
            // references; the placeholder rename must follow this call.
            aParser.SetVars(aSqlQuery, aParams, aBaseRef, aMasterObjectRef);

            if (aSqlQuery.HasTmpBases)
            {
                // The per-call placeholder table name is swapped for
                // AlfaNativeSql.BasesTmpTableName, the name under which ExecuteNativeQuery passes
                // the data table.
                aSqlQuery.Statement = aSqlQuery.Statement.Replace(refstringByBasesParams, AlfaNativeSql.BasesTmpTableName);
            }
        }

        /// <summary>
        /// The object preprocesses the text and it is stored in a new AlfaNativeSql. The parser
        /// reads the stored Statement, not anSql, before parameters are processed against the view
        /// and the object's master reference.
        /// </summary>
        public AlfaNativeSql CreateNativeQuery(AlfaPresentationObject anObject, string anSql, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            anSql = anObject.PreprocessQuery(anSql);
            AlfaView aView = null;
            if (anObject is AlfaView)
                aView = (AlfaView)anObject;
            else
                aView = anObject.View;
            var lnativeSql = new AlfaNativeSql();
            lnativeSql.SetText(anSql);
            var parser = new NativeSqlParser(ms);
            parser.Parse(lnativeSql.Statement, false);

            ProcessNativeSQLParameters(lnativeSql, parser, aView, aBaseRef, anObject.MasterReference);

            return lnativeSql;
        }

        /// <summary>
        /// Renders a control value as native SQL text, or as a bare value for stored procedures.
        /// Null or empty values and unhandled control or value types return an empty string. For
        /// Edit, dates and date-times use the database driver's SQL format, with single quotes
        /// trimmed for stored procedures. Reals render as they are. Text declared as Currency or
        /// Real is formatted without wildcards, and all other text goes through
        /// GetStringSQLParamValue with the wildcard setting.
        /// </summary>
        protected string ConvertAlfaValueToSQLParamValue(QueryParameterMappingContext aParamCtx, bool bStoredProc)
        {
            AlfaValue aVal = aParamCtx.ParameterValue;
            string sControlType = aParamCtx.SourceControlType;
            AlfaValueType aParamType = aParamCtx.SourceControlDefinedValueType;
            bool bAllowWildCard = aParamCtx.ProcessingHint == ParameterProcessingHint.WildCardIfInputString;
            var bMandateMask = aParamCtx.ProcessingHint == ParameterProcessingHint.MandateMask;

            if (AlfaValue.IsNullOrEmpty(aVal))
                return string.Empty;

            AlfaValueType aValType = aVal.Type;

            string s = string.Empty;

            switch (sControlType)
            {
                case ControlTypeNames.Edit:

                    if (aValType == AlfaValueType.Date)
                    {
                        DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                        if (bStoredProc)
                            s = AlfaSql.GetDateSql(dt, ms.DatabaseDriver).Trim('\'');
                        else
                            s = AlfaSql.GetDateSql(dt, ms.DatabaseDriver);
                        break;
                    }

                    if (aValType == AlfaValueType.DateTime)
                    {
                        DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                        if (bStoredProc)
                            s = AlfaSql.GetDateTimeSql(dt, ms.DatabaseDriver).Trim('\'');
                        else
                            s = AlfaSql.GetDateTimeSql(dt, ms.DatabaseDriver);
                        break;
                    }

                    if (aValType == AlfaValueType.Real)
                    {
                        s = aVal.ToString();
                        break;
                    }

                    if (aParamType == AlfaValueType.Currency || aParamType == AlfaValueType.Real)
                    {
                        s = aValType == AlfaValueType.String ? GetStringSQLParamValue(aVal.ToString(), false, bStoredProc) : aVal.ToString();
                        break;
                    }

                    s = GetStringSQLParamValue(aVal.ToString(), bAllowWildCard, bStoredProc);

                    break;

                // Boolean renders as "1" or "0" so it compares with bit columns; other value types
                // give an empty result.
                case ControlTypeNames.CheckBox:
                    if (aValType != AlfaValueType.Boolean)
                        break;

                    s = ((AlfaBoolValue)aVal).Datum ? "1" : "0";
                    break;

                case ControlTypeNames.ComboBox:
                case ControlTypeNames.RadioButtonGroup:
                    // Booleans are tested by their "true" text, case-insensitively, and turned
                    // into "1" or "0". References render without an emptiness check, so an empty
                    // reference still yields its string form.
                    if (aValType == AlfaValueType.Boolean)
                    {
                        s = aVal.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "1" : "0";
                        break;
                    }

                    if (aValType == AlfaValueType.Reference)
                    {
                        AlfaReference ref_ = ((AlfaRefValue)aVal).Datum;
                        s = bStoredProc ? ref_.ToRefString() : ref_.ToSqlString();
                        break;
                    }

                    string strVal = aVal.ToString();
                    if (string.IsNullOrEmpty(strVal))
                        break;

                    // A reference array becomes an IN-clause string. Text with a declared string
                    // or reference type is quoted as an N'' literal except for stored procedures.
                    // Any other declared type is inserted unquoted.
                    if (aValType == AlfaValueType.ReferenceArray)
                    {
                        s = ((AlfaRefCValue)aVal).Datum.ToSqlInClauseString();
                        break;
                    }
                    if (aParamType == AlfaValueType.String || aParamType == AlfaValueType.String
                        || aParamType == AlfaValueType.StringArray || aParamType == AlfaValueType.Reference)
                    {
                        // quoted value string
                        s = bStoredProc ? strVal : "N'" + AlfaSql.GetSqlString(strVal) + "'";
                        break;
                    }

                    s = strVal;
                    break;

                case ControlTypeNames.CheckedComboBox:
                case ControlTypeNames.CheckedListBox:

                    // Every reference is included, with ToRefString for stored procedures or
                    // ToSqlString otherwise, unless the hint is a mandate mask. String arrays and
                    // single strings are trimmed, blank entries dropped, and each entry quoted as
                    // an N'' literal for plain SQL, so [" a ", "b"] becomes N'a',N'b'.
                    if (aValType == AlfaValueType.Reference || aValType == AlfaValueType.ReferenceArray)
                    {
                        AlfaRefArray chkReferences = aVal.GetReferences();
                        if (bMandateMask)
                        {
                            s = GetMandateMaskFromReferences(chkReferences, ms);
                            break;
                        }

                        s = string.Join(",",
                                        chkReferences.Select(r => bStoredProc ? r.ToRefString() : r.ToSqlString()));
                        break;
                    }

                    if (aValType == AlfaValueType.StringArray)
                    {
                        AlfaStrArray array = ((AlfaStrCValue)aVal).Datum;
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim()).Where(s2 => s2.HasContent()
                                                     ).Select(s2 => bStoredProc ? s2 : "N'" + AlfaSql.GetSqlString(s2) + "'"));
                        break;
                    }

                    if (aValType == AlfaValueType.String)
                    {
                        AlfaStrArray array = new AlfaStrArray();
                        array.Set(aVal.ToString());
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim()).Where(s2 => s2.HasContent()
                                                     ).Select(s2 => bStoredProc ? s2 : "N'" + AlfaSql.GetSqlString(s2) + "'"));
                        break;
                    }

                    if (aValType == AlfaValueType.String)
                    {
                        AlfaStrArray array = new AlfaStrArray(((AlfaStrValue)aVal).Datum, ',');
                        s = string.Join(",",
                                        array.Select(s2 => s2.Trim())
                                             .Where(s2 => s2.HasContent()
                                                   )
                                             .Select(s2 => bStoredProc ? s2 : "N'" + AlfaSql.GetSqlString(s2) + "'"));
                    }

                    break;

                // Only a non-empty reference renders, using the stored-procedure or SQL form;
                // other types stay empty.
                case ControlTypeNames.EditSearch:
                    AlfaReference ref0 = AlfaReference.Empty;
                    if (aValType == AlfaValueType.Reference)
                    {
                        ref0 = ((AlfaRefValue)aVal).Datum;
                    }

                    if (ref0.IsEmpty)
                        break;

                    s = bStoredProc ? ref0.ToRefString() : ref0.ToSqlString();
                    break;
                // Same rule as EditSearch: a non-empty reference renders in the form that suits
                // the statement, otherwise the result is empty.
                case ControlTypeNames.RoleEditSearch:
                    AlfaReference ref1 = AlfaReference.Empty;
                    if (aValType == AlfaValueType.Reference)
                    {
                        ref1 = ((AlfaRefValue)aVal).Datum;
                    }

                    if (!ref1.IsEmpty)
                    {
                        s = bStoredProc ? ref1.ToRefString() : ref1.ToSqlString();
                    }

                    break;
            }
            return s;
        }

        #region Native SQL Parameter mapping helpers
        /// <summary>
        /// Wraps the text in '%' only when wildcards are allowed and it holds neither '*' nor '%';
        /// after that, every '*' becomes '%'. For example "ab" becomes "%ab%", and "a*b" becomes
        /// "a%b" without wrapping. Plain SQL gets the result passed through GetSqlString and quoted
        /// as N''; stored procedures get it bare.
        /// </summary>
        public static string GetStringSQLParamValue(string aVal, bool bAllowWildCard, bool bStoredProc)
        {
            var s = "";

            if (bAllowWildCard && aVal.IndexOf("*") == -1 && aVal.IndexOf("%") == -1)
                aVal = "%"+aVal+"%";
            
            s = aVal.Replace('*', '%');
            //native sql string search for words containing text


            if (!bStoredProc)
                s = "N'" + AlfaSql.GetSqlString(s) + "'";


            return s;
        }

        /// <summary>
        /// AQL form of the same rule, using '*' as the wildcard. "ab" becomes "*ab*", and text that
        /// already contains '*' is returned as it is.
        /// </summary>
        public static string GetStringAQLParamValue(string aVal, bool bAllowWildCard)
        {
            if (bAllowWildCard && aVal.IndexOf("*") == -1)
                aVal = "*" + aVal + "*";
            return aVal;
        }
        #endregion
        #endregion

        /// <summary>
        /// Fills hints only for controls that have none. Each control's Parameters must split on
        /// '|' into at least a class name and a property name, and both must resolve. Enumerated
        /// properties list the enum hint and then "NativeValue - hint" per item, separated by blank
        /// lines, and are assigned even when empty. "Status" lists release statuses, assigned only
        /// when a definition exists. "ObjectState" lists the plan, active and retired states.
        /// </summary>
        public void CreateControlUserHints(AlfaView aView)
        {
            AlfaControlArray ctrlArr = aView.GetAllControls();
            for (int i = 0; i < ctrlArr.Count; i++)
            {
                AlfaControl lCurrentControl = ctrlArr[i];

                if (String.IsNullOrEmpty(lCurrentControl.UserHint))
                {
                    AlfaStrArray ClassPropParams = new AlfaStrArray(lCurrentControl.Parameters, '|');
                    if (ClassPropParams.Count >= 2)
                    {
                        AlfaClass lClass = ms.FindClassByName(ClassPropParams[0]);
                        if (lClass != null)
                        {
                            AlfaProperty lProperty = lClass.GetProperty(ClassPropParams[1]);
                            if (lProperty != null)
                            {
                                if (!string.IsNullOrEmpty(lProperty.EnumInfo.Trim()))
                                {
                                    /// Build UserHint depending on used enumeration...
                                    string lUserHint = "";
                                    // An unknown enumeration still assigns the empty hint, so the
                                    // control is not revisited by the later branches.
                                    AlfaEnum enum_ = ms.EnumManager.FindEnum(lProperty.EnumInfo);
                                    if (enum_ != null)
                                    {
                                        string EnumHint = enum_.Hint.Trim();
                                        if (!string.IsNullOrEmpty(EnumHint))
                                        {
                                            if (lUserHint != "")
                                                lUserHint += "\r\n\r\n";
                                            lUserHint += Tr.TranslateMM(EnumHint);
                                        }

                                        for (int j = 0; j < enum_.Items.Count; j++)
                                        {
                                            AlfaEnumItem item = enum_.Items[j];
                                            EnumHint = item.Hint.Trim();
                                            if (!string.IsNullOrEmpty(EnumHint))
                                            {
                                                if (lUserHint != "")
                                                    lUserHint += "\r\n\r\n";

                                                lUserHint += item.NativeValue + " - " + Tr.TranslateMM(EnumHint);
                                            }
                                        }
                                    }
                                    lCurrentControl.UserHint = lUserHint;
                                    continue;
                                }
                                else if (lProperty.Name.Equals("Status"))
                                {
                                    // Without a release status definition the control keeps its
                                    // empty hint and the loop moves on.
                                    AlfaReleaseStatusDef releaseStatusDef = ms.ReleaseStatusManager.GetReleaseStatusDef(lClass.Name);
                                    if (releaseStatusDef != null)
                                    {
                                        string lUserHint = "";
                                        for (int j = 0; j < releaseStatusDef.Statuses.Count; j++)
                                        {
                                            AlfaReleaseStatus releaseStatus = releaseStatusDef.Statuses[j];

                                            if (!string.IsNullOrEmpty(releaseStatus.Hint))
                                            {
                                                if (lUserHint != "")
                                                    lUserHint += "\r\n";

                                                lUserHint += releaseStatus.Name + " - " + Tr.TranslateMM(releaseStatus.Hint);
                                            }
                                        }
                                        lCurrentControl.UserHint = lUserHint;
                                        continue;
                                    }
                                }
                                else if (lProperty.Name.Equals("ObjectState"))
                                {
                                    string lUserHint = "";

                                    // The three states are appended in plan, active, retired
                                    // order, each line only when that state defines a hint, and
                                    // the result is assigned even when it is empty.
                                    ObjectPhase objState = ObjectStateManager.GetPlanStateDef(ms.Context);
                                    if (objState != null)
                                    {
                                        if (!string.IsNullOrEmpty(objState.Hint))
                                        {
                                            if (lUserHint != "")
                                                lUserHint += "\r\n";

                                            lUserHint += objState.NameTr + " - " + Tr.TranslateMM(objState.Hint);
                                        }
                                    }

                                    objState = ObjectStateManager.GetActiveStateDef(ms.Context);
                                    if (objState != null)
                                    {
                                        if (!string.IsNullOrEmpty(objState.Hint))
                                        {
                                            if (lUserHint != "")
                                                lUserHint += "\r\n";

                                            lUserHint += objState.NameTr + " - " + Tr.TranslateMM(objState.Hint);
                                        }
                                    }

                                    objState = ObjectStateManager.GetRetiredStateDef(ms.Context);
                                    if (objState != null)
                                    {
                                        if (!string.IsNullOrEmpty(objState.Hint))
                                        {
                                            if (lUserHint != "")
                                                lUserHint += "\r\n";

                                            lUserHint += objState.NameTr + " - " + Tr.TranslateMM(objState.Hint);
                                        }
                                    }
                                    lCurrentControl.UserHint = lUserHint;
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carriage returns and line feeds are trimmed first, then whitespace, so text made only of
        /// blank lines throws "No query defined." Global filter placeholders are replaced before
        /// AlfaSqlParser.IsAQL picks the path, so the substituted text is what gets classified and
        /// run. Null instructions become empty.
        /// </summary>
        public AlfaDataSet ExecuteQuery(AlfaPresentationObject anObject, string anSql, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            char[] charArr = new[] { '\r', '\n' };
            anSql = anSql.Trim(charArr).Trim();

            if (string.IsNullOrEmpty(anSql))
            {
                throw new PrideRenException(Tr.Translate("No query defined."));
            }

            if (anInstructions == null)
            {
                anInstructions = "";
            }
            anSql = UpdateGlobalFilterValues(anSql);
            AlfaDataSet DataSet = AlfaSqlParser.IsAQL(anSql)
                                      ? ExecuteBriritorQuery(anObject, anSql, aBaseRef, aContextRef)
                                      : ExecuteNativeQuery(anObject, anSql, anInstructions, aBaseRef, aContextRef);

            // Web links are processed on the result only when an object was supplied.
            anObject?.ProcessDataSetWebLinks(DataSet);
            return DataSet;
        }

        /// <summary>
        /// Configures the event as a Print action carrying a "Navigate" action. The button is named
        /// aBtnName and applies to "BaseInstance", and the action's reference is the report. As a
        /// side effect, the base reference is also stored on the presentation object, which becomes
        /// the event's sender.
        /// </summary>
        public static void SetupNavigateReportEvent(PresentationEvent ev, AlfaPresentationObject aPresObj, string aBtnName, AlfaReference aReportRef, AlfaReference aBaseRef)
        {
            var aModelSource = aPresObj.ModelSource;

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Print;
            aPresObj.SetBaseReference(aBaseRef);
            ev.Sender = aPresObj;

            ev.ActionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Print);
            AlfaButton lBtn = new AlfaButton(ButtonOperation.Print)
                              {
                                  Name = aBtnName,
                                  ApplyTo = "BaseInstance"
                              };
            ev.ActionInfo.Button = lBtn;
            ev.ActionInfo.Reference = aReportRef;
        }

        /// <summary>
        /// Gantt diagrams that have a DW are flagged ForWorkBench before the query is run through
        /// GetDataSetByBriritorQuery.
        /// </summary>
        private AlfaDataSet ExecuteBriritorQuery(AlfaPresentationObject anObject, string anSql, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            AlfaSqlQuery lSqlQuery = CreateBriritorQuery(anObject, anSql, aBaseRef, aContextRef);

            var diagram = anObject as AlfaPresentationGanttDiagram;
            if (diagram?.GanttDiagram?.DW != null)
            {
                lSqlQuery.ForWorkBench = true;
            }
            return GetDataSetByBriritorQuery(lSqlQuery);
        }

        #region ExecuteNativeQuery and supporting methods
        /// <summary>
        /// Data tables turn off row references by clearing the bSetRowRef field, so the setting
        /// also holds for later calls on the same executor. Culture placeholders are filled before
        /// the query is built. Execution runs under a model source chosen for the restricted
        /// object. Row references, instructions, column removal and caption translation then run on
        /// the result in that order.
        /// </summary>
        private AlfaDataSet ExecuteNativeQuery(AlfaPresentationObject anObject, string anSql, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            if (anObject is AlfaPresentationDataTable)
            {
                bSetRowRef = false;
            }

            if (ms.DataCulture != AlfaMultiCultureManager.Invariant && ms.DataCulture != -1)
            {
                anSql = anSql.Replace("/*CULTURE_CODE*/", "_" + ms.DataCulture);
            }
            else
            {
                anSql = anSql.Replace("/*CULTURE_CODE*/", "");
            }

            if (ms.DataCulture != AlfaMultiCultureManager.Invariant && ms.DataCulture != -1)
            {
                anSql = anSql.Replace("/*CURRENT_CULTURE*/", "_" + ms.DataCulture);
            }
            else
            {
                anSql = anSql.Replace("/*CURRENT_CULTURE*/", "");
            }
            
            AlfaNativeSql lSqlQuery = CreateNativeQuery(anObject, anSql, aBaseRef, aContextRef);

            if (!string.IsNullOrEmpty(anInstructions))
            {
                lSqlQuery.Instructions = anInstructions;
            }

            // Instructions are applied to the data set after loading, through ExecuteInstructions
            // below, rather than by the query.
            lSqlQuery.ExecuteInstructions = false; // no need to execute

            AlfaDataSet lDataSet = null;

            dbRestrMS = ms.GetMSForSpecificDbAccess(dbRestrObjType, dbRestrObj);

            // Read-only mode is used only when the alias options ask for it and the source is not
            // an AlfaDbRestrictedModelSource. The finally block tests the same condition, so the
            // mode is switched back even when execution fails.
            bool isWebModel = dbRestrMS is AlfaDbRestrictedModelSource;
            if (dbRestrMS.Alias.ServerOptions.UseReadOnlyUserForReportExecution && !isWebModel)
            {
                dbRestrMS.DB.SetReadOnlyMode(true);
            }
            try
            {
                // With a BASES temporary table, the statement runs with the collected references
                // passed as a table input of type dbo.TempTableRefsType under BasesTmpTableName.
                // Otherwise maxRecCount caps the rows.
                if (lSqlQuery.HasTmpBases)
                {
                    lDataSet = dbRestrMS.Run_SelectWithDataTableInput(
                            lSqlQuery.Statement,
                            AlfaNativeSql.BasesTmpTableName,
                            "dbo.TempTableRefsType",
                            lSqlQuery.DataTableRefs);
                }
                else
                {
                    lDataSet = dbRestrMS.GetDataSetSql(lSqlQuery, maxRecCount);
                }
            }
            catch (DbException e)
            {
                LogHelper.WriteError(LogSubjects.Report, e.Message, e);
                throw new AlfaDBException(CoreErrors.ev_DbQueryExecutionError, e);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Report, e.Message, e);
                if (isWebModel)
                    throw new AlfaDBException(CoreErrors.ev_GenericException);
                else
                    throw;
            }
            finally
            {
                if (dbRestrMS.Alias.ServerOptions.UseReadOnlyUserForReportExecution && !isWebModel)
                {
                    dbRestrMS.DB.SetReadOnlyMode(false);
                }

                // ClearSpecificDBAccess always runs and receives the data set, which is still null
                // when execution failed.
                dbRestrMS.ClearSpecificDBAccess(lDataSet);
            }

            if (lDataSet != null)
            {
                string refcol = "";
#pragma warning disable CS0618 // Type or member is obsolete
                // Each row's reference is parsed from the text of its first column, and that
                // column's name is remembered. After the instructions run, column 0 is dropped
                // only if it still has that name, because the instructions may have changed the
                // column layout.
                if (bSetRowRef && lDataSet.Columns.Count > 0)
                {
                    refcol = lDataSet.Columns[0];

                    for (int i = 0; i < lDataSet.Count; i++)
                    {
                        lDataSet[i].Reference = new AlfaReference(lDataSet[i][0].ToString());
                    }
                }
                lDataSet.ExecuteInstructions(lSqlQuery.Instructions);

                if (bSetRowRef && RemoveRefColumn && lDataSet.Columns.Count > 0 && lDataSet.Columns[0].Equals(refcol))
                {
                    lDataSet.RemoveColumn(0);
                }
#pragma warning restore CS0618 // Type or member is obsolete

                lDataSet.TraslateCaptions();
            }

            return lDataSet;
        }
        #endregion

        /// <summary>
        /// Replaces global filter parameter names placeholders with the user defined global filter values (null will be used in case the parameter has no value)
        /// </summary>
        /// <param name="sQuery">Query</param>
        private string UpdateGlobalFilterValues(string sQuery)
        {
            if (string.IsNullOrWhiteSpace(sQuery))
            {
                return sQuery;
            }

            var prefix = ms.GlobalFilterManager_design.GetGlobalFilterPrefix();
            if (!sQuery.Contains(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return sQuery;
            }

            GlobalFilterParameterUserData data = ms.GlobalFilterManager.ReadUserGlobalFilterData();

            if (data == null || data.parametersData == null || !data.parametersData.Any())
            {
                return sQuery;
            }

            data.parametersData.ForEach(item =>
                                        {
                                            if (!sQuery.Contains(item.ParamName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                return;
                                            }
                                            // Array-typed filters get "('NULL')" instead of NULL,
                                            // so an IN clause stays valid when no value is chosen.
                                            var nullValue = "NULL";
                                            var globalFilterParameter = ms.GlobalFilterManager_design.GetGlobalFilterParameterInfo(item.ParamName);
                                            if (globalFilterParameter.valueType == AlfaValueType.ReferenceArray ||
                                                globalFilterParameter.valueType == AlfaValueType.StringArray)
                                            {
                                                nullValue = "('NULL')";
                                            }
                                            //1. Empty values -> set null
                                            if (item.ParamType == AlfaValueType.Unknown)
                                            {
                                                sQuery = sQuery.Replace(item.ParamName, nullValue);
                                                return;
                                            }
                                            // 2. Check for multi param values
                                            if (item.ParamType == AlfaValueType.ReferenceArray)
                                            {
                                                // The array's SQL form comes wrapped in parentheses;
                                                // its first and last characters are cut off so the
                                                // placeholder sits inside parentheses already
                                                // written in the query, for example "(a,b)" becomes
                                                // "a,b".
                                                string refCollection = ((AlfaRefArray)item.CurrentValue.Datum).ToSqlArray() ?? "";
                                                //remove  '(' and  ')'
                                                refCollection = refCollection.Substring(1, refCollection.Length - 2);
                                                sQuery = sQuery.Replace(item.ParamName, refCollection);
                                                return;
                                            }

                                            //3. Reference param
                                            if (item.ParamType == AlfaValueType.Reference)
                                            {
                                                sQuery = sQuery.Replace(item.ParamName, ((AlfaReference)item.CurrentValue.Datum).ToSqlString() ?? "");
                                                return;
                                            }
                                            //4. Date
                                            if (item.ParamType == AlfaValueType.Date)
                                            {
                                                // Dates use the current culture's short date
                                                // pattern, in single quotes; unlike the other cases,
                                                // CurrentValue itself is cast rather than its Datum.
                                                var date = ((AlfaDateTimeValue)item.CurrentValue).Datum.ToShortDateString();
                                                sQuery = sQuery.Replace(item.ParamName, "'" + date + "'");
                                                return;
                                            }
                                            //5. string
                                            if (item.ParamType == AlfaValueType.String)
                                            {
                                                // String values pass through GetSqlString and are
                                                // quoted; a null Datum becomes an empty literal.
                                                sQuery = sQuery.Replace(item.ParamName, $"'{AlfaSql.GetSqlString(Convert.ToString(item.CurrentValue.Datum) ?? "")}'");
                                                return;
                                            }
                                            //6. string collection
                                            if (item.ParamType == AlfaValueType.StringArray)
                                            {
                                                // Same parenthesis stripping as the reference array
                                                // case, applied to the native SQL form of the string
                                                // array.
                                                var collection = ((AlfaStrArray)item.CurrentValue.Datum).ToString_NativeSql() ?? "";
                                                collection = collection.Substring(1, collection.Length - 2);
                                                sQuery = sQuery.Replace(item.ParamName, collection);
                                                return;
                                            }
                                            //7. Other types
                                            if (item.ParamType != AlfaValueType.Unknown)
                                            {
                                                // Any remaining type expects its Datum to be an
                                                // AlfaStrValue and inserts its text unquoted.
                                                var val = ((AlfaStrValue)item.CurrentValue.Datum).ToString() ?? "";
                                                sQuery = sQuery.Replace(item.ParamName, val);
                                                return;
                                            }
                                        });

            return sQuery;
        }
    }
}
