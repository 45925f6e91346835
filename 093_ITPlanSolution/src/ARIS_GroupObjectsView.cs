/*
 * Lists the contents of a group. First come the ARIS_Diagram rows whose ARIS_GROUP is the base
 * object. Then come objects of each end class under ARIS_CLASS that has both ARIS_GROUP and
 * AT_NAME properties, gathered by one UNION query and sorted by AT_NAME. Object rows reuse the
 * diagram columns by position. Errors go to the caption bar.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ARIS_GroupObjectsView : AlfaExecutable
    {
      [AlfaMethod("ViewHandler", "OnEnterView")]
      public virtual void OnEnterView(PrideRen.IAlfaView aView)
      {
      }

      [AlfaMethod("ViewHandler", "OnGetPresentationData")]
      public void OnGetGroupObjects(AlfaPresentationDataSet anObject)
      {
        try
        {
          anObject.DataSet = null;

          AlfaSql ars = new AlfaSql("ARIS_Diagram", "NAME, ARIS_MODELTYPE,DESCRIPTION", "NAME");
          ars.Where = string.Format("ARIS_GROUP = '{0}'", anObject.BaseReference);
          ars.AutoDSInfo = false;
          AlfaDataSet Ds = Cntx.ModelSource.GetDataSet(ars);


          // The icon column goes in at index 0, so NAME, ARIS_MODELTYPE and DESCRIPTION move to
          // indexes 1 to 3. The positional writes below rely on this.
          Ds.InsertColumn(0, "PIC", AlfaValueType.Picture, false);
          for (int i = 0; i < Ds.Count; i++)
          {
            Ds.PutValue(i, "PIC", "Icon:ARIS_DIAGRAM");
            // The stored model type code is replaced in place by its display name.
            string sTypeName = AlfaCore.ArisHelper.GetTypeName(Ds.GetString(i, "ARIS_MODELTYPE"));
            Ds.PutValue(i, "ARIS_MODELTYPE", sTypeName);
          }

          AlfaClass arisClasses = Cntx.FindClassByName("ARIS_CLASS");

          if (arisClasses != null)
          {
            AlfaClassArray children = new AlfaClassArray();
            arisClasses.GetAllEndChildren(children);

            string sCmd = "";
            for (int i = 0; i < children.Count; ++i)
            {
              if (children[i].Name != "ARIS_GROUP")
              {
                if (children[i].GetProperty("ARIS_GROUP") != null && children[i].GetProperty("AT_NAME") != null)
                {
                  // Joins the per-class SELECTs. With classes A and B, the text becomes the A
                  // query, then UNION on its own line, then the B query.
                  if (sCmd != "")
                    sCmd += "UNION\r\n";
                  sCmd += string.Format("SELECT REFSTR,AT_NAME,CLASSNAME = '{0}' FROM {0} WHERE ARIS_GROUP = '{1}'", children[i].DBTableName, anObject.BaseReference);
                }
              }
            }

            // If no class qualifies, the command stays empty and the query is skipped, so only
            // diagram rows appear.
            if (sCmd != "")
            {
              AlfaDataSet objectsDs = Cntx.ModelSource.GetDataSetSql(sCmd);
              objectsDs.SortColumns.Adjoin("AT_NAME");
              objectsDs.SortByColumn("AT_NAME");

              for (int i = 0; i < objectsDs.Count; i++)
              {
                // Cell 0 gets the step icon, cell 1 the name under NAME, and cell 2 the class's
                // table name under ARIS_MODELTYPE. DESCRIPTION stays empty.
                AlfaDataSetRow r = Ds.AddEmptyRow();
                r.Reference = objectsDs.GetReference(i, "REFSTR");
                r[0].Set("Icon:WorkflowStep");
                r[1].Set(objectsDs.GetString(i, "AT_NAME"));
                r[2].Set(objectsDs.GetString(i, "CLASSNAME"));
              }
            }
          }

          Ds.Info = new AlfaDataSetInfo();
          Ds.Info.CreateColInfo("", Ds.GetColIndex("PIC")).SubType = AlfaDataSetColSubType.Icon;
          Ds.Info.CreateColInfo(SolTr.Translate("Name"), Ds.GetColIndex("NAME"));
          Ds.Info.CreateColInfo(SolTr.Translate("Type"), Ds.GetColIndex("ARIS_MODELTYPE"));
          Ds.Info.CreateColInfo(SolTr.Translate("Description"), Ds.GetColIndex("DESCRIPTION"));
          Ds.Info.ShowRowNumbers = false;
          Ds.Info.ShowGrid = false;

          anObject.DataSet = Ds;
        }
        catch (Exception exc)
        {
          anObject.CaptionBarException = exc;
        }
      }

    }
}
