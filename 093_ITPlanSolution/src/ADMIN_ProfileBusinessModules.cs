using System;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Custom object handler for the business modules of a user profile.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_ProfileBusinessModules : AlfaExecutable
    {
        /// <summary>
        /// Read from the base instance on the first OnGetData call and then reused by later calls
        /// on the same handler.
        /// </summary>
        protected AlfaUserProfile profile;

        /// <summary>
        /// Initializes a new instance of the <see cref="ADMIN_ProfileBusinessModules"/> class.
        /// </summary>
        public ADMIN_ProfileBusinessModules()
        {
        }

        /// <summary>
        /// OnGetData handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so a failure below leaves no stale grid behind.
                anObject.DataSet = null;

                if (this.profile == null)
                {
                    AlfaInstance profileInst = this.Cntx.GetInstance(anObject.BaseReference);
                    this.profile = new AlfaUserProfile();
                    this.profile.ReadFromInstance(profileInst, this.Cntx.ModelSource);
                }

                AlfaDataSet ds = this.Cntx.CreateDataSet("", "");

                ds.AddColumn("Name", AlfaValueType.String, false);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
                // Users may reorder the rows of this grid.
                ds.Info.AllowReorder = true;

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// OnAddInstance handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// OnDetachInstance handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// OnGetSelector handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// OnMoveItem handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        protected void UpdateProfile()
        {
        }

        /// <summary>
        /// Returns the business module definitions.
        /// </summary>
        protected AlfaDataSet GetBusinessModules()
        {
            // Reads NAME and CONTENT from ALFA_GUIDEF for rows of type 'BusinessModule', sorted by
            // NAME.
            AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME,CONTENT", "NAME");
            sql.Where = "TYPE = 'BusinessModule'";
            return this.Cntx.GetDataSet(sql);
        }

    }
}
