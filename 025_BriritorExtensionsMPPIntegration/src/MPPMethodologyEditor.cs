/*
 * Serves two presentation-object events for integration configuration classes. OnGetData resolves
 * the object's class, points the Create button at that class with a translated caption, and loads
 * the class's integration configuration display set. OnDuplicateInstance acts only for the
 * CreateAsCopy action. It copies a fixed set of common properties from the source to a target
 * instance, plus mapping and matching properties when the source class is
 * MicrosoftProjectPlan_Mappings, then prefixes the name and applies the default release status.
 * Both handlers report exceptions as warnings on the object's error state instead of rethrowing
 * them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Handles the Data Processing relevant Presentation Object (PO) operations
    /// </summary>
    /// <seealso cref="AlfaCore.AlfaExecutable" />
    [AlfaClass("PresentationObjectHandler")]
    public class MPPMethodologyEditor : AlfaExecutable
    {
        /// <summary>
        /// Builds a presentation data set for MPP configs table
        /// </summary>
        /// <param name="anObject">The PresentationObject instance</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaClass alfaClass = base.Cntx.FindClassById(anObject.BaseReference.ClassId);
                // An unknown class ID returns without touching the button or the data set.
                if (alfaClass == null)
                    return;

                AlfaButton oButton = anObject.FindButtonByName("Create");
                if (oButton != null)
                {
                    oButton.ClassName = alfaClass.Name;
                    // The caption is the translated create text followed by the class's translated
                    // caption and an ellipsis.
                    oButton.Caption = MPPIntegrationTransConstants.btn_CREATE.Tr() + " " + CommonUtil.GetClassTrCaption(alfaClass) + "...";
                }

                anObject.DataSet = AlfaUtils.GetIntegrationConfigDisplaySet(alfaClass.Name, Cntx, true);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Warning);
            }
        }

        /// <summary>
        /// Performs extensions-specific operations on cloned instance
        /// </summary>
        /// <param name="anObject">PresentationObject instance</param>
        /// <param name="anInfo">ActionInfo instance</param>
        /// <param name="aSrcRef">Source reference</param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance aSrcIns = base.Cntx.GetInstance(aSrcRef);
                    if (aSrcIns == null)
                        throw new AlfaSolutionException(SolTr.Translate("Selected connection no longer exists."));
                    AlfaInstance aTgtIns = anInfo.Instance;
                    if (aTgtIns == null)
                    {
                        // When the action brings no target, a new instance of the source's class
                        // is created. It is stored back into the action info so later steps work
                        // on this copy.
                        aTgtIns = base.Cntx.CreateInstance(aSrcIns.Class.Name);
                    }
                    anInfo.Instance = aTgtIns;
                    // The property list is comma-separated; only the named properties are copied
                    // onto the target.
                    base.Cntx.ModelSource.CopyInstance(aSrcIns, aTgtIns, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups");
                    if (aSrcIns.Class.Name == "MicrosoftProjectPlan_Mappings")
                    {
                        // Only mapping instances also get their definition, search properties,
                        // match patterns, currency, match language and options, and custom column
                        // copied.
                        base.Cntx.ModelSource.CopyInstance(aSrcIns, aTgtIns, $"Definition,{MPPIntegrationConstants.SkillSearchProperties},{MPPIntegrationConstants.PersonSearchProperties},{MPPIntegrationConstants.OrgaUnitSearchProperties},SkillMatchPattern,PersonMatchPattern," + $"OrgaUnitMatchPattern,AlfaCurrency,ResourceMatchLanguage,ResourceMatchOptions,{MPPIntegrationConstants.SkillSearchProperty},{MPPIntegrationConstants.PersonSearchProperty},{MPPIntegrationConstants.OrgaUnitSearchProperty},MppCustomColumn");
                    }
                    // The name comes from the source, e.g. a source named "Plan A" gives the copy
                    // "Copy of Plan A".
                    aTgtIns.PutValue("Name", "Copy of " + base.Cntx.GetStrValue(aSrcIns, "Name"));
                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(base.Cntx, aTgtIns);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Warning);
            }
        }
    }
}
