/*
 * Shows and edits the people listed as MANAGER_USERS of a document folder. OnGetData joins Person
 * to the folder table on that relation and filters by the base reference. OnAddInstance and
 * OnDetachInstance add or remove the dropped person reference on the same relation, and the list
 * shows the change on its next fetch.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using GP = PrideRen;
using SD = System.Drawing;


namespace ITPlanSolution
{

    /// <summary>
    /// Summary description for IDOC_FolderUsers.
    /// </summary>
    /// 
    [AlfaClass("PresentationObjectHandler")]
    public class IDOC_FolderUsers : AlfaExecutable
    {
        #region Construction
        public IDOC_FolderUsers()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// handler for the event OnGetData of the PresentationDataSet IDOC_FolderUsers
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                AlfaSql sql = new AlfaSql("Person",
                    "Person.Name,Person.FirstName,Person.EMail,Person.TECH_NAME",
                    "Person.Name,Person.FirstName");
                // A person row is kept only where a folder's MANAGER_USERS equals that person's
                // RefStr, so only managers of the filtered folder appear.
                sql.Join = "INNERJOIN ALFA_IDOC_FOLDER ON ALFA_IDOC_FOLDER.MANAGER_USERS = Person.RefStr";
                sql.Where = "ALFA_IDOC_FOLDER.RefStr = '" + anObject.BaseReference + "'";
                sql.AutoDSInfo = true;
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // No managers leaves DataSet null, as cleared above.
                if (ds.Count == 0)
                    return;

                anObject.DataSet = ds;
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        /// <summary>
        /// handler for the event OnAddInstance of the PresentationObject IDOC_FolderUsers
        ///
        ///             Event for the data transfer of Drag&Drop.
        /// 
        ///             Content of the received reference block depends on the transfer definition.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // anInfo.Reference is the dropped item; it is added as given, and this handler
                // makes no class check.
                Cntx.AddRelation(anObject.BaseReference,
                                    "MANAGER_USERS",
                                    anInfo.Reference);
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removes the same relation that OnAddInstance adds, for the reference carried by
                // the action.
                Cntx.RemoveRelation(anObject.BaseReference,
                                     "MANAGER_USERS",
                                     anInfo.Reference);
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion
    }
}
