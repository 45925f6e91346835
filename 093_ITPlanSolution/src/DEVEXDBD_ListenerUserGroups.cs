/*
 * Keeps the profile handler's ticking and grant/revoke logic but offers all user groups, ordered
 * by name, as candidate listeners.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class DEVEXDBD_ListenerUserGroups : DEVEXDBD_ListenerProfiles {

    /// <summary>
    /// Only Name gets column info; the inherited OnGetData then adds the tick column.
    /// </summary>
    protected override AlfaDataSet GetAllListeners(AlfaPresentationDataSet anObject)
    {
            // Create sql
            AlfaSql sql = new AlfaSql("UserGroup", "Name", "Name");

            // get the dataset
            AlfaDataSet ds = Cntx.GetDataSet(sql);

            // Customize dataset design info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("User Group"), ds.GetColIndex("Name"), 50);

            return ds;
        }
    }
}
