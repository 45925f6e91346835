/*
 * Synchronizes one or more selected MPP project files with the Briritor project structure of the
 * view's base reference. On entering the view it fills in the methodology name and description,
 * read through the base reference's integration column, or shows an error if no name is found. On
 * leaving the view it runs the file, alias and structure checks in that order and stops at the
 * first non-blank message. Only when all checks pass does it delete Briritor references missing
 * from the merged MPP structure and then hand the files to ProcessSelectedProjectFiles. Any
 * exception along the way becomes a translated error on the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.MPPIntegration.UIHandlers
{
    public class MppSyncFileHandler : MppUIHandlerBase
    {
        /// <summary>
        /// Nothing is returned or thrown when the methodology cannot be resolved; the error is only
        /// shown in the message control.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            if (!UpdateSelectedMethodology(aView))
            {
                var message = ExtensionsTr.Translate(@"Selected project cannot be synchronized, as the required methodology was not found.");
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, message, aView, MessageType.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Each validation returns an empty or blank string on success. A non-blank result
                // becomes the submit info message and ends the handler before anything is deleted
                // or processed.
                var sValidationFailedMessage = ValidateProjectFileForSync(aView);
                if (!String.IsNullOrWhiteSpace(sValidationFailedMessage))
                {
                    aView.CurrentSubmitMessage.SetInfo(sValidationFailedMessage);
                    return;
                }

                // UpdateSelectedMethodology writes the methodology name into this control on
                // entering the view. That name selects the mapping details used by the alias and
                // structure steps.
                var sSelectedMethodology = aView.GetControlValue("edSelectedMethodology");
                var oUserSelection = GetUserSelectedDetails(aView, sSelectedMethodology);

                sValidationFailedMessage = ValidateProjectWithAlias(aView, oUserSelection);
                if (!String.IsNullOrWhiteSpace(sValidationFailedMessage))
                {
                    aView.CurrentSubmitMessage.SetInfo(sValidationFailedMessage);
                    return;
                }

                // The merged parent-to-children map over all selected files feeds both the
                // structure checks and the deletion step, so both see the same data.
                var oProjData = GetMppFileStructure(aView, oUserSelection);

                sValidationFailedMessage = ValidateProjectStructure(oProjData);
                if (!String.IsNullOrWhiteSpace(sValidationFailedMessage))
                {
                    aView.CurrentSubmitMessage.SetInfo(sValidationFailedMessage);
                    return;
                }
                // Deletion runs only after all three validations have passed and before the files
                // are processed. References dropped from the MPP files are therefore gone from
                // Briritor when processing starts.
                var lstSChangedRef = DeletedBriritorReferences(oProjData);
                lstSChangedRef.ForEach(item => Cntx.DeleteInstance(item));

                var oFiles = PopulateFileArray(aView);

                // The value is read from the base reference's stereotype column and passed to the
                // processing step together with the files.
                var sTableAlias = Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.TableColumnStereotype);

                ProcessSelectedProjectFiles(aView, oUserSelection, oFiles, sTableAlias, true);
                return;
            }
            catch (Exception exSyncResources)
            {
                bRes = false;
                // The messages of the whole exception chain are combined, so wrapped causes raised
                // deeper in the processing also reach the user.
                var sErrMsg = string.Format(ExtensionsTr.Translate("Error while synchronizing the file. {0}"), exSyncResources.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(sErrMsg);

                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, sErrMsg, aView, MessageType.Error);
            }
        }
        /// <summary>
        /// Returns the translated no-files message when no file array is available. Otherwise it
        /// asks MppFileProjectProcessor whether the files match the base reference and returns
        /// empty on success.
        /// </summary>
        private string ValidateProjectFileForSync(IAlfaView aView)
        {
            var sValidationFailedMessage = string.Empty;

            var oSelectedFiles = PopulateFileArray(aView);
            if (oSelectedFiles is null)
            {
                //return validation failed message
                return ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectNoFilesSelected);
            }

            var oMppFileProjectProcessor = new MppFileProjectProcessor(Cntx);
            var dtSelectedFiles = new Dictionary<string, string>();

            // Keys are file names, so two selected files with the same name make Dictionary.Add
            // throw an ArgumentException, which the catch in OnExitView reports as a sync error.
            oSelectedFiles.ForEach(item => dtSelectedFiles.Add(item.FileName, item.PhysFilePath));

            sValidationFailedMessage = oMppFileProjectProcessor.ValidateProjectMatch(aView.BaseReference, dtSelectedFiles);

            // The processor's own message is replaced by the generic translated invalid-file
            // message, so its details are never shown.
            if (!string.IsNullOrWhiteSpace(sValidationFailedMessage))
            {
                sValidationFailedMessage = ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectFileInvalid);
            }
            return sValidationFailedMessage;
        }

        /// <summary>
        /// Active only when the selected mapping sets MatchProjectAliasWithBriritorAlias; otherwise
        /// it returns an empty string and every file passes.
        /// </summary>
        private string ValidateProjectWithAlias(IAlfaView aView, AlfaMPPMatches oUserSelection)
        {
            var sValidationFailedMessage = string.Empty;
            if (!oUserSelection.SelectedMppMapDetails.AdditionalExportInfo.MatchProjectAliasWithBriritorAlias)
            {
                return sValidationFailedMessage;
            }

            var oMppFileProjectProcessor = new MppFileProjectProcessor(Cntx);

            var oSelectedFiles = PopulateFileArray(aView);
            if (oSelectedFiles is null)
            {
                //return validation failed message
                return ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectNoFilesSelected);
            }

            var sUnmatchedFiles = new List<string>();
            var sAlfaAlias = Cntx.ModelSource.Alias.Name;
            
            oSelectedFiles.ForEach(item =>
            {
                var sFileAlias = oMppFileProjectProcessor.GetProjectFileAlias(item.PhysFilePath);
                // The comparison ignores case, so a file alias "Main" matches a model alias
                // "MAIN". Every file that differs is collected rather than stopping at the first.
                if (!string.Equals(sAlfaAlias, sFileAlias, StringComparison.OrdinalIgnoreCase))
                {
                    sUnmatchedFiles.Add(item.FileName);
                }
            });
            
            if (sUnmatchedFiles.Count <= 0)
            {
                //ProjectFileAlias is as configured
                return string.Empty;
            }

            // If files A.mpp and C.mpp fail, the placeholder receives "A.mpp, C.mpp".
            sValidationFailedMessage = string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectAliasNotMatching), string.Join(", ", sUnmatchedFiles));

            return sValidationFailedMessage;
        }
        /// <summary>
        /// Returns false, which makes OnEnterView show its error, when the methodology name control
        /// is missing or the name read from the base reference is blank. A missing description
        /// control still counts as success.
        /// </summary>
        private bool UpdateSelectedMethodology(IAlfaView aView)
        {
            //If we don't find this constrol, then something is not right with the view definition
            if (!(aView.FindControl("edSelectedMethodology") is AlfaControl oEdSelectedMethodologyControl)) return false;

            string sSelectedMethodology = GetSelectedMethodology(aView, "Name");

            if (string.IsNullOrWhiteSpace(sSelectedMethodology)) return false;

            //If Selected methodology control is found, then assign the methodology name, otherwise ignore
            oEdSelectedMethodologyControl.Data = sSelectedMethodology;

            //If Description control is found, then assign the methodology description, otherwise ignore
            if (!(aView.FindControl("memDescription") is AlfaControl oEdDescriptionControl)) return true;

            string sSelectedMethoDescription = GetSelectedMethodology(aView, "Description");

            SetMethodologyDescription(oEdDescriptionControl, sSelectedMethoDescription);

            return true;
        }
        /// <summary>
        /// Makes two reads: first the reference held in the base reference's integration column,
        /// then the string property PropName of that referenced object.
        /// </summary>
        private string GetSelectedMethodology(IAlfaView aView, string PropName)
        {
            var oSelectedMthdlgyRef = Cntx.GetRefValue(aView.BaseReference, MPPIntegrationConstants.TableColumnIntegrationCon);
            return Cntx.GetStrValue(oSelectedMthdlgyRef, PropName);
        }
        /// <summary>
        /// Reads each selected file's structure, using the custom field named in the mapping as the
        /// parent identifier. It has no null check on the file array of its own; in OnExitView it
        /// runs only after ValidateProjectFileForSync has passed its null check.
        /// </summary>
        private Dictionary<AlfaReference, List<AlfaReference>> GetMppFileStructure(IAlfaView aView, AlfaMPPMatches oUserSelection)
        {
            var oMppFileProjectProcessor = new MppFileProjectProcessor(Cntx);
            var sParentalIdentifier = oUserSelection.SelectedMppMapDetails.AdditionalExportInfo.MppCustomFieldName;

            var oFiles = PopulateFileArray(aView);

            // The structures of all selected files are combined, so every file decides what
            // counts as duplicated, moved or deleted.
            var oMppStructure = new Dictionary<AlfaReference, List<AlfaReference>>();
            oFiles.ForEach(item =>
            {
                foreach (var kvStructure in oMppFileProjectProcessor.GetMppStructure(item.PhysFilePath, sParentalIdentifier))
                {
                    // Children of a parent that appears in several files are concatenated, not
                    // merged. File A giving P to [x, y] and file B giving P to [y, z] yields P to
                    // [x, y, y, z], and the duplicate check then reports y. New keys get a copied
                    // list, so later AddRange calls never alter the processor's lists.
                    if (oMppStructure.TryGetValue(kvStructure.Key, out var lstChildren))
                        lstChildren.AddRange(kvStructure.Value);
                    else
                        oMppStructure.Add(kvStructure.Key, new List<AlfaReference>(kvStructure.Value));
                }
            });

            return oMppStructure;
        }

        /// <summary>
        /// The parent comparison in stage two runs only when stage one found no duplicates, so at
        /// most one message is returned.
        /// </summary>
        private string ValidateProjectStructure(Dictionary<AlfaReference, List<AlfaReference>> dtMppProjRefs)
        {
            string sValidationResponse = string.Empty;

            //Stage1
            sValidationResponse = CheckforDuplicateAlfaRef(dtMppProjRefs);
            if (!String.IsNullOrWhiteSpace(sValidationResponse))
            {
                return sValidationResponse;
            }
            //Stage2
            sValidationResponse = CheckWithAlfaProjStructure(dtMppProjRefs);
            return sValidationResponse;
        }

        /// <summary>
        /// Collects every distinct child reference that GetDuplications flags, then builds one
        /// translated message listing their names as read from the database.
        /// </summary>
        private string CheckforDuplicateAlfaRef(Dictionary<AlfaReference, List<AlfaReference>> dtMPPProjRefs)
        {
            var sMsg = string.Empty;
            var lstAlfaRef = new List<AlfaReference>();
            var oAnProjectManagerHelper = new AlfaProjectManagerHelper();

            foreach (var kvMPPProjRefs in dtMPPProjRefs)
            {
                kvMPPProjRefs.Value.ForEach(item =>
                {
                    var oAlfaDupRef = GetDuplications(dtMPPProjRefs, kvMPPProjRefs.Key, item);
                    if (!oAlfaDupRef.IsEmpty && !lstAlfaRef.Contains(oAlfaDupRef))
                        lstAlfaRef.Add(oAlfaDupRef);
                });
            }
            List<string> lstAlfaName = new List<string>();
            foreach (var oAlfaRef in lstAlfaRef)
            {
                string sObjName = oAnProjectManagerHelper.GetAlfaPropValueFromDb(Cntx, oAlfaRef, "Name");
                // References whose name cannot be read are left out of the message, but they still
                // fail the duplicate check.
                if (!string.IsNullOrWhiteSpace(sObjName))
                {
                    lstAlfaName.Add(sObjName);
                }
            }
            // Whether a message is produced depends on the reference count, not the name count. It
            // is still produced, possibly with an empty list, if no names could be read.
            if (lstAlfaRef.Count > 0)
            {
                sMsg = string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.MppProjectHasDuplicateAlfaRefIDs), string.Join(", ", lstAlfaName));
            }
            return sMsg;
        }
        /// <summary>
        /// A child counts as a duplicate if it appears more than once under its own parent, or at
        /// least once under any other parent. For example, with P1 to [a, b] and P2 to [b], b is
        /// flagged while checking P1 because P2 contains it. Otherwise the empty reference is
        /// returned, and the caller filters it out through IsEmpty.
        /// </summary>
        private AlfaReference GetDuplications(Dictionary<AlfaReference, List<AlfaReference>> dtMPPProjRefs, AlfaReference oParentRef, AlfaReference oCheckRef)
        {
            foreach (var kvMPPProjRefs in dtMPPProjRefs)
            {
                // Dictionary keys are unique, so exactly one entry matches oParentRef, and
                // continue skips the cross-parent check for that entry.
                if (kvMPPProjRefs.Key.Equals(oParentRef))
                {
                    var lstAlfaRef = kvMPPProjRefs.Value.FindAll(item => item.Equals(oCheckRef));
                    if (lstAlfaRef?.Count > 1)
                    {
                        return oCheckRef;
                    }
                    continue;
                }
                else if (kvMPPProjRefs.Value.Contains(oCheckRef))
                {
                    return oCheckRef;
                }
            }
            return new AlfaReference();
        }
        /// <summary>
        /// For each non-empty child, reads its stored parent from the database and compares it with
        /// the parent it sits under in the MPP files; a difference means the item was moved in MPP.
        /// Children of other classes are not checked, and each name is listed only once.
        /// </summary>
        private string CheckWithAlfaProjStructure(Dictionary<AlfaReference, List<AlfaReference>> dtMPPProjRefs)
        {
            var sMsg = string.Empty;
            List<string> lstMismatchRef = new List<string>();
            AlfaProjectManagerHelper oAnProjectManagerHelper = new AlfaProjectManagerHelper();
            foreach (var kvMPPProjRefs in dtMPPProjRefs)
            {
                kvMPPProjRefs.Value.ForEach(item =>
                {
                    if (item.IsEmpty)
                        return;
                    if (item.ClassId == Cntx.GetClassId(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME))
                    {
                        // Project items keep their parent in the TableColumnParent column.
                        var oParentRef = new AlfaReference(
                            oAnProjectManagerHelper.GetAlfaPropValueFromDb(Cntx, item, MPPIntegrationConstants.TableColumnParent)
                            );
                        if (!oParentRef.Equals(kvMPPProjRefs.Key))
                        {
                            string sObjName = oAnProjectManagerHelper.GetAlfaPropValueFromDb(Cntx, item, "Name");
                            if (!lstMismatchRef.Contains(sObjName))
                            {
                                lstMismatchRef.Add(sObjName);
                            }
                        }
                    }
                    else if (item.ClassId == Cntx.GetClassId(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME))
                    {
                        // Skill request items are instead read through the property named by
                        // ALFAPROJECT_CLASSNAME.
                        var oParentRef = new AlfaReference(
                            oAnProjectManagerHelper.GetAlfaPropValueFromDb(Cntx, item, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME)
                            );
                        if (!oParentRef.Equals(kvMPPProjRefs.Key))
                        {
                            string sObjName = oAnProjectManagerHelper.GetAlfaPropValueFromDb(Cntx, item, "Name");
                            if (!lstMismatchRef.Contains(sObjName))
                            {
                                lstMismatchRef.Add(sObjName);
                            }
                        }
                    }

                });
            }
            if (lstMismatchRef.Count > 0)
            {
                sMsg = string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.MppProjectStructureChanged), string.Join(", ", lstMismatchRef));
            }

            return sMsg;
        }

        /// <summary>
        /// For each non-empty parent in the MPP map, returns every Briritor reference held under it
        /// in the project tables but absent from its MPP child list, for deletion. Parents absent
        /// from the map are not examined, so their Briritor children are kept.
        /// </summary>
        private List<AlfaReference> DeletedBriritorReferences(Dictionary<AlfaReference, List<AlfaReference>> dtMppProjRefs)
        {
            List<AlfaReference> removedRefs = new List<AlfaReference>();
            var oAnProjectManagerHelper = new AlfaProjectManagerHelper();
            foreach (var kvMPPProjRefs in dtMppProjRefs)
            {
                if (kvMPPProjRefs.Key.IsEmpty) continue;
                var subBriritorReferences = oAnProjectManagerHelper.GetBriritorRefFromProjectTables(Cntx, kvMPPProjRefs.Key);
                removedRefs.AddRange(GetRemovedReferences(subBriritorReferences, kvMPPProjRefs.Value));
            }
            return removedRefs;
        }

        /// <summary>
        /// For example, Briritor holding [a, b, c] and MPP listing [a, c] returns [b]; the order
        /// follows the Briritor array.
        /// </summary>
        private List<AlfaReference> GetRemovedReferences(AlfaRefArray oSubBriritorKeys, List<AlfaReference> oSubMppKeys)
        {
            List<AlfaReference> removedRefs = new List<AlfaReference>();
            foreach (AlfaReference oAlfaRef in oSubBriritorKeys)
            {
                if (!oSubMppKeys.Contains(oAlfaRef))
                    removedRefs.Add(oAlfaRef);
            }
            return removedRefs;
        }
    }
}
