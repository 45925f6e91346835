/*
 * Builds the class picker for data-quality findings the current user is notified about. One SQL
 * query finds the class ids of all objects that have findings which are not waived and whose rule
 * is active and valid today. For each class, up to three queries look for such findings tied to
 * the current user: as the object's responsible user, as the person responsible for a notified
 * role, or as the contact of an organisational unit responsible for such a role. A class is listed
 * once when any query returns a row, and it is preselected if its name appears in the view's
 * "Classes" text.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class USER_NotifiedDataQualityFindings_ViewHandler : AlfaExecutable
   {
      public USER_NotifiedDataQualityFindings_ViewHandler() : base()
      {
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // The stored "Classes" value holds one class name per line, so it is split on CRLF to
            // decide which rows start selected.
            AlfaStrArray lArray = new AlfaStrArray(Cntx.GetStrValue(aView.BaseReference, "Classes"), "\r\n");

            AlfaDataSet lDS = new AlfaDataSet();
            lDS.AddColumn("Name", AlfaValueType.String, true);

            string lSql = "";
            // The text before the first hyphen of the finding's OBJECT is cast to the class id.
            // For "12-abc", CHARINDEX returns 3 and SUBSTRING from 0 with length 3 yields "12".
            lSql += " SELECT CAST(SUBSTRING(O.OBJECT,0, CHARINDEX('-', O.OBJECT) ) AS INT) AS CLASSID \r\n ";
            lSql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R \r\n ";
            lSql += " WHERE O.DATAQUALITYRULE = R.REFSTR \r\n ";
            lSql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 AND R.ISACTIVE = 1 \r\n ";
            // A missing VALIDFROM or VALIDTO is replaced by yesterday or tomorrow, so an open
            // bound always counts as valid today.
            lSql += " AND Convert(date, getdate())  BETWEEN ISNULL(R.VALIDFROM, GETDATE()-1) AND ISNULL(R.VALIDTO, GETDATE()+1) \r\n ";
            lSql += " GROUP BY CAST(SUBSTRING(O.OBJECT,0, CHARINDEX('-', O.OBJECT) ) AS INT) ";

            System.Collections.Hashtable lClassProcessed = new System.Collections.Hashtable();

            AlfaDataSet lResult = Cntx.ModelSource.GetDataSetSql(lSql);
            for (int ii = 0; ii < lResult.Count; ii++)
            {
               int lClassId = lResult.GetInt(ii, "CLASSID");

               // The hashtable ensures each class id is checked at most once.
               if (lClassProcessed[lClassId] != null)
               {
                  continue;
               }
               lClassProcessed[lClassId] = true;

               AlfaClass lDq = Cntx.ModelSource.FindClassById(lClassId);
               // Classes that are unknown or have no table are skipped, since the per-class
               // queries join that class's table by TechName.
               if (lDq == null || !lDq.HasTable)
               {
                  continue;
               }
               
               List<string> lSqls = new List<string>();

               // info about my tasks
               lSql = "";
               lSql += " SELECT O.REFSTR \r\n ";
               lSql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, " + lDq.TechName + " C, PERSON P \r\n ";
               lSql += " WHERE O.DATAQUALITYRULE = R.REFSTR \r\n ";
               lSql += " AND O.OBJECT = C.REFSTR \r\n ";
               lSql += " AND C.RESPONSIBLEUSER = P.REFSTR \r\n ";
               // Single quotes in the user reference are doubled so the value stays one SQL string
               // literal.
               lSql += " AND P.REFSTR = '" + Cntx.ModelSource.User.Reference.ToString().Replace("'", "''") + "' \r\n ";
               lSql += " AND R.ISACTIVE = 1 \r\n ";
               lSql += " AND Convert(date, getdate())  BETWEEN ISNULL(R.VALIDFROM, GETDATE()-1) AND ISNULL(R.VALIDTO, GETDATE()+1) \r\n ";
               lSql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
               lSqls.Add(lSql);

               // info about the tasks defined in the DataQualityRule
               lSql = "";
               lSql += " SELECT O.REFSTR \r\n ";
               // Role-based match: a role on the flagged object is held by the user, and its role
               // type is linked from the rule through a NotifyRoles relation. It applies only when
               // the rule does not have NOTIFYRESPONSIBLEUSER set.
               lSql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, ROLE RO, RELATIONS REL, ROLETYPE RT, " + lDq.TechName + " C, PERSON P \r\n ";
               lSql += " WHERE O.DATAQUALITYRULE = R.REFSTR \r\n ";
               lSql += " AND O.OBJECT = C.REFSTR \r\n ";
               lSql += " AND RO.ROLETYPE = RT.REFSTR \r\n ";
               lSql += " AND RO.OBJECT = O.OBJECT \r\n ";
               lSql += " AND RT.REFSTR = REL.TOREF \r\n ";
               lSql += " AND REL.FROMREF = R.REFSTR \r\n ";
               lSql += " AND P.REFSTR = RO.RESPONSIBLE \r\n ";
               lSql += " AND REL.PROPERTY = 'NotifyRoles' \r\n ";
               lSql += " AND P.REFSTR = '" + Cntx.ModelSource.User.Reference.ToString().Replace("'", "''") + "' \r\n ";
               lSql += " AND R.ISACTIVE = 1 \r\n ";
               lSql += " AND ISNULL(R.NOTIFYRESPONSIBLEUSER,0) = 0 \r\n ";
               lSql += " AND Convert(date, getdate())  BETWEEN ISNULL(R.VALIDFROM, GETDATE()-1) AND ISNULL(R.VALIDTO, GETDATE()+1) \r\n ";
               lSql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
               lSqls.Add(lSql);


               // Same as the role query, except the role is held by an organisational unit and the
               // user is that unit's contact.
               lSql = " SELECT O.REFSTR  \r\n ";
               lSql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, ROLE RO, RELATIONS REL, ORGAUNIT OU, ROLETYPE RT, " + lDq.TechName + " C, PERSON P \r\n ";
               lSql += " WHERE O.DATAQUALITYRULE = R.REFSTR \r\n ";
               lSql += " AND O.OBJECT = C.REFSTR \r\n ";
               lSql += " AND RO.ROLETYPE = RT.REFSTR \r\n ";
               lSql += " AND RO.OBJECT = O.OBJECT \r\n ";
               lSql += " AND RT.REFSTR = REL.TOREF \r\n ";
               lSql += " AND REL.FROMREF = R.REFSTR \r\n ";
               lSql += " AND OU.CONTACT = P.REFSTR \r\n ";
               lSql += " AND OU.REFSTR = RO.RESPONSIBLE \r\n ";
               lSql += " AND REL.PROPERTY = 'NotifyRoles' \r\n ";
               lSql += " AND P.REFSTR = '" + Cntx.ModelSource.User.Reference.ToString().Replace("'", "''") + "' \r\n ";
               lSql += " AND R.ISACTIVE = 1 \r\n ";
               lSql += " AND ISNULL(R.NOTIFYRESPONSIBLEUSER,0) = 0 \r\n ";
               lSql += " AND Convert(date, getdate())  BETWEEN ISNULL(R.VALIDFROM, GETDATE()-1) AND ISNULL(R.VALIDTO, GETDATE()+1) \r\n ";
               lSql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
               lSqls.Add(lSql);

               bool lIsCyclusAdded = false;
               // Queries run in order and stop at the first returned row, so each class adds one
               // row at most and later queries are skipped once one matches.
               for (int jj = 0; jj < lSqls.Count; jj++)
               {
                  if (lIsCyclusAdded)
                  {
                     break;
                  }

                  AlfaDataSet lResult2 = Cntx.ModelSource.GetDataSetSql(lSqls[jj]);
                  for (int kk = 0; kk < lResult2.Count; kk++)
                  {
                     if (lIsCyclusAdded)
                     {
                        break;
                     }

                     string lClassNameForCaption = AlfaCore.Tr.TranslateMM(string.IsNullOrEmpty(lDq.Caption) ? lDq.Name : lDq.Caption);
                     lDS.AddEmptyRow();
                     lDS.PutValue(lDS.Count - 1, "Name", new AlfaStrValue(lDq.Name, lClassNameForCaption));
                     if (lArray.Contains(lDq.Name))
                        lDS[lDS.Count - 1].IsSelected = true;
                     lIsCyclusAdded = true;
                  }
               }
            }

            aCtrl.DataSet = lDS;
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
      }

   }
}
