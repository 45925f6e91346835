/*
 * Shows a service's parameters. On the first data load of a handler instance, it sets the
 * CreateNewParameter button to create the sub-stereotypes of the base object's class, with a
 * caption listing them. Stereotype data comes from a TechServiceManager built on the Service class
 * and read from XML. It is kept in a field, so the setup runs once per handler instance. New
 * parameters are linked to the Service the base object refers to.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /////////////////////////////////////////////////////////
    // Class: SVCOPM_Parameters

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class SVCOPM_Parameters : ObjectRelationDataSet
    {
        /// <summary>
        /// Assigned on the first OnGetData call; once it is non-null, later loads skip the button
        /// setup.
        /// </summary>
        protected TechServiceManager mngr = null;
        protected string operClassName = "";

		public SVCOPM_Parameters()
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
                        // The combined class and stereotype name is parsed, filling className for
                        // the sub-stereotype lookup.
                        AlfaClass.ParseClassName(baseClassName, ref className);

                        ArtifactStereotypeArray artStArr = mngr.GetSubStereotypes(className);
                        AlfaStrArray _stereotypes = new AlfaStrArray();
                        string sStereotipeCaptions = "";
                        for (int i = 0; i < artStArr.Count; i++)
                        {
                            // Captions are joined with ", ", so Input and Output give a caption
                            // like "Create New Input, Output ...".
                            if (sStereotipeCaptions != "")
                                sStereotipeCaptions += ", ";

                            sStereotipeCaptions += Tr.TranslateMM(artStArr[i].Caption);
                            _stereotypes.Add(artStArr[i].Name);
                        }

                        // If the button is not found, the stereotype list is built but not
                        // applied.
                        AlfaButton btnCreate = anObject.FindButtonByName("CreateNewParameter");
                        if (btnCreate != null)
                        {
                            btnCreate.Stereotypes.Set(_stereotypes);
                            btnCreate.Caption = string.Format(SolTr.Translate("Create New {0} ..."), sStereotipeCaptions);
                        }
                    }
                }

                // The base data load runs on every call, after the one-time setup.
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
                // The base handler creates the instance first; the Service link is copied only
                // when the base object has one.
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
