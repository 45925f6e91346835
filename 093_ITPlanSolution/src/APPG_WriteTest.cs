/*
 * Each time data is requested, either creates or deletes test applications whose names start with
 * the current user's name and an underscore. If any such application exists, all of them are
 * deleted in one transaction, and the view stays empty. Otherwise the application named
 * TestTemplate is copied under a new name, and the matching applications are queried again and
 * shown. Both helpers mark the transaction as committed only when their work finishes without an
 * exception.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APPG_WriteTest : AlfaExecutable
    {
        private ApplicationManager _appMngr;
        public APPG_WriteTest()
            : base()
        {
        }

        private ApplicationManager ApplicationMngr
        {
            get
            {
                if (_appMngr == null)
                {
                    _appMngr = SolutionFactory.CreateApplicationManager(Cntx);
                }
                return _appMngr;
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                AlfaSql oSql = new AlfaSql("Application", "Name,Description", "Name");
                // With '!' as the escape character, '!_' matches a literal underscore instead of
                // the single-character wildcard, and MatchCase makes the comparison
                // case-sensitive. Example: for user abc, abc_1 matches but abcX does not.
                oSql.Where = "Name like '" + Cntx.GetCurrentUserName() + "!_%'";
                oSql.EscapeChar = '!';
                oSql.MatchCase = true;
                AlfaDataSet ds = Cntx.GetDataSet(oSql);
                if (ds.Count >= 1)
                {
                    // Returns with DataSet still null, so the next request finds no match and
                    // creates a new copy.
                    DeleteApplications(ds);
                    return;
                }
                else
                {
                    CreateApplication();
                    oSql = new AlfaSql("Application", "Name,Description", "Name");
                    oSql.Where = "Name like '" + Cntx.GetCurrentUserName() + "!_%'";
                    oSql.EscapeChar = '!';
                    oSql.MatchCase = true;
                    ds = Cntx.GetDataSet(oSql);
                }
                anObject.DataSet = ds;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        private void DeleteApplications(AlfaDataSet ds)
        {
            // bCommited stays false if any delete throws; EndTransaction then receives false, and
            // the exception reaches OnGetData's catch.
            bool bCommited = false;
            Cntx.StartTransaction();
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // For each row, the manager's deletion runs before the instance itself is
                    // deleted.
                    ApplicationMngr.DeleteApplication(ds[i].Reference);
                    Cntx.DeleteInstance(ds[i].Reference);
                }
                bCommited = true;
            }
            finally
            {
                Cntx.EndTransaction(bCommited);
            }
        }

        private void CreateApplication()
        {
            AlfaSql oSql = new AlfaSql("Application", "Name", "");
            oSql.Where = "Name = 'TestTemplate'";
            AlfaDataSet ds = Cntx.GetDataSet(oSql);
            // Without a template, nothing is created, and the query that follows returns no rows.
            if (ds.Count == 0)
            {
                return;
            }
            AlfaInstance i1 = Cntx.GetInstance(ds[0].Reference);
            AlfaInstance i2 = null;
            bool bCommited = false;
            Cntx.StartTransaction();
            try
            {
                i2 = Cntx.CreateInstance("Application");
                ApplicationMngr.CopyApplication(i1, i2, false);
                // The name is the user name, an underscore and a new GUID, so it matches the LIKE
                // pattern and differs on each call.
                i2.PutValue("Name", (Cntx.GetCurrentUserName() + "_" + AlfaGuid.New()));
                bCommited = true;
            }
            finally
            {
                Cntx.EndTransaction(bCommited);
            }
        }
    }
}
