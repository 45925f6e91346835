/*
 * Builds and maintains the field mapping tables that link report columns to Jira issue fields in
 * an export assistant. The constructor loads the configuration. InitializeData must then run to
 * pick a data connection, build the project, issue and field managers over one shared
 * IntegrationContext, and cache the project list; the project-name lookups and table builders
 * depend on that state. GetPrimaryTable fetches create and edit field metadata, tags each field
 * with a data type, and merges the fields into one table headed by fixed rows.
 * GetSecondaryMappingTable expands fields that need property-by-property values, and the refresh
 * and edit methods reconcile saved tables against the current Jira schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using QuanoLix;
using AlfaCore;
using static AlfaCore.MMUseCaseManager;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    public class JIRAExportAssistantBO
    {
        /// <summary>
        /// Set once by the constructor and used by GetExportReports to query report lists.
        /// </summary>
        AlfaCore.IAlfaContext _cntx;
        ExportManager _exportMgr;
        JIRAIntegrationConfig _config;
        JIRAExportManager _jiraExportMgr;
        /// <summary>
        /// This connection and the three managers below stay null until InitializeData runs, so
        /// every method that uses them must be called after it.
        /// </summary>
        DataConnection _selectedDataConnection;
        JiraProjectManager _projectMgr;
        IssueManager _issueMgr;
        FieldsManager _fieldsMgr;

        /// <summary>
        /// Starts empty, so GetProjectNames returns an empty array before InitializeData.
        /// InitializeData replaces it with the loaded projects, which are then used to turn a
        /// project name into its key.
        /// </summary>
        List<Data.Models.Project> _projects = new List<Data.Models.Project>();
        /// <summary>
        /// GetPrimaryTable fills both metadata lists. AddFieldsForCreate and AddFieldsForEdit read
        /// them, so they must run after that assignment.
        /// </summary>
        List<IssueFieldMeta> _fieldsMetaForCreate = new List<IssueFieldMeta>();
        List<IssueFieldMeta> _fieldsMetaForEdit = new List<IssueFieldMeta>();

        /// <summary>
        /// Reads the configuration and the Jira export manager once. No data connection is chosen
        /// yet, so only GetDataConnectionNames and the report list methods can be used before
        /// InitializeData.
        /// </summary>
        public JIRAExportAssistantBO(AlfaCore.IAlfaContext cntx)
        {
            _cntx = cntx;
            _exportMgr = new ExportManager(cntx);
            _config = _exportMgr.GetConfig();
            _jiraExportMgr = _exportMgr.GetJIRAExportManager();
        }

        public void InitializeData(string dataConnectionName)
        {
            _config.ValidateDataConnection(dataConnectionName);
            _selectedDataConnection = _config.GetDataConnectionByName(dataConnectionName);
            // The three managers share one IntegrationContext and so work against the same
            // connection. Calling InitializeData again replaces them and the cached projects.
            var context = new IntegrationContext(_selectedDataConnection, _config);
            _projectMgr = new JiraProjectManager(context);
            _issueMgr = new IssueManager(context);
            _fieldsMgr = new FieldsManager(context);
            _projects = _projectMgr.GetProjectsData();
        }

        public AlfaStrArray GetDataConnectionNames()
        {
            return new AlfaStrArray(_config.GetDataConnectionNames().ToArray());
        }

        public AlfaStrArray GetProjectNames()
        {
            return new AlfaStrArray(_projects.Select(p => p.Name).ToArray());
        }

        public AlfaStrArray GetProjectIssueTypes(string projectName)
        {
            // Single matches the name exactly and case-sensitively, and throws when no project or
            // more than one project has that name. GetSampleIssue and GetFieldsMetaForCreate
            // repeat the same lookup.
            var projectKey = _projects.Single(p => p.Name.Equals(projectName)).Key;
            return new AlfaStrArray(_projectMgr.GetProjectIssueTypes(projectKey).Select(t => t.Name).ToArray());
        }

        public Issue GetSampleIssue(string projectName, string issueType)
        {
            var projectKey = _projects.Single(p => p.Name.Equals(projectName)).Key;
            return _issueMgr.GetSampleIssue(projectKey, issueType);
        }

        /// <summary>
        /// Returns the set of primary reports defined in the export settings.
        /// </summary>
        public AlfaDataSet GetPrimaryExportReports()
        {
            return GetExportReports(_config.ExportSettings.PrimaryBriritorReportCategories);
        }

        /// <summary>
        /// Returns the set of use cases, identified by the node name, defined in the reportCategories parameter.
        /// </summary>
        public AlfaDataSet GetExportReports(List<string> reportCategories)
        {
            // The dataset has one column, Name. Each row holds a report name as its value and the
            // report caption as its translated text.
            var dt = new AlfaDataSet(new AlfaStrArray { "Name" });
            Dictionary<string, string> reportNameCaptionDict;
            // An empty category list does not mean no reports: it falls back to every
            // report-scoped use case category. A null list throws on Count.
            if (reportCategories.Count > 0)
            {
                reportNameCaptionDict = JIRAContext.GetJIRAReports(_cntx, new AlfaStrArray(reportCategories));
            }
            else
            {
                reportNameCaptionDict = JIRAContext.GetJIRAUseCaseCategoryReports(_cntx, Scopes.Report);
            }

            foreach (var reportName in reportNameCaptionDict)
            {
                // Example: an entry with key R1 and value 'Open defects' gives a row whose datum
                // is R1 and whose displayed text is 'Open defects'.
                dt.AddEmptyRow()[0].Set(reportName.Key).TranslatedDatum = reportName.Value;
            }
            return dt;
        }

        /// <summary>
        /// Same as GetPrimaryExportReports but for the secondary categories; an empty list here
        /// also falls back to all report-scoped categories.
        /// </summary>
        public AlfaDataSet GetSecondaryExportReports()
        {
            return GetExportReports(_config.ExportSettings.SecondaryBriritorReportCategories);
        }

        public ExportMappingTable GetPrimaryTable(string projectName, string issueType, string sampleIssueId)
        {
            // Both metadata lists are stored in fields because AddFieldsForCreate and
            // AddFieldsForEdit read them rather than taking parameters. Each call overwrites them.
            _fieldsMetaForCreate = GetFieldsMetaForCreate(projectName, issueType);
            _fieldsMetaForEdit = GetFieldsMetaForEdit(sampleIssueId);

            ExportMappingTable table = new ExportMappingTable();
            // Order matters: fixed rows come first, then create fields, then edit fields. An edit
            // field that was already added as a create field is therefore merged into that row
            // instead of duplicated.
            AddBriritorRequiredRows(table);
            AddFieldsForCreate(table);
            AddFieldsForEdit(table);
            return table;
        }

        private List<IssueFieldMeta> GetFieldsMetaForCreate(string projectName, string issueType)
        {
            var projectKey = _projects.Single(p => p.Name.Equals(projectName)).Key;
            var fieldsMeta = _issueMgr.GetFieldsMetaForCreate(projectKey, issueType);
            IdentifyDataTypeInfoForFields(fieldsMeta);
            return fieldsMeta;
        }

        private void IdentifyDataTypeInfoForFields(List<IssueFieldMeta> fieldsMeta)
        {
            foreach (var field in fieldsMeta)
            {
                SetDataTypeInfoForField(field);
            }
        }

        /// <summary>
        /// When the export manager knows no data type for the field, the name and caption become
        /// the translated Unknown text and CompatibleAlfaDataTypes is left untouched. Otherwise all
        /// three come from the data type and its definition.
        /// </summary>
        private void SetDataTypeInfoForField(IssueFieldMeta fieldMeta)
        {
            var definedDataType = _jiraExportMgr.GetDataType(fieldMeta);
            if (definedDataType == null)
            {
                fieldMeta.DefinedDataTypeName = Constants.Unknown.Tr();
                fieldMeta.FieldDataTypeCaption = Constants.Unknown.Tr();
            }
            else
            {
                var dataTypeDefinition = definedDataType.GetDataTypeDefinition();
                fieldMeta.DefinedDataTypeName = definedDataType.Name;
                fieldMeta.FieldDataTypeCaption = dataTypeDefinition.Caption;
                fieldMeta.CompatibleAlfaDataTypes = dataTypeDefinition.CompatibleAlfaDataTypes;
            }
        }

        /// <summary>
        /// Edit metadata comes from an existing issue id (the sample issue in GetPrimaryTable), not
        /// from a project and issue type.
        /// </summary>
        private List<IssueFieldMeta> GetFieldsMetaForEdit(string issueId)
        {
            var fieldsMeta = _issueMgr.GetFieldsMetaForEdit(issueId);
            IdentifyDataTypeInfoForFields(fieldsMeta);
            return fieldsMeta;
        }

        /// <summary>
        /// Fetches fresh create and edit metadata instead of using the lists stored by
        /// GetPrimaryTable. It hands them, with all known fields and the current mapping, to the
        /// issue manager, then tags the returned fields with data type info.
        /// </summary>
        public List<IssueFieldMeta> GetRemainingIssueFieldsMeta(string projectName, string issueType, string issueId, ExportMappingTable mappingTable)
        {
            var allFields = _fieldsMgr.GetAllFields();
            var fieldsMetaForCreate = GetFieldsMetaForCreate(projectName, issueType);
            var fieldsMetaForEdit = GetFieldsMetaForEdit(issueId);
            var remainingFields = _issueMgr.GetRemainingIssueFieldsMeta(issueId, mappingTable, allFields, fieldsMetaForCreate, fieldsMetaForEdit);
            IdentifyDataTypeInfoForFields(remainingFields);
            return remainingFields;
        }

        /// <summary>
        /// Adds four rows that have no FieldId. Connection id and status are mandatory for both
        /// create and update, issue only for update, and object id only for create; 'M' marks a
        /// mandatory value and an empty string an optional one.
        /// </summary>
        private void AddBriritorRequiredRows(ExportMappingTable table)
        {
            var intDataType = GetDataTypeDefinition("Number");
            var stringDataType = GetDataTypeDefinition("String");
            var issueDataType = GetDataTypeDefinition("Issue");

            ExportMappingTableRow row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.ConnectionId.Tr(),
                FieldDataTypeCaption = Constants.SupportedJiraIssueFieldTypeCaptions.Reference.Tr(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = "Reference",
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.Issue.Tr(),
                FieldDataTypeCaption = issueDataType.Caption.TranslateMM(),
                RequiredForCreate = string.Empty,
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = issueDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.AlfaObjectId.Tr(),
                FieldDataTypeCaption = Constants.SupportedJiraIssueFieldTypeCaptions.Reference.Tr(),
                RequiredForCreate = "M",
                RequiredForUpdate = string.Empty,
                CompatibleBriritorDataTypes = "Reference",
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.Status.Tr(),
                FieldDataTypeCaption = stringDataType.Caption.TranslateMM(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = stringDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);
        }

        /// <summary>
        /// Looks up a data type by its defined name and returns its definition. Callers use it for
        /// the built-in type names and for the types named by required properties.
        /// </summary>
        private DataTypeDefinition GetDataTypeDefinition(string dataTypeName)
        {
            return _jiraExportMgr.GetDataType(dataTypeName).GetDataTypeDefinition();
        }

        /// <summary>
        /// Adds one row per create field. RequiredForUpdate is not set here; AddFieldsForEdit fills
        /// it in when the same field is also editable.
        /// </summary>
        private void AddFieldsForCreate(ExportMappingTable table)
        {
            var fieldsMeta = _fieldsMetaForCreate;

            foreach (var fieldMeta in fieldsMeta)
            {
                var mappingTableRow = new ExportMappingTableRow()
                {
                    FieldId = fieldMeta.FieldId,
                    FieldName = fieldMeta.FieldName,
                    FieldDataTypeName = fieldMeta.DefinedDataTypeName,
                    FieldDataTypeCaption = fieldMeta.FieldDataTypeCaption.TranslateMM(),
                    RequiredForCreate = ConvertRequiredBoolToString(fieldMeta.Required),
                    CompatibleBriritorDataTypes = fieldMeta.CompatibleAlfaDataTypes,
                };

                table.Rows.Add(mappingTableRow);
            }
        }

        private void AddFieldsForEdit(ExportMappingTable table)
        {
            foreach (var fieldMeta in _fieldsMetaForEdit)
            {
                // Example: if summary is required for create and also required on edit, its
                // existing row gets RequiredForUpdate 'M'. A field present only for edit gets a
                // new row whose RequiredForCreate is never set.
                var mappingTableRow = table.Rows.Find(x => x.FieldId.Equals(fieldMeta.FieldId));
                if (mappingTableRow != null)
                {
                    mappingTableRow.RequiredForUpdate = ConvertRequiredBoolToString(fieldMeta.Required);
                }
                else
                {
                    mappingTableRow = new ExportMappingTableRow()
                    {
                        FieldId = fieldMeta.FieldId,
                        FieldName = fieldMeta.FieldName,
                        FieldDataTypeName = fieldMeta.DefinedDataTypeName,
                        FieldDataTypeCaption = fieldMeta.FieldDataTypeCaption.TranslateMM(),
                        RequiredForUpdate = ConvertRequiredBoolToString(fieldMeta.Required),
                        CompatibleBriritorDataTypes = fieldMeta.CompatibleAlfaDataTypes,
                    };

                    table.Rows.Add(mappingTableRow);
                }
            }
        }

        /// <summary>
        /// true maps to 'M' and false to an empty string. A null value makes Value throw
        /// InvalidOperationException, so the metadata must carry a Required value.
        /// </summary>
        private string ConvertRequiredBoolToString(bool? required)
        {
            return required.Value == false ? string.Empty : "M";
        }

        /// <summary>
        /// The result has seven fixed rows followed by one row per required property of each
        /// multi-property field in primaryTable. It therefore reflects whatever type info
        /// primaryTable holds at call time.
        /// </summary>
        public ExportMappingTable GetSecondaryMappingTable(ExportMappingTable primaryTable)
        {
            ExportMappingTable table = new ExportMappingTable();
            AddBriritorRequiredRowsInSecondaryTable(table);
            AddRowsForMultiPropertyFields(primaryTable, table);
            return table;
        }

        /// <summary>
        /// Besides the fixed rows of the primary table, adds project, field id, field name and
        /// field value rows. Project is mandatory only for create; the three field rows are
        /// mandatory for both create and update.
        /// </summary>
        private void AddBriritorRequiredRowsInSecondaryTable(ExportMappingTable table)
        {
            var stringDataType = GetDataTypeDefinition("String");
            var issueDataType = GetDataTypeDefinition("Issue");
            var projectDataType = GetDataTypeDefinition("Project");

            ExportMappingTableRow row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.ConnectionId.Tr(),
                FieldDataTypeCaption = Constants.SupportedJiraIssueFieldTypeCaptions.Reference.Tr(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = "Reference",
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.Issue.Tr(),
                FieldDataTypeCaption = issueDataType.Caption.TranslateMM(),
                RequiredForCreate = string.Empty,
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = issueDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.AlfaObjectId.Tr(),
                FieldDataTypeCaption = Constants.SupportedJiraIssueFieldTypeCaptions.Reference.Tr(),
                RequiredForCreate = "M",
                RequiredForUpdate = string.Empty,
                CompatibleBriritorDataTypes = "Reference",
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.Project.Tr(),
                FieldDataTypeCaption = projectDataType.Caption.TranslateMM(),
                RequiredForCreate = "M",
                RequiredForUpdate = string.Empty,
                CompatibleBriritorDataTypes = projectDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.JiraFieldId.Tr(),
                FieldDataTypeCaption = stringDataType.Caption.TranslateMM(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = stringDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.JiraFieldName.Tr(),
                FieldDataTypeCaption = stringDataType.Caption.TranslateMM(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = stringDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);

            row = new ExportMappingTableRow()
            {
                FieldName = Constants.ExportMappingTableFields.JiraFieldValue.Tr(),
                FieldDataTypeCaption = stringDataType.Caption.TranslateMM(),
                RequiredForCreate = "M",
                RequiredForUpdate = "M",
                CompatibleBriritorDataTypes = stringDataType.CompatibleAlfaDataTypes,
            };
            table.Rows.Add(row);
        }

        private void AddRowsForMultiPropertyFields(ExportMappingTable primaryTable, ExportMappingTable secondaryTable)
        {
            foreach (ExportMappingTableRow primaryTableRow in primaryTable.Rows)
            {
                // Only rows whose field type has no directly compatible column type are expanded.
                // An empty CompatibleBriritorDataTypes means the value must be supplied property by
                // property through the secondary table.
                if (string.IsNullOrEmpty(primaryTableRow.CompatibleBriritorDataTypes) && !string.IsNullOrEmpty(primaryTableRow.FieldDataTypeName))
                {
                    // Fixed rows never get here because they have no FieldDataTypeName. A type
                    // name that no longer resolves, or a type that is not multi-property, adds no
                    // rows.
                    var definedDataType = _jiraExportMgr.GetDataType(primaryTableRow.FieldDataTypeName);
                    if (definedDataType != null && definedDataType.IsMultiPropertyObjectDataType())
                    {
                        foreach (var requiredProperty in definedDataType.GetDataTypeDefinition().RequiredProperties)
                        {
                            AddRowForFieldRequiredProperty(requiredProperty, primaryTableRow, secondaryTable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new row keeps the parent's FieldId plus the property name, and
        /// GetSecondaryMappingTableForEdit uses this pair to find it again. The required flags are
        /// copied from the parent row, so a property is mandatory exactly when its field is.
        /// </summary>
        private void AddRowForFieldRequiredProperty(RequiredProperty requiredProperty, ExportMappingTableRow primaryTableRow, ExportMappingTable secondaryTable)
        {
            var dataTypeDef = GetDataTypeDefinition(requiredProperty.DataTypeName);
            var mappingTableRow = new ExportMappingTableRow()
            {
                FieldId = primaryTableRow.FieldId,
                SourceFieldPropertyName = requiredProperty.Name,
                FieldName = requiredProperty.Caption,
                FieldDataTypeCaption = dataTypeDef.Caption.TranslateMM(),
                RequiredForCreate = primaryTableRow.RequiredForCreate,
                RequiredForUpdate = primaryTableRow.RequiredForUpdate,
                CompatibleBriritorDataTypes = dataTypeDef.CompatibleAlfaDataTypes,
            };
            secondaryTable.Rows.Add(mappingTableRow);
        }

        /// <summary>
        /// Loads all Jira fields once, then re-derives the data type name, caption and compatible
        /// types for each mapped row. The chosen report column is kept unless the field no longer
        /// has any compatible type. Rows whose FieldId is not among the loaded fields are left
        /// unchanged.
        /// </summary>
        public void RefreshDataTypeInfo(ExportMappingTable primaryTable)
        {
            IEnumerable<JiraIssueField> allJiraFields = _fieldsMgr.GetAllFields();

            foreach (var row in primaryTable.Rows)
            {
                // Rows without a FieldId are the fixed rows added by AddBriritorRequiredRows. They
                // have no tracker field to refresh.
                if (!string.IsNullOrEmpty(row.FieldId))
                {
                    // SingleOrDefault throws if two loaded fields share the same id.
                    var jiraField = allJiraFields.SingleOrDefault(x => x.Id.Equals(row.FieldId));
                    if (jiraField != null)
                    {
                        var fieldMeta = _issueMgr.GetIssueFieldMeta(jiraField);
                        this.SetDataTypeInfoForField(fieldMeta);
                        row.FieldDataTypeName = fieldMeta.DefinedDataTypeName;
                        row.FieldDataTypeCaption = fieldMeta.FieldDataTypeCaption.TranslateMM();
                        row.CompatibleBriritorDataTypes = fieldMeta.CompatibleAlfaDataTypes;
                        if (string.IsNullOrEmpty(row.CompatibleBriritorDataTypes))
                            row.BriritorReportColumnName = string.Empty;
                    }
                }
            }
        }


        /// <summary>
        /// Updates reportExportInfo.MappingTable in place and records a FieldIntegrationStatus on
        /// its rows. Rows taken from newMappingTable also get a status and are added by reference,
        /// so both tables then share those row objects.
        /// </summary>
        public void SetMappingTableWithSchemaDifferences(BriritorReportExportInfo reportExportInfo, ExportMappingTable newMappingTable)
        {
            var currPrimaryTable = reportExportInfo.MappingTable;
            var currSchemaFieldIds = reportExportInfo.CurrentSchemaFieldIds;

            foreach (var currPrimaryTableRow in currPrimaryTable.Rows)
            {
                //Search new primary table for the row having same field id
                var newPrimaryTableRow = newMappingTable.Rows.Find(x => x.FieldId.Equals(currPrimaryTableRow.FieldId));
                // Example: a saved row with RequiredForCreate 'M' whose new counterpart has an
                // empty string takes the new flags and becomes ItemChangedExternal. Identical
                // flags give ItemUnchanged.
                if (newPrimaryTableRow != null)
                {
                    //Compare the required for create, required for update values
                    if (!currPrimaryTableRow.RequiredForCreate.Equals(newPrimaryTableRow.RequiredForCreate) ||
                        !currPrimaryTableRow.RequiredForUpdate.Equals(newPrimaryTableRow.RequiredForUpdate))
                    {
                        currPrimaryTableRow.RequiredForCreate = newPrimaryTableRow.RequiredForCreate;
                        currPrimaryTableRow.RequiredForUpdate = newPrimaryTableRow.RequiredForUpdate;
                        currPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemChangedExternal;
                    }
                    else
                        currPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemUnchanged;
                }
                else
                {
                    //Search current export schema fields for the field id
                    if (currSchemaFieldIds.Contains(currPrimaryTableRow.FieldId))
                    {
                        // The field dropped out of the new table even though the saved schema
                        // listed it, so it is treated as removed.
                        currPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemRemovedExternal;
                    }
                    else
                    {
                        //Search Jira schema for the field id
                        var registeredField = _fieldsMgr.GetAllFields().SingleOrDefault(x => x.Id.Equals(currPrimaryTableRow.FieldId));
                        // GetAllFields was called again just above, once for each row reaching
                        // this branch. A field still registered in Jira keeps its mapping.
                        if (registeredField != null)
                        {
                            //Mark the status as unchanged; no changes required
                            currPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemUnchanged;
                        }
                        else
                        {
                            //Mark the status as deleted
                            currPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemRemovedExternal;
                        }
                    }

                }
            }

            //Process the difference in new primary table
            foreach (var newPrimaryTableRow in newMappingTable.Rows)
            {
                // Second pass: only new rows with no match in the saved table are handled here;
                // matched rows were settled in the first pass.
                if (currPrimaryTable.Rows.Find(x => x.FieldId.Equals(newPrimaryTableRow.FieldId)) == null)
                {
                    //if this row is also present in the current export schema field list, mark it changed externally
                    if (currSchemaFieldIds.Contains(newPrimaryTableRow.FieldId))
                    {
                        // A field already known to the saved schema is added back only when it has
                        // become mandatory for create or update; an optional one is skipped. A
                        // field new to the schema is always added as ItemAddedExternal.
                        if (newPrimaryTableRow.RequiredForCreate.Equals("M") || newPrimaryTableRow.RequiredForUpdate.Equals("M"))
                        {
                            newPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemChangedExternal;
                            currPrimaryTable.Rows.Add(newPrimaryTableRow);
                        }
                    }
                    else
                    {
                        newPrimaryTableRow.FieldIntegrationStatus = FieldIntegrationStatus.ItemAddedExternal;
                        currPrimaryTable.Rows.Add(newPrimaryTableRow);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the secondary table from primaryTable so its rows follow the current field
        /// types, then copies each saved report column name onto the matching new row. Saved rows
        /// with no match are dropped, and new rows with no match stay unmapped.
        /// </summary>
        public ExportMappingTable GetSecondaryMappingTableForEdit(ExportMappingTable primaryTable, ExportMappingTable currentSecondaryTable)
        {
            var newSecondaryTable = GetSecondaryMappingTable(primaryTable);  //All the rows are loaded without briritor export report name

            foreach (var newSecondaryTableRow in newSecondaryTable.Rows)
            {
                // Rows without a property name are the fixed rows built in
                // AddBriritorRequiredRowsInSecondaryTable. They are matched to the saved table by
                // translated caption, because they carry no FieldId.
                if (string.IsNullOrEmpty(newSecondaryTableRow.SourceFieldPropertyName))
                {
                    // The result is a row from the saved secondary table despite the variable
                    // name. Because the match is on translated FieldName, it depends on the
                    // captions translating the same way as when the table was saved.
                    var primaryTableRow = currentSecondaryTable.Rows.Find(x => x.FieldName.Equals(newSecondaryTableRow.FieldName));
                    if (primaryTableRow != null)
                    {
                        newSecondaryTableRow.BriritorReportColumnName = primaryTableRow.BriritorReportColumnName;
                    }
                }
                else
                {
                    //Search for row in OldSecondaryTable with SourceFieldPropertyName and FieldId
                    var secondaryTableRow = currentSecondaryTable.Rows.Find(x => x.SourceFieldPropertyName.Equals(newSecondaryTableRow.SourceFieldPropertyName) && string.Equals(x.FieldId, newSecondaryTableRow.FieldId));
                    // The match needs both the property name and the FieldId to agree.
                    // string.Equals compares the ids without throwing when either one is null.
                    if (secondaryTableRow != null)
                    {
                        newSecondaryTableRow.BriritorReportColumnName = secondaryTableRow.BriritorReportColumnName;
                    }
                }
            }

            // The returned table replaces currentSecondaryTable for the caller; the saved table
            // itself is not modified.
            return newSecondaryTable;
        }
    }
}
