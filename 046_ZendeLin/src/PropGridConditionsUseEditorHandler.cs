/*
 * Lets the user tick several conditions for a property and set parameters per condition, then
 * stores the ticked ones as an ExecutionObjectUseArray. OnEnterView loads the sorted condition
 * names, the current array and optional reference names. OnGetConditions builds the tick list once
 * and caches it in condDS, with each row's Tag holding its own AlfaExecObjectUsage.
 * OnGetParameters first saves the shown parameter table into the previously selected usage, then
 * builds a table for the row now selected. OnExitView saves the last table and writes the usages
 * of ticked rows back to the grid. Edits live in the Tag objects between calls, so the cached
 * condDS must not be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridConditionsUseEditorHandler : EditorHandlerBase
    {
        #region Private attributes

        /// <summary>
        /// Set in OnEnterView; later handlers use it for condition and report lookups.
        /// </summary>
        private AlfaModelSource ms;
        private AlfaPresentationPropertyGrid grid;
        private AlfaObjDescriptor descriptor;
        /// <summary>
        /// Edited property; its name is written into each usage's Type and it drives the reference
        /// selector.
        /// </summary>
        private AlfaObjPropDescriptor property;
        /// <summary>
        /// Condition names sorted in OnEnterView; their order becomes the row order of the tick
        /// list.
        /// </summary>
        private AlfaStrArray conds;

        /// <summary>
        /// Choice list for the reference column; null when the selector yields no names.
        /// </summary>
        AlfaDataSet refNamesDS;
        /// <summary>
        /// Value read from the grid; OnGetConditions uses it to pre-tick rows, and OnExitView
        /// replaces it.
        /// </summary>
        ExecutionObjectUseArray usageArray;
        /// <summary>
        /// Tag usage of the condition row whose parameters are shown; PutParameters writes into it.
        /// </summary>
        AlfaExecObjectUsage selected;

        private const string NAME = "Name";
        private const string CHECKED = "Checked";

        private const string PARAM_NAME = "ParamName";
        private const string PARAM_VALUE = "ParamValue";
        private const string PARAM_REF = "ParamRef";

        /// <summary>
        /// Built once per handler; later calls return the same instance so ticks and Tag usages
        /// survive refreshes.
        /// </summary>
        AlfaDataSet condDS;
        /// <summary>
        /// Parameter table currently shown; PutParameters reads it back into selected.
        /// </summary>
        AlfaDataSet paramDS;

        #endregion

        public PropGridConditionsUseEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;

                grid = aView.Activator as AlfaPresentationPropertyGrid;
                // No null check on grid, so a view not opened from a property grid throws here and
                // the error goes to the view's error state.
                descriptor = (AlfaObjDescriptor)((AlfaObjPropDescriptor)grid.CurrentMember).Owner;
                property = grid.CurrentEditedProperty;

                // The "as" cast leaves usageArray null when the edited value is of another type.
                usageArray = grid.CurrentEditedValue as ExecutionObjectUseArray;

                conds = ms.ViewManager.Conditions.GetAllNames(ms.ExpandManager.IsExpand);
                conds.Sort();

                AlfaStrArray objNames = descriptor.GetObjectsForSelector(property);

                if (objNames != null && objNames.Count > 0)
                {
                    // Created only for a non-empty list, so refNamesDS stays null when nothing can
                    // be referenced.
                    refNamesDS = Cntx.CreateStringDataSet(objNames, true, true, false);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetConditions(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Returns the cached table so that row Tags edited through PutParameters are not
                // replaced by fresh usages.
                if (condDS != null)
                {
                    anObject.DataSet = condDS;
                    return;
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn(CHECKED, AlfaValueType.Boolean, true);
                ds.AddColumn(NAME, AlfaValueType.String, true);

                ds.Info = new AlfaDataSetInfo();
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(Tr.Translate("Use"), ds.GetColIndex(CHECKED), 10);
                // The Use column is editable and posts its edit at once.
                colInfo.ReadOnly = false;
                colInfo.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.PostEdit;
                AlfaDataSetColInfo colInfoName = ds.Info.CreateColInfo(Tr.Translate(NAME), ds.GetColIndex(NAME));
                for (int i = 0; i < conds.Count; i++)
                {
                    AlfaExecObjectUsage usage = new AlfaExecObjectUsage();
                    usage.Name = conds[i];
                    // Each usage records the edited property's name as its Type.
                    usage.Type = property.Name;
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    // The row's Tag is the usage object that PutParameters fills and OnExitView
                    // collects.
                    row.Tag = usage;
                    row.Values[ds.GetColIndex(NAME)].Set(conds[i]);

                    // Matches existing usages by condition name. A stored usage whose name is not
                    // in conds gets no row, so it is dropped on exit.
                    AlfaExecObjectUsage alreadyInvoked = usageArray.Find(delegate(AlfaExecObjectUsage u) { return (u.Name == conds[i]); });

                    if (alreadyInvoked != null)
                    {
                        // A condition already in the array is ticked, and its stored usage is
                        // passed to CopyTo together with the row's usage.
                        QuanoLix.XmlSerializableUtils.CopyTo(alreadyInvoked, usage);
                        row.Values[ds.GetColIndex(CHECKED)].Set(true);
                    }
                }

                condDS = ds;

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetParameters(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Sicherung des letzen Zeilenwerts
                PutParameters(anObject.View);
                // A new table is built on every call, after the previous table was saved by
                // PutParameters.
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn(PARAM_NAME, AlfaValueType.String, false);
                ds.AddColumn(PARAM_VALUE, AlfaValueType.String, false);
                ds.AddColumn(PARAM_REF, AlfaValueType.String, false);

                ds.Info = new AlfaDataSetInfo();

                ds.Info.CreateColInfo(Tr.Translate("Parameter Name"), ds.GetColIndex(PARAM_NAME));
                ds.Info.CreateColInfo(Tr.Translate("Parameter Value"), ds.GetColIndex(PARAM_VALUE));
                // The Ref header appears only when reference names exist.
                if (refNamesDS != null)
                {
                    ds.Info.CreateColInfo(Tr.Translate("Parameter Value Reference"), ds.GetColIndex(PARAM_REF));
                }

                anObject.DataSet = ds;

                // paramDS and selected are reset before the lookup. If no row is selected, the
                // next PutParameters call returns without saving.
                paramDS = ds;
                selected = null;
                if (condDS == null) return;

                AlfaDataSetRow row = condDS.GetFirstSelectedRow();

                if (row == null) return;

                // The row's tick decides the cell settings below: the flag passed for the Value
                // and Ref cells is the inverse of this tick.
                bool use = row.GetBool(condDS.GetColIndex(CHECKED));

                selected = (row.Tag as AlfaExecObjectUsage);
                AlfaConditionDef def = ms.ViewManager.Conditions.FindByName(selected.Name);

                if (def == null)
                {
                    return;
                }

                switch (def.Type)
                {
                    case AlfaConditionDef.Types.Report:

                        AlfaReport report = ms.ReportManager.GetReport(def.Report);

                        if (report != null)
                        {
                            // Standard SQL parameters are left out of report conditions, so only
                            // condition-specific parameters appear.
                            AlfaStrArray stdParameters = AlfaSql.GetStandardParameters();

                            AlfaStrArray parameters = report.GetQueryParamerterNames(ms);

                            for (int i = 0; i < parameters.Count; i++)
                            {
                                string paramName = parameters[i];

                                if (!stdParameters.Contains(paramName))
                                {
                                    // Strips a leading ":" or "@" for display only; for example
                                    // "@Year" shows as "Year" while the Name cell keeps "@Year".
                                    if (paramName.StartsWith(":"))
                                    {
                                        paramName = paramName.Replace(":", "");
                                    }
                                    else if (paramName.StartsWith("@"))
                                    {
                                        paramName = paramName.Replace("@", "");
                                    }

                                    AlfaDataSetRow r = ds.AddEmptyRow();
                                    r.Values[ds.GetColIndex(PARAM_NAME)].Set(parameters[i]).TranslatedDatum = paramName;

                                    // Attributes are looked up by the raw prefixed name, the same
                                    // value PutParameters stores from the PARAM_NAME column.
                                    ExecutionObjecUseAttr attr = selected.Attributes[parameters[i]];

                                    if (attr != null)
                                    {
                                        r.Values[ds.GetColIndex(PARAM_VALUE)].Set(attr.Value);
                                        r.Values[ds.GetColIndex(PARAM_REF)].Set(attr.ParameterRef);
                                    }

                                    // Value cells post their edit at once.
                                    r.CreateCellInfo(ds.GetColIndex(PARAM_VALUE), !use).ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.PostEdit;

                                    if (refNamesDS != null)
                                    {
                                        r.CreateCellInfo(ds.GetColIndex(PARAM_REF), refNamesDS);
                                    }
                                    else
                                    {
                                        r.CreateCellInfo(ds.GetColIndex(PARAM_REF), !use);
                                    }
                                }
                            }
                        }

                        break;
                    case AlfaConditionDef.Types.Expression:

                        AlfaConditionExpression condExpr = new AlfaConditionExpression(def, "");
                        List<AEMF_ExprToken> list = condExpr.Parse();

                        // Tracks stripped names so that a parameter used several times, or written
                        // as ":X" and "@X", gets one row. The first token's raw value is kept as
                        // its name.
                        AlfaStrArray added = new AlfaStrArray();

                        for (int i_token = 0; i_token < list.Count; i_token++)
                        {
                            AEMF_ExprToken token = list[i_token];

                            if (token.Type == AEMF_ExprToken.TokenType.PARAMETER)
                            {
                                string paramName = token.Value;

                                if (paramName.StartsWith(":"))
                                {
                                    paramName = paramName.Replace(":", "");
                                }
                                else if (paramName.StartsWith("@"))
                                {
                                    paramName = paramName.Replace("@", "");
                                }

                                if (!added.Contains(paramName))
                                {
                                    added.Add(paramName);

                                    AlfaDataSetRow r = ds.AddEmptyRow();
                                    r.Values[ds.GetColIndex(PARAM_NAME)].Set(token.Value).TranslatedDatum = paramName;

                                    ExecutionObjecUseAttr attr = selected.Attributes[token.Value];

                                    if (attr != null)
                                    {
                                        r.Values[ds.GetColIndex(PARAM_VALUE)].Set(attr.Value);
                                        r.Values[ds.GetColIndex(PARAM_REF)].Set(attr.ParameterRef);
                                    }

                                    r.CreateCellInfo(ds.GetColIndex(PARAM_VALUE), !use).ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.PostEdit;

                                    if (refNamesDS != null)
                                    {
                                        r.CreateCellInfo(ds.GetColIndex(PARAM_REF), refNamesDS);
                                    }
                                    else
                                    {
                                        r.CreateCellInfo(ds.GetColIndex(PARAM_REF), !use);
                                    }
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Overwrites selected's attributes with one entry per row of paramDS. It does nothing
        /// unless both are set by an earlier OnGetParameters call. Because selected is a Tag object
        /// of condDS, the saved values stay in the cached list.
        /// </summary>
        private void PutParameters(PrideRen.IAlfaView aView)
        {
            if (selected == null)
            {
                return;
            }

            if (paramDS == null)
            {
                return;
            }

            // Clearing first means a parameter no longer in the table leaves no attribute behind.
            selected.Attributes.Clear();

            for (int irow = 0; irow < paramDS.Count; irow++)
            {
                ExecutionObjecUseAttr attr = new ExecutionObjecUseAttr();
                attr.Name = paramDS.GetString(irow, PARAM_NAME, false);
                attr.Value = paramDS.GetString(irow, PARAM_VALUE);
                attr.ParameterRef = paramDS.GetString(irow, PARAM_REF);

                selected.Attributes.Add(attr);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(PrideRen.IAlfaView aView, bool bRes)
        {
            // Only a confirmed view writes back; cancelling leaves the grid value untouched.
            if (bRes)
            {
                try
                {
                    // Sicherung des letzen Zeilenwerts
                    PutParameters(aView);

                    // Neue Usageliste bilden
                    usageArray = new ExecutionObjectUseArray();

                    for (int i = 0; i < condDS.Count; i++)
                    {
                        bool bUse = condDS.GetBool(i, CHECKED);

                        if (bUse)
                        {
                            // Adds the row's Tag usage itself, including any parameters saved into
                            // it by PutParameters.
                            AlfaExecObjectUsage usage = condDS[i].Tag as AlfaExecObjectUsage;
                            usageArray.Add(usage);
                        }
                    }
                    
                    // Sets the value on the descriptor without an equality check, so the grid
                    // member always receives the new array.
                    grid.CurrentMember.SetValue_WithoutEqualCheck(descriptor, usageArray);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }
}
