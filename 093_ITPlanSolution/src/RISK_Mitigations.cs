/*
 * Extends the inherited relation list for the mitigations of a risk. Creation keeps the base
 * behaviour and also links the new mitigation to the parent risk's artifact when the risk has one.
 * Duplication turns a selected mitigation into a new mitigation of the current risk, copying its
 * name, description and public properties and recording the source as Template.
 */
using System;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISK_Mitigations : ObjectRelationDataSet
    {
        public RISK_Mitigations() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base call runs outside the try, so its exceptions are not converted into the
            // error state here.
            base.OnCreateInstance(anObject, anInfo);

            try
            {
                AlfaReference anArtifactRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
                // The Object link is set only when the parent risk has an artifact; otherwise the
                // field is left as the base call set it.
                if (!anArtifactRef.IsEmpty)
                    anInfo.Instance.PutValue("Object", anArtifactRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaModelSource modSource = Cntx.ModelSource;

                AlfaInstance srcInstance = modSource.GetInstance(aSrcRef);

                AlfaInstance targInstance = anInfo.Instance;

                // If either instance is missing, nothing is copied and no error is raised.
                if (srcInstance != null && targInstance != null)
                {
                    modSource.CopyInstance(srcInstance, targInstance, "Name,Description");

                    modSource.CopyInstancePublicProperties(srcInstance, targInstance);

                    // The source reference is kept as Template, and the copy is tied to the
                    // current Risk.
                    targInstance.PutValue("Template", aSrcRef);

                    targInstance.PutValue("Risk", anObject.BaseReference);

                    AlfaReference anArtifactRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
                    if (!anArtifactRef.IsEmpty)
                        targInstance.PutValue("Object", anArtifactRef);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
