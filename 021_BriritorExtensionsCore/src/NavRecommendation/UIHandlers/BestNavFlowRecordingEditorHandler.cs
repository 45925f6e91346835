/*
 * Records a guided navigation flow from the user's tracked navigation. OnEnterView caches the
 * model source and the description control. OnGetPresentationData then loads the presentations
 * visited between the tracker's HappyNavBegin and HappyNavClose marks into a grid with an Include
 * checkbox per row. OnBeforeEdit and OnAfterEdit move the description through a text dialog. On
 * exit a name is required, and one transaction writes an ALFA_GUIDEDNAV_MODELS instance plus one
 * ALFA_GUIDEDNAV_MODELDETAILS instance for each included row. The handlers share state in fields,
 * so OnEnterView must run before OnGetPresentationData, and that must run before OnExitView.
 */
namespace Briritor.Extensions.Core.NavRecommendation.UIHandlers
{
    using Briritor.Extensions.Helpers;
    using QuanoLix;
    using AlfaCore;
    using ZendeLin;
    using PrideRen;

    [AlfaClass("EditorHandler")]
    public class BestNavFlowRecordingEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Set in OnEnterView and read by GetNavHappyRows, so it is null until the view has been
        /// entered.
        /// </summary>
        private AlfaModelSource _alfaModel;
        /// <summary>
        /// Found in OnEnterView; OnBeforeEdit reads its Data with a null-conditional, and
        /// OnAfterEdit writes the edited text back into it.
        /// </summary>
        private IAlfaControl _anCtrlDescrption;
        /// <summary>
        /// These strings serve as data set column names, as keys for GetBool and GetString in
        /// OnExitView, and, through Tr(), as header captions, so changing one changes all three
        /// uses.
        /// </summary>
        private string _sColPresName = "Presntation Name";
        private string _sColPresType = "Presentation Type";
        private string _sColNavSrcName = "Navigation Source Name ";
        private string _sColNavSrcType = "Navigation Source Type";
        private string _sColBaseObjectID = "BaseObject ID";
        private string _sColBaseObjectName = "BaseObject Name";
        private string _sColPresBaseClass = "Class Name";
        private string _sColStepInclude = "Include";
        /// <summary>
        /// Built in OnGetPresentationData and read again in OnExitView, where the user's Include
        /// ticks decide which rows become saved steps.
        /// </summary>
        private AlfaDataSet _dsSchemaColumn;
        private readonly string GuidedNavClass = "ALFA_GUIDEDNAV_MODELS";
        private readonly string GuidedNavDetails = "ALFA_GUIDEDNAV_MODELDETAILS";

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            _alfaModel = Cntx.ModelSource;
            _anCtrlDescrption = aView.FindControl("edtDescription");
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetNavigationFlowDetails(AlfaPresentationDataSet anObject)
        {
            _dsSchemaColumn = Cntx.CreateDataSet();

            // The AddColumn order fixes the positions: Include is 0, presentation name 1 and
            // presentation type 2. OnBeforeNavigate reads these positions by index.
            _dsSchemaColumn.AddColumn(_sColStepInclude, AlfaValueType.Boolean);
            _dsSchemaColumn.AddColumn(_sColPresName, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColPresType, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColNavSrcName, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColNavSrcType, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColBaseObjectID, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColBaseObjectName, AlfaValueType.String);
            _dsSchemaColumn.AddColumn(_sColPresBaseClass, AlfaValueType.String);

            int iColIdx_IncCol = _dsSchemaColumn.GetColIndex(_sColStepInclude);
            int iColIdx_PresName = _dsSchemaColumn.GetColIndex(_sColPresName);
            int iColIdx_PresType = _dsSchemaColumn.GetColIndex(_sColPresType);
            int iColIdx_NavSrcName = _dsSchemaColumn.GetColIndex(_sColNavSrcName);
            int iColIdx_NavSrcType = _dsSchemaColumn.GetColIndex(_sColNavSrcType);
            int iColIdx_BaseObjectID = _dsSchemaColumn.GetColIndex(_sColBaseObjectID);
            int iColIdx_BaseObjectName = _dsSchemaColumn.GetColIndex(_sColBaseObjectName);
            int iColIdx_BaseObjectClass = _dsSchemaColumn.GetColIndex(_sColPresBaseClass);

            _dsSchemaColumn.Info = new AlfaDataSetInfo();
            _dsSchemaColumn.Info.CreateColInfo(_sColStepInclude.Tr(), iColIdx_IncCol, 30, false);
            _dsSchemaColumn.Info.CreateColInfo(_sColPresName.Tr(), iColIdx_PresName, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColPresType.Tr(), iColIdx_PresType, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColNavSrcName.Tr(), iColIdx_NavSrcName, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColNavSrcType.Tr(), iColIdx_NavSrcType, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColBaseObjectID.Tr(), iColIdx_BaseObjectID, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColBaseObjectName.Tr(), iColIdx_BaseObjectName, 30);
            _dsSchemaColumn.Info.CreateColInfo(_sColPresBaseClass.Tr(), iColIdx_BaseObjectClass, 30);

            // On an empty or missing result the method returns without assigning anObject.DataSet.
            // _dsSchemaColumn still holds the empty grid, so OnExitView would then save a flow
            // with no steps.
            AlfaDataSet dsNavRows = GetNavHappyRows();
            if (dsNavRows == null || dsNavRows.Rows == null || dsNavRows.Rows.Count <= 0)
                return;

            for (int i = 0; i < dsNavRows.Rows.Count; i++)
            {
                // Each tracking row becomes one grid row whose Include cell is left for the user
                // to tick, and whose reference is the tracking record's REFSTR.
                var anRow = _dsSchemaColumn.AddEmptyRow();
                anRow.Values[iColIdx_PresName].Set(dsNavRows.GetString(i, "PRESENTATION_NAME"));
                anRow.Values[iColIdx_PresType].Set(dsNavRows.GetString(i, "PRESENTATION_TYPE"));
                anRow.Values[iColIdx_NavSrcName].Set(dsNavRows.GetString(i, "NAVIGATION_SOURCE_NAME"));
                anRow.Values[iColIdx_NavSrcType].Set(dsNavRows.GetString(i, "NAVIGATION_SOURCE_TYPE"));
                anRow.Values[iColIdx_BaseObjectID].Set(dsNavRows.GetString(i, "BASEOBJECT_ID"));
                anRow.Values[iColIdx_BaseObjectName].Set(dsNavRows.GetString(i, "BASEOBJECT_NAME"));
                anRow.Values[iColIdx_BaseObjectClass].Set(dsNavRows.GetString(i, "BASEOBJECT_CLASS"));
                anRow.Reference = dsNavRows.GetReference(i, "REFSTR");
            }

            anObject.DataSet = _dsSchemaColumn;
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The edit action gets a temporary instance of class "CntxDummy". The current
            // description travels to the dialog in Globals under "_showText", wrapped in a DlgData
            // captioned "Description".
            anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
            anObject.Globals["_showText"] = new PropGridTextEditorHandler.DlgData("Description", _anCtrlDescrption?.Data);
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // Reads back the same "_showText" entry that OnBeforeEdit stored, so the two keys must
            // stay identical; the dialog's Text replaces the description control's data.
            var dlgData = (PropGridTextEditorHandler.DlgData)anObject.Globals["_showText"];
            _anCtrlDescrption.Data = dlgData.Text;
        }

        [AlfaMethod("EditorHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaDataSet dsList = ((AlfaPresentationDataSet)anObject).DataSet;
            // Only the first selected row is considered when several are selected.
            int iSelRow = dsList.SelectedIndexes[0];
            // Column 2 holds the presentation type and column 1 the presentation name, so these
            // column positions must match the AddColumn order above.
            if (!string.Equals(dsList[iSelRow].GetString(2, true), "BusinessFunction"))
            {
                // string.Equals here is an ordinal, case-sensitive comparison, so any type other
                // than exactly "BusinessFunction" cancels navigation.
                anInfo.NextOperation = ButtonOperation.NoOperation;
                return;
            }

            string sExplorerName = dsList[iSelRow].GetString(1, true);
            // The presentation name becomes the explorer view name; for example, a name of
            // "Orders" opens "Explorer:Orders".
            anInfo.View = "Explorer:" + sExplorerName;
            anInfo.NextOperation = ButtonOperation.OpenView;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void DataClusterSubmitClick(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Name and description are read straight from the controls on exit, so text set
            // through the description dialog is included.
            var sGudNavName = aView.FindControl("edtName").Data;
            var sGudNavDes = aView.FindControl("edtDescription").Data;

            // A blank or whitespace-only name sets the view's error state and returns before any
            // transaction is started, so nothing is written.
            if (string.IsNullOrWhiteSpace(sGudNavName))
            {
                bRes = false;
                string errMsg = ExtensionsTr.Translate("Enter Navigation Flow Name to proceed.", true);
                aView.ErrorState.SetError(errMsg);
                aView.ErrorState.Error = AppError.Error;
                return;
            }

            bool bCommit = false;
            try
            {
                // The flow record and all its step records are created inside this one
                // transaction.
                Cntx.StartTransaction();
                AlfaInstance anGudNavInst = Cntx.CreateInstance(GuidedNavClass);

                anGudNavInst.PutValue("NAME", sGudNavName);
                anGudNavInst.PutValue("DESCRIPTION", sGudNavDes);

                // The first included step stores an empty STEPREF; each later one stores the
                // reference of the previous included step, which chains the steps in grid order.
                // For example, if rows 0 and 2 are ticked, the step for row 2 points to the step
                // for row 0, and the unticked row 1 leaves no gap in the chain.
                var anLastStepRef = AlfaReference.Empty;
                for (int i = 0; i < _dsSchemaColumn.Rows.Count; i++)
                {
                    bool bStepInc = _dsSchemaColumn.GetBool(i, _sColStepInclude);
                    if (bStepInc)
                    {
                        AlfaInstance anGudNavStepsInst = Cntx.CreateInstance(GuidedNavDetails);
                        anGudNavStepsInst.PutValue("STEPREF", anLastStepRef);
                        // PARENT links each step to the flow record; the step diagram selects
                        // details by this column.
                        anGudNavStepsInst.PutValue("PARENT", anGudNavInst.Reference);

                        anGudNavStepsInst.PutValue("PRESENTATION_TYPE", _dsSchemaColumn.GetString(i, _sColPresType));
                        anGudNavStepsInst.PutValue("PRESENTATION_NAME", _dsSchemaColumn.GetString(i, _sColPresName));
                        anGudNavStepsInst.PutValue("BASEOBJECT_ID", _dsSchemaColumn.GetString(i, _sColBaseObjectID));
                        anGudNavStepsInst.PutValue("BASEOBJECT_NAME", _dsSchemaColumn.GetString(i, _sColBaseObjectName));
                        anGudNavStepsInst.PutValue("BASEOBJECT_CLASS", _dsSchemaColumn.GetString(i, _sColPresBaseClass));
                        anLastStepRef = anGudNavStepsInst.Reference;
                    }
                }
                // If any CreateInstance or PutValue throws, bCommit stays false, the finally block
                // ends the transaction without committing, and the exception propagates.
                bCommit = true;
            }
            finally
            {
                // The transaction is committed only when every step was saved without throwing.
                Cntx.EndTransaction(bCommit);
            }
        }


        /// <summary>
        /// Returns null when there is no activity tracker, when either HappyNavBegin or
        /// HappyNavClose is null or empty, or when both marks point to the same instance.
        /// </summary>
        private AlfaDataSet GetNavHappyRows()
        {
            AlfaDataSet ds = null;
            var anTracker = _alfaModel.UserActivityTracking;
            if (anTracker == null)
                return ds;

            // no happy navigation or only one
            if (AlfaReference.IsNullOrEmpty(anTracker.HappyNavBegin)
                || AlfaReference.IsNullOrEmpty(anTracker.HappyNavClose)
                || anTracker.HappyNavBegin.InstanceId == anTracker.HappyNavClose.InstanceId)
                return ds;

            // The innermost query takes the navigation source track ids of tracking records whose
            // ALFA_INSTID lies between the two marks, inclusive. The middle query groups them into
            // distinct values. The outer query returns the tracking records whose TRACK_ID is one
            // of those sources, in ascending ALFA_INSTID order. For example, records 10 to 14 with
            // sources A, A and B return the records tracked as A and B.
            string sql = "Select REFSTR, PRESENTATION_NAME, PRESENTATION_TYPE, NAVIGATION_SOURCE_TRACKID, BASEOBJECT_CLASS, NAVIGATION_SOURCE_TYPE, NAVIGATION_SOURCE_NAME, BASEOBJECT_ID, BASEOBJECT_NAME " +
                         "from ALFA_PRES_USAGE_TRACKING where TRACK_ID in " +
                         "(Select NAVIGATION_SOURCE_TRACKID from ALFA_PRES_USAGE_TRACKING " +
                         " where NAVIGATION_SOURCE_TRACKID in " +
                         " (Select NAVIGATION_SOURCE_TRACKID from ALFA_PRES_USAGE_TRACKING where " +
                         $"  ALFA_INSTID >= {anTracker.HappyNavBegin.InstanceId}  " +
                         $"  and ALFA_INSTID <= {anTracker.HappyNavClose.InstanceId}) " +
                         "group by NAVIGATION_SOURCE_TRACKID) order by ALFA_INSTID asc";

            ds = _alfaModel.GetDataSetSql(sql);

            return ds;
        }
    }
}
