/*
 * Backs the Kanban settings editor of a data workbench view: it fills the row, column and
 * item-information pickers and the report property grid, then writes the user's choices back into
 * the workbench's current perspective. OnEnterView must run first, because it reads the workbench
 * and perspective from the view globals and builds the report definition that every other handler
 * reads or changes. Each picker handler turns the workbench's Kanban properties into parallel name
 * and display-text arrays, sorts them and preselects the values already stored in the report.
 * OnExitView, only when the view is confirmed, copies the selections into the report, requires a
 * row or a column field, serializes the report to XML into the perspective and records the
 * workbench usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlfaCore;
using AlfaCore.DataWorkbench;

using QuanoLix;

using PrideRen;
using PrideRen.DataWorkbench;

using ITPlanSolution;




namespace FenmeTo
{
    /// <summary>
    /// Registered as an editor handler, so the framework calls the attributed methods below by
    /// event name; its fields stay null until OnEnterView has run.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class KanbanDataWorkbench_ReportDesignerWeb : KanbanReportDesignerWeb
    {
        /// <summary>
        /// Comes from the view's "DataWorkbenchObject" global; every picker handler and the exit
        /// handler read it, so it must be set by InitForDataWorbench first.
        /// </summary>
        private AlfaDataWorkbench workbench;
        /// <summary>
        /// Filled by an as-cast, so it is null when the workbench's current perspective is of
        /// another kind; OnExitView writes the serialized report into it.
        /// </summary>
        private DataWorkbenchKanbanReportDef currentPerspective;
        /// <summary>
        /// Exposes the same instance as the workbench field; the picker handlers check its
        /// definition before building any list.
        /// </summary>
        public AlfaDataWorkbench DataWorkbench => workbench;
        public KanbanDataWorkbench_ReportDesignerWeb()
            : base()
        {
        }

        /// <summary>
        /// Sets the caption and captures the shared state; the report is rebuilt on every entry
        /// from the model source and the workbench.
        /// </summary>
        private void InitForDataWorbench(IAlfaView aView)
        {
            aView.Caption = Tr.Translate(EnumCommonExtensions.GetDescription(AlfaUIControlTexts.KanbanSettings));
            // A direct cast, so a global of another type throws here and OnEnterView reports it
            // through the view's error state.
            workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            currentPerspective = workbench.CurrentPerspective as DataWorkbenchKanbanReportDef;
            report = new KanbanReportDataWorkbenchDef(Cntx.ModelSource, workbench, false);
        }

        /// <summary>
        /// Fills the row-definition picker; it is bound to the control through the OnGetControlData
        /// event.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRowDefinition(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With an invalid workbench definition the control's data set is left as it is.
                if (!DataWorkbench.Def.IsValid())
                    return;

                AlfaStrArray nameArr = new AlfaStrArray();
                AlfaStrArray dataArr = new AlfaStrArray();

                // The false argument asks for the plain property list; OnGetItemInformation passes
                // true for its own list.
                foreach (AlfaQueryProperty prop in DataWorkbench.GetPropertiesForKanban(false))
                {
                    if (prop.IsProperty)
                    {
                        var property = prop.GetProperty(ms);
                        // Ordinary properties are offered unless they are containers, with
                        // reference arrays the one container type allowed.
                        if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                    else
                    {
                        // Generic attributes are listed under their attribute name; other
                        // non-property entries fall to the last branch.
                        if (prop.Type == "GenericAttribute")
                        {
                            var genericAttrProp = prop as AlfaDataWorkbencConfigProperty;
                            if (genericAttrProp != null)
                            {
                                Dictionary<string, GenericAttributeDataWorkbench> genericAttrs;

                                // When the name is not among the available generic attributes, it
                                // is still offered with its raw name and no type check.
                                if (workbench.GetAvailableGenericAttributes("").TryGetValue(genericAttrProp.GenericAttributeName, out genericAttrs))
                                {
                                    var attr = workbench.GetFirstGenericAttributeFromStereotypeDictionary(genericAttrs);

                                    // Only Boolean attributes can group rows; continue skips both
                                    // arrays, so names and texts stay paired by index.
                                    if (attr == null || attr.Type != AlfaCore.AttributeType.Boolean)
                                        continue;

                                    AlfaTrValue translate = null;
                                    // The display text is the translation for the current
                                    // culture's LCID when one is defined, otherwise the raw
                                    // attribute name.
                                    if (attr.NameTranslations != null)
                                        translate = attr.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);

                                    if (translate != null && translate.Defined())
                                        dataArr.Add(translate.Datum);
                                    else
                                        dataArr.Add(genericAttrProp.GenericAttributeName);
                                }
                                else
                                    dataArr.Add(genericAttrProp.GenericAttributeName);
                                // Reached on both branches above, so every display text added for
                                // a generic attribute has exactly one matching name.
                                nameArr.Add(genericAttrProp.GenericAttributeName);
                            }
                        }
                        else
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                }

                // Names become the row keys and the display texts what the user sees; sorting
                // follows straight after, so the list order does not depend on the workbench.
                aCtrl.DataSet = Cntx.CreateStringDataSet(nameArr, dataArr, false, true);
                aCtrl.DataSet.Sort();

                var rowDef = ((KanbanReportDataWorkbenchDef)report).RowProperty;
                // The stored row field is selected only if it is still offered, so a removed
                // property leaves the picker with no selection.
                if (nameArr.Contains(rowDef) == true)
                    aCtrl.DataSet.Select(rowDef, true);
            }
            catch (Exception e)
            {
                // Any failure while building the list is shown through the view's error state
                // instead of escaping the event.
                aView.ErrorState.Set(e, AppError.None);
            }
        }

        /// <summary>
        /// Builds the same list as the row picker; the difference is that the report's stored
        /// column field is preselected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetColumnDefinition(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!DataWorkbench.Def.IsValid())
                    return;

                AlfaStrArray nameArr = new AlfaStrArray();
                AlfaStrArray dataArr = new AlfaStrArray();

                foreach (AlfaQueryProperty prop in DataWorkbench.GetPropertiesForKanban(false))
                {
                    if (prop.IsProperty)
                    {
                        var property = prop.GetProperty(ms);
                        if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                    else
                    {
                        // Generic attributes follow the same Boolean-only rule as for rows.
                        if (prop.Type == "GenericAttribute")
                        {
                            var genericAttrProp = prop as AlfaDataWorkbencConfigProperty;
                            if (genericAttrProp != null)
                            {
                                Dictionary<string, GenericAttributeDataWorkbench> genericAttrs;

                                if (workbench.GetAvailableGenericAttributes("").TryGetValue(genericAttrProp.GenericAttributeName, out genericAttrs))
                                {
                                    var attr = workbench.GetFirstGenericAttributeFromStereotypeDictionary(genericAttrs);

                                    if (attr == null || attr.Type != AlfaCore.AttributeType.Boolean)
                                        continue;

                                    AlfaTrValue translate = null;
                                    if (attr.NameTranslations != null)
                                        translate = attr.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);

                                    if (translate != null && translate.Defined())
                                        dataArr.Add(translate.Datum);
                                    else
                                        dataArr.Add(genericAttrProp.GenericAttributeName);
                                }
                                else
                                    dataArr.Add(genericAttrProp.GenericAttributeName);
                                nameArr.Add(genericAttrProp.GenericAttributeName);
                            }
                        }
                        else
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                }

                aCtrl.DataSet = Cntx.CreateStringDataSet(nameArr, dataArr, false, true);
                aCtrl.DataSet.Sort();

                // As with rows, a stored column field that is no longer offered is not selected.
                var colDef = ((KanbanReportDataWorkbenchDef)report).ColumnProperty;
                if (nameArr.Contains(colDef) == true)
                    aCtrl.DataSet.Select(colDef, true);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.None);
            }
        }

        /// <summary>
        /// Fills the item-information list box with fields that can be shown on a card.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetItemInformation(IAlfaView aView, IAlfaControl aCtrl)
        {
           
            try
            {
                if (!DataWorkbench.Def.IsValid())
                    return;

                AlfaStrArray nameArr = new AlfaStrArray();
                AlfaStrArray dataArr = new AlfaStrArray();

                // The true argument requests the workbench's image property list instead of the
                // plain one.
                foreach (AlfaQueryProperty prop in DataWorkbench.GetPropertiesForKanban(true))
                {
                    if (prop.IsProperty)
                    {
                        var property = prop.GetProperty(ms);
                        if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                    else
                    {
                        if (prop.Type == "GenericAttribute")
                        {
                            var genericAttrProp = prop as AlfaDataWorkbencConfigProperty;
                            if (genericAttrProp != null)
                            {
                                Dictionary<string, GenericAttributeDataWorkbench> genericAttrs;

                                if (workbench.GetAvailableGenericAttributes("").TryGetValue(genericAttrProp.GenericAttributeName, out genericAttrs))
                                {
                                    var attr = workbench.GetFirstGenericAttributeFromStereotypeDictionary(genericAttrs);

                                    // A generic attribute found by name but with no attribute
                                    // behind it is skipped entirely.
                                    if (attr == null)
                                        continue;

                                    // Only URL, icon and referenced-image attributes are accepted;
                                    // the repeated entries do not change what Contains matches.
                                    var imgGenAttrTypes = new List<AlfaCore.AttributeType> { AlfaCore.AttributeType.Url, AlfaCore.AttributeType.Icon, AlfaCore.AttributeType.RefImage, AlfaCore.AttributeType.RefImage, AlfaCore.AttributeType.Icon };
                                    if (!imgGenAttrTypes.Contains(attr.Type))
                                        continue;

                                    AlfaTrValue translate = null;
                                    if (attr.NameTranslations != null)
                                        translate =attr.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);

                                    if (translate != null && translate.Defined())
                                        dataArr.Add(translate.Datum);
                                    else
                                        dataArr.Add(genericAttrProp.GenericAttributeName);
                                }
                                else
                                    dataArr.Add(genericAttrProp.GenericAttributeName);
                                // Paired with the display text added above, as in the row picker.
                                nameArr.Add(genericAttrProp.GenericAttributeName);
                            }
                        }
                        else
                        {
                            dataArr.Add(Tr.TranslateMM(prop.ShowName));
                            nameArr.Add(prop.Name);
                        }
                    }
                }

                // Differs from the row and column pickers only in the last flag passed to
                // CreateStringDataSet.
                aCtrl.DataSet = Cntx.CreateStringDataSet(nameArr, dataArr, false, false);
                aCtrl.DataSet.Sort();

                var imgProps = ((KanbanReportDataWorkbenchDef)report).ImageColumnsDesigner;

                // Every stored image column is selected by name.
                for (int i = 0; i < imgProps.Count; i++)
                {
                    aCtrl.DataSet.Select(imgProps[i], true);     
                }


                // An empty stored list selects every row, so a report with no saved choice starts
                // with all fields ticked.
                if (imgProps?.Count == 0)
                    aCtrl.DataSet.SelectAll(true);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.None);
            }
        }

        /// <summary>
        /// Supplies the property grid for the Kanban report definition through the
        /// OnGetPresentationData event.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetKanbanReportDefPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                // Both lists are handed to the descriptor: the plain one as the workbench
                // properties and the image one as the image properties.
                var emptyArr = workbench.GetPropertiesForKanban(false);
                var imageArr = workbench.GetPropertiesForKanban(true);

                KanbanReportDef.ReportType type;
                // The report type is taken from the view's "Type" value; a string that does not
                // parse as a ReportType leaves the report's type unchanged.
                if (Enum.TryParse(Cntx.GetStrValue(anObject.View.BaseReference, "Type"), out type))
                    report.Type = type;

                var pg = anObject.SelectedObject as KanbanDataWorkbenchReportDescriptor;
                // The descriptor is created once and kept on the grid, so later calls reuse it and
                // its lists are not refreshed.
                if (pg == null)
                {
                    pg = new KanbanDataWorkbenchReportDescriptor(anObject, (KanbanReportDataWorkbenchDef)report)
                    {
                        DataWorkbenchProps = emptyArr, 
                        DataWorkbenchImageProps = imageArr,
                        ClassName = workbench.Def.ClassName
                    };
                    anObject.SelectedObject = pg;
                }

                // The grid shows no method tab.
                anObject.HasMethodTab= false;
            }
            catch (Exception ex)
            {
                // Errors go to the grid's caption bar, as this handler has no view error state.
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Runs when the view opens and prepares the state all other handlers use.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The inherited ms field set here is what the picker handlers use to resolve
                // properties and the current culture.
                ms = Cntx.ModelSource;

                InitForDataWorbench(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.None);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A view closed without confirmation leaves the report and the perspective untouched.
            if (!bRes)
                return;

            try
            {
                // The row field is cleared first and then set to the first column of the first
                // selected row, which is the property name; no selection leaves it empty.
                IAlfaControl ctrl = aView.FindControl("cmbRowDefinition");
                if (ctrl != null)
                {
                    string name = "";
                    report.RowProperty = "";

                    if (ctrl.DataSet?.SelectedIndexes.Count > 0)
                    {
                        name = (string)ctrl.DataSet.GetFirstSelectedRow().Values[0].Datum;
                    }
                    report.RowProperty = name;
                }

                // The column picker is read the same way, so an unselected picker stores an empty
                // string.
                ctrl = aView.FindControl("cmbColumnDefinition");
                if (ctrl != null)
                {
                    string name = "";
                    report.ColumnProperty = "";
                    if (ctrl.DataSet?.SelectedIndexes.Count > 0)
                    {
                        name = (string)ctrl.DataSet.GetFirstSelectedRow().Values[0].Datum;
                    }
                    report.ColumnProperty = name;
                }

                // Collects the names of all selected rows; a missing data set or index list makes
                // the loop condition false, so an empty list is stored.
                ctrl = aView.FindControl("lbxItemInformation");
                if (ctrl != null)
                {
                    AlfaStrArray itemInfo = new AlfaStrArray();
                    for (int j = 0; j < ctrl.DataSet?.SelectedIndexes?.Count; j++)
                    {
                        int rowIndex = ctrl.DataSet.SelectedIndexes[j];
                        var row = ctrl.DataSet.Rows[rowIndex];
                        itemInfo.Add((string)row.Values[0].Datum);
                    }
                    ((KanbanReportDataWorkbenchDef)report).ImageColumnsDesigner = itemInfo;
                }

                // With both fields empty the exception stops the save before anything is written
                // and is shown through the view's error state.
                if (String.IsNullOrEmpty(report.ColumnProperty) && String.IsNullOrEmpty(report.RowProperty))
                    throw new AlfaSolutionException(SolTr.Translate("Specify either the Row Definition field or the Column Definition field."));

                // The stored property names are turned into the workbench column names the report
                // uses for the column and row references.
                report.ColumnRefColumn = ((KanbanReportDataWorkbenchDef)report).DataWorkbench.GetFirstVisiblePropertyColName(((KanbanReportDataWorkbenchDef)report).ColumnProperty, null);
                report.RowRefColumn = ((KanbanReportDataWorkbenchDef)report).DataWorkbench.GetFirstVisiblePropertyColName(((KanbanReportDataWorkbenchDef)report).RowProperty, null);

                // The perspective keeps the report as serialized XML, with its sub-type taken from
                // the report's render type.
                currentPerspective.KanbanReportDef = XmlSerializableUtils.WriteXml(report);
                currentPerspective.SubType = report.RenderType;
                // Records the change for this workbench definition, its configuration and the
                // current user, whose reference is null when there is no user.
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, 
                    Cntx.ModelSource.User?.Reference, workbench.Cnfg, false, "", false);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.None);
            }
        }
    }
}
