/*
 * Lists the people assigned to the skill request given as the base reference, with person columns
 * followed by assigned-capacity columns. Below them it adds a highlighted line with the capacity
 * that is still unassigned. OnGetData must run first, because it stores the request's capacity
 * type and amount in fields that OnDuplicateInstance reads when a person is dropped in to create a
 * new assignment. OnExecuteAction sets or clears the request's CapacityPlanned flag.
 */
using ITPlanSolution;
using System;
using AlfaCore;
using QuanoLix;
using System.Drawing;
using System.Collections;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SKLR_AssignedCapacity : ObjectRelationDataSet {
    #region Public Methods
        public SKLR_AssignedCapacity() { 
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject) { try { 
            ((PrideRen.PageableDataSetBasedPO)anObject).DataSet = null;
            // The request's Type and Count are kept in fields for the remaining-capacity line and
            // for OnDuplicateInstance.
            capacityType = Cntx.GetStrValue(anObject.BaseReference, "Type");
            capacity = Cntx.GetRealValue(anObject.BaseReference, "Count");
            ReadDefinition(anObject);
            
            string propList = vx.GetClassShowProps("SkillRequestAssignedCapacity");
            
            AlfaStrArray personProps = new AlfaStrArray(vx.GetClassShowProps("Person"), ',');
            personProps.AddPrefix("Person.");
            // This copy is taken before the assigned-capacity columns are appended, so it holds
            // only the Person columns and is passed as the query's third argument.
            AlfaStrArray realPersonProps = new AlfaStrArray(personProps);
            AlfaStrArray myAssCapProps = new AlfaStrArray(propList, ',');
            myAssCapProps.AddPrefix("SkillRequestAssignedCapacity.");
            personProps.Add(myAssCapProps);
            
            AlfaSql allCapSql = new AlfaSql("SkillRequestAssignedCapacity", personProps.ToCommaString(), realPersonProps.ToCommaString());
            allCapSql.Where = "SkillRequestAssignedCapacity.SkillRequest = " + anObject.BaseReference.ToSqlString();
            allCapSql.Join = "INNERJOIN Person ON SkillRequestAssignedCapacity.Person = Person.REFSTR";
            
            AlfaDataSet allCapDs = Cntx.GetDataSet(allCapSql);
            if (allCapDs == null) {
                return;
            }
            allCapDs.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
            
            AlfaClass mycapClass = Cntx.FindClassByName("SkillRequestAssignedCapacity");
            AlfaClass personClass = Cntx.FindClassByName("Person");
            
            for (int i = 0; i < allCapDs.Columns.Count; i++) {
                // Column names have the form Person.X or SkillRequestAssignedCapacity.X, and the
                // prefix picks the class whose property caption and default width are used.
                // Columns without exactly one dot, or whose property is not found, get no caption
                // info.
                AlfaStrArray arr = new AlfaStrArray(allCapDs.Columns[i], '.');
                if (arr.Count == 2) {
                    AlfaClass theClass = mycapClass;   
                    if (arr[0].Equals("Person")) {
                        theClass = personClass;
                    }
                    AlfaProperty prop = theClass.GetProperty(arr[1]);
                    if (prop != null) {
                        int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                        allCapDs.Info.CreateColInfo(Cntx.GetPropertyCaption(theClass, prop, true), i, width);   
                    }
                }
            }
                    
            int iCapacityColumnIndex = allCapDs.GetColIndex("SkillRequestAssignedCapacity.Count");
            double fAssigned = 0;
            // Sums the assigned amounts, skipping empty cells read as double.MinValue.
            for (int i = 0; i < allCapDs.Count; i++) {
                double? capCount = allCapDs[i].GetReal(iCapacityColumnIndex);
                if (capCount != double.MinValue) {
                    fAssigned += (double)capCount;
                }
            }
            // The remaining line is added only when the request has a Count. For example, a
            // capacity of 10 with assignments of 3 and 4.5 gives a remaining value of 2.5.
            if(capacity != double.MinValue) {
                Hashtable types = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
                // A capacity type missing from the hash yields null from the Hashtable, which
                // concatenates as an empty string inside the parentheses.
                string lineCaption = SolTr.Translate("Remaining Capacity") + " (" + types[capacityType] + ")";
                double fRemainingCap = capacity - fAssigned;
                allCapDs.AddEmptyRow();//a dummy line beacuse NameBaseWidgetEditHost.Layout subtracts 2 children heights from widget height no matter they exist or not
                AlfaDataSetRow row2 = allCapDs.AddEmptyRow();
                // The caption goes into the Person.Name column and the remaining amount into the
                // Count column, so the line reads as a summary under the assignments.
                allCapDs.SetValue(row2, "Person.Name" , lineCaption);
                row2[iCapacityColumnIndex].Set(fRemainingCap);
                row2.CreateCellInfo(iCapacityColumnIndex).BgColor = Color.Bisque;
            }        
            ((PrideRen.PageableDataSetBasedPO)anObject).DataSet = allCapDs;
        } catch (Exception ex) { ((PrideRen.AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { try {
            // Only SetPlanned and RevokePlanned are handled; any other action name does nothing.
            switch (anInfo.Name) {
                case "SetPlanned":
                    Cntx.GetInstanceForUpdate(anObject.BaseReference).PutValue("CapacityPlanned", true);
                    break;
                case "RevokePlanned":
                    Cntx.GetInstanceForUpdate(anObject.BaseReference).PutValue("CapacityPlanned", false);
                    break;
            }
        } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(
            PrideRen.AlfaPresentationObject anObject, 
            PrideRen.AlfaActionInfo anInfo, 
            AlfaReference aSrcRef) 
        {  
            try {
                // Other duplicate actions leave the new instance untouched.
                if (anInfo.Name == "AssignCapacity") {
                    anInfo.Instance.PutValue("SkillRequest", anObject.BaseReference);
                    anInfo.Instance.PutValue("Person", aSrcRef );
                    double fAmount = 1;
                    // For the man-days type the new assignment takes the full requested capacity;
                    // for any other type it starts at 1.
                    if (capacityType == SkillRequest.ManDaysType) {
                        fAmount = capacity;
                    }
                    anInfo.Instance.PutValue("Count", fAmount);
                }
            } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); }
        }
    #endregion

    #region Private Members
        /// <summary>
        /// Set by OnGetData and empty until the first load.
        /// </summary>
        private string capacityType = "";
        /// <summary>
        /// double.MinValue means no capacity has been read.
        /// </summary>
        private double capacity = double.MinValue;
    #endregion
    }
}
