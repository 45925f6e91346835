/*
 * Imports a project read from an MPP file through Aspose.Tasks into Briritor model instances, all
 * inside one in-memory transaction. ReadMppFileToAlfaInstance drives each import. It loads the
 * resource assignments and matches every MPP resource to a Briritor resource. It then fills the
 * root project from the project-level mapping and walks the task tree, turning summary tasks into
 * projects and leaf tasks into skill requests with owners, counts and capacities. Tasks linked to
 * other MPP files are not imported; they are recorded per parent reference, so
 * GetListofSubProjects and UpdateProjectInstance can later attach each sub-project read on its
 * own. Instance fields carry the root project and these records from one read to the next on the
 * same processor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briritor;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Aspose.Tasks;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Subclasses use this base through its protected members. The root project and the linked-file
    /// records live in instance fields, so reading a main file and then its sub-projects through
    /// one processor lets later reads find what earlier reads recorded.
    /// </summary>
    public class MppProcessor
    {
        /// <summary>
        /// Root project of the import. ReadMppProjectDetails creates it only while it is null, so
        /// once set, later reads on the same processor write onto this same instance and hang their
        /// top-level tasks below it.
        /// </summary>
        public AlfaInstance AlfaRootProjectInstance { get; set; }

        /// <summary>
        /// Gives access to the model source for class lookups, instance creation, save registration
        /// and transactions, and to the log writer used for error entries.
        /// </summary>
        public readonly IAlfaContext _oAlfaCntx;
        /// <summary>
        /// Project of the current read. It is set at the start of ReadMppFileToAlfaInstance and
        /// read later by the project-property and duration lookups, so those helpers only hold
        /// during or after a read.
        /// </summary>
        private Project _oCurrentMppProj;
        /// <summary>
        /// One entry per MPP resource with its ID, name and task assignments, plus the matched
        /// Briritor resource in AlfaResRef once UpdateAlfaResourceDetails has run. Replaced at each
        /// read and searched by task Uid to find owners and assignment units.
        /// </summary>
        private List<MPPResourceDetails> _dtTaskAssignmentDetails = new List<MPPResourceDetails>();
        /// <summary>
        /// Linked sub-project files, keyed by the reference of the project under which the linked
        /// task sits. ReadTask fills it and nothing here clears it, so entries build up across
        /// reads. Add throws ArgumentException for a parent that already has an entry.
        /// </summary>
        private readonly Dictionary<AlfaReference, SubProjectProperties> _dtTaskInstance = new Dictionary<AlfaReference, SubProjectProperties>();

        /// <summary>
        /// The license is applied at construction, before any Aspose.Tasks object is read by this
        /// class.
        /// </summary>
        protected MppProcessor(IAlfaContext oAlfaCntx)
        {
            this._oAlfaCntx = oAlfaCntx;
            this.ApplyAsposeLicense();
        }

        /// <summary>
        /// Imports one opened project and returns the root instance. Order matters: assignments are
        /// read first and resources matched next, because the owner lookup and the skill counts
        /// depend on both. Tasks are read only when the root project could be filled, since every
        /// top-level task takes the root as its parent.
        /// </summary>
        protected AlfaInstance ReadMppFileToAlfaInstance(AlfaMPPMatches oUserSelection, Project oCurrProject)
        {
            bool bIsSuccess = false;
            try
            {
                // Every change below happens inside this in-memory transaction. The finally block
                // closes it with bIsSuccess, which stays false when any step throws, and the
                // exception still reaches the caller.
                this._oAlfaCntx.ModelSource.StartInMemoryTransaction(true);

                this._oCurrentMppProj = oCurrProject;
                this._dtTaskAssignmentDetails = MppProjectHelper.ReadAssignmentsThroughResources(this._oCurrentMppProj);
                this.UpdateAlfaResourceDetails(oUserSelection);

                // A false result (no project mapping, no Project class or no root instance) skips
                // the task walk. The transaction still ends as successful, and the current
                // AlfaRootProjectInstance, which may be null, is returned.
                if (this.ReadMppProjectDetails(oUserSelection))
                    this.ReadMppTaskToBriritor(this._oCurrentMppProj, oUserSelection);

                bIsSuccess = true;
            }
            finally
            {
                this._oAlfaCntx.ModelSource.EndInMemoryTransaction(bIsSuccess, false);
            }
            return this.AlfaRootProjectInstance;
        }
        /// <summary>
        /// Lists the property names a user can map. The first entry is empty, followed by the
        /// PrjKey names, or by the TaskKey names when the class name is Task in any letter case.
        /// Any other name, null included, gets the PrjKey list; "task", for example, yields an
        /// empty string and then every TaskKey name in enum value order.
        /// </summary>
        protected AlfaStrArray GetMppClassPropertiesList(string sClassName)
        {
            AlfaStrArray oAlfaStrArrayRes = new AlfaStrArray { string.Empty };

            Array oPropertyList = Enum.GetValues(typeof(PrjKey));
            if (string.Equals(sClassName, "Task", StringComparison.OrdinalIgnoreCase))
                oPropertyList = Enum.GetValues(typeof(TaskKey));

            foreach (var oProperty in oPropertyList)
                oAlfaStrArrayRes.Add(oProperty.ToString());

            return oAlfaStrArrayRes;
        }

        /// <summary>
        /// Registers the given instance for save. When a recorded linked file matches sKey by name,
        /// ignoring case, it also sets the instance's parent and stereotype from that record.
        /// _dtTaskInstance must already be filled by an earlier ReadMppFileToAlfaInstance; with no
        /// match, only the save registration happens.
        /// </summary>
        protected void UpdateProjectInstance(string sKey, AlfaInstance oAlfaInstance)
        {
            AlfaReference anRef = null;
            string sStereoTypeName = string.Empty;

            this._oAlfaCntx.ModelSource.RegisterInstanceForSave(new AlfaInstRef(oAlfaInstance));

            // The loop scans every entry without breaking, so when several records share a file
            // name, the last one in enumeration order decides the parent and stereotype.
            foreach (var item in _dtTaskInstance)
            {
                if (string.Equals(item.Value.FileName, sKey, StringComparison.OrdinalIgnoreCase))
                {
                    anRef = item.Key;
                    sStereoTypeName = item.Value.StereoTypeName;
                }
            }

            // A record with a blank stereotype name leaves parent and stereotype unset, even
            // though its file name matched.
            if (anRef != null && !string.IsNullOrWhiteSpace(sStereoTypeName))
            {
                // The parent is the reference under which the linked task was found, so the
                // sub-project's root hangs where that task stood in the main plan.
                oAlfaInstance.PutValue(MPPIntegrationConstants.TableColumnParent, anRef);
                oAlfaInstance.PutValue(MPPIntegrationConstants.TableColumnStereotype, sStereoTypeName);
            }
        }

        /// <summary>
        /// Returns the short names of linked MPP files anywhere below the root task that are not
        /// already in lstFiles. Entries of lstFiles may be full paths, because they are reduced to
        /// names before the comparison.
        /// </summary>
        protected List<string> CheckForSubProjects(Project oCurrentMppProj, List<string> lstFiles)
        {
            List<string> lstFileNames = new List<string>();
            var otskCol = oCurrentMppProj.RootTask.Children;

            // CheckforSubProject is a lazy iterator; AddRange enumerates it here, so the task walk
            // runs at this point.
            lstFileNames.AddRange(CheckforSubProject<string>(otskCol, lstFiles));

            //remove empty strings - if any exists
            lstFileNames.RemoveAll(item => string.IsNullOrWhiteSpace(item));

            return lstFileNames;
        }

        /// <summary>
        /// Yields linked file names depth-first over the task tree. A task counts as linked when
        /// HasLinkedFields is true; its file comes from LinkedFieldsModified, or from
        /// ExternalTaskProject when that is blank. Names already known are skipped, but a new name
        /// found on two tasks is yielded twice.
        /// </summary>
        protected IEnumerable<string> CheckforSubProject<T>(TaskCollection otskCol, List<string> lstFiles)
        {
            // For an empty collection an empty string is yielded, which CheckForSubProjects strips
            // out; execution then continues, and the loop has nothing to visit.
            if (otskCol == null || otskCol.Count <= 0)
                yield return string.Empty;

            List<string> lstFileNames = new List<string>();
            // Known files are compared by short name, so a.mpp in any folder of lstFiles excludes
            // a task linked to a.mpp anywhere.
            lstFiles.ForEach(item => lstFileNames.Add(this.GetFileName(item)));

            //check if mpp file is used as a linked file
            MppProjectHelper oMppHlpr = new MppProjectHelper();
            foreach (Task oTskItem in otskCol)
            {
                if (oMppHlpr.GetValueFromTaskProperty<bool>(TaskKey.HasLinkedFields.ToString(), oTskItem))
                {
                    string sMppFileName = oMppHlpr.GetValueFromTaskProperty<string>(TaskKey.LinkedFieldsModified.ToString(), oTskItem);
                    if (!string.IsNullOrWhiteSpace(sMppFileName))
                        sMppFileName = this.GetFileName(sMppFileName);
                    else
                        sMppFileName = oMppHlpr.GetValueFromTaskProperty<string>(TaskKey.ExternalTaskProject.ToString(), oTskItem);

                    if (!string.IsNullOrWhiteSpace(sMppFileName))
                    {
                        // The ExternalTaskProject value has not been shortened yet, so it is
                        // reduced to its name here before the check.
                        string sMppShortName = this.GetFileName(sMppFileName);
                        if (!lstFileNames.Contains(sMppShortName))
                            yield return sMppShortName;
                    }
                }

                // Children are checked against the already shortened list; their results are
                // shortened again, which leaves them unchanged.
                if (oTskItem.Children.Count > 0)
                    foreach (var sTmpFileName in CheckforSubProject<T>(oTskItem.Children, lstFileNames))
                        yield return this.GetFileName(sTmpFileName);
            }
        }

        /// <summary>
        /// Get only the name part of the current file - without the path
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <returns></returns>
        protected string GetFileName(string sFilePath)
        {
            // FileInfo only parses the path, so the file need not exist; a null or empty path
            // makes the constructor throw.
            FileInfo oFileInfo = new FileInfo(sFilePath);
            return oFileInfo.Name;
        }

        /// <summary>
        /// Copies the linked sub-project records gathered by ReadTask in dictionary enumeration
        /// order. An empty list means no linked task has been met on this processor.
        /// </summary>
        protected List<SubProjectProperties> GetListofSubProjects()
        {
            List<SubProjectProperties> lstSubProjects = new List<SubProjectProperties>();

            //send only if it has value
            if (this._dtTaskInstance == null || this._dtTaskInstance.Count <= 0)
                return lstSubProjects;

            foreach (KeyValuePair<AlfaReference, SubProjectProperties> kystrFilenName in this._dtTaskInstance)
                lstSubProjects.Add(kystrFilenName.Value);

            return lstSubProjects;
        }

        #region Private Methods
        /// <summary>
        /// Runs once for each constructed processor and sets the Aspose license from the named
        /// license file.
        /// </summary>
        private void ApplyAsposeLicense()
        {
            
            // Create a license object
            License license = new License();

            // Set the license for the Tasks library
            license.SetLicense("Aspose.Total.lic");

        }

        /// <summary>
        /// Fills the root project from the mapping that pairs the Briritor project class with the
        /// MPP project class. It returns false, with a log entry when a class or instance is
        /// missing, so the caller skips the task walk.
        /// </summary>
        private bool ReadMppProjectDetails(AlfaMPPMatches oUserSelection)
        {
            ClassPropertyMapping classPropertyMapping = oUserSelection?.SelectedMppMapDetails?.ClassPropertyMappings?.Find(item =>
                                                                string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase));

            if (classPropertyMapping == null || classPropertyMapping.PropertiesMap?.Count <= 0) return false;

            AlfaClass oAlfaProjectClass = _oAlfaCntx.ModelSource.FindClassByName(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME);
            if (oAlfaProjectClass == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectObjectCreationFailed), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                return false;
            }

            // The root is built from the MPP root task. When the user chose a custom field holding
            // a Briritor reference, GetAlfaInstance can therefore reuse that existing project
            // instead of creating one.
            if (this.AlfaRootProjectInstance == null)
                this.AlfaRootProjectInstance = GetAlfaInstance(oUserSelection, oAlfaProjectClass, this._oCurrentMppProj.RootTask);
            if (this.AlfaRootProjectInstance == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectInstanceCreationFailed), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                return false;
            }

            MppProjectHelper oMppProjHelper = new MppProjectHelper();
            classPropertyMapping.PropertiesMap?.ForEach(iPropMap =>
            {
                // A mapping whose external property is NA, in any letter case, copies nothing.
                if (string.Equals(iPropMap.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase)) return;

                // Each value is read as a string, whatever its MPP type, and written to the mapped
                // Briritor property.
                string sMppColValue = oMppProjHelper.GetValueFromProjectProperty<string>(iPropMap.ExternalProperty, this._oCurrentMppProj);

                this.AlfaRootProjectInstance.PutValue(iPropMap.BriritorProperty, sMppColValue);
            });

            // Level 0 picks the stereotype for the root project, while task projects use their
            // outline level. GetStereoTypeName never returns null, so the Stereotype and Status
            // writes below run even without a level-0 mapping, with null values.
            StereoTypeMapping oStereoType = GetStereoTypeName(0, oUserSelection.SelectedMppMapDetails?.StereoTypeMappings);
            // SetStereotypeAndID is only called for new instances, so an existing project reused
            // through the custom field keeps its ID.
            if (_oAlfaCntx.IsInstanceNew(this.AlfaRootProjectInstance.Reference) && oStereoType != null && !string.IsNullOrWhiteSpace(oStereoType.StereoTypeName))
                this.AlfaRootProjectInstance.SetStereotypeAndID(oStereoType.StereoTypeName);

            //to be set at the end
            this.AlfaRootProjectInstance.PutValue(MPPIntegrationConstants.TableColumnStereotype, oStereoType.StereoTypeName);
            // Status comes from the same stereotype mapping as the stereotype name, so both change
            // together.
            this.AlfaRootProjectInstance.PutValue("Status", oStereoType.StereoTypeStatus);

            // Currency and integration connection come from the user selection, not from the MPP
            // file.
            this.AlfaRootProjectInstance.PutValue(MPPIntegrationConstants.TableColumnCurrency, oUserSelection.oAlfaCurrency);
            this.AlfaRootProjectInstance.PutValue(MPPIntegrationConstants.TableColumnIntegrationCon, oUserSelection.oMethodologyReference);

            return true;
        }

        /// <summary>
        /// Starts the task walk at the top-level tasks with the root project as their parent.
        /// AlfaRootProjectInstance must be set, which holds whenever ReadMppProjectDetails returned
        /// true.
        /// </summary>
        private void ReadMppTaskToBriritor(Project oCurrentMppProj, AlfaMPPMatches oUserSelection)
        {
            var otskCol = oCurrentMppProj.RootTask.Children;
            this.ReadTask(otskCol, this.AlfaRootProjectInstance.Reference, oUserSelection);
        }

        /// <summary>
        /// Walks one level of tasks and recurses into summary tasks. A task with children becomes a
        /// project, a task without children becomes one skill request per owner combination, and a
        /// linked task only records its file. If the skill-request mapping or every stereotype
        /// mapping is missing, the whole level is skipped, project tasks included.
        /// </summary>
        private void ReadTask(TaskCollection otskCol, AlfaReference oParentRef, AlfaMPPMatches oUserSelection)
        {
            ClassPropertyMapping oTaskMapDetails = oUserSelection?.SelectedMppMapDetails?.ClassPropertyMappings?.
                                                   Find(item =>   string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                  string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase));
            //no mappings found -> no need to continue
            if (oTaskMapDetails == null || oTaskMapDetails.PropertiesMap?.Count <= 0) return;

            //no stereotypes avail - nothing more to do
            if (oUserSelection.SelectedMppMapDetails?.StereoTypeMappings == null || oUserSelection.SelectedMppMapDetails?.StereoTypeMappings.Count <= 0) return;

            MppProjectHelper oMppProjectHelper = new MppProjectHelper();
            // Each task is handled inside the lambda, so the return statements below only end work
            // on the current task, and the loop moves on to the next one.
            otskCol?.ToList()?.ForEach(item =>
            {
                // Uid keys the resource assignments. OutlineLevel picks the stereotype when the
                // task becomes a project; a top-level summary task at level 1, for example, uses
                // the mapping with MappingLevelID 1.
                int iCurTaskId = oMppProjectHelper.GetValueFromTaskProperty<int>(TaskKey.Uid.ToString(), item);
                int iMPPRootTaskLvl = oMppProjectHelper.GetValueFromTaskProperty<int>(TaskKey.OutlineLevel.ToString(), item);
                bool bReadAsProject = item.Children.Count > 0;

                List<AlfaResourceDetails> lstTaskOwner = this.GetAlfaTaskOwnerReference(iCurTaskId);
                // Owners are combined before the task kind is handled; for project tasks, no
                // default skill is added.
                Dictionary<string, List<AlfaResourceDetails>> dtTaskOwner = this.ConsolidateTaskOwner(iCurTaskId, lstTaskOwner, oUserSelection, bReadAsProject);

                var bIsLinkedMPP = oMppProjectHelper.GetValueFromTaskProperty<bool>(TaskKey.HasLinkedFields.ToString(), item);
                // Linked tasks are not imported and their children are not walked. The record ties
                // the file to the parent the task would have hung under.
                if (bIsLinkedMPP)
                {
                    string sMppFilePath = oMppProjectHelper.GetValueFromTaskProperty<string>(TaskKey.LinkedFieldsModified.ToString(), item);
                    if (string.IsNullOrWhiteSpace(sMppFilePath))
                        sMppFilePath = oMppProjectHelper.GetValueFromTaskProperty<string>(TaskKey.ExternalTaskProject.ToString(), item);
                    // A linked task where neither linked property gives a path is not recorded.
                    if (string.IsNullOrWhiteSpace(sMppFilePath)) return;
                    // Only the file name is kept, so UpdateProjectInstance later matches on name,
                    // not path.
                    sMppFilePath = new FileInfo(sMppFilePath).Name;

                    // Linked files take the level-0 stereotype, the one the root project uses,
                    // whatever the task's outline level.
                    StereoTypeMapping oStereoType = GetStereoTypeName(0, oUserSelection.SelectedMppMapDetails?.StereoTypeMappings);
                    this._dtTaskInstance.Add(oParentRef, (new SubProjectProperties
                    {
                        FileName = sMppFilePath,
                        StereoTypeName = oStereoType.StereoTypeName
                    }));

                    return;
                }

                // bReadAsProject equals having children, so a skill-request task never has
                // children and the recursion below only follows project tasks.
                AlfaReference oReadAsprojReference = bReadAsProject ?
                                                     ReadTaskasProject(item, oParentRef, iMPPRootTaskLvl, dtTaskOwner, oUserSelection) :
                                                     ReadTaskasSkillRequest(item, oParentRef, oTaskMapDetails, dtTaskOwner, oUserSelection);
                // Children hang under the reference returned above. That is the parent itself when
                // no stereotype maps the level, and the children are skipped when the project could not be created.
                if (item.Children.Count > 0 && oReadAsprojReference != null) ReadTask(item.Children, oReadAsprojReference, oUserSelection);
            });
        }

        /// <summary>
        /// Creates one skill request for each entry of dtTaskOwner, links it to the parent, fills
        /// it from the task mapping, then gives it its skill, person and org unit. With no owner
        /// entries, as for a task without matched resources, nothing is created. Returns the
        /// skill-request class reference, or null when that class is missing; ReadTask only tests
        /// it against null.
        /// </summary>
        private AlfaReference ReadTaskasSkillRequest(Task item, AlfaReference oParentRef, ClassPropertyMapping oTaskMapDetails, Dictionary<string, List<AlfaResourceDetails>> dtTaskOwner, AlfaMPPMatches oUserSelection)
        {
            MppProjectHelper oMppProjHelper = new MppProjectHelper();
            AlfaClass oAlfaSkillReqClass = _oAlfaCntx.ModelSource.FindClassByName(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME);
            if (oAlfaSkillReqClass == null) return null;

            foreach (var kyResDetails in dtTaskOwner)
            {
                // Every combination calls GetAlfaInstance afresh. With the custom field set, all
                // combinations of one task therefore get the same existing instance, and the last
                // combination's values stay.
                AlfaInstance oAlfaSkillReqInst = this.GetAlfaInstance(oUserSelection, oAlfaSkillReqClass, item);
                // The parent is always written to the Project column; the Requestor column is also
                // set, but only when the parent reference has the project class ID.
                oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, oParentRef);
                if (_oAlfaCntx.GetClassId(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME) == oParentRef.ClassId) oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.TableColumnRequestor, oParentRef);
                oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.TableColumnCurrency, oUserSelection.oAlfaCurrency);

                // Task properties are copied before UpdateSkillRequestResource runs, because the
                // count calculation reads StartDate and EndDate back from this instance, and these
                // are only present when the mapping filled them.
                oTaskMapDetails?.PropertiesMap?.ForEach(iTaskProp =>
                {
                    if (string.Equals(iTaskProp.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase)) return;

                    string sMppColValue = oMppProjHelper.GetValueFromTaskProperty<string>(iTaskProp.ExternalProperty, item);

                    oAlfaSkillReqInst.PutValue(iTaskProp.BriritorProperty, sMppColValue);
                });

                this.UpdateSkillRequestResource(kyResDetails, oAlfaSkillReqInst, item, oUserSelection);
            }

            return oAlfaSkillReqClass.Reference;
        }

        /// <summary>
        /// Applies one owner combination to a skill request. The skill also sets Count and Type,
        /// the person gets a capacity record using the skill's units, and the org unit fills its
        /// column. Person and org unit columns get an empty reference when absent, and the
        /// collected MPP resource names are put in front of the description.
        /// </summary>
        private void UpdateSkillRequestResource(KeyValuePair<string, List<AlfaResourceDetails>> kyResDetails, AlfaInstance oAlfaSkillReqInst, Task iCurTask, AlfaMPPMatches oUserSelection)
        {
            //no resources mapped to the current task
            if (kyResDetails.Value == null || kyResDetails.Value.Count <= 0) return;

            List<string> lstMPPResName = new List<string>();

            //set skill mapped to the task
            AlfaResourceDetails anSkillResDtl = kyResDetails.Value.Find(iResource => string.Equals(iResource.ClassName, MPPIntegrationConstants.ALFASKILL_CLASS, StringComparison.OrdinalIgnoreCase));
            double dResUnits = -1;
            // Without a skill, dResUnits stays -1, which tells UpdateSkillReqCapacity to leave
            // Count unset.
            if (anSkillResDtl != null)
            {
                oAlfaSkillReqInst.PutValue(anSkillResDtl.ClassName, anSkillResDtl.ResourceRef);
                dResUnits = this.UpdateSkillRequestTypeCount(oAlfaSkillReqInst, iCurTask, anSkillResDtl.MPPResouerceID);

                // The skill's MPP name joins the description only when the matched skill is the
                // user's default resource. The default skill added by ConsolidateTaskOwner has no
                // MPP name and adds nothing.
                if (!string.IsNullOrWhiteSpace(anSkillResDtl.MPPResourceName) && oUserSelection.oDefaultResource.Equals(anSkillResDtl.ResourceRef))
                    lstMPPResName.Add(anSkillResDtl.MPPResourceName);
            }

            //set resource mapped to the task
            AlfaResourceDetails anPersonResDtl = kyResDetails.Value.Find(iResource => string.Equals(iResource.ClassName, MPPIntegrationConstants.ALFAPERSON_CLASS, StringComparison.OrdinalIgnoreCase));
            if (anPersonResDtl != null)
            {
                oAlfaSkillReqInst.PutValue(anPersonResDtl.ClassName, anPersonResDtl.ResourceRef);
                // The capacity record links the person to this skill request's own reference and
                // takes the units found for the skill.
                this.UpdateSkillReqCapacity(anPersonResDtl.ResourceRef, oAlfaSkillReqInst.Reference, dResUnits);

                if (!string.IsNullOrWhiteSpace(anPersonResDtl.MPPResourceName)) lstMPPResName.Add(anPersonResDtl.MPPResourceName);
            }
            else
                oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.ALFAPERSON_CLASS, new AlfaReference());

            //set org unit of the resource
            AlfaResourceDetails anOrgaUnitDtl = kyResDetails.Value.Find(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFAORGAUNIT_CLASS, StringComparison.OrdinalIgnoreCase));
            // Only the first org unit of the combination is used; ConsolidateTaskOwner puts at
            // most one of each kind into a combination.
            if (anOrgaUnitDtl != null)
            {
                oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME, anOrgaUnitDtl.ResourceRef);

                if (!string.IsNullOrWhiteSpace(anOrgaUnitDtl.MPPResourceName)) lstMPPResName.Add(anOrgaUnitDtl.MPPResourceName);
            }
            else
                oAlfaSkillReqInst.PutValue(MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME, new AlfaReference());

            if (lstMPPResName.Count > 0)
                this.UpdateDescriptionForDefaultResource(oAlfaSkillReqInst, lstMPPResName);
        }

        /// <summary>
        /// Creates a capacity instance that links a person to a skill request, and sets Count only
        /// for units of zero or more. Nothing is created when either reference is null or empty, or
        /// when the class is not found.
        /// </summary>
        private void UpdateSkillReqCapacity(AlfaReference anPerson, AlfaReference anSkillReq, double dResUnits)
        {
            if (AlfaReference.IsNullOrEmpty(anPerson) || AlfaReference.IsNullOrEmpty(anSkillReq)) return;

            AlfaClass oAlfaSkillReqAsgnCapacityClass = _oAlfaCntx.ModelSource.FindClassByName(MPPIntegrationConstants.ALFASKILLREQASSIGNCAPACITY_CLASSNAME);
            if (oAlfaSkillReqAsgnCapacityClass == null) return;

            AlfaInstance oskillReqAsgnCapacity = _oAlfaCntx.ModelSource.CreateInstance(oAlfaSkillReqAsgnCapacityClass);
            oskillReqAsgnCapacity.PutValue(MPPIntegrationConstants.ALFAPERSON_CLASS, anPerson);
            oskillReqAsgnCapacity.PutValue(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, anSkillReq);
            if (dResUnits >= 0) oskillReqAsgnCapacity.PutValue("Count", dResUnits);
        }

        /// <summary>
        /// Sets Count and Type on the skill request from the resource's assignment units and
        /// returns the count. Units above 1 give HeadCount with the units as count. Otherwise the
        /// task duration is compared with units times the days between StartDate and EndDate: equal
        /// day counts keep the units as HeadCount, and a mismatch turns the count into man-days.
        /// </summary>
        private double UpdateSkillRequestTypeCount(AlfaInstance oAlfaSkillReqInst, Task iCurTask, int iResID)
        {
            MppProjectHelper oMppHlpr = new MppProjectHelper();
            int iCurTaskId = oMppHlpr.GetValueFromTaskProperty<int>(TaskKey.Uid.ToString(), iCurTask);
            // Finds the resource by its MPP ID, then its assignment for this task by Uid.
            // ResTaskID must hold an integer, as int.Parse throws otherwise; no match leaves the
            // default of one unit.
            MPPResourceAssignments tmpResAsn = this._dtTaskAssignmentDetails.Find(item => item.ResID == iResID)?.ResTaskAssignments.Find(item => int.Parse(item.ResTaskID) == iCurTaskId);

            double dResUnits = 1;
            if (tmpResAsn != null)
                dResUnits = tmpResAsn.ResAsignUnits;

            #region Calculate and update
            // ManDaysType is the type kept when neither HeadCount case applies.
            string sResType = ITPlanSolution.SkillRequest.ManDaysType;
            if (dResUnits > 1)
                sResType = "HeadCount";
            else
            {
                //using mpp-project properties
                DateTime dtTaskStartDt = this._oAlfaCntx.GetDateTimeValue(oAlfaSkillReqInst, "StartDate");
                DateTime dtTaskFinishDt = this._oAlfaCntx.GetDateTimeValue(oAlfaSkillReqInst, "EndDate");

                int iCountOfDays = MppIntegrationCommon.GetNumberofDays(dtTaskStartDt, dtTaskFinishDt);

                //aspose has a very fixed set of values for hours per workinDay - be wise and check
                int iProjHoursPerWorkingDay = (oMppHlpr.GetValueFromProjectProperty<int>(PrjKey.HoursPerDay.ToString(), this._oCurrentMppProj) / 60);
                // GetDuration turns units times days, for example 0.5 × 10 = 5, into a project
                // Duration in days, whose TimeSpan day count is then compared with the task's.
                Duration dTotalDaysCount = this._oCurrentMppProj.GetDuration((dResUnits * iCountOfDays), TimeUnitType.Day);

                TimeSpan dTaskTotalHrs = oMppHlpr.GetValueFromTaskProperty<Duration>(TaskKey.Duration.ToString(), iCurTask).TimeSpan;
                if (dTaskTotalHrs.Days == dTotalDaysCount.TimeSpan.Days)
                    sResType = "HeadCount";
                else
                    dResUnits = (dTaskTotalHrs.TotalHours / iProjHoursPerWorkingDay);
            }

            // Count and Type are written together, so the count always matches the type chosen
            // above.
            oAlfaSkillReqInst.PutValue("Count", dResUnits);
            oAlfaSkillReqInst.PutValue("Type", sResType);
            #endregion

            return dResUnits;
        }

        /// <summary>
        /// Builds the description from the comma-joined MPP names, followed by the existing Datum
        /// and then TranslatedDatum, each after " - " when not null. For names Dev and Team A with
        /// Datum Build, the result is "Dev,Team A - Build".
        /// </summary>
        private void UpdateDescriptionForDefaultResource(AlfaInstance oAlfaSkillReqInst, List<string> lstMPPResName)
        {
            AlfaValue oCurrValue = oAlfaSkillReqInst.GetValue("Description");
            string sCurrentVal = string.Join(",", lstMPPResName);
            if (oCurrValue.Datum != null)
                sCurrentVal = $"{sCurrentVal} - {oCurrValue.Datum}";

            if (oCurrValue.TranslatedDatum != null)
                sCurrentVal = $"{sCurrentVal} - {oCurrValue.TranslatedDatum}";

            oAlfaSkillReqInst.PutValue("Description", sCurrentVal);
        }

        /// <summary>
        /// Turns a summary task into a project under oParentRef and returns its reference, which
        /// ReadTask uses as the parent of the task's children. It needs a mapping between the
        /// Briritor project class and the MPP task class; without it, or without the class or an
        /// instance, it returns null and the subtree is skipped. A level with no stereotype name
        /// returns oParentRef, so the task itself is dropped and its children move up a level.
        /// </summary>
        private AlfaReference ReadTaskasProject(Task anTaskProp, AlfaReference oParentRef, int mppRootLevel, Dictionary<string, List<AlfaResourceDetails>> dtTaskOwner, AlfaMPPMatches oUserSelection)
        {
            ClassPropertyMapping oTaskProjMapDetails = oUserSelection?.SelectedMppMapDetails.ClassPropertyMappings?.Find(item =>
                                                                    string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                    string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase));

            if (oTaskProjMapDetails == null || oTaskProjMapDetails.PropertiesMap?.Count <= 0) return null;

            AlfaClass oAlfaProjClass = _oAlfaCntx.ModelSource.FindClassByName(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME);
            if (oAlfaProjClass == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectObjectCreationFailed), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            StereoTypeMapping oStereoType = GetStereoTypeName(mppRootLevel, oUserSelection.SelectedMppMapDetails?.StereoTypeMappings);
            if (string.IsNullOrWhiteSpace(oStereoType?.StereoTypeName))
                return oParentRef;

            AlfaInstance oAlfaProjInstance = this.GetAlfaInstance(oUserSelection, oAlfaProjClass, anTaskProp);
            if (oAlfaProjInstance == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectInstanceCreationFailed), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            // As with the root, an existing project reused through the custom field keeps its
            // stereotype and ID.
            if (_oAlfaCntx.IsInstanceNew(oAlfaProjInstance.Reference))
                oAlfaProjInstance.SetStereotypeAndID(oStereoType.StereoTypeName);

            MppProjectHelper oMppProjHelper = new MppProjectHelper();
            oTaskProjMapDetails.PropertiesMap?.ForEach(iPropMap =>
            {
                if (string.Equals(iPropMap.ExternalProperty, "NA", StringComparison.OrdinalIgnoreCase)) return;

                string sMppColValue = oMppProjHelper.GetValueFromTaskProperty<string>(iPropMap.ExternalProperty, anTaskProp);

                oAlfaProjInstance.PutValue(iPropMap.BriritorProperty, sMppColValue);
            });

            // The orga pool is built from the same owner combinations. For a project task these
            // exist only when a skill resource is assigned, since ConsolidateTaskOwner adds no
            // default skill for projects and builds no entry without a skill.
            AlfaClass oAlfaProjOrgaPoolClass = _oAlfaCntx.ModelSource.FindClassByName(MPPIntegrationConstants.ALFAPROJECTORGAPOOL_CLASSNAME);
            if (oAlfaProjOrgaPoolClass == null) FileHelper.WriteLogs(ExtensionsTr.Translate("Failed to get the object of the class ProjectOrgaPool.", true), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
            this.UpdateProjectOrgaPool(dtTaskOwner, oAlfaProjOrgaPoolClass, oAlfaProjInstance);

            //to be set at the end
            oAlfaProjInstance.PutValue(MPPIntegrationConstants.TableColumnStereotype, oStereoType.StereoTypeName);
            oAlfaProjInstance.PutValue("Status", oStereoType.StereoTypeStatus);
            // Parent, currency and integration connection are written after the mapped properties,
            // so these values replace any mapping that targets the same columns.
            oAlfaProjInstance.PutValue(MPPIntegrationConstants.TableColumnParent, oParentRef);
            oAlfaProjInstance.PutValue(MPPIntegrationConstants.TableColumnCurrency, oUserSelection.oAlfaCurrency);
            oAlfaProjInstance.PutValue(MPPIntegrationConstants.TableColumnIntegrationCon, oUserSelection.oMethodologyReference);

            return oAlfaProjInstance.Reference;
        }

        /// <summary>
        /// Creates ProjectOrgaPool records for a project from the org units and persons across all
        /// owner combinations. Each resource is kept once, compared by reference string, and the
        /// i-th org unit is paired with the i-th person. With 2 org units and 3 persons, 3 records
        /// are made, and the third holds only a person.
        /// </summary>
        private void UpdateProjectOrgaPool(Dictionary<string, List<AlfaResourceDetails>> dtTaskOwner, AlfaClass oAlfaProjOrgaPoolClass, AlfaInstance oAlfaProjInstance)
        {
            List<string> lstAlfaRef = new List<string>();
            List<AlfaResourceDetails> lstAlfaResDetailOrgaUnit = new List<AlfaResourceDetails>();
            List<AlfaResourceDetails> lstAlfaResDetailPerson = new List<AlfaResourceDetails>();
            foreach (var kyResDetails in dtTaskOwner)
            {
                List<AlfaResourceDetails> lstOrgaUnitDetail = kyResDetails.Value.FindAll(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFAORGAUNIT_CLASS, StringComparison.OrdinalIgnoreCase));
                List<AlfaResourceDetails> lstPersonDetail = kyResDetails.Value.FindAll(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFAPERSON_CLASS, StringComparison.OrdinalIgnoreCase));
                if (lstOrgaUnitDetail.Count <= 0 && lstPersonDetail.Count <= 0) continue;

                lstOrgaUnitDetail.ForEach(item =>
                {
                    // lstAlfaRef is shared by both kinds, so a reference already taken as an org
                    // unit is not added again as a person.
                    if (lstAlfaRef.Contains(item.ResourceRef.ToRefString())) return;

                    lstAlfaResDetailOrgaUnit.Add(item);
                    lstAlfaRef.Add(item.ResourceRef.ToRefString());
                });

                lstPersonDetail.ForEach(item =>
                {
                    if (lstAlfaRef.Contains(item.ResourceRef.ToRefString())) return;

                    lstAlfaResDetailPerson.Add(item);
                    lstAlfaRef.Add(item.ResourceRef.ToRefString());
                });
            }

            if (lstAlfaResDetailOrgaUnit.Count <= 0 && lstAlfaResDetailPerson.Count <= 0) return;

            // The larger of the two counts sets the number of records, so every kept resource
            // appears in one record.
            int iLimitCnt = lstAlfaResDetailOrgaUnit.Count > lstAlfaResDetailPerson.Count ? lstAlfaResDetailOrgaUnit.Count : lstAlfaResDetailPerson.Count;
            for (int iCnt = 0; iCnt < iLimitCnt; iCnt++)
            {
                AlfaInstance oAlfaInstanceAssoc = _oAlfaCntx.ModelSource.CreateInstance(oAlfaProjOrgaPoolClass);
                // Returns at the first failed creation, and records already created stay
                // registered for save.
                if (oAlfaInstanceAssoc == null)
                {
                    FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectInstanceCreationFailed), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                oAlfaInstanceAssoc.PutValue(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, oAlfaProjInstance.Reference);

                // The index check lets the shorter list simply run out, leaving that column unset
                // in the remaining records.
                if (lstAlfaResDetailOrgaUnit.Count > iCnt && lstAlfaResDetailOrgaUnit[iCnt] != null)
                    oAlfaInstanceAssoc.PutValue(MPPIntegrationConstants.ALFAORGANIZATION_CLASSCOLNAME, lstAlfaResDetailOrgaUnit[iCnt].ResourceRef);
                if (lstAlfaResDetailPerson.Count > iCnt && lstAlfaResDetailPerson[iCnt] != null)
                    oAlfaInstanceAssoc.PutValue(MPPIntegrationConstants.ALFAPERSON_CLASS, lstAlfaResDetailPerson[iCnt].ResourceRef);

                _oAlfaCntx.ModelSource.RegisterInstanceForSave(new AlfaInstRef(oAlfaInstanceAssoc));
            }
        }

        /// <summary>
        /// Loop thru all the tasks in the mpp file to fill in the list of existing custom fields
        /// </summary>
        /// <param name="oMppCustomFields"></param>
        /// <param name="oTask"></param>
        /// <returns></returns>
        private List<MppCustomFieldDetail> GetAllCustomColumns(List<MppCustomFieldDetail> oMppCustomFields, TaskCollection oTask)
        {
            // Collects each distinct extended-attribute field ID across the task tree, with its
            // type and alias, into oMppCustomFields and returns that same list. The recursive call
            // fills the list it is given, which is this list, and the loop over its result adds
            // only field IDs not yet present.
            oTask.ToList().ForEach(iTasks =>
            {
                iTasks.ExtendedAttributes.ToList().ForEach(iExtAttri =>
                {
                    //no extra data to add
                    if (oMppCustomFields.FindAll(item => string.Equals(item?.PropertyFieldId, iExtAttri?.AttributeDefinition.FieldId, StringComparison.OrdinalIgnoreCase)).Count > 0) return;
                    oMppCustomFields.Add(new MppCustomFieldDetail
                    {
                        PropertyFieldId = iExtAttri.AttributeDefinition.FieldId,
                        PropertyType = iExtAttri.AttributeDefinition.CfType.ToString(),
                        PropertyAliasName = iExtAttri.AttributeDefinition.Alias
                    });
                });

                if (iTasks.Children.Count > 0)
                    this.GetAllCustomColumns(oMppCustomFields, iTasks.Children)?.
                         ForEach(iExtAttriTmp =>
                         {
                             //no extra data to add
                             if (oMppCustomFields.FindAll(item => string.Equals(item?.PropertyFieldId, iExtAttriTmp?.PropertyFieldId, StringComparison.OrdinalIgnoreCase)).Count > 0) 
                                     return;
                             oMppCustomFields.Add(new MppCustomFieldDetail
                             {
                                 PropertyFieldId = iExtAttriTmp.PropertyFieldId,
                                 PropertyType = iExtAttriTmp.PropertyType,
                                 PropertyAliasName = iExtAttriTmp.PropertyAliasName
                             });
                         });
            });

            return oMppCustomFields;
        }

        /// <summary>
        /// For Resources and skill check if its a valid object in the Briritor system 
        /// using Unique properties - check class, Full name ID, Resources-ID)
        /// </summary>
        private void UpdateAlfaResourceDetails(AlfaMPPMatches oUserSelection)
        {
            //start mapping resource Briritor objects with MS-Project resource 
            AlfaProjectManagerHelper oAlfaProjMgrHlp = new AlfaProjectManagerHelper();
            // Each MPP resource is matched by name and ID, and the match goes into AlfaResRef.
            // Resources left without a match are ignored when task owners are gathered.
            this._dtTaskAssignmentDetails.ForEach(item => item.AlfaResRef = oAlfaProjMgrHlp.GetAlfaResourceDetail(_oAlfaCntx, oUserSelection, item.ResName, item.ResID));
        }

        /// <summary>
        /// Get list of Briritor resource reference for the task
        /// </summary>
        /// <param name="iTaskUid"></param>
        /// <returns></returns>
        private List<AlfaResourceDetails> GetAlfaTaskOwnerReference(int iTaskUid)
        {
            // Collects, in resource order, the matched Briritor resource of each MPP resource
            // assigned to the task. A resource is added once per task even with several
            // assignments, as Find stops at the first.
            List<AlfaResourceDetails> lstTaskRes = new List<AlfaResourceDetails>();
            foreach (var resdtl in this._dtTaskAssignmentDetails)
            {
                // This lookup compares against the task Uid passed in, as the unit count matches
                // assignments on the Uid.
                MPPResourceAssignments oMppResAssignment = resdtl.ResTaskAssignments.Find(item => string.Equals(iTaskUid.ToString(), item.ResTaskID));
                if (resdtl.AlfaResRef != null && oMppResAssignment != null)
                    lstTaskRes.Add(resdtl.AlfaResRef);
            }

            return lstTaskRes;
        }

        /// <param name="iTaskUid"></param>
        /// <param name="lstTaskOwners"></param>
        /// <param name="oUserSelection"></param>
        /// <param name="bReadasProject">if true then the default resource is not needed - as its a project not a skill-requirement creation</param>
        /// <returns></returns>
        private Dictionary<string, List<AlfaResourceDetails>> ConsolidateTaskOwner(int iTaskUid, List<AlfaResourceDetails> lstTaskOwners, AlfaMPPMatches oUserSelection, bool bReadasProject)
        {
            // Builds the owner combinations of a task, crossing every skill with every org unit
            // and every person, keyed by task Uid and a running index. For Uid 42 with skill S,
            // org units O1 and O2 and person P1, key 42-0 holds S, O1, P1 and key 42-1 holds S,
            // O2, P1. A missing kind is left out of the product, and with no skill the result is
            // empty.
            Dictionary<string, List<AlfaResourceDetails>> dtTaskOwner = new Dictionary<string, List<AlfaResourceDetails>>();
            List<AlfaResourceDetails> lstSkillResDtls = lstTaskOwners.FindAll(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFASKILL_CLASS, StringComparison.OrdinalIgnoreCase));
            List<AlfaResourceDetails> lstOrgaUnitResDtls = lstTaskOwners.FindAll(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFAORGAUNIT_CLASS, StringComparison.OrdinalIgnoreCase));
            List<AlfaResourceDetails> lstPersonResDtls = lstTaskOwners.FindAll(item => string.Equals(item.ClassName, MPPIntegrationConstants.ALFAPERSON_CLASS, StringComparison.OrdinalIgnoreCase));

            //No skills assigned -> hence use default project organization skills as a Skills - because the Skill parameter is needed to create a skill-requirement
            if (!bReadasProject && lstSkillResDtls.Count == 0 && (lstOrgaUnitResDtls.Count + lstPersonResDtls.Count) > 0)
                lstSkillResDtls.Add(new AlfaResourceDetails { ClassName = MPPIntegrationConstants.ALFASKILL_CLASS, ResourceRef = oUserSelection.oDefaultResource });

            // iCnt runs across all skills, which keeps every key unique within the task.
            int iCnt = 0;
            foreach (AlfaResourceDetails oSkillResDtl in lstSkillResDtls)
            {
                List<AlfaResourceDetails> lstRef = new List<AlfaResourceDetails>();
                lstRef.Add(oSkillResDtl);

                if (lstOrgaUnitResDtls.Count > 0)
                {
                    foreach (AlfaResourceDetails oOrgaUnitResDtl in lstOrgaUnitResDtls)
                    {
                        // Each combination gets its own copied list, so adding a person to one
                        // does not change the lists stored under other keys.
                        List<AlfaResourceDetails> lstOrgaRef = new List<AlfaResourceDetails>(lstRef) { oOrgaUnitResDtl };
                        if (lstPersonResDtls.Count > 0)
                        {
                            foreach (AlfaResourceDetails oPersonResDtl in lstPersonResDtls)
                            {
                                dtTaskOwner.Add($"{iTaskUid.ToString()}-{iCnt}", new List<AlfaResourceDetails>(lstOrgaRef) { oPersonResDtl });
                                iCnt++;
                            }
                            // Once the person loop has added every combination for this org unit,
                            // continue moves on to the next org unit.
                            continue;
                        }

                        dtTaskOwner.Add($"{iTaskUid.ToString()}-{iCnt}", lstOrgaRef);
                        iCnt++;
                    }
                    continue;
                }

                if (lstPersonResDtls.Count > 0)
                {
                    foreach (AlfaResourceDetails oPersonResDtl in lstPersonResDtls)
                    {
                        dtTaskOwner.Add($"{iTaskUid.ToString()}-{iCnt}", new List<AlfaResourceDetails>(lstRef) { oPersonResDtl });
                        iCnt++;
                    }
                    continue;
                }

                dtTaskOwner.Add($"{iTaskUid.ToString()}-{iCnt}", lstRef);
                iCnt++;
            }

            return dtTaskOwner;
        }

        /// <summary>
        /// Returns a new mapping with the name and status of the first entry whose MappingLevelID
        /// equals the given level; a later match only fills in when the earlier name was blank.
        /// With no match or a null list, the returned object has no name, so callers test the name,
        /// not null.
        /// </summary>
        private StereoTypeMapping GetStereoTypeName(int iTaskOutlineNumber, List<StereoTypeMapping> lstStreoTypeDetails)
        {
            StereoTypeMapping oStereoType = new StereoTypeMapping();
            lstStreoTypeDetails?.ForEach(item =>
            {
                if (item.MappingLevelID == iTaskOutlineNumber && string.IsNullOrWhiteSpace(oStereoType.StereoTypeName))
                {
                    oStereoType.StereoTypeName = item.StereoTypeName;
                    oStereoType.StereoTypeStatus = item.StereoTypeStatus;
                }
            });

            return oStereoType;
        }

        /// <summary>
        /// Returns the Briritor instance for a task. When the user named a custom field and the
        /// task's value in it forms a non-empty reference, that existing instance is registered for
        /// save and fetched. Otherwise a new instance of oAlfaClass is created.
        /// </summary>
        private AlfaInstance GetAlfaInstance(AlfaMPPMatches oUserSelection, AlfaClass oAlfaClass, Task anTaskProp)
        {
            MppProjectHelper oMppProjectHelper = new MppProjectHelper();
            string sCustomField = oUserSelection?.SelectedMppMapDetails?.AdditionalExportInfo?.MppCustomFieldName;
            if (string.IsNullOrWhiteSpace(sCustomField))
                return _oAlfaCntx.ModelSource.CreateInstance(oAlfaClass);

            string sAlfaRef = oMppProjectHelper.GetValueFromTaskProperty<string>(sCustomField, anTaskProp);
            if (string.IsNullOrWhiteSpace(sAlfaRef))
                return _oAlfaCntx.ModelSource.CreateInstance(oAlfaClass);

            AlfaReference oAlfaRef = new AlfaReference(sAlfaRef);
            if (AlfaReference.IsNullOrEmpty(oAlfaRef))
                return _oAlfaCntx.ModelSource.CreateInstance(oAlfaClass);

            // The existing instance is registered for save before the caller writes its mapped
            // values to it.
            this._oAlfaCntx.ModelSource.RegisterInstanceForSave(new AlfaInstRef(oAlfaRef));
            return this._oAlfaCntx.ModelSource.GetInstance(oAlfaRef);
        }
        #endregion
    }
}
