/*
 * Lists the dashboards that match the context of the presentation object's base reference, with
 * each dashboard's connection name taken from a left join, and then sets which command buttons
 * apply. OnGetData creates a new data manager on each call, so group membership is reloaded on
 * every fetch. The filter uses class-qualified property names because the query spans two classes.
 * New is shown only in the own-dashboards context, while Copy and Delete are enabled there and in
 * the jointly managed context.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DVEXPD_DashboardsPresObjHandler : AlfaExecutable
    {
        private const string ConnectionClassName = "BriritorLocalDatasetsConnection";
        private const string NamePropName = "Name";
        private const string ConnectionPropName = "Connection";

        /// <summary>
        /// Each entry is prefixed with the dashboard class name when the column list is built.
        /// </summary>
        private static readonly string[] _dahsboardShowProps = new string[]
        {
            $"{NamePropName}",
            "ID",
            "Status",
            $"{ConnectionPropName}",
            "LAST_UPDATE"
        };

        /// <summary>
        /// Assigned at the start of OnGetData; ComposeWhenClause reads it, so it must be created
        /// before the SQL is built.
        /// </summary>
        private DEVEXDBD_DataManager? _dataManager;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            _dataManager = new DEVEXDBD_DataManager(Cntx);

            PersonManager.GetCurrentPerson(Cntx);

            // Gives the five dashboard columns, each as the dashboard class name, a dot and the
            // property, followed by the connection class's Name.
            string strDashboardTableColumns = string.Join(",", _dahsboardShowProps.Select(p => DEVEXDBD_DataManager.DashboardClassName + "." + p))
                + "," + ConnectionClassName + "." + NamePropName;
            // The left join keeps dashboards whose Connection has no matching connection row.
            AlfaSql sql = new(DEVEXDBD_DataManager.DashboardClassName, strDashboardTableColumns, DEVEXDBD_DataManager.DashboardClassName + "." + NamePropName)
            {
                Where = ComposeWhenClause(anObject.BaseReference),
                Join = $"LEFTJOIN "
                    + $"{ConnectionClassName} ON {ConnectionClassName}.REFSTR"
                    + $" = {DEVEXDBD_DataManager.DashboardClassName}.Connection"
            };

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            AlfaDataSetInfo info = ds.Info = new AlfaDataSetInfo();
            info.CreateColInfo(SolTr.Translate(NamePropName), ds.GetColIndex($"{DEVEXDBD_DataManager.DashboardClassName}.{NamePropName}"));
            info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex($"{DEVEXDBD_DataManager.DashboardClassName}.ID"));
            info.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex($"{DEVEXDBD_DataManager.DashboardClassName}.Status"));
            // Shows the joined connection's Name, not the dashboard's raw Connection reference.
            info.CreateColInfo(SolTr.Translate(ConnectionPropName), ds.GetColIndex($"{ConnectionClassName}.{NamePropName}"));
            info.CreateColInfo(SolTr.Translate("Last Update Date"), ds.GetColIndex($"{DEVEXDBD_DataManager.DashboardClassName}.LAST_UPDATE"));

            anObject.DataSet = ds;

            SetCommandButtonsState(anObject);
        }

        private void SetCommandButtonsState(AlfaPresentationDataSet anObject)
        {
            string strClassName = Cntx.GetClassName(anObject.BaseReference);

            bool isMyDashboardCotext = DEVEXDBD_DataManager.OwnDashboardsCtxClassName == strClassName;

            // Looked up by its caption, and skipped if it is absent.
            AlfaButton? createButton = anObject.FindButtonByName("&New");
            if (createButton != null)
            {
                createButton.Visible = isMyDashboardCotext;
            }

            bool shouldDeleteAndCopyEnabled = isMyDashboardCotext || DEVEXDBD_DataManager.JointlyManagedDashboardsCtxClassName == strClassName;

            // Standard buttons are picked by operation, not by name.
            foreach (AlfaButton bt in anObject.RootButton.GetStandardButtons().Cast<AlfaButton>().Where(bt => bt.Operation == ButtonOperation.Copy || bt.Operation == ButtonOperation.Delete))
            {
                bt.Enabled = shouldDeleteAndCopyEnabled;
            }
        }

        private string ComposeWhenClause(AlfaReference aBaseRef)
        {
            // An empty base reference yields a null class name, which falls back to the
            // own-dashboards filter.
            string strClassName = !AlfaReference.IsNullOrEmpty(aBaseRef) ? Cntx.GetClassName(aBaseRef) : null;
            return _dataManager.ComposeWhereClause(strClassName, true, aBaseRef);
        }

    }
}
