/*
 * Manages business-function model data through the context handed to the base ArtifactManager. It
 * offers a static lookup of business functions by category and copies one operation's fields,
 * attachments and parameter objects onto another. It also assigns hierarchical LevelID numbers to
 * BusinessFunction, Domain and SolutionDomain instances. A LevelID is a dotted path made of the
 * parent's LevelID plus one more than the last segment of the highest sibling, and root domains
 * use a plain counter instead.
 */
using System;
using System.Net.Mail;

using AlfaCore;
using PrideRen;

using MibeNor;

using QuanoLix;

namespace ITPlanSolution
{
    public class BusinessFunctionManager : ArtifactManager
    {
        //------------------------------ CONSTRUCTORS --------------------------------------------------
        #region

        public BusinessFunctionManager(AlfaCore.IAlfaContext aCntx)
            : base(aCntx)
        {
        }
        #endregion

        //---------------------------- Functions ------------------------------

        public static AlfaRefArray GetBusinessFunctionsFromCategory(AlfaCore.IAlfaContext aCntx, AlfaReference aCategory) 
        {
            AlfaCore.AlfaSql sql = new AlfaSql("BusinessFunction", "");

            // Matches on the string form of aCategory, so only rows whose Category equals that
            // reference are returned.
            sql.Where = "Category = '" + aCategory + "'";
            return aCntx.GetDataSet(sql).GetRowsReferences();
        }
        /// <summary>
        /// Copies Name, Description and Exception, then the attachments, and builds new
        /// OperationParameter instances for each parameter and return value, so the target does not
        /// share parameter objects with the source.
        /// </summary>
        public void CopyOperation(AlfaReference fromOper, AlfaReference toOper)
        {
            AlfaInstance fromInstance = Cntx.GetInstance(fromOper);
            AlfaInstance toInstance = Cntx.GetInstance(toOper);

            Cntx.ModelSource.CopyInstance(fromInstance, toInstance, "Name,Description,Exception");
            SolutionFactory.CreateArtifactManager(Cntx).CopyAttachments(fromInstance, toInstance);

            AlfaRefArray arr = Cntx.GetRefArrayValue(fromInstance, "Parameters");
            if (arr.Count != 0)
            {
                AlfaInstRefArray oldInstances = new AlfaInstRefArray(arr);
                Cntx.ModelSource.GetInstances(oldInstances);
                // References whose instance could not be loaded are removed and are therefore not
                // copied.
                oldInstances.RemoveNullInstances();
                for (int i = 0; i < oldInstances.Count; i++)
                {
                    AlfaInstance inst = Cntx.CreateInstance("OperationParameter");
                    Cntx.ModelSource.CopyInstance(oldInstances[i].Instance, inst, "Name,Type,BusinessObject,Description");

                    // Each copy is attached to the target under Parameters; the ReturnValues block
                    // below follows the same steps.
                    Cntx.ModelSource.AddRelation(toInstance, "Parameters", inst);
                }
            }
            arr = Cntx.GetRefArrayValue(fromInstance, "ReturnValues");
            if (arr.Count != 0)
            {
                AlfaInstRefArray oldInstances = new AlfaInstRefArray(arr);
                Cntx.ModelSource.GetInstances(oldInstances);
                oldInstances.RemoveNullInstances();
                for (int i = 0; i < oldInstances.Count; i++)
                {
                    AlfaInstance inst = Cntx.CreateInstance("OperationParameter");
                    Cntx.ModelSource.CopyInstance(oldInstances[i].Instance, inst, "Name,Type,BusinessObject,Description");
                    Cntx.ModelSource.AddRelation(toInstance, "ReturnValues", inst);
                }
            }

        }
        /// <summary>
        /// Sets LevelID on aRef from its parent and its existing siblings; for any class other than
        /// the three handled here, nothing is written.
        /// </summary>
        public void CreateLevelID(AlfaReference aRef)
        {
            // Any exception, such as Int32.Parse meeting a non-numeric segment, is swallowed;
            // because each parse runs before PutValue, LevelID is then left as it was.
            try
            {
                string className = Cntx.GetClassName(aRef);

                if (className == "BusinessFunction")
                {
                    AlfaReference cRef = Cntx.GetRefValue(aRef, "Domain");
                    // Without a Domain, or when the domain instance cannot be loaded, no LevelID
                    // is set.
                    if (cRef.IsEmpty)
                    {
                        return;
                    }
                    AlfaInstance cInstance = Cntx.GetInstance(cRef);
                    if (cInstance == null)
                    {
                        return;
                    }

                    // Siblings are ordered by LevelIDNum, so the last LevelID read is taken as the
                    // highest.
                    AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("BusinessFunction", "LevelID,LevelIDNum", "LevelIDNum");
                    sql.Where = "Domain CONTAINS '" + cRef + "'";
                    AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

                    string levelID = Cntx.GetStrValue(cInstance, "LevelID");
                    QuanoLix.AlfaStrArray levelIDs = ds.GetColumnStrArray("LevelID", false);

                    // With no siblings the function is the first child, so a domain LevelID of 2.3
                    // gives 2.3.1.
                    if (levelIDs.Count == 0)
                    {
                        levelID += ".1";
                        Cntx.PutValue(aRef, "LevelID", levelID);
                        return;
                    }
                    // Splits the last sibling ID on dots and increments its final segment: parent
                    // 2.3 with last sibling 2.3.4 gives 2.3.5.
                    QuanoLix.AlfaStrArray arr = new QuanoLix.AlfaStrArray(levelIDs[levelIDs.Count - 1], '.');
                    if (arr.Count > 0)
                    {
                        int n = Int32.Parse(arr[arr.Count - 1]);
                        levelID += "." + (n + 1).ToString();
                        Cntx.PutValue(aRef, "LevelID", levelID);
                    }
                    return;
                }
                if (className == "Domain")
                {
                    AlfaReference bRef = Cntx.GetRefValue(aRef, "BelongsTo");
                    // A root domain is numbered among the domains that have no BelongsTo, as a
                    // single integer.
                    if (bRef.IsEmpty)
                    {
                        AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Domain", "LevelIDNum,LevelID", "LevelIDNum");
                        sql.Where = "BelongsTo IS NULL";
                        AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);
                        QuanoLix.AlfaStrArray levelIDs = ds.GetColumnStrArray("LevelID", false);

                        // The first root domain gets 1; otherwise a last root LevelID of 3 gives
                        // 4.
                        string levelID = "1";
                        if (levelIDs.Count > 0)
                        {
                            levelID = levelIDs[levelIDs.Count - 1];
                            levelID = (Int32.Parse(levelID) + 1).ToString();

                        }
                        Cntx.PutValue(aRef, "LevelID", levelID);
                        return;
                    }
                    AlfaInstance bInstance = Cntx.GetInstance(bRef);
                    if (bInstance == null)
                    {
                        return;
                    }
                    // A child domain is numbered like a business function, under the LevelID of
                    // the domain in BelongsTo.
                    AlfaCore.AlfaSql sql1 = new AlfaCore.AlfaSql("Domain", "LevelID,LevelIDNum", "LevelIDNum");
                    sql1.Where = "BelongsTo CONTAINS '" + bRef + "'";
                    AlfaCore.AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
                    string levelID1 = Cntx.GetStrValue(bInstance, "LevelID");
                    QuanoLix.AlfaStrArray levelIDs1 = ds1.GetColumnStrArray("LevelID", false);
                    if (levelIDs1.Count == 0)
                    {
                        levelID1 += ".1";
                        Cntx.PutValue(aRef, "LevelID", levelID1);
                        return;
                    }
                    QuanoLix.AlfaStrArray arr1 = new QuanoLix.AlfaStrArray(levelIDs1[levelIDs1.Count - 1], '.');
                    if (arr1.Count > 0)
                    {
                        int n = Int32.Parse(arr1[arr1.Count - 1]);
                        levelID1 += "." + (n + 1).ToString();
                        Cntx.PutValue(aRef, "LevelID", levelID1);
                        return;
                    }

                }




                // SolutionDomain repeats the Domain steps on its own class, so the two hierarchies
                // are numbered separately.
                if (className == "SolutionDomain")
                {
                    AlfaReference bRef = Cntx.GetRefValue(aRef, "BelongsTo");
                    if (bRef.IsEmpty)
                    {
                        AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("SolutionDomain", "LevelIDNum,LevelID", "LevelIDNum");
                        sql.Where = "BelongsTo IS NULL";
                        AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);
                        QuanoLix.AlfaStrArray levelIDs = ds.GetColumnStrArray("LevelID", false);

                        string levelID = "1";
                        if (levelIDs.Count > 0)
                        {
                            levelID = levelIDs[levelIDs.Count - 1];
                            levelID = (Int32.Parse(levelID) + 1).ToString();

                        }
                        Cntx.PutValue(aRef, "LevelID", levelID);
                        return;
                    }
                    AlfaInstance bInstance = Cntx.GetInstance(bRef);
                    if (bInstance == null)
                    {
                        return;
                    }
                    AlfaCore.AlfaSql sql1 = new AlfaCore.AlfaSql("SolutionDomain", "LevelID,LevelIDNum", "LevelIDNum");
                    sql1.Where = "BelongsTo CONTAINS '" + bRef + "'";
                    AlfaCore.AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
                    string levelID1 = Cntx.GetStrValue(bInstance, "LevelID");
                    QuanoLix.AlfaStrArray levelIDs1 = ds1.GetColumnStrArray("LevelID", false);
                    if (levelIDs1.Count == 0)
                    {
                        levelID1 += ".1";
                        Cntx.PutValue(aRef, "LevelID", levelID1);
                        return;
                    }
                    QuanoLix.AlfaStrArray arr1 = new QuanoLix.AlfaStrArray(levelIDs1[levelIDs1.Count - 1], '.');
                    if (arr1.Count > 0)
                    {
                        int n = Int32.Parse(arr1[arr1.Count - 1]);
                        levelID1 += "." + (n + 1).ToString();
                        Cntx.PutValue(aRef, "LevelID", levelID1);
                    }

                }
            }
            catch
            {
            }
        }
    }
}
