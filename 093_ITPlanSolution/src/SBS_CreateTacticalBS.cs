/*
 * Creates tactical business support from strategic business support for one map state. Entry reads
 * the ITMap from the view's globals and builds dsBS. It holds the strategic support rows for this
 * instance's ITStrategy and the state's Object, named after their map X and Y objects. The list
 * control shows every row preselected. On a confirmed exit, each selected row becomes tactical
 * business support in the map's IT master plan, over the start and end dates of the Object. Rows
 * whose matching tactical support already exists are skipped.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SBS_CreateTacticalBS : AlfaExecutable
    {
        #region Fields ----------------------------------------------------------

        /// <summary>
        /// Taken from the view's "ITMap" global on entry and used again on exit for the master plan
        /// reference.
        /// </summary>
        protected ITMap map;
        /// <summary>
        /// Shared between PrepeareEditor, the list control and OnExitView. The user's selections
        /// made in the control are read back from these rows.
        /// </summary>
        protected AlfaDataSet dsBS;

        #endregion

        #region Constructors ----------------------------------------------------

        public SBS_CreateTacticalBS()
            : base()
        {
        }

        #endregion

        #region Methods ---------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                map = (ITMap)aView.Globals["ITMap"];
                if (map == null)
                    throw new Exception(Tr.Translate("Cannot find the global variable ITMap."));

                PrepeareEditor(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBusinessSupport(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();
                // Every row starts selected, so by default all listed strategic supports are
                // converted.
                for (int i = 0; i < dsBS.Count; i++)
                    dsBS.Select(i, true);

                aCtrl.DataSet = dsBS;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                AlfaRefArray refArray = new AlfaRefArray();

                for (int i = 0; i < dsBS.Count; i++)
                {
                    if (dsBS[i].IsSelected)
                        refArray.Add(dsBS[i].Reference);
                }

                // Reads the strategic rows again by reference to get Object, XObject, YObject and
                // Aspects, which were removed from dsBS.
                AlfaDataSet ds = Cntx.GetDataSet(refArray, "Object,XObject,YObject,Aspects", "");

                if (ds.Count == 0)
                    // No instances selected
                    return;

                AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                AlfaReference ITP_ref = Cntx.GetRefValue(map.MapRef, "ITMasterPlan");

                // Without an Object or a master plan there is nothing to attach the tactical
                // support to, so exit does nothing.
                if (objRef.IsEmpty || ITP_ref.IsEmpty)
                    return;

                AlfaDataSet objDS = Cntx.GetDataSet(objRef, "StartDate,EndDate", "");
                if (objDS.Count == 0)
                    return;

                DateTime start = objDS.GetDate(0, "StartDate");
                DateTime end = objDS.GetDate(0, "EndDate");

                // DateTime.MinValue marks an unset date. Both dates are needed because every
                // created support uses them.
                if (start == DateTime.MinValue || end == DateTime.MinValue)
                    throw new AlfaSolutionException(SolTr.Translate("The start date/end date of the business support provider has not been defined."));

                // Takes a transaction lock named after the business support lock string and the
                // object reference before anything is created.
                Cntx.SetTrLock(BusinessSupportManager.TBSLockString + " " + objRef);

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference strRef = ds[i].Reference;
                    AlfaReference XObject = ds.GetReference(i, "XObject");
                    AlfaReference YObject = ds.GetReference(i, "YObject");
                    AlfaRefArray aspectsRA = ds.GetRefArray(i, "Aspects");

                    // The existence check uses the master plan, object, X/Y objects, dates and
                    // aspects. Reopening and confirming again does not duplicate entries that
                    // match on all of these.
                    if (!BusinessSupportManager.BusinessSupportExists(Cntx, "TacticalBusinessSupport", ITP_ref, objRef, XObject, YObject, start, end, aspectsRA))
                        BusinessSupportManager.CreateTacticalBusinessSupportFromStrategy(Cntx, strRef, ITP_ref, start, end);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region Private ------------------------------------------------------

        private void PrepeareEditor(IAlfaView aView)
        {
            AlfaReference thisRef = aView.BaseReference;

            // The map's state row for this instance supplies the current Object. If the instance
            // is not on the map, dsBS is left unassigned.
            int irow = map.States.Rows.IndexOf(thisRef);
            if (irow == -1)
                return;

            AlfaReference curStrategy = map.States.GetReference(irow, "Object");

            AlfaReference stratRef = Cntx.GetRefValue(thisRef, "ITStrategy");

            AlfaSql sql = new AlfaSql("StrategicBusinessSupport", "Object,XObject,YObject");
            // Both conditions must hold: the row's ITStrategy contains this instance's strategy,
            // and its Object contains the state's Object.
            sql.Where = "(AND " +
                        "ITStrategy Contains '" + stratRef + "' " +
                        "Object Contains '" + curStrategy + "')";
            dsBS = Cntx.GetDataSet(sql);
            // Name is inserted as column 0 so it remains the only visible column after the
            // reference columns are removed below.
            dsBS.InsertColumn(0, "Name", AlfaValueType.String, false);

            // Iterates backwards so RemoveAt does not shift rows that have not been visited yet.
            for (int i = dsBS.Count - 1; i >= 0; i--)
            {
                AlfaReference xRef = dsBS.GetReference(i, "XObject");
                AlfaReference yRef = dsBS.GetReference(i, "YObject");

                int iu = map.XObjects.Rows.IndexOf(xRef);
                int iv = map.YObjects.Rows.IndexOf(yRef);
                // Rows whose X or Y object is not shown on the map are dropped.
                if ((iu == -1) || (iv == -1))
                {
                    dsBS.Rows.RemoveAt(i);
                    continue;
                }

                string name = map.XObjects.GetRefImage(iu).Image;
                // The label joins both images with " - ". For example, X image "Sales" and Y image
                // "CRM" give "Sales - CRM".
                name = name + " - " + map.YObjects.GetRefImage(iv).Image;

                dsBS.PutValue(i, "Name", name);
            }

            // The reference columns are no longer needed for display. OnExitView reads them again
            // from the row references.
            dsBS.RemoveColumns("Object,XObject,YObject");
        }
        #endregion End Private
    }
}
