using System;
using System.Collections;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace Briritor.CustomCode.IXVIVAN;

/// <summary>
/// Custom Rights Manager for Solution
/// </summary>
/// <remarks>
/// Granted rights to:
/// User is the ASSIGNEDTO or DEPUTY of an ASSIGNMENT that BELONGSTO to an instance
/// </remarks>
[AlfaClass("SolutionRoleManagerHandler")]
public class IXVIVANSolutionRightsManager : AlfaExecutable
{
    /// <summary>
    /// Grant all access rights to:
    /// User is the ASSIGNEDTO or DEPUTY of an ASSIGNMENT that BELONGSTO to an instance
    /// </summary>
    /// <param name="anInst"></param>
    /// <param name="aPersonRef"></param>
    /// <returns></returns>
    [AlfaMethod("SolutionRightsManager", "OnGetObjectRights")]
    public AccessRights OnGetObjectRights(AlfaInstance anInst, AlfaReference aPersonRef)
    {
        // Each rule below grants All on its own; None is returned only when no rule matches.
        var defRights = AccessRights.None;

        // if User = ASSIGNEDTO of an ASSIGNMENT -> ALLOW ALL
        var sq = new AlfaSql("Assignment", "ID", "") { Where = "(AND  AssignedTo CONTAINS '" + aPersonRef + "' BelongsTo CONTAINS '" + anInst.Reference + "' Status NOT LIKE 'Closed')" };
        // Closed assignments never grant rights; any other status does.
        if (Cntx.GetDataSet(sq).Count > 0)
        {
            return AccessRights.Master;
        }

        // if User = DEPUTY of an ASSIGNMENT -> ALLOW ALL
        sq = new AlfaSql("Deputy", "", "") { Where = "(AND Deputy Contains '" + aPersonRef + "' Object Contains '" + anInst.Reference + "')" };
        if (Cntx.GetDataSet(sq).Count > 0)
        {
            return AccessRights.Master;
        }

        // if User = Responsible of a ROLE for this object -> ALLOW ALL
        sq = new AlfaSql("Role", "", "") { Where = "(AND Object Contains '" + anInst.Reference + "' Responsible Contains '" + aPersonRef + "')" };
        if (Cntx.GetDataSet(sq).Count > 0)
        {
            return AccessRights.Master;
        }

        return defRights;
    }

    /// <summary>
    /// Grant all access rights to:
    /// User is the ASSIGNEDTO or DEPUTY of an ASSIGNMENT that BELONGSTO to an instance
    /// </summary>
    /// <param name="insts"></param>
    /// <param name="aPersonRef"></param>
    /// <returns></returns>
    [AlfaMethod("SolutionRightsManager", "OnGetMultipleObjectsRights")]
    public Hashtable OnGetMultipleObjectsRights(AlfaInstArray insts, AlfaReference aPersonRef)
    {
        // Batch form of OnGetObjectRights with the same three rules, checked as one SQL query per
        // rule instead of one per instance.
        LogHelper.WriteDebug(LogSubjects.Application, "OnGetMultipleObjectsRights => Start");

        var htRet = new Hashtable();
        var objsRefs = new AlfaRefArray();

        // Filter empty references
        foreach (AlfaInstance inst in insts)
        {
            // Null instances and empty references get no entry in the returned table at all.
            if (inst != null && !AlfaReference.IsNullOrEmpty(inst.Reference)) {
                objsRefs.Add(inst.Reference);
            }
        }

        if (objsRefs.Count > 0)
        {
            var objRefsStr = "";
            var personRefStr = "";

            if (insts != null)
            {
                objRefsStr = objsRefs.ToCommaString();
            }

            if (!AlfaReference.IsNullOrEmpty(aPersonRef))
            {
                personRefStr = aPersonRef.ToString();
            }

            LogHelper.WriteDebug(LogSubjects.Application,
                string.Format("OnGetMultipleObjectsRights => Checking instance references={0}, aPersonRef={1}",
                    objRefsStr, personRefStr));

            // Check if person is ASSIGNEDTO of an ASSIGNMENT that BELONGSTO to an instance, if yes then grants  all rights
            var grantedObjectsRefs = new AlfaRefArray();
            AlfaDataSet ds = null;

            if (objsRefs.Count > 0)
            {
                LogHelper.WriteDebug(LogSubjects.Application,
                    $"OnGetMultipleObjectsRights => Checking Assignment for {objsRefs.Count} instances");
            }
            
            var tableName = string.Empty;
            // Builds a temporary table holding the references; Item1 is its name and Item2 a
            // builder already holding the statements that fill it, so the SELECT is appended after
            // them and both run in one call.
            var queryBuilder = Cntx.ModelSource.DB.GetTemporaryTableQuery(objsRefs.AsEnumerable<QuanoLix.AlfaReference>(), false);
            
            tableName = queryBuilder.Item1;
            var whereStringBuilder = queryBuilder.Item2;
            
            var personQuery1 = "SELECT " +
                              "ASSIGNMENT.REFSTR, " +
                              "ASSIGNMENT.BELONGSTO " +
                              $" FROM ASSIGNMENT INNER JOIN {tableName} t ON ASSIGNMENT.BELONGSTO = t.VALUE " +
                              $" WHERE ASSIGNMENT.ASSIGNEDTO = '{aPersonRef}' AND ASSIGNMENT.STATUS NOT LIKE N'Closed'" +
                              " ORDER BY ASSIGNMENT.REFSTR;";
            
            whereStringBuilder.AppendLine(personQuery1);
            var query = whereStringBuilder.ToString();
            
            ds = Cntx.ModelSource.GetDataSetSql(query);
                        
            // The builder is cleared so the next rule's batch starts from a fresh temporary-table
            // script.
            whereStringBuilder.Clear();

            for (var i = 0; i < ds.Count; i++)
            {
                var objRef = ds.GetReference(i, "BELONGSTO");
                
                if (!AlfaReference.IsNullOrEmpty(objRef))
                {
                    grantedObjectsRefs.Add(objRef);
                    // An object linked by several assignments appears in several rows; the
                    // hashtable keeps one entry and Except below removes duplicates.
                    htRet[objRef] = AccessRights.Master;
                }
            }

            // Instances from the Remaining list
            objsRefs = new AlfaRefArray(objsRefs.Except(grantedObjectsRefs).ToList());
            grantedObjectsRefs.Clear();


            // Check if person is DEPUTY of an ASSIGNMENT that BELONGSTO to an instance, if yes then grants  all rights
            if (objsRefs.Count > 0)
            {
                LogHelper.WriteDebug(LogSubjects.Application,
                    $"OnGetMultipleObjectsRights => Checking Deputy for {objsRefs.Count} instances");
            }
            
            tableName = string.Empty;
            // This runs even when every object was already granted, in which case the temporary
            // table is empty and the join returns no rows.
            queryBuilder = Cntx.ModelSource.DB.GetTemporaryTableQuery(objsRefs.AsEnumerable<QuanoLix.AlfaReference>(), false);
            
            tableName = queryBuilder.Item1;
            whereStringBuilder = queryBuilder.Item2;
            
            var personQuery2 = "SELECT " +
                          "DEPUTY.REFSTR, " +
                          "DEPUTY.OBJECT " +
                          $" FROM DEPUTY INNER JOIN {tableName} t ON DEPUTY.OBJECT = t.VALUE " +
                          $" WHERE DEPUTY.DEPUTY = '{aPersonRef}'" +
                          " ORDER BY DEPUTY.REFSTR;";
            
            whereStringBuilder.AppendLine(personQuery2);
            query = whereStringBuilder.ToString();
            
            ds = Cntx.ModelSource.GetDataSetSql(query);
                        
            whereStringBuilder.Clear();
            grantedObjectsRefs = new AlfaRefArray();

            for (var i = 0; i < ds.Count; i++)
            {
                var objRef = ds.GetReference(i, "OBJECT");
                
                if (!AlfaReference.IsNullOrEmpty(objRef))
                {
                    grantedObjectsRefs.Add(objRef);
                    htRet[objRef] = AccessRights.Master;
                }
            }

            // Instances from the Remaining list
            objsRefs = new AlfaRefArray(objsRefs.Except(grantedObjectsRefs).ToList());
            grantedObjectsRefs.Clear();


            // Check if person is RESPONSIBLE of ROLE for this object, if yes then grants  all rights
            if (objsRefs.Count > 0)
            {
                LogHelper.WriteDebug(LogSubjects.Application,
                    $"OnGetMultipleObjectsRights => Checking Role for {objsRefs.Count} instances");
            }
            
            tableName = string.Empty;
            queryBuilder = Cntx.ModelSource.DB.GetTemporaryTableQuery(objsRefs.AsEnumerable<QuanoLix.AlfaReference>(), false);
            
            tableName = queryBuilder.Item1;
            whereStringBuilder = queryBuilder.Item2;
            
            var personQuery3 = "SELECT " +
                          "ROLE.REFSTR, " +
                          "ROLE.OBJECT " +
                          $" FROM ROLE INNER JOIN {tableName} t ON ROLE.OBJECT = t.VALUE " +
                          $" WHERE ROLE.RESPONSIBLE = '{aPersonRef}'" +
                          " ORDER BY ROLE.REFSTR;";
            
            whereStringBuilder.AppendLine(personQuery3);
            query = whereStringBuilder.ToString();
            
            ds = Cntx.ModelSource.GetDataSetSql(query);
            grantedObjectsRefs = new AlfaRefArray();

            for (var i = 0; i < ds.Count; i++)
            {
                var objRef = ds.GetReference(i, "OBJECT");
                
                if (!AlfaReference.IsNullOrEmpty(objRef))
                {
                    grantedObjectsRefs.Add(objRef);
                    htRet[objRef] = AccessRights.Master;
                }
            }

            // Instances from the Remaining list
            objsRefs = new AlfaRefArray(objsRefs.Except(grantedObjectsRefs).ToList());
            grantedObjectsRefs.Clear();


            // Instances that have no users in common with this instance are assigning AccessRights.None by default
            if (objsRefs.Count > 0)
            {
                LogHelper.WriteDebug(LogSubjects.Application,
                    $"OnGetMultipleObjectsRights => assingning AccessRights.None by default for {objsRefs.Count} instances");
            }
            // Every remaining object gets an explicit None, so each non-empty input reference has
            // an entry in the result.
            foreach (AlfaReference objRef in objsRefs)
            {
                htRet[objRef] = AccessRights.None;
            }
        }

        LogHelper.WriteDebug(LogSubjects.Application, "OnGetMultipleObjectsRights => End");
        return htRet;
    }
}
