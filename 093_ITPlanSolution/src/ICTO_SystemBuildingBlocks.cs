/*
 * Controls what may be attached to the object in BaseReference, and which buttons appear for it,
 * using an ArtifactStereotype that the ICTObjectManager looks up for that object. OnGetData reads
 * the definition, creates the shared manager on first use, fetches the stereotype and passes it to
 * EnableButtons. OnAddInstance asks the same manager for the stereotype, checks each dropped
 * instance's class against the allowed artifacts and writes the base reference into the instance's
 * ICTObject property. The manager is only created in OnGetData, so adding relies on a data fetch
 * having run first on the same handler instance. Exceptions in both handlers are stored in the
 * presentation object's error state rather than propagated.
 */
using System;
using QuanoLix;
using AlfaCore;
using PH = PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_SystemBuildingBlocks : ObjectRelationDataSet
    {
        #region Construction
        public ICTO_SystemBuildingBlocks()
        {
        }
        #endregion

        #region Fields
        /// <summary>
        /// Created lazily by the first OnGetData and reused afterwards; OnAddInstance reads it
        /// without creating it, so it is still null if no data fetch has run on this instance.
        /// </summary>
        private ICTObjectManager mngr;
        #endregion

        #region Methods
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PH.AlfaPresentationDataSet anObject)
        {
            try
            {
                base.OnGetData(anObject);
                if (mngr == null)
                    mngr = new ICTObjectManager(Cntx);

                ReadDefinition(anObject);
                //
                //Buttons Settings
                //
                ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);

                // A null stereotype makes EnableButtons return at once, leaving every button
                // unchanged.
                EnableButtons(anObject, aSt);
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }


        /// <summary>
        /// Loads the instances named in anInfo.RefBlock for update, drops those that no longer
        /// resolve, and points each remaining one at this object through its ICTObject property.
        /// </summary>
        public override void OnAddInstance(PH.AlfaPresentationObject anObject, PH.AlfaActionInfo anInfo)
        {
            try
            {
                ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);

                // With a stereotype, the loop throws on the first instance whose
                // class-and-stereotype name is not allowed; PutValue has already been called on
                // the instances before it. Without a stereotype, every valid instance is linked
                // with no class check.
                if (aSt != null)
                {
                    //
                    //create an instance reference array based on the adding references in the action info parameter
                    //
                    AlfaInstRefArray iras = new AlfaInstRefArray(anInfo.RefBlock);
                    //
                    //load instances 
                    //
                    Cntx.ModelSource.GetInstancesForUpdate(iras);
                    //
                    //remove invalid (non existing, ...) instances from the instance reference array
                    //
                    iras.RemoveNullInstances();
                    //
                    //go through all valid instances in the instance reference array
                    //
                    for (int i = 0; i < iras.Count; i++)
                    {
                        //
                        //what class are we going to add?
                        //
                        string cls = iras[i].Instance.ClassAndStereotypeName;
                        //
                        //is the class allowed based on the ArtifactStereotype allowed arifact list?
                        //
                        if (!aSt.IsArtifactAllowed(cls))
                        {
                            //
                            //exception if an illegal artifact is added
                            //
                            throw new AlfaSolutionException(
                                string.Format(SolTr.Translate("Cannot add {0} to {1}"), cls, aSt.Name));
                        };
                        //
                        //put the value 
                        //
                        iras[i].Instance.PutValue("ICTObject", anObject.BaseReference);
                    }
                }
                else
                {
                    //
                    //create an instance reference array based on the adding references in the action info parameter
                    //
                    AlfaInstRefArray iras = new AlfaInstRefArray(anInfo.RefBlock);
                    //
                    //load instances 
                    //
                    Cntx.ModelSource.GetInstancesForUpdate(iras);
                    //
                    //remove invalid (non existing, ...) instances from the instance reference array
                    //
                    iras.RemoveNullInstances();
                    //
                    //go through all valid instances in the instance reference array
                    //
                    for (int i = 0; i < iras.Count; i++)
                    {
                        //
                        //put the value 
                        //
                        iras[i].Instance.PutValue("ICTObject", anObject.BaseReference);
                    }
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }


        /// <summary>
        /// Create, Delete and Edit appear only when vx.ClassName is in the stereotype's
        /// CreateClasses list and also matches an allowed artifact. AddObject needs only the match.
        /// &amp;New is shown only if at least one of its menu items is visible and not captioned
        /// "-".
        /// </summary>
        protected virtual void EnableButtons(PH.AlfaPresentationObject anObject, ArtifactStereotype aSt)
        {
            if (aSt == null)
                return;

            if (vx == null)
                return;

            AlfaButton ab = null;
            bool bAllowedClass = false;
            bool bCreateClass = false;

            // names0 collects stereotype names used as button filters, names1 collects the
            // captions that are joined with "/" into button text.
            AlfaStrArray names0 = new AlfaStrArray();
            AlfaStrArray names1 = new AlfaStrArray();

            if (aSt.GetStrArrayProperty("CreateClasses").Contains(vx.ClassName))
                bCreateClass = true;

            //
            //1. step - search in the list of allowed artifacts
            //
            for (int i = 0; i < aSt.AllowedArifacts.Count; i++)
            {
                // Each allowed entry is "Class" or "Class:Stereotype", so the split gives one or
                // two parts; "Server:Virtual" gives ["Server", "Virtual"].
                AlfaStrArray classNameSt = new AlfaStrArray(aSt.AllowedArifacts[i], ':');
                //class exist?
                AlfaClass cls = Cntx.FindClassByName(classNameSt[0]);

                // Entries naming a class that cannot be found are skipped and add nothing to
                // either list.
                if (cls == null)
                    continue;

                // Several entries may name the same class with different stereotypes; each match
                // adds one caption, so two matches give a button text such as "Server/Virtual
                // Server".
                if (cls.Name.Equals(vx.ClassName))
                {
                    bAllowedClass = true;

                    // Only a two-part entry, on a class that has stereotypes and actually defines
                    // the named one, adds a stereotype filter and its caption; every other match
                    // falls back to the class caption with no filter.
                    if (classNameSt.Count == 2)
                    {
                        if (cls.HasStereotypes)
                        {
                            //
                            //search stereotype
                            //
                            AlfaStereotype sty = cls.Stereotypes.Find(classNameSt[1]);

                            if (sty != null)
                            {
                                names0.Adjoin(classNameSt[1]);
                                names1.Adjoin(Tr.TranslateMM(sty.Caption));
                            }
                            else
                            {
                                names1.Adjoin(Tr.TranslateMM(cls.Caption));
                            }
                        }
                        else
                        {
                            names1.Adjoin(Tr.TranslateMM(cls.Caption));
                        }

                    }
                    else
                    {
                        names1.Adjoin(Tr.TranslateMM(cls.Caption));
                    }
                }
            }

            //
            //Create a new Object...
            //
            ab = anObject.FindButtonByName("CreateObject");

            if (ab != null)
            {
                ab.Caption = string.Format(
                    SolTr.Translate("Create New {0}..."), names1.ToString("/"));

                ab.Visible = (bCreateClass & bAllowedClass);
                // names0 stays empty when no matched entry named an existing stereotype.
                ab.Stereotypes.Set(names0);
            }
            //
            //Delete 
            //
            ab = anObject.FindButtonByName("Delete");
            if (ab != null)
            {
                ab.Visible = (bCreateClass & bAllowedClass);
            }
            //
            //Edit 
            //
            ab = anObject.FindButtonByName("Edit");
            if (ab != null)
            {
                ab.Visible = (bCreateClass & bAllowedClass);
            }
            //
            //Add Existing Object
            //
            ab = anObject.FindButtonByName("AddObject");

            if (ab != null)
            {
                ab.Caption = string.Format(
                    SolTr.Translate("Add Existing {0} to {1}..."),
                    names1.ToString("/"), Tr.TranslateMM(aSt.Caption));
                ab.Stereotypes.Set(names0);
                // Unlike creation, adding existing objects does not depend on CreateClasses.
                ab.Visible = bAllowedClass;
            }
            //
            //New menu is only visible if it holds a visible entry
            //
            ab = anObject.FindButtonByName("&New");

            if (ab != null)
            {
                bool bVisibleItem = false;
                for (int i = 0; i < ab.MenuItems.Count; i++)
                {
                    // Entries captioned "-" do not count, so a menu whose only visible entries are
                    // "-" is hidden.
                    if (ab.MenuItems[i].Visible && !ab.MenuItems[i].Caption.Equals("-"))
                    {
                        bVisibleItem = true;
                        break;
                    }
                }
                ab.Visible = bVisibleItem;
            }
        }
        #endregion
    }
}
