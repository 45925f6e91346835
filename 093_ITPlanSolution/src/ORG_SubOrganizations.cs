/*
 * Manages the sub-organizations of an organization unit by adding and removing ConsistsOf
 * relations while guarding the hierarchy. OnGetData creates the OrgaUnitManager held in mngr and
 * sets up the create and move buttons from the stereotypes allowed below the base unit's
 * stereotype. OnAddInstance and OnDetachInstance read that same field, so they rely on OnGetData
 * having run first. Adding rejects loops and disallowed stereotypes; when stereotypes are defined,
 * detaching is limited to root stereotypes.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_SubOrganizations : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData and reused by later handlers.
        /// </summary>
        private OrgaUnitManager mngr;

        public ORG_SubOrganizations()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                base.OnGetData(anObject);
                if (mngr == null)
                {
                    mngr = new OrgaUnitManager(Cntx);
                }
                EnableButtons(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaClass aClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
            // During the enable check, not the action itself, a selected unit that already belongs
            // to another one raises a confirmation question to the caller; this throw sits outside
            // the try, so it is not turned into an ErrorState.
            if ("OrgaUnit" == aClass.Name && anInfo.EnableAction)
            {
                if (!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
                {
                    throw new ActionEnableException(string.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
                }

                return;
            }
            try
            {
                // For bases of any other class the action does nothing.
                if (aClass.Name.Equals("OrgaUnit"))
                {
                    // If the selected unit is reached by following BelongsTo upward from the base
                    // unit, it is an owner of the base, and making it a child would close a cycle.
                    if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Contains(anInfo.Reference))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the organization model hierarchy. Please select a subordinate organization."));
                    }
                    if (mngr.HasStereotypes)
                    {
                        string aSup = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                        string aSub = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                        // The selected unit's stereotype must be one of those allowed directly
                        // under the base unit's stereotype.
                        if (!mngr.GetSubStereotypeNames(aSup).Contains(aSub))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("An organization of this stereotype cannot be added to the selected organization."));
                        }
                    }
                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string aSubStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                // With stereotypes defined, only units whose stereotype is a root stereotype may
                // be detached; without stereotypes any unit may be.
                if (mngr.HasStereotypes && !mngr.GetRootStereotypeNames().Contains(aSubStereotype))
                {
                    throw new AlfaSolutionException(SolTr.Translate("An organization of this stereotype cannot be detached from the selected organization."));
                }
                Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            // Buttons are only adjusted for OrgaUnit bases that use stereotypes; otherwise they
            // keep their defined state.
            if (Cntx.FindClassById(anObject.BaseReference.ClassId).Name.Equals("OrgaUnit"))
            {
                if (!mngr.HasStereotypes)
                {
                    return;
                }
                string strOrgStereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");

                ArtifactStereotypeArray aSubStereotypeArray = mngr.GetSubStereotypes(strOrgStereotype);
                // No allowed sub-stereotype means nothing can be created or moved under this unit,
                // so both buttons are disabled.
                if (aSubStereotypeArray.Count == 0)
                {
                    anObject.EnableButton("CreateOrganization", false);
                    anObject.EnableButton("MoveOrganization", false);
                    return;
                }
                string strNames = "";
                AlfaStrArray aStereotypeNames = new AlfaStrArray();
                // Builds the caption text and the name list together; with translated captions
                // Department and Team, the create button reads "Create New Department, Team ..."
                // in its translated form.
                for (int i = 0; i < aSubStereotypeArray.Count; i++)
                {
                    if (strNames != "")
                    {
                        strNames += ", ";
                    }
                    strNames += Tr.TranslateMM(aSubStereotypeArray[i].Caption);
                    aStereotypeNames.Add(aSubStereotypeArray[i].Name);
                }
                AlfaButton aButton = anObject.FindButtonByName("CreateOrganization");
                if (aButton != null)
                {
                    aButton.ClassName = "OrgaUnit";
                    // The create button is limited to OrgaUnit instances of the allowed
                    // stereotypes; the move button only gets a new caption.
                    aButton.Stereotypes.Set(aStereotypeNames);
                    aButton.Caption = string.Format(SolTr.Translate("Create New {0} ..."), strNames);
                }
                aButton = anObject.FindButtonByName("MoveOrganization");
                if (aButton != null)
                {
                    aButton.Caption = string.Format(SolTr.Translate("Move the Existing {0} Here..."), strNames);
                }
            }
        }
    }
}
