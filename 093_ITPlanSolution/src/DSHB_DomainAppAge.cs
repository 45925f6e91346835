/*
 * Renders an HTML dashboard for the context object's Domain. It queries the domains whose
 * BelongsTo contains that domain and passes their references to DomainManager for average ages.
 * For each result with a PictureIndex, it emits a table row showing the name and a "Tachometer"
 * image. Results with an empty PictureIndex produce no row.
 */
#region

using System;
using System.Text;

using System.Web;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;


#endregion

namespace ITPlanSolution
{
  [AlfaClass(AlfaClassNames.PresentationObjectHandler)]
  public class DSHB_DomainAppAge : AlfaExecutable
  {
    public DSHB_DomainAppAge()
    {
    }

    public void Init(AlfaPresentationObject anObject)
    {
    }

    //------------------------------------------------------------------------------
    #region Methods

    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
    public void OnGetData(AlfaPresentationHtml anObject)
    {
      try
      {
        // Cleared first, so an early return or an error leaves an empty panel.
        anObject.HtmlText = "";

        AlfaReference compRef = Cntx.GetRefValue(anObject.ContextReference, "Domain");
        if (compRef.IsEmpty)
          return;

        AlfaSql sql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");

        // Matches domains whose BelongsTo contains the context's domain reference.
        sql.Where = "BelongsTo CONTAINS '" + compRef + "'";

        AlfaDataSet ds = Cntx.GetDataSet(sql);

        DomainManager comMngr = new DomainManager(Cntx);
        // The age figures and the PictureIndex column come from this result, not from the query
        // above.
        AlfaDataSet resDs = comMngr.GetDomainAverageAge(ds.GetRowsReferences());

        anObject.HtmlText = "";

        HtmlDashboardOutline outline = new HtmlDashboardOutline("1");

        outline.Attributes["cellpadding"] = "2";
        outline.Attributes["cellspacing"] = "0";
        outline.Attributes["width"] = "100%";
        outline.Attributes["height"] = "100%";
        outline.Style["table-layout"] = "fixed";

        TextAttributes nameAttr = new TextAttributes("Arial", 9, FontStyle.Bold);

        for (int i = 0; i < resDs.Count; i++)
        {
          string name = resDs.GetString(i, "Name");
          // The image name is built from this value. For example, PictureIndex "3" gives
          // "Tachometer3".
          string index = resDs.GetString(i, "PictureIndex");

          if (index == "")
            continue;

          string image = "Tachometer" + index;

          OutlineControl outlineRow = outline.AddRow();
          outline.AddTextCenterCell(outlineRow, name, nameAttr);
          outline.AddImageCell(outlineRow, image);
        }

        // The HTML is assigned only after all rows are added, so a failure midway leaves the empty
        // text set earlier.
        anObject.HtmlText = outline.GetHtml();
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion
  }//class end

}
