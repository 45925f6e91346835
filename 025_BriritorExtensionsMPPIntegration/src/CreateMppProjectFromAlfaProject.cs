/*
 * Builds a project (.mpp) file with Aspose.Tasks from one Alfa project record.
 * ReadAlfaInstanceToMppFile loads the user's mapping selection and stores the chosen methodology
 * on the project. CreateProjectFile then loads a template into the shared _oAsposeMppProj, fills
 * its root task from the project, and adds the project's skill requests and its child projects,
 * recursively, as subtasks before saving to the temp folder. Every step after CreateTemplateFile
 * reads and replaces _oAsposeMppProj, so the template must load first. _dtAddedResourceRefs keeps
 * one resource per Alfa reference across the whole tree, and _itemExAttributeDef, set in
 * CreateRootTask, decides whether tasks get a reference attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Briritor.Extensions.MPPIntegration
{
    using QuanoLix;
    using PrideRen;
    using AlfaCore;
    using Aspose.Tasks;
    using Aspose.Tasks.Saving;
    using Aspose.Tasks.Visualization;
    using Briritor.Extensions.Helpers;
    using static Briritor.Extensions.MPPIntegration.MppIntegrationCommon;

    /// <summary>
    /// An instance carries the project being built and its resource map from call to call; the
    /// resource map is filled across the whole export and is not cleared between calls.
    /// </summary>
    class CreateMppProjectFromAlfaProject : MppProcessor
    {
        /// <summary>
        /// Null until CreateTemplateFile loads a template; the helpers return the project they
        /// change, and callers store it back here.
        /// </summary>
        Project _oAsposeMppProj = null;

        /// <summary>
        /// Keyed by Alfa reference, so an org unit, person or skill that appears under many tasks
        /// becomes one resource with many assignments.
        /// </summary>
        readonly Dictionary<AlfaReference, Resource> _dtAddedResourceRefs = null;

        /// <summary>
        /// Text custom field that holds each task's Alfa reference; stays null when no valid field
        /// name is configured, which makes UpdateReferenceProperty do nothing.
        /// </summary>
        ExtendedAttributeDefinition _itemExAttributeDef = null;

        /// <summary>
        /// The resource map is created here; the project and attribute definition are only set once
        /// an export runs.
        /// </summary>
        public CreateMppProjectFromAlfaProject(IAlfaContext cntx) : base(cntx)
        {
            _dtAddedResourceRefs = new Dictionary<AlfaReference, Resource>();
        }

        /// <summary>
        /// Returns the full temp path of the saved file, or an empty string when the template
        /// cannot be loaded or no project-to-project mapping exists; throws AlfaDataGetterException
        /// when the methodology has no mapping details.
        /// </summary>
        public string ReadAlfaInstanceToMppFile(AlfaReference oAlfaProject, string sMethodology)
        {
            BriritorMPPMethodologyHelper oBriritorMPPMethodologyHelper = new BriritorMPPMethodologyHelper();
            // Get the User selection data
            AlfaMPPMatches objMatchedData = oBriritorMPPMethodologyHelper.GetUserSelectionMapDetails(_oAlfaCntx, sMethodology, false);
            
            // A missing map is fatal: it is logged as an error and then thrown, so no file is
            // attempted.
            if (objMatchedData.SelectedMppMapDetails == null)
            {
                string sMsg = string.Format(ExtensionsTr.Translate("Mapping methodology details {0} not found.", true), sMethodology);
                FileHelper.WriteLogs(sMsg, _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR, null);
                throw new AlfaDataGetterException(sMsg);
            }

            // The methodology is written before the file is built, so it is kept even when file
            // creation later returns an empty path.
            UpdateMethodology(oAlfaProject, objMatchedData);

            // The path comes back empty, not as an exception, when the template or project mapping
            // is missing.
            string sFileName = CreateProjectFile(oAlfaProject, objMatchedData);

            return sFileName;
        }
        
        /// <summary>
        /// Writes the methodology only when the selection carries a non-empty reference that
        /// differs from the one already stored, so an unchanged selection causes no write.
        /// </summary>
        void UpdateMethodology(AlfaReference oAlfaProject, AlfaMPPMatches oUserSelection)
        {
            AlfaReference oProjMetholodogy = _oAlfaCntx.GetRefValue(oAlfaProject, MPPIntegrationConstants.TableColumnIntegrationCon);

            if (oUserSelection.oMethodologyReference.IsEmpty)
            {
                return;
            }
            // Same so exit
            if (oProjMetholodogy.Equals(oUserSelection.oMethodologyReference))
            {
                return;
            }
            _oAlfaCntx.PutValue(oAlfaProject, MPPIntegrationConstants.TableColumnIntegrationCon, oUserSelection.oMethodologyReference);
        }

        /// <summary>
        /// Create the Mpp file and update the file in the Temp location
        /// </summary>
        /// <param name="oAlfaProject">Project Reference</param>
        /// <param name="oUserSelection">User selection record</param>
        string CreateProjectFile(AlfaReference oAlfaProject, AlfaMPPMatches oUserSelection)
        {
            // Must run first: CreateRootTask and every later step work on the project this loads.
            string sTemplateFlName = CreateTemplateFile(oUserSelection);
      
            if (string.IsNullOrWhiteSpace(sTemplateFlName))
            {
                return string.Empty;
            }

            // An empty name means the project mapping is missing; the method stops without saving
            // anything.
            string sProjName = CreateRootTask(oAlfaProject, oUserSelection, sTemplateFlName);

            if (string.IsNullOrWhiteSpace(sProjName))
            {
                return string.Empty;
            }

            // Mapping from the skill-request class to the task class; when it is null,
            // CreateSubTasksForSkillRequests adds nothing.
            ClassPropertyMapping requestSkillMapsDetail = oUserSelection.SelectedMppMapDetails?.ClassPropertyMappings?.Find(
               item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, StringComparison.OrdinalIgnoreCase) && string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase)
               );

            // The project's own skill requests are added as root children before the child
            // projects, so they come first in the outline.
            CreateSubTasksForSkillRequests(_oAsposeMppProj.RootTask, requestSkillMapsDetail, oAlfaProject, oUserSelection);
            CreateSubTasks(_oAsposeMppProj.RootTask, oAlfaProject, oUserSelection);

            // Clean up the file name
            sProjName = string.Join(" ", sProjName.Split(System.IO.Path.GetInvalidFileNameChars()));

            // Create the project file in the Temp folder.
            string sTempFilePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, sProjName + ".mpp");

            // Update the view data
            SetDefaltView();
            // Invalid file-name characters were each replaced by a space above, e.g. "Plan A/B"
            // becomes "Plan A B"; WriteViewData puts the timescale set by SetDefaltView into the
            // file.
            _oAsposeMppProj.Save(sTempFilePath, new MPPSaveOptions() { WriteViewData = true });

            // The caller gets the full temp path and decides what happens to the file.
            return sTempFilePath;
        }

        /// <summary>
        /// Returns the template name, which CreateRootTask later compares with the project Title,
        /// or an empty string when the document download fails.
        /// </summary>
        string CreateTemplateFile(AlfaMPPMatches oUserSelection)
        {
            // Get the Document Reference
            string sMppTmplFlRef = oUserSelection.SelectedMppMapDetails.AdditionalExportInfo.MppTemplateFileIDocReference;

            // Get the DocNode Info from the document reference
            DocNodeInfo oDocNode = GetDocNodeInfo(_oAlfaCntx.ModelSource, sMppTmplFlRef);

            // Used both as the return value and as the marker for a template Title that the
            // mapping did not overwrite.
            string sUserSelflName;
            // Get the MPP project from local project reference or from Alfa Doc Manager
            if (oDocNode == null || AlfaReference.IsNullOrEmpty(oDocNode.Reference))
            {
                // Used when the template reference does not resolve to a document node: the
                // template is read from a .mpt resource embedded in this assembly.
                sUserSelflName = "2013ProjectTemplate";
                // Create the resource name
                string sResourcename = "Briritor.Extensions.MPPIntegration.ProjectTemplates." + sUserSelflName + ".mpt";

                // Read the template 
                using (Stream inputStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourcename))
                {
                    // Create the project for the user select project type
                    _oAsposeMppProj = new Project(inputStream);
                }
            }
            else
            {
                // The document is downloaded into the temp folder under its own node name and
                // opened from there.
                AlfaDocMan oAlfaDocMan = new AlfaDocMan(_oAlfaCntx.ModelSource);
                string sSelectedFileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, oDocNode.Name);
                sUserSelflName = Path.GetFileNameWithoutExtension(sSelectedFileName);

                if (oAlfaDocMan.DownloadDocument(oDocNode, sSelectedFileName))
                {
                    _oAsposeMppProj = new Project(sSelectedFileName);
                }
                else
                {
                    // Download failed: the empty name makes CreateProjectFile stop, and
                    // _oAsposeMppProj is not replaced.
                    sUserSelflName = string.Empty;
                }
            }

            // Automatic calculation makes Aspose recalculate dependent values as tasks and
            // assignments are added below.
            if (_oAsposeMppProj != null)
            {
                _oAsposeMppProj.CalculationMode = CalculationMode.Automatic;
            }

            return sUserSelflName;
        }

        /// <summary>
        /// Create the root task which will have all the information from the Alfa Project information
        /// </summary>
        string CreateRootTask(AlfaReference oAlfaProject, AlfaMPPMatches oUserSelection, string sTemplateFlName)
        {
            // Returned as is, empty, when no mapping from the Alfa project class to the project
            // class exists.
            string sProjName = string.Empty;

            ClassPropertyMapping projMapsDetail = oUserSelection?.SelectedMppMapDetails?.ClassPropertyMappings?.Find(
                item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) && string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase)
                );

            // Exit if no mappings are found
            if (projMapsDetail == null || projMapsDetail.PropertiesMap?.Count <= 0)
            {  // No project mapping found.
                return sProjName;
            }

            // Create a AlfaStrArray to hold the Alfa project related  Alfa properties
            AlfaStrArray aShowProps = new AlfaStrArray
            {
                "INSTGUID"
            };


            // INSTGUID is always queried, even when unmapped, because the Disposition custom
            // property below needs it.
            MppProjectHelper oMppProjHelper = new MppProjectHelper();

            // Add all the Alfa properties from Alfa Property Map to the Alfa data set.
            projMapsDetail.PropertiesMap?.ForEach(item =>
            {
                // Every mapped Alfa property becomes a column of the query, whatever its target.
                aShowProps.Add(item.BriritorProperty);
            });

            // Crate a dataset to get the project related properties
            AlfaSql oProjSql = new AlfaSql(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, aShowProps.ToCommaString(), "ID")
            {
                Where = "(REFSTR like '" + EscapeSqlValue(oAlfaProject) + "')"
            };

            // The query matches REFSTR to the project reference with single quotes doubled; only
            // row 0 is read below, so one match is expected.
            AlfaDataSet dsProject = _oAlfaCntx.GetDataSet(oProjSql);

            // The project name becomes the file name and, when the template Title was left
            // unchanged, the Title.
            sProjName = dsProject.GetString(0, "Name");

            projMapsDetail.PropertiesMap?.ForEach(iPropMap =>
            {
                // An external property of "NA" marks a mapping with no target, so it writes
                // nothing.
                if (string.Equals(iPropMap.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                string sProjPropValue = dsProject.GetString(0, iPropMap.BriritorProperty);

                // Reference values are replaced by the Name of the referenced object; plain values
                // pass through.
                sProjPropValue = GetAlfaRefValue(sProjPropValue);

                _oAsposeMppProj = oMppProjHelper.SetProjectProperties(sProjPropValue, iPropMap.ExternalProperty, _oAsposeMppProj);
            });

            // If the template's Title survived the mapping, the Alfa project name replaces it;
            // e.g. a template named "Tmpl" whose Title is still "Tmpl" gets the project's Name
            // instead.
            if (string.Equals(oMppProjHelper.GetValueFromProjectProperty<string>("Title", _oAsposeMppProj), sTemplateFlName))
            {
                _oAsposeMppProj = oMppProjHelper.SetProjectProperties(sProjName, "Title", _oAsposeMppProj);
            }

            // Add the custom properties 
            if (_oAsposeMppProj.CustomProps.Contains("Publisher"))
            {
                // Both properties are removed first so the values added below replace any the
                // template carries.
                _oAsposeMppProj.CustomProps.Remove("Publisher");
            }
            if (_oAsposeMppProj.CustomProps.Contains("Disposition"))
            {
                _oAsposeMppProj.CustomProps.Remove("Disposition");
            }
            
            _oAsposeMppProj.CustomProps.Add("Publisher", _oAlfaCntx.ModelSource.Alias.Name);
            string sInstId = dsProject.GetString(0, "INSTGUID");
            // The Disposition text holds the reference string and the instance GUID, so the file
            // can be traced back to its project.
            string sdispValue = string.Format(ExtensionsTr.Translate("Alias reference ID {0} {1} {{must not be changed}}", true), oAlfaProject.ToRefString(), sInstId);
            _oAsposeMppProj.CustomProps.Add("Disposition", sdispValue);

            // Runs after the mapped properties are written, so the 24-hour calendar becomes the
            // project calendar whatever they set.
            UpdateCalendarSettings(oMppProjHelper);

            // Applied to the root task after its properties are mapped; subtasks get the same
            // treatment in CreateSubTasks.
            SetTaskDurationProperties(_oAsposeMppProj.RootTask);

            // The root task receives the org units and persons from the project's own pool.
            AddResourcesDetailsForProject(_oAsposeMppProj.RootTask, dsProject[0].Reference, oUserSelection);


            // If the Custom props is passed then only go head and update the reference filed
            _itemExAttributeDef = null;
            // The configured field name is parsed case-insensitively into a task field such as
            // Text1; when it does not parse, the definition stays null and no task gets a
            // reference attribute. This runs before CreateSubTasks, so every subtask sees the same
            // setting.
            if (Enum.TryParse(oUserSelection.SelectedMppMapDetails.AdditionalExportInfo.MppCustomFieldName, true, out ExtendedAttributeTask eAttributeValue))
            {
                // The alias "BriritorProjRefID" is what UpdateReferenceProperty matches to replace
                // an earlier value on a task.
                _itemExAttributeDef = ExtendedAttributeDefinition.CreateTaskDefinition(CustomFieldType.Text, eAttributeValue, "BriritorProjRefID");
                _oAsposeMppProj.ExtendedAttributes.Add(_itemExAttributeDef);
            }

            // The root task carries the project's own reference.
            UpdateReferenceProperty(_oAsposeMppProj.RootTask, dsProject[0].Reference);

            return sProjName;
        }

        /// <summary>
        /// Recursive: each child project, found by its Parent column, becomes a child task with its
        /// own resources, skill requests and children below it; recursion ends at a project with no
        /// children.
        /// </summary>
        void CreateSubTasks(Task oRootTask, AlfaReference oAlfaProject, AlfaMPPMatches oUserSelection)
        {

            // Mapping from the project class to the task class, which is separate from the
            // project-to-project mapping used for the root task.
            ClassPropertyMapping taskMapsDetail = oUserSelection.SelectedMppMapDetails?.ClassPropertyMappings?.Find(
                item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) && string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase)
                );


            // Looked up again on each call because the recursion passes only the user selection
            // along.
            ClassPropertyMapping requestSkillMapsDetail = oUserSelection.SelectedMppMapDetails?.ClassPropertyMappings?.Find(
                item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, StringComparison.OrdinalIgnoreCase) && string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase)
                );

            // Exit if no mappings are found
            if (taskMapsDetail == null || taskMapsDetail.PropertiesMap?.Count <= 0)
            {
                return;
            }


            // Only mapped properties are queried here; no INSTGUID is needed for subtasks.
            AlfaStrArray aShowProps = new AlfaStrArray();

            taskMapsDetail.PropertiesMap?.ForEach(item =>
            {
                aShowProps.Add(item.BriritorProperty);
            });

            MppProjectHelper oMppProjHelper = new MppProjectHelper();

            // Crate a dataset to get the project related properties
            AlfaSql oProjSql = new AlfaSql(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, aShowProps.ToCommaString(), "ID")
            {
                Where = "(Parent = '" + EscapeSqlValue(oAlfaProject) + "')"
            };

            // Rows are sorted by ID, which sets the order of sibling tasks.
            AlfaDataSet dsProjectTasks = _oAlfaCntx.GetDataSet(oProjSql);

            // Add the sub tasks to the project root task.
            for (int iRow = 0; iRow < dsProjectTasks.Rows.Count; iRow++)
            {
                // The task is created before any property is set, so a row whose mappings are all
                // "NA" still yields an empty task.
                Task oSubTasks = oRootTask.Children.Add();

                taskMapsDetail.PropertiesMap?.ForEach(iPropMap =>
                {
                    if (string.Equals(iPropMap.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    // The lambda runs inside the loop iteration, so iRow is the current row.
                    string sTaskPropValue = dsProjectTasks.GetString(iRow, iPropMap.BriritorProperty);

                    sTaskPropValue = GetAlfaRefValue(sTaskPropValue);

                    oSubTasks = oMppProjHelper.SetTaskProperties(sTaskPropValue, iPropMap.ExternalProperty, oSubTasks);
                });

                // Order per task: reference, duration settings, pool resources, skill-request
                // children, then child projects.
                UpdateReferenceProperty(oSubTasks, dsProjectTasks[iRow].Reference);

                SetTaskDurationProperties(oSubTasks);

                AddResourcesDetailsForProject(oSubTasks, dsProjectTasks[iRow].Reference, oUserSelection);

                CreateSubTasksForSkillRequests(oSubTasks, requestSkillMapsDetail, dsProjectTasks[iRow].Reference, oUserSelection);

                // A child project's own children become tasks below the task just created.
                CreateSubTasks(oSubTasks, dsProjectTasks[iRow].Reference, oUserSelection);
            }
        }

        /// <summary>
        /// Each skill request of the given project becomes a child task, with its skill, org unit
        /// and person added as resources and Work derived from Type and Count.
        /// </summary>
        void CreateSubTasksForSkillRequests(Task oRootTask, ClassPropertyMapping oTaskMapSkillDetails, AlfaReference oAlfaProject, AlfaMPPMatches oUserSelection)
        {
            AlfaStrArray aShowProps = new AlfaStrArray();
            MppProjectHelper oMppProjHelper = new MppProjectHelper();

            // Exit if no mappings are found
            if (oTaskMapSkillDetails == null || oTaskMapSkillDetails.PropertiesMap?.Count <= 0)
            {
                // Without a skill-request mapping, no skill-request tasks are created at any
                // level.
                return;
            }

            oTaskMapSkillDetails.PropertiesMap?.ForEach(item =>
            {
                aShowProps.Add(item.BriritorProperty);
            });

            // These columns are queried whatever the mapping, because resource assignment and Work
            // need them.
            aShowProps.Add(MPPIntegrationConstants.ALFASKILL_CLASS);
            aShowProps.Add(MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME);
            aShowProps.Add(MPPIntegrationConstants.ALFAPERSON_CLASS);
            aShowProps.Add("Type");
            aShowProps.Add("Count");

            // Requests are matched by their Project column and sorted by ID.
            AlfaSql oProjSql = new AlfaSql(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, aShowProps.ToCommaString(), "ID")
            {
                Where = "(Project = '" + EscapeSqlValue(oAlfaProject) + "')"
            };

            AlfaDataSet dsProjectSkillRequests = _oAlfaCntx.GetDataSet(oProjSql);

            // Add the sub tasks to the project root task.
            for (int iRow = 0; iRow < dsProjectSkillRequests.Rows.Count; iRow++)
            {
                Task oSubTasks = oRootTask.Children.Add();

                oTaskMapSkillDetails.PropertiesMap?.ForEach(iPropMap =>
                {
                    if (string.Equals(iPropMap.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    string sTaskPropValue = dsProjectSkillRequests.GetString(iRow, iPropMap.BriritorProperty);
                    sTaskPropValue = GetAlfaRefValue(sTaskPropValue);

                    if (string.IsNullOrWhiteSpace(sTaskPropValue))
                    {
                        // Skipping empty values keeps whatever the new task already holds for that
                        // field.
                        return; // no need to assign value in External field if Briritor value is empty
                    }

                    oSubTasks = oMppProjHelper.SetTaskProperties(sTaskPropValue, iPropMap.ExternalProperty, oSubTasks);
                });


                // Add the Skill to the task
                AlfaReference oSkillReference = dsProjectSkillRequests.GetReference(iRow, MPPIntegrationConstants.ALFASKILL_CLASS);
                // -1 selects the plain assignment overload, and Units is then set from Type and
                // Count.
                AddResourcetoMppTask(oSubTasks, oSkillReference, oUserSelection, MPPIntegrationConstants.ALFASKILL_CLASS, dsProjectSkillRequests, iRow, -1);

                // Add the related org unit to the task
                oSkillReference = dsProjectSkillRequests.GetReference(iRow, MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME);
                // 0 adds the org unit as an assignment with Units set to 0.
                AddResourcetoMppTask(oSubTasks, oSkillReference, oUserSelection, MPPIntegrationConstants.ALFAORGAUNIT_CLASS, dsProjectSkillRequests, iRow, 0);

                // Add the related person to the task
                oSkillReference = dsProjectSkillRequests.GetReference(iRow, MPPIntegrationConstants.ALFAPERSON_CLASS);
                // The person is assigned with Units 0 as well.
                AddResourcetoMppTask(oSubTasks, oSkillReference, oUserSelection, MPPIntegrationConstants.ALFAPERSON_CLASS, dsProjectSkillRequests, iRow, 0);

                // Skill-request tasks carry the request's own reference, not the project's.
                UpdateReferenceProperty(oSubTasks, dsProjectSkillRequests[iRow].Reference);
            }
        }

        /// <summary>
        /// Stores the reference string in the configured custom field, dropping one earlier
        /// attribute with the same alias before adding the new one.
        /// </summary>
        void UpdateReferenceProperty(Task oMppTask, AlfaReference alfaReference)
        {
            if (_itemExAttributeDef == null)
            {
                return;
            }

            ExtendedAttribute eAttribute = _itemExAttributeDef.CreateExtendedAttribute();

            eAttribute.TextValue = alfaReference.ToRefString();

            int iRefPos = -1;
            // The loop removes at most one matching attribute, the first found, and then stops.
            for (int i = 0; i < oMppTask.ExtendedAttributes.Count; i++)
            {
                if (string.Equals(oMppTask.ExtendedAttributes[i].AttributeDefinition.Alias, _itemExAttributeDef.Alias))
                {
                    iRefPos = i;
                }

                if (iRefPos != -1)
                {
                    oMppTask.ExtendedAttributes.RemoveAt(iRefPos);
                    break;
                }
            }

            // The new attribute is always appended, so the task keeps one value per alias when it
            // had at most one before.
            oMppTask.ExtendedAttributes.Add(eAttribute);
        }

        /// <summary>
        /// Adds the project pool's org units and persons as resources of the task, one assignment
        /// for each.
        /// </summary>
        void AddResourcesDetailsForProject(Task oMppTask, AlfaReference oProjectReference, AlfaMPPMatches oUserSelection)
        {
            AlfaStrArray aShowProps = new AlfaStrArray
            {
                MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME,
                MPPIntegrationConstants.ALFAPERSON_CLASS
            };

            // Sorted by org unit so that repeated units sit next to each other for the
            // previous-row check below.
            AlfaSql oAlfaPrjSql = new AlfaSql(MPPIntegrationConstants.ALFAPROJECTORGAPOOL_CLASSNAME, aShowProps.ToCommaString(), MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME)
            {
                Where = "(Project = '" + EscapeSqlValue(oProjectReference) + "')"
            };

            AlfaDataSet oAlfaDS = _oAlfaCntx.GetDataSet(oAlfaPrjSql);

            for (int i = 0; i < oAlfaDS.Rows.Count; i++)
            {
                AlfaReference oOrgUnitRef = oAlfaDS.GetReference(i, MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME);
                AlfaReference oPersRef = oAlfaDS.GetReference(i, MPPIntegrationConstants.ALFAPERSON_CLASS);
                string sResourceTxt;
                // An org unit is assigned only when it differs from the previous row; e.g. rows
                // (OrgA,P1), (OrgA,P2), (OrgB,none) give OrgA, P1, P2, OrgB.
                if (!oOrgUnitRef.IsEmpty && (i == 0 || !oOrgUnitRef.Equals(oAlfaDS.GetReference(i - 1, MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME))))
                {
                    sResourceTxt = GetResourceText(oUserSelection, oOrgUnitRef, MPPIntegrationConstants.ALFAORGAUNIT_CLASS);
                    AddResourceToMppRootTask(oMppTask, oOrgUnitRef, sResourceTxt);
                }

                // Every row with a person adds an assignment, even when the same person appears in
                // more than one row.
                if (!oPersRef.IsEmpty)
                {
                    sResourceTxt = GetResourceText(oUserSelection, oPersRef, MPPIntegrationConstants.ALFAPERSON_CLASS);
                    AddResourceToMppRootTask(oMppTask, oPersRef, sResourceTxt);
                }
            }

        }

        /// <summary>
        /// Passes the task's Finish value to the helper under the Duration key, then marks the task
        /// fixed-duration and manually scheduled.
        /// </summary>
        void SetTaskDurationProperties(Task oMppTask)
        {
            MppProjectHelper oMppProjHelper = new MppProjectHelper();

            oMppProjHelper.SetTaskProperties(oMppProjHelper.GetValueFromTaskProperty<DateTime>(TaskKey.Finish.ToString(), oMppTask), TaskKey.Duration.ToString(), oMppTask);

            // Make the task fixed duration
            oMppProjHelper.SetTaskProperties(TaskType.FixedDuration, TaskKey.Type.ToString(), oMppTask);

            // Make Task to be manual
            oMppProjHelper.SetTaskProperties(true, TaskKey.Manual.ToString(), oMppTask);
        }

        /// <summary>
        /// AddResourceToMppProject makes sure the map holds the reference, so the lookup below
        /// always finds it; each call adds a new assignment.
        /// </summary>
        void AddResourceToMppRootTask(Task oMppTask, AlfaReference oAlfaReference, string sResourceTxt)
        {
            // Only add the resource if the Task is not already added.

            AddResourceToMppProject(oAlfaReference, sResourceTxt);

            _oAsposeMppProj.ResourceAssignments.Add(oMppTask, _dtAddedResourceRefs[oAlfaReference]);
        }

        /// <summary>
        /// Adds one skill, org unit or person resource to a skill-request task and sets the task's
        /// Work. iUnits is -1 for the skill, where Units comes from Type and Count, and 0 for the
        /// org unit and person.
        /// </summary>
        void AddResourcetoMppTask(Task oMppTask, AlfaReference oSkillReference, AlfaMPPMatches oUserSelection, string sClassName, AlfaDataSet dsSkillRequest, int iCurRow, int iUnits)
        {
            string sResourceTxt = string.Empty;
            // Any failure is rethrown with the resource text appended, so the message names the
            // resource involved.
            try
            {
                MppProjectHelper oMppProjHelper = new MppProjectHelper();
                // If there are no Skill reference then move on
                if (oSkillReference.IsEmpty)
                {
                    // Empty references add nothing and leave Work unchanged.
                    return;
                }

                sResourceTxt = GetResourceText(oUserSelection, oSkillReference, sClassName);
                AddResourceToMppProject(oSkillReference, sResourceTxt);

                // Integer division of minutes per day gives whole hours, e.g. 480 gives 8 and 450
                // gives 7.
                int iHrs = oMppProjHelper.GetValueFromProjectProperty<int>(PrjKey.MinutesPerDay.ToString(), _oAsposeMppProj) / 60;

                // Runs once for each non-empty resource of the request task; Work below is
                // computed from the same row each time.
                SetTaskDurationProperties(oMppTask);


                string type = dsSkillRequest.GetString(iCurRow, "Type");
                int count = dsSkillRequest.GetInt(iCurRow, "Count");

                // Convert the duration from days to hours.
                Duration unit = _oAsposeMppProj.GetDuration(count * iHrs, TimeUnitType.Hour);
                
                // Count is taken as a number of days for the man-days type; any other type is
                // scaled by the task's day span. E.g. with 8 hours per day, 3 man-days give 24 h,
                // while Count 2 over 5 days gives 80 h.
                if(!string.Equals(type, ITPlanSolution.SkillRequest.ManDaysType, StringComparison.OrdinalIgnoreCase))
                {
                    DateTime startDate = oMppProjHelper.GetValueFromTaskProperty<DateTime>(TaskKey.Start.ToString(), oMppTask);
                    DateTime endDate = oMppProjHelper.GetValueFromTaskProperty<DateTime>(TaskKey.Finish.ToString(), oMppTask);
                    int numberOfDays = MppIntegrationCommon.GetNumberofDays(startDate, endDate);
                    unit = _oAsposeMppProj.GetDuration(count * iHrs * numberOfDays, TimeUnitType.Hour);
                    
                }
               
                oMppProjHelper.SetTaskProperties(unit, TaskKey.Work.ToString(), oMppTask);
                
                // The overload with units is used only when iUnits is not -1.
                ResourceAssignment eAssignment = null;
                if (iUnits != -1)
                {
                    eAssignment = _oAsposeMppProj.ResourceAssignments.Add(oMppTask, _dtAddedResourceRefs[oSkillReference], iUnits);
                }
                else
                {
                    eAssignment = _oAsposeMppProj.ResourceAssignments.Add(oMppTask, _dtAddedResourceRefs[oSkillReference]);
                }

                // Org units and persons keep Units at 0 and stop here.
                if (iUnits == 0)
                {
                    eAssignment.Set(Asn.Units, (double)iUnits);
                    return;
                }

                // For the skill, man-days requests get Units 1 and other types get Count, e.g. 2
                // for two full-time people.
                eAssignment.Set(Asn.Units, (double)(string.Equals(type, ITPlanSolution.SkillRequest.ManDaysType, StringComparison.OrdinalIgnoreCase) ? 1 : count));
            }
            catch (ArgumentException ae)
            {
                // ArgumentExceptions are reported as an invalid timespan; other errors keep only
                // their combined message.
                throw new Exception(string.Format(ExtensionsTr.Translate("Tasks with invalid timespan found. \r\nMore info - {0}", true), ae.GetCombinedMessageFromAllExceptions() + sResourceTxt));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.GetCombinedMessageFromAllExceptions() + sResourceTxt);
            }

        }

        /// <summary>
        /// Creates the resource once per reference, named by the resource text; two references with
        /// the same text still become two resources.
        /// </summary>
        void AddResourceToMppProject(AlfaReference oAlfaReference, string sResourceTxt)
        {
            if (_dtAddedResourceRefs.ContainsKey(oAlfaReference))
            {
                return;
            }
            Resource oResource = _oAsposeMppProj.Resources.Add(sResourceTxt);
            _dtAddedResourceRefs.Add(oAlfaReference, oResource);
        }

        /// <summary>
        /// Finds the reference in the user's search results for the given class and builds its
        /// display name. Returns an empty string when it is not found; when several rows match, the
        /// last one wins.
        /// </summary>
        string GetResourceText(AlfaMPPMatches oUserSelection, AlfaReference oAlfaReference, string sClassName)
        {
            string sResourceTxt = string.Empty;

            // Translated values are read only when the current culture differs from the model's
            // default base culture.
            bool bUseTranslation = (_oAlfaCntx.ModelSource.CurrentCulture.LCID != _oAlfaCntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture);

            oUserSelection.lstSearchResources.ForEach(iSrchRes =>
            {
                if (!string.Equals(iSrchRes.BriritorClassName, sClassName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                for (int i = 0; i < iSrchRes.DatasetFromDB.Rows.Count; i++)
                {
                    if (iSrchRes.DatasetFromDB[i].Reference.Equals(oAlfaReference))
                    {
                        UserDefinedSearchPattern userSearchPattern = iSrchRes.UserSrchPattern.FirstOrDefault();
                        // Without a delimiter, the name parts are joined with nothing between
                        // them.
                        string sSeparator = !string.IsNullOrWhiteSpace(userSearchPattern?.Delimiter) ? userSearchPattern.Delimiter : string.Empty;

                        List<string> names = new List<string>();
                        if (userSearchPattern == null)
                        {
                            // If their is no user defined search they only first search property
                            string sTaskName = iSrchRes.DatasetFromDB.GetString(i, iSrchRes.SearchProperties.FirstOrDefault(), bUseTranslation);
                            // Without a user pattern, the name is just the first search property.
                            names.Add(sTaskName);
                        }
                        else
                        {
                            foreach (string iAlfaProp in userSearchPattern.AlfaProperties)
                            {
                                string sAlfaRes = iSrchRes.DatasetFromDB.GetString(i, iAlfaProp, bUseTranslation);
                                // Empty parts are dropped so no doubled delimiters appear; e.g.
                                // parts "C1" and "Alpha" joined by " - " give "C1 - Alpha", and an
                                // empty "C1" gives just "Alpha".
                                if (!string.IsNullOrWhiteSpace(sAlfaRes))
                                {
                                    names.Add(sAlfaRes);
                                }
                            }
                        }

                        sResourceTxt = string.Join(sSeparator, names);
                    }
                }
            });

            return sResourceTxt;
        }

        /// <summary>
        /// Reuses the template's 24-hour calendar when one exists by that name, otherwise adds it,
        /// and makes it the project calendar.
        /// </summary>
        void UpdateCalendarSettings(MppProjectHelper oMppProjHelper)
        {
            Calendar oCalendar = _oAsposeMppProj.Calendars.GetByName(MPPIntegrationConstants.MPPDefaultCalendar_24Hours);
            if (oCalendar == null)
            {
                oCalendar = Calendar.Make24HourCalendar(_oAsposeMppProj.Calendars.Add(MPPIntegrationConstants.MPPDefaultCalendar_24Hours));
            }

            oMppProjHelper.SetProjectProperties(oCalendar, PrjKey.Calendar.ToString(), _oAsposeMppProj);

        }

        void SetDefaltView()
        {
            // Only a Gantt default view is changed; any other view keeps its timescale.
            if (_oAsposeMppProj.DefaultView.Screen != ViewScreen.Gantt)
            {
                return;
            }
            // All three timescale tiers get the same unit.
            GanttChartView oGanttView = (GanttChartView)_oAsposeMppProj.DefaultView;
            Aspose.Tasks.Visualization.TimescaleUnit oTimeScale = DecideOnTimeScale();
            oGanttView.MiddleTimescaleTier.Unit = oTimeScale;
            oGanttView.TopTimescaleTier.Unit = oTimeScale;
            oGanttView.BottomTimescaleTier.Unit = oTimeScale;
        }

        /// <summary>
        /// Picks a unit from the project's start-to-finish span using integer division of days.
        /// E.g. 800 days gives 800/180 = 4 and HalfYears; 400 days gives 400/180 = 2 but 400/90 = 4
        /// and Quarters; 100 days gives 3 for months and so Weeks; spans under 28 days fall back to
        /// Weeks.
        /// </summary>
        Aspose.Tasks.Visualization.TimescaleUnit DecideOnTimeScale()
        {
            Aspose.Tasks.Visualization.TimescaleUnit timeScale = Aspose.Tasks.Visualization.TimescaleUnit.Weeks;

            MppProjectHelper oMppProjHelper = new MppProjectHelper();
            DateTime dtFrDate = oMppProjHelper.GetValueFromProjectProperty<DateTime>(PrjKey.StartDate.ToString(), _oAsposeMppProj);
            DateTime dtToDate = oMppProjHelper.GetValueFromProjectProperty<DateTime>(PrjKey.FinishDate.ToString(), _oAsposeMppProj);

            TimeSpan spanTime = dtToDate.Subtract(dtFrDate);


            if (spanTime.Days / 180 > 3)
            {
                return Aspose.Tasks.Visualization.TimescaleUnit.HalfYears;
            }

            if (spanTime.Days / 90 > 3)
            {
                return Aspose.Tasks.Visualization.TimescaleUnit.Quarters;
            }

            if (spanTime.Days / 30 > 3)
            {
                return Aspose.Tasks.Visualization.TimescaleUnit.Months;
            }

            if (spanTime.Days / 7 > 3)
            {
                return Aspose.Tasks.Visualization.TimescaleUnit.Weeks;
            }

            return timeScale;
        }

        /// <summary>
        /// Returns the referenced object's Name when the value forms a non-empty reference with a
        /// non-blank Name; otherwise it returns the value unchanged.
        /// </summary>
        string GetAlfaRefValue(string sVal)
        {
            AlfaReference oTaskValue = new AlfaReference(sVal);

            if (oTaskValue == null || oTaskValue.IsEmpty)
            {
                return sVal;
            }

            string sTaskValue = _oAlfaCntx.GetStrValue(oTaskValue, "Name");

            if (string.IsNullOrWhiteSpace(sTaskValue))
            {
                return sVal;
            }

            return sTaskValue;
        }

        /// <summary>
        /// Doubles single quotes so a reference can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; a null reference yields null.
        /// </summary>
        static string EscapeSqlValue(AlfaReference oReference)
        {
            return oReference?.ToString()?.Replace("'", "''");
        }
    }
}
