/*
 * Lists the building blocks related to a domain object and restricts what may be created or added
 * under it according to the object's artifact stereotype. OnGetData loads the related data through
 * the base class, creates the DomainManager on first use and fills the CreateObject button's
 * stereotype list. OnAddInstance reuses that manager, so it relies on OnGetData having run first;
 * it checks each added instance against the stereotype and points its Domain property at the base
 * object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_SystemBuildingBlocks : ObjectRelationDataSet
    {
        /// <summary>
        /// Created lazily in OnGetData and kept for later calls on the same handler instance.
        /// </summary>
        DomainManager mngr;

        public DOM_SystemBuildingBlocks() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                base.OnGetData(anObject);
                if (mngr == null ) mngr = new DomainManager(Cntx);
                ReadDefinition(anObject);
                ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);
                EnableButtons(anObject, aSt);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);
                // With no stereotype, the added references are neither checked nor given a Domain
                // value.
                if (aSt != null)
                {
                    AlfaInstRefArray brr = new AlfaInstRefArray(anInfo.RefBlock);
                    Cntx.ModelSource.GetInstancesForUpdate(brr);
                    // References that resolve to no instance are dropped before validation.
                    brr.RemoveNullInstances();
                    for( int i=0; i < brr.Count; i++)
                    {
                        string iName = brr[i].Instance.ClassAndStereotypeName;
                        // Validation stops at the first disallowed instance, which is reported by
                        // its class-and-stereotype name together with the stereotype name.
                        if (!aSt.IsArtifactAllowed(iName))
                            throw new AlfaSolutionException(
                                string.Format(SolTr.Translate("Cannot add {0} to {1}"), iName, aSt.Name ));
                        brr[i].Instance.PutValue("Domain", anObject.BaseReference );
                    }
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        protected virtual void EnableButtons(AlfaPresentationObject anObject, ArtifactStereotype aSt)
        {
            // Without a stereotype or a view definition, the button's stereotypes are left
            // untouched.
            if (aSt == null)
                return;
            if (this.vx == null)
                return;
            AlfaButton btn = null;
            AlfaStrArray permitted = new AlfaStrArray();
            // An entry such as SystemBuildingBlock:Server, with the prefix matched
            // case-insensitively, contributes Server; an entry with a further colon splits into
            // more than two parts and is skipped.
            for( int i =0; i < aSt.AllowedArifacts.Count; i++) 
            { 
                if (aSt.AllowedArifacts[i].StartsWith("SystemBuildingBlock:", StringComparison.InvariantCultureIgnoreCase)) 
                {
                    AlfaStrArray ar = new AlfaStrArray(aSt.AllowedArifacts[i], ':');
                    if (ar.Count == 2 )
                        permitted.Add(ar[1]);
                }
            }
            btn = anObject.FindButtonByName("CreateObject");
            if (btn != null)
                btn.Stereotypes.Set(permitted);
        }
    }
}
