/*
 * Lists the top-level document folders, those without a PARENT, with their name and protected
 * flag, sorted by name.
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
	/// Summary description for IDOC_RootFolders.
	/// </summary>
	
    [AlfaClass("PresentationObjectHandler")]
	public class IDOC_RootFolders : AlfaExecutable
	{
        #region Construction
        public IDOC_RootFolders()
        {
        }
        #endregion
        #region Methods
        /// <summary>
		/// handler for the event OnGetData of the PresentationDataSet IDOC_RootFolders
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
                // Cleared first, so an exception leaves no stale rows.
                anObject.DataSet = null;

                AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER", "NAME,PROTECTED", "NAME");
                sql.Where = "PARENT IS NULL";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // With no root folders, the data set stays null instead of being set to an empty
                // set.
                if (ds.Count == 0)
                    return;

                anObject.DataSet = ds;
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion
	}
}
