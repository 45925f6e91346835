/*
 * Handles the list of components linked to an object through its AssignedComponents relation.
 * OnGetData chooses which local-component class to offer from the owner's class name and keeps it
 * in lcClassName. OnGetSelector reads that field when it builds the candidate list, so it depends
 * on OnGetData having run first on the same instance. Add and detach handlers create or remove
 * single AssignedComponents relations, and any failure is recorded in the object's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COML_Structure : ObjectRelationDataSet
    {
        /// <summary>
        /// Class queried for selector candidates; reset on every OnGetData call.
        /// </summary>
        string lcClassName = "LocalComponent";
    
        public COML_Structure()
        {}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            AlfaReference compRef = Cntx.GetRefValue(anObject.BaseReference, "Owner");
            // An owner whose class name starts with "Solution", for example "SolutionProject",
            // switches the selector to SolutionLocalComponent.
            if (Cntx.GetClassName(compRef).StartsWith("Solution"))
            {
                lcClassName = "SolutionLocalComponent";
            }
            else
            {
                lcClassName = "LocalComponent";
            }
            base.OnGetData(anObject);
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each reference in the block is related one at a time; if one fails, the loop
                // stops and the relations already added stay.
                for (int i = 0; i < anInfo.RefBlock.Count; i++) { Cntx.AddRelation(anObject.BaseReference, "AssignedComponents", anInfo.RefBlock[i]); }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the single reference in anInfo is removed.
                Cntx.RemoveRelation(anObject.BaseReference, "AssignedComponents", anInfo.Reference);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                AlfaReference rootOwnerRef = Cntx.GetRefValue(anObject.BaseReference, "Owner");

                // Only the AddSubComponent button gets a selector; for any other button the
                // selector info is left as it is.
                if (anInfo.Button.Name == "AddSubComponent")
                {
                    string stereo = ComponentManager.GetLocalComponentTechStereotype(Cntx);
                    AlfaSql s1 = new AlfaSql(lcClassName, "Name,Version", "Name,Version");
                    // Candidates are limited to components whose Owner contains the owner of the
                    // base object.
                    s1.Where = "Owner Contains '" + rootOwnerRef + "'";
                    if (stereo != "")
                    {
                        // With a stereotype, the owner filter is nested in an AND form, e.g. "(AND
                        // Stereotype = 'X' Owner Contains '…')".
                        s1.Where = "(AND Stereotype = '" + stereo + "' " + s1.Where + ")";
                    }
                    AlfaDataSet ds2 = Cntx.GetDataSet(s1);
                    ds2.JoinColumns("Name,Version", "Name", " v.");
                    if (ds != null)
                    {
                        // Runs backwards so RemoveAt does not shift rows not yet checked; rows
                        // already in the list are dropped.
                        for (int i=ds2.Count-1;i>=0;i--)
                        {
                            if (ds.Rows.IndexOf(ds2[i].Reference) != -1) { ds2.Rows.RemoveAt(i); }
                        }
                    }
                    // The thrown exception is caught below and shown through the error state.
                    if (AlfaDataSet.IsNullOrEmpty(ds2)) { throw new AlfaSolutionException(SolTr.Translate("There are no components to be added.")); }
                    ds2.Info = new AlfaDataSetInfo();
                    ds2.Info.CreateColInfo(SolTr.Translate("Local Component"), ds2.GetColIndex("Name"), 100);
                    anInfo.SelectorInfo.DataSet = ds2;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Local Component.");
                    // Both classes stay selectable whichever class was queried.
                    anInfo.SelectorInfo.SelectableClasses.Add("LocalComponent");
                    anInfo.SelectorInfo.SelectableClasses.Add("SolutionLocalComponent");
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }
}
