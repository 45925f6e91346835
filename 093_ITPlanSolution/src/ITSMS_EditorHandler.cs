/*
 * Edits records whose Object property points to an ICTObject, Application or virtual object. On
 * entry it takes the Name from a linked non-virtual object and locks or hides the Name control,
 * relabels the X and Y object editors by their class, and for new TacticalBusinessSupport
 * instances copies and defaults the start and end dates. The dropdown callback lists the ICTObject
 * together with its applications. On exit with bRes true it checks the dates, writes the Name back
 * to a virtual object and validates Tactical and Strategic supports. When Object differs from the
 * oldRef captured on entry, it also clears BusinessServices.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ITSMS_EditorHandler : BSUPPORT_EditorHandler
    {
        #region Fields

        /// <summary>
        /// Object reference captured in OnEnterView. OnExitView compares the current Object with it
        /// to detect a change, and an empty value disables that comparison.
        /// </summary>
        private AlfaReference oldRef = AlfaReference.Empty;

        #endregion Fields

        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                PrepareStatusInfo(aView);

                AlfaReference platformElemRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                oldRef = platformElemRef;
                IAlfaControl nameCtrl = aView.FindControlByProperty("Name");
                IAlfaControl objCtrl = aView.FindControlByProperty("Object");
                if (Cntx.GetClassName(platformElemRef) != "ICTObjectVirtual")
                {
                    // there is a related ICTObject -> disable naming for Name and Version
                    AlfaDataSet dsNameVersion = Cntx.GetDataSet(platformElemRef, "Name,Version", "");
                    // The Name is rebuilt from the linked object's Name and Version joined with "
                    // v.", for example "Server" and "2" giving "Server v.2".
                    if (dsNameVersion.Count > 0)
                        Cntx.PutValue(aView.BaseReference, "Name", dsNameVersion.GetCombinedString(0, "Name,Version", " v.", true));
                    if (objCtrl != null)
                    {
                        // ObjectCtrl is visible -> hide Name and Version
                        if (nameCtrl != null)
                            nameCtrl.Visible = false;
                    }
                    else
                    {
                        // only Name and Version are shown -> disable editing Name
                        if (nameCtrl != null)
                            nameCtrl.Enabled = false;
                    }
                }
                else if (objCtrl != null)
                    objCtrl.Visible = false; // hide object control if instance of ICTObjectVirtual
                // The variable is reused for edtXObject below. Captions change only when the
                // referenced object has the specific class tested.
                IAlfaControl edtYObjectControl = aView.FindControl("edtYObject");
                if (edtYObjectControl != null)
                {
                    AlfaReference YObject = Cntx.GetRefValue(aView.BaseReference, "YObject");
                    if (Cntx.GetClassName(YObject) == "MarketProduct")
                        edtYObjectControl.Caption = "Supported Market Product";
                }
                edtYObjectControl = aView.FindControl("edtXObject");
                if (edtYObjectControl != null)
                {
                    AlfaReference YObject = Cntx.GetRefValue(aView.BaseReference, "XObject");
                    if (Cntx.GetClassName(YObject) == "Domain")
                        edtYObjectControl.Caption = "Supported Domain";
                }
                //Only fill when create new instance and not from Business Support

                if (Cntx.IsInstanceNew(aView.BaseReference) && !platformElemRef.IsEmpty && Cntx.GetClassName(aView.BaseReference) == "TacticalBusinessSupport")
                {
                    // Dates come from the linked object first. A missing start becomes today, and
                    // a missing end or one earlier than the start becomes the start plus five
                    // years.
                    Cntx.CopyInstance(platformElemRef, aView.BaseReference, "StartDate,EndDate");
                    DateTime dtStartDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                    if (dtStartDate == DateTime.MinValue)
                    {
                        dtStartDate = DateTime.Today;
                        Cntx.PutValue(aView.BaseReference, "StartDate", dtStartDate);
                    }
                    DateTime dtEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");

                    if (dtEndDate == DateTime.MinValue || dtEndDate < dtStartDate)
                    {
                        dtEndDate = dtStartDate.AddYears(5);
                        Cntx.PutValue(aView.BaseReference, "EndDate", dtEndDate);
                    }
                }
            }
            catch (Exception exc) { aView.ErrorState.Set(exc); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")] // general handling of getting data -> get objects for dropdown
        public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference platformElemRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                if (platformElemRef.IsEmpty)
                    return;
                string className = Cntx.GetClassName(platformElemRef);
                AlfaRefArray refs = new AlfaRefArray();
                // Only ICTObject and Application get a list. An ICTObject is listed first,
                // followed by the applications that reference it. An Application with an ICTObject
                // gets that ICTObject, its sibling applications and itself. Any other class leaves
                // refs empty, and the control's data set is left unchanged.
                switch (className)
                {
                    case "ICTObject":
                        {
                            // add applications with this ICTObject
                            refs = Cntx.GetDataSet(new AlfaSql("Application", "Name,Version", "Name,Version") { Where = $"ICTObject CONTAINS '{platformElemRef}'" }).GetRowsReferences();
                            refs.Insert(0, platformElemRef); // ICTObject at first place
                        }
                        break;
                    case "Application":
                        {
                            // add ICTObject if available
                            AlfaReference ictObject = Cntx.GetRefValue(platformElemRef, "ICTObject");
                            if (!ictObject.IsEmpty)
                            {
                                // add related applications
                                refs = Cntx.GetDataSet(new AlfaSql("Application", "Name,Version", "Name,Version") { Where = $"ICTObject CONTAINS '{ictObject}'" }).GetRowsReferences();
                                refs.Insert(0, ictObject); // ICTObject at first place
                                refs.Adjoin(platformElemRef); // also add selected application to ensure it is there
                            }
                            else // no ICTObject -> listbox with only application
                                refs.Add(platformElemRef);
                        }
                        break;
                }
                if (refs.Count == 0)
                    return;
                // The dropdown rows show class name, Name and Version.
                aCtrl.DataSet = Cntx.GetDataSet(refs, "<ClassName>,Name,Version", "");
                // select the object for which the edit form was entered
                aCtrl.DataSet.Select(platformElemRef, true);
            }
            catch (Exception exc) { aView.ErrorState.Set(exc); }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Every check below runs only when bRes is true.
            if (!bRes)
                return;
            try
            {
                CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");

                var curRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                string className = Cntx.GetClassName(curRef);
                string strClass = Cntx.GetClassName(aView.BaseReference);
                // For a virtual object, the Name typed on this form is written to the object
                // itself.
                if (className == "ICTObjectVirtual")
                {
                    string aVal = Cntx.GetStrValue(aView.BaseReference, "Name");

                    AlfaInstance editInst = Cntx.GetInstanceForUpdate(curRef);
                    if (editInst != null)
                        editInst.PutValue("Name", aVal);
                }
                if (strClass == "TacticalBusinessSupport")
                    BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);
                if (strClass.Equals("StrategicBusinessSupport"))
                    BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);

                // A changed Object removes every BusinessServices relation before the instance is
                // updated. A record whose Object was empty on entry skips this.
                if (!oldRef.IsEmpty && !curRef.Equals(oldRef))
                {
                    var bs = Cntx.GetRefArrayValue(aView.BaseReference, "BusinessServices");
                    for (int i = 0; i < bs.Count; i++)
                    {
                        Cntx.RemoveRelation(aView.BaseReference, "BusinessServices", bs[i]);
                    }
                    Cntx.ModelSource.UpdateInstanceMandate(aView.BaseReference);
                }
            }
            catch (Exception exc) { aView.ErrorState.Set(exc); }
        }

        #endregion Methods
    }
}
