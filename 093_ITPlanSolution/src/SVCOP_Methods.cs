/*
 * Lists a service's methods. On the first load of a handler instance, it sets the CreateNewMethod
 * button to create the sub-stereotypes of the base object's class. The stereotype source is a
 * TechServiceManager built on the Service class and filled from XML. Holding it in a field limits
 * the setup to one run per handler instance. A newly created method receives the same Service link
 * as the base object.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /////////////////////////////////////////////////////////
    // Class: SVCOP_Methods

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class SVCOP_Methods : ObjectRelationDataSet
    {
        /// <summary>
        /// Remains null until the first OnGetData call; the null check makes the button setup run
        /// once.
        /// </summary>
        protected TechServiceManager mngr = null;
        protected string operClassName = "";

		public SVCOP_Methods()
		{
		}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (mngr == null)
                {
                    mngr = new TechServiceManager(Cntx);
                    mngr.BaseClass = Cntx.FindClassByName("Service");
                    mngr.ReadXml();

                    if (mngr.HasStereotypes)
                    {
                        string baseClassName = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                        string className = "";
                        // className receives the class part parsed from the combined class and
                        // stereotype name.
                        AlfaClass.ParseClassName(baseClassName, ref className);

                        ArtifactStereotypeArray artStArr = mngr.GetSubStereotypes(className);
                        AlfaStrArray _stereotypes = new AlfaStrArray();
                        string sStereotipeCaptions = "";
                        for (int i = 0; i < artStArr.Count; i++)
                        {
                            // A separator is added before every caption except the first, so three
                            // stereotypes read "A, B, C".
                            if (sStereotipeCaptions != "")
                                sStereotipeCaptions += ", ";

                            sStereotipeCaptions += Tr.TranslateMM(artStArr[i].Caption);
                            _stereotypes.Add(artStArr[i].Name);
                        }

                        // A missing button leaves the collected stereotypes unused.
                        AlfaButton btnCreate = anObject.FindButtonByName("CreateNewMethod");
                        if (btnCreate != null)
                        {
                            btnCreate.Stereotypes.Set(_stereotypes);
                            btnCreate.Caption = string.Format(SolTr.Translate("Create New {0} ..."), sStereotipeCaptions);
                        }
                    }
                }

                // The inherited data load runs on every call, whether or not setup happened.
                base.OnGetData(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The instance must exist before the relation is added. An empty Service reference
                // on the base object adds no link.
                base.OnCreateInstance(anObject, anInfo);

                AlfaReference sRef = Cntx.GetRefValue(anObject.BaseReference, "Service");
                if (!sRef.IsEmpty)
                    Cntx.AddRelation(anInfo.Reference, "Service", sRef);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
