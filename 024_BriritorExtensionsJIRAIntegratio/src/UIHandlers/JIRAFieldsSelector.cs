/*
 * Lets the user pick extra JIRA issue fields and add them to an export mapping table. The field
 * metadata list is shared through the activator's Globals. GetFieldTypes fills the type choice
 * with the distinct type captions from that list. GetAdditionalFields filters the list by search
 * text and chosen types and shows the result as a sorted data set. OnExitView maps the selected
 * rows back to their metadata, adds an ExportMappingTableRow for each, and removes those fields
 * from the shared list, so a later opening no longer offers them. The data set kept between these
 * calls links the presentation step to the exit step.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass(Constants.AlfaCoreMethods.Classes.ViewHandler)]
    public class JIRAFieldsSelector : AlfaExecutable
    {
        #region Variables
        /// <summary>
        /// Starts empty, so GetAdditionalFields shows no rows when the Globals list is missing and
        /// SetSearchResult returns early. The assigned value is a deferred LINQ query over the
        /// shared list, so it is re-evaluated each time it is enumerated.
        /// </summary>
        private IEnumerable<IssueFieldMeta> _searchResult = new List<IssueFieldMeta>();
        /// <summary>
        /// Holds the last data set shown. It stays null until GetAdditionalFields runs, and
        /// OnExitView does nothing while it is null.
        /// </summary>
        private AlfaDataSet _additionalFieldsDataSet;
        #endregion

        #region UI Methods
        [AlfaMethod(Constants.AlfaCoreMethods.Classes.ViewHandler,
                        Constants.AlfaCoreMethods.Methods.OnEnterView)]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod(Constants.AlfaCoreMethods.Classes.EditorHandler,
                        Constants.AlfaCoreMethods.Methods.OnGetControlData)]
        public virtual void GetFieldTypes(IAlfaView view, IAlfaControl ctrl)
        {
            var issueFieldMetas = view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.JIRAIssueFieldsMeta] as List<IssueFieldMeta>;

            // Yields one choice per distinct caption; for example, fields typed "Text", "Text" and
            // "Number" give two entries.
            List<string> objList = issueFieldMetas.Select(fm => fm.FieldDataTypeCaption).Distinct().ToList();

            ctrl.DataSet = Cntx.CreateStringDataSet(new AlfaStrArray(objList), true, false, false);
        }

        [AlfaMethod(Constants.AlfaCoreMethods.Classes.EditorHandler,
                        Constants.AlfaCoreMethods.Methods.OnButtonClick)]
        public virtual void Search(IAlfaView view, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod(Constants.AlfaCoreMethods.Classes.EditorHandler,
                        Constants.AlfaCoreMethods.Methods.OnGetPresentationData)]
        public virtual void GetAdditionalFields(AlfaPresentationDataSet presentationObject)
        {
            // The filter is recomputed on every presentation request, so a changed search text or
            // type selection applies the next time data is fetched.
            SetSearchResult(presentationObject.View);
            _additionalFieldsDataSet = Cntx.CreateDataSet();
            _additionalFieldsDataSet.AddColumn("JIRA Field Name".Translate(true), AlfaValueType.String, true);
            _additionalFieldsDataSet.AddColumn("JIRA Field Type".Translate(true), AlfaValueType.String, true);

            foreach (IssueFieldMeta issueFieldMeta in _searchResult)
            {
                // Each row needs its own reference, so one temporary instance is created per
                // field; OnExitView later finds the row again by that reference.
                AlfaInstance instance = Cntx.CreateTmpInstance("JIRA_Assistant");

                AlfaDataSetRow row = _additionalFieldsDataSet.AddEmptyRow(instance.Reference);
                row.Values[0].Set(issueFieldMeta.FieldName);
                row.Values[1].Set(issueFieldMeta.FieldDataTypeCaption);
                // The Tag carries the metadata object itself, so a selected row maps back to its
                // field without a lookup by name.
                row.Tag = issueFieldMeta;
            }

            _additionalFieldsDataSet.SortByColumn("JIRA Field Name".Translate(true));
            presentationObject.DataSet = _additionalFieldsDataSet;
        }

        private void SetSearchResult(IAlfaView view)
        {
            var issueFieldMetas = view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.JIRAIssueFieldsMeta]
                                                                                    as List<IssueFieldMeta>;
            if (issueFieldMetas is null)
            {
                return;
            }

            // Both the pattern and the field names are lowercased, so matching ignores case. An
            // empty pattern matches every name, because Contains("") is true.
            string searchPattern = view.GetControlValue("txtSearchPattern", true).ToLowerInvariant();
            AlfaStrArray fieldTypes = Cntx.GetStrArrayValue(view.BaseReference, Constants.AlfaCoreMethods.AttributeNames.SearchFieldTypes);

            // With no types chosen, only the name filter applies, and an empty pattern then keeps
            // every field.
            if (fieldTypes.Count == 0)
            {
                _searchResult = issueFieldMetas.Where(fm => fm.FieldName.ToLowerInvariant().Contains(searchPattern));
                return;
            }

            if (string.IsNullOrEmpty(searchPattern))
            {
                _searchResult = issueFieldMetas.Where(fm => fieldTypes.Contains(fm.FieldDataTypeCaption));
                return;
            }

            _searchResult = issueFieldMetas.Where(fm => fm.FieldName.ToLowerInvariant().Contains(searchPattern)
                                                            && fieldTypes.Contains(fm.FieldDataTypeCaption));
        }

        [AlfaMethod(Constants.AlfaCoreMethods.Classes.ViewHandler,
                        Constants.AlfaCoreMethods.Methods.OnExitView)]
        public virtual void OnExitView(IAlfaView view, bool bRes)
        {
            // When bRes is false, Globals and the mapping table are left unchanged.
            if (bRes && _additionalFieldsDataSet != null)
            {
                AlfaRefArray selRows = view.SelectorInfo.Selection;
                var mappingTable = view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.MappingTable] as ExportMappingTable;
                var issueFieldMetas = view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.JIRAIssueFieldsMeta] as List<IssueFieldMeta>;

                // Publishes the shown data set and a flag through Globals for the code that opened
                // this selector.
                view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.AdditionalFieldsDataSet] = _additionalFieldsDataSet;
                view.SelectorInfo.Activator.Globals[Constants.AlfaCoreMethods.GlobalsKeys.AddMoreFields] = true;

                foreach (object selItem in selRows)
                {
                    AlfaReference rowReference = selItem as AlfaReference;
                    // Selection entries that are not rows of this data set are skipped.
                    AlfaDataSetRow row = _additionalFieldsDataSet.Rows.FindRowByReference(rowReference);
                    if (row != null)
                    {
                        IssueFieldMeta issueFieldMeta = row.Tag as IssueFieldMeta;

                        ExportMappingTableRow newRow = new ExportMappingTableRow()
                        {
                            FieldId = issueFieldMeta.FieldId,
                            FieldName = issueFieldMeta.FieldName,
                            FieldDataTypeName = issueFieldMeta.DefinedDataTypeName,
                            FieldDataTypeCaption = issueFieldMeta.FieldDataTypeCaption.TranslateMM(),
                            CompatibleBriritorDataTypes = issueFieldMeta.CompatibleAlfaDataTypes
                        };

                        // The Required value goes to the create column or the update column,
                        // depending on the metadata type. Any other type is marked "N" for both.
                        if (issueFieldMeta.Type == FieldMetaType.Create)
                        {
                            newRow.RequiredForCreate = ConvertRequiredBoolToString(issueFieldMeta.Required);
                        }
                        else if (issueFieldMeta.Type == FieldMetaType.Edit)
                        {
                            newRow.RequiredForUpdate = ConvertRequiredBoolToString(issueFieldMeta.Required);
                        }
                        else
                        {
                            newRow.RequiredForCreate = "N";
                            newRow.RequiredForUpdate = "N";
                        }

                        mappingTable.Rows.Add(newRow);
                        // This removes the field from the same Globals list that SetSearchResult
                        // reads.
                        issueFieldMetas.Remove(issueFieldMeta);
                    }
                }
            }
        }

        /// <summary>
        /// Maps true to "M" and false to an empty string.
        /// </summary>
        private string ConvertRequiredBoolToString(bool? required)
        {
            if (!required.Value)
            {
                return string.Empty;
            }
            else
            {
                return "M";
            }
        }
        #endregion
    }
}
