/*
 * Backs the Kanban settings editor opened from a data workbench. It fills three choice controls
 * with the workbench's usable columns, and on the button click writes the chosen row, column and
 * item columns back into the workbench's current perspective. OnEnterView must run first: it sets
 * the model source and calls InitForDataWorbench, which finds the workbench, indexes its available
 * columns, keeps the current Kanban perspective and creates the report definition that later
 * handlers read and write. Each OnGetControlData handler builds parallel display-name and value
 * lists, sorts them and preselects the report's current setting. Each handler sends exceptions to
 * the view's ErrorState instead of letting them propagate.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using ITPlanSolution;
using System;
using System.Collections;
using System.Collections.Generic;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class KanbanDataWorkbench_ReportDesignerWeb_SubViewHandler : KanbanReportDesignerWeb
    {
        /// <summary>
        /// Maps the concatenation ClassName + ClassAlias + Name to the workbench's own column
        /// object; for example "Order", "o", "Date" gives the key "OrderoDate". Filled once in
        /// InitForDataWorbench, and a later column with the same key replaces an earlier one.
        /// </summary>
        private Hashtable availableColummsHash = new Hashtable();
        #region Variables
        /// <summary>
        /// Resolved in InitForDataWorbench; DataWorkbench exposes it to the control-data handlers.
        /// </summary>
        private AlfaDataWorkbench workbench;
        /// <summary>
        /// The workbench perspective that OnButtonClick writes the serialized report into; the
        /// as-cast leaves it null when the current perspective is not a Kanban definition.
        /// </summary>
        private DataWorkbenchKanbanReportDef currentPerspective;
        #endregion
        #region Properties

        public AlfaDataWorkbench DataWorkbench
        {
            get
            {
                return workbench;
            }
        }

        #endregion
        #region Constructors
        public KanbanDataWorkbench_ReportDesignerWeb_SubViewHandler() : base()
        {
        }
        #endregion

        /// <summary>
        /// Swaps a property requested for the Kanban board for the matching entry from the
        /// workbench's available columns, so ShowName, type and unit come from that entry; when no
        /// entry has the same key, the argument itself is returned.
        /// </summary>
        public AlfaQueryProperty GetQueryProperty(AlfaQueryProperty aProp)
        {
            // Must build the key exactly as InitForDataWorbench does, or lookups miss and the
            // argument is returned unchanged.
            string propName = aProp.ClassName + aProp.ClassAlias + aProp.Name;
            AlfaQueryProperty ret = (AlfaQueryProperty)availableColummsHash[propName];
            if (ret == null)
                return aProp;
            else
                return ret;
        }
        private void InitForDataWorbench(IAlfaView aView)
        {
            // The caption is the translated description of the KanbanSettings text entry.
            aView.Caption = Tr.Translate((AlfaUIControlTexts.KanbanSettings.GetDescription()));
            // The workbench is first taken from the view globals; when a presentation object was
            // passed in, the workbench owning that object's view definition replaces it.
            workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            AlfaPresentationObject po = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
            if (po != null)
                workbench = ((AlfaPresentationDef)po.View.ViewDef).OwnerTag as AlfaDataWorkbench;
            // Indexes every available column (called with true) so GetQueryProperty can resolve
            // Kanban properties to these instances.
            AlfaQueryPropArray properties = workbench.AllAvailableColumns(true);
            for (int i = 0; i < properties.Count; i++)
            {
                AlfaQueryProperty prop = properties[i];
                string propName = prop.ClassName + prop.ClassAlias + prop.Name;
                availableColummsHash[propName] = prop;
            }
            currentPerspective = workbench.CurrentPerspective as DataWorkbenchKanbanReportDef;

            // The new report definition is built on the model source and the resolved workbench;
            // the handlers read its current settings for preselection and OnButtonClick writes the
            // choices into it.
            report = new KanbanReportDataWorkbenchDef(Cntx.ModelSource, workbench, false);
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRowDefinition(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With an invalid workbench definition the control is left without a data set.
                if (!DataWorkbench.Def.IsValid())
                    return;
                // names and values are index-aligned: every branch adds to both or to neither,
                // because CreateStringDataSet pairs them row by row.
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray names = new AlfaStrArray();
                foreach (AlfaQueryProperty requiredProperty in DataWorkbench.GetPropertiesForKanban())
                {
                    AlfaQueryProperty queryProperty = GetQueryProperty(requiredProperty);
                    // Real model properties qualify only when they resolve and are not containers,
                    // except that Memo-typed containers are allowed.
                    if (queryProperty.IsProperty)
                    {
                        AlfaProperty alfaProperty = queryProperty.GetProperty(ms);
                        if (alfaProperty != null && (!alfaProperty.IsContainer() || alfaProperty.Type == AlfaValueType.Memo))
                        {
                            names.Add(Tr.TranslateMM(queryProperty.ShowName));
                            values.Add(queryProperty.Name);
                        }
                    }
                    else if (queryProperty.Type == "GenericAttribute")
                    {
                        AlfaDataWorkbencConfigProperty prop = queryProperty as AlfaDataWorkbencConfigProperty;
                        if (prop != null)
                        {
                            // Generic attributes are looked up by name in the workbench's
                            // available set; when the name is not found, the attribute is still
                            // offered under its raw name.
                            if (workbench.GetAvailableGenericAttributes().TryGetValue(prop.GenericAttributeName, out Dictionary<string, GenericAttributeDataWorkbench> GenericAttribute))
                            {
                                GenericAttributeDataWorkbench first = workbench.GetFirstGenericAttributeFromStereotypeDictionary(GenericAttribute);
                                // For grouping rows, a known generic attribute must have a first
                                // entry of Text type; anything else is skipped by continue before
                                // either list is touched.
                                if (first == null || first.Type != AttributeType.Text && first.Type != AttributeType.Text)
                                    continue;
                                AlfaTrValue trans = null;
                                // The display name is the attribute's translation for the current
                                // culture's LCID when one is defined; otherwise the raw attribute
                                // name is shown.
                                if (first.NameTranslations != null)
                                    trans = first.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);
                                if (trans != null && trans.Defined())
                                    names.Add(trans.Datum);
                                else
                                    names.Add(prop.GenericAttributeName);
                            }
                            else
                                names.Add(prop.GenericAttributeName);
                            // The stored value is always the generic attribute name, whichever
                            // display name was chosen.
                            values.Add(prop.GenericAttributeName);
                        }
                    }
                    else
                    {
                        // Other query columns show their translated name with the measurement unit
                        // display appended, while the stored value stays the plain Name.
                        names.Add(Tr.TranslateMM(queryProperty.ShowName) + queryProperty.MeasurmentUnitDisplay);
                        values.Add(queryProperty.Name);
                    }
                }

                // Displayed text comes from names and the selectable value from values; the list
                // is then sorted before preselection.
                aCtrl.DataSet = Cntx.CreateStringDataSet(values, names, false, false);
                aCtrl.DataSet.Sort();
                string rowProp = (report as KanbanReportDef).RowProperty;
                // The current RowProperty is preselected only if it is still among the offered
                // values, so a stale or empty setting leaves nothing selected.
                if (values.Contains(rowProp))
                    aCtrl.DataSet.Select(rowProp);

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Same candidate rules as OnGetRowDefinition, but the preselection comes from the report's
        /// ColumnProperty.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetColumnDefinition(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!DataWorkbench.Def.IsValid())
                    return;
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray names = new AlfaStrArray();
                foreach (AlfaQueryProperty requiredProperty in DataWorkbench.GetPropertiesForKanban())
                {
                    AlfaQueryProperty queryProperty = GetQueryProperty(requiredProperty);
                    if (queryProperty.IsProperty)
                    {
                        AlfaProperty alfaProperty = queryProperty.GetProperty(ms);
                        if (alfaProperty != null && (!alfaProperty.IsContainer() || alfaProperty.Type == AlfaValueType.Memo))
                        {
                            names.Add(Tr.TranslateMM(queryProperty.ShowName));
                            values.Add(queryProperty.Name);
                        }
                    }
                    else if (queryProperty.Type == "GenericAttribute")
                    {
                        AlfaDataWorkbencConfigProperty prop = queryProperty as AlfaDataWorkbencConfigProperty;
                        if (prop != null)
                        {
                            if (workbench.GetAvailableGenericAttributes().TryGetValue(prop.GenericAttributeName, out Dictionary<string, GenericAttributeDataWorkbench> GenericAttribute))
                            {
                                GenericAttributeDataWorkbench first = workbench.GetFirstGenericAttributeFromStereotypeDictionary(GenericAttribute);
                                // Only a Text-typed first entry qualifies a known generic
                                // attribute as a column grouping.
                                if (first == null || first.Type != AttributeType.Text && first.Type != AttributeType.Text)
                                    continue;
                                AlfaTrValue trans = null;
                                if (first.NameTranslations != null)
                                    trans = first.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);
                                if (trans != null && trans.Defined())
                                    names.Add(trans.Datum);
                                else
                                    names.Add(prop.GenericAttributeName);
                            }
                            else
                                names.Add(prop.GenericAttributeName);
                            values.Add(prop.GenericAttributeName);
                        }
                    }
                    else
                    {
                        names.Add(Tr.TranslateMM(queryProperty.ShowName) + queryProperty.MeasurmentUnitDisplay);
                        values.Add(queryProperty.Name);
                    }
                }

                aCtrl.DataSet = Cntx.CreateStringDataSet(values, names, false, false);
                aCtrl.DataSet.Sort();
                string colProp = (report as KanbanReportDef).ColumnProperty;
                // Preselects the stored column property only when it is one of the offered values.
                if (values.Contains(colProp))
                    aCtrl.DataSet.Select(colProp);

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the item-information list with columns shown on each card; it requests the Kanban
        /// properties with true and accepts a wider set of generic attribute types than the row and
        /// column lists.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetItemInformation(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!DataWorkbench.Def.IsValid())
                    return;
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray names = new AlfaStrArray();
                foreach (AlfaQueryProperty requiredProperty in DataWorkbench.GetPropertiesForKanban(true))
                {
                    AlfaQueryProperty queryProperty = GetQueryProperty(requiredProperty);
                    if (queryProperty.IsProperty)
                    {
                        AlfaProperty alfaProperty = queryProperty.GetProperty(ms);
                        if (alfaProperty != null && (!alfaProperty.IsContainer() || alfaProperty.Type == AlfaValueType.Memo))
                        {
                            names.Add(Tr.TranslateMM(queryProperty.ShowName));
                            values.Add(queryProperty.Name);
                        }
                    }
                    else if (queryProperty.Type == "GenericAttribute")
                    {
                        AlfaDataWorkbencConfigProperty prop = queryProperty as AlfaDataWorkbencConfigProperty;
                        if (prop != null)
                        {
                            if (workbench.GetAvailableGenericAttributes().TryGetValue(prop.GenericAttributeName, out Dictionary<string, GenericAttributeDataWorkbench> GenericAttribute))
                            {
                                GenericAttributeDataWorkbench first = workbench.GetFirstGenericAttributeFromStereotypeDictionary(GenericAttribute);
                                if (first == null)
                                    continue;
                                // Known generic attributes qualify here only as Date, DateTime,
                                // Integer, Real or String.
                                if (new List<AttributeType>() { AttributeType.Date, AttributeType.DateTime, AttributeType.Integer, AttributeType.Real, AttributeType.String }.Contains(first.Type) == false)
                                    continue;
                                AlfaTrValue trans = null;
                                if (first.NameTranslations != null)
                                    trans = first.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);
                                if (trans != null && trans.Defined())
                                    names.Add(trans.Datum);
                                else
                                    names.Add(prop.GenericAttributeName);
                            }
                            else
                                names.Add(prop.GenericAttributeName);
                            values.Add(prop.GenericAttributeName);
                        }
                    }
                    else
                    {
                        names.Add(Tr.TranslateMM(queryProperty.ShowName) + queryProperty.MeasurmentUnitDisplay);
                        values.Add(queryProperty.Name);
                    }
                }

                aCtrl.DataSet = Cntx.CreateStringDataSet(values, names, false, false);
                aCtrl.DataSet.Sort();

                // Every column already stored in ImageColumnsDesigner is selected by value.
                List<string> selectedColumns = (report as KanbanReportDataWorkbenchDef).ImageColumnsDesigner;
                for (int i = 0; i < selectedColumns.Count; i++)
                    aCtrl.DataSet.Select(selectedColumns[i]);
                // An empty stored list selects every offered column, so with no saved choice all
                // item columns start selected.
                if (selectedColumns?.Count == 0)
                    aCtrl.DataSet.SelectAll();

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The model source is set before initialization because the control-data handlers
                // read it when resolving properties.
                ms = Cntx.ModelSource;
                InitForDataWorbench(aView);

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Copies the three selections into the report, validates them, stores the serialized
        /// report in the perspective and refreshes the calling presentation object.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //row definition
                IAlfaControl ctrl = aView.FindControl("cmbRowDefinition");
                if (ctrl != null)
                {
                    string rowProp = "";
                    (report as KanbanReportDef).RowProperty = "";
                    // Only the first selected row counts, and its first value is the stored
                    // property name; with no selection the row property ends up as an empty
                    // string.
                    if (ctrl.DataSet?.SelectedIndexes.Count > 0)
                        rowProp = (string)ctrl.DataSet.GetFirstSelectedRow().Values[0].Datum;
                    (report as KanbanReportDef).RowProperty = rowProp;
                }

                //column definition
                ctrl = aView.FindControl("cmbColumnDefinition");
                // If the combo is not on the view, the report's column property keeps its previous
                // value.
                if (ctrl != null)
                {
                    string colProp = "";
                    (report as KanbanReportDef).ColumnProperty = "";
                    if (ctrl.DataSet?.SelectedIndexes.Count > 0)
                        colProp = (string)ctrl.DataSet.GetFirstSelectedRow().Values[0].Datum;
                    (report as KanbanReportDef).ColumnProperty = colProp;
                }
                ctrl = aView.FindControl("lbxItemInformation");
                if (ctrl != null)
                {
                    AlfaStrArray images = new AlfaStrArray();
                    // Collects the value of every selected row in selection order; these become
                    // the item columns shown on each card.
                    for (int i = 0; i < ctrl.DataSet?.SelectedIndexes?.Count; i++)
                    {
                        int selected = ctrl.DataSet.SelectedIndexes[i];
                        AlfaDataSetRow row = ctrl.DataSet.Rows[selected];
                        images.Add((string)row.Values[0].Datum);
                    }
                    (report as KanbanReportDataWorkbenchDef).ImageColumnsDesigner = images;
                }
                
                    // At least one of the row or column properties must be set; the thrown
                    // exception lands in ErrorState below, so nothing is saved.
                    if (string.IsNullOrEmpty(((KanbanReportDef)report).ColumnProperty) && string.IsNullOrEmpty(((KanbanReportDef)report).RowProperty))
                    {
                    throw new AlfaSolutionException(SolTr.Translate("Specify either the Row Definition field or the Column Definition field."));
                }

                // Each chosen property is mapped to the first visible column name for it in the
                // workbench, which the report uses as its reference column.
                report.ColumnRefColumn = (report as KanbanReportDataWorkbenchDef).DataWorkbench.GetFirstVisiblePropertyColName((report as KanbanReportDef).ColumnProperty);
                report.RowRefColumn = (report as KanbanReportDataWorkbenchDef).DataWorkbench.GetFirstVisiblePropertyColName((report as KanbanReportDef).RowProperty);
                // The whole report definition is stored in the perspective as XML, and the
                // perspective's subtype is set from the report's render type.
                currentPerspective.KanbanReportDef = XmlSerializableUtils.WriteXml(report);
                currentPerspective.SubType = (report as MatrixDiagramReportDef).RenderType;
                // Records the updated workbench configuration under the current user, passing the
                // workbench's PersistChanges setting.
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, false, workbench.Def.ConfigName, workbench.PersistChanges);
                AlfaPresentationObject po = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                // When the editor was opened from a presentation object, that object is rescanned
                // so it reflects the new Kanban settings.
                if (po != null)
                    po.RescanObject();

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
