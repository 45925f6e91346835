/*
 * Renders a fixed HTML summary page with a banner and two tables. The first gives row counts for
 * each direct child class of ARIS_CLASS that has a table. The second gives ARIS_Diagram counts per
 * distinct ARIS_MODELTYPE. Each table ends with a total. Counts come from scalar SQL queries, one
 * per class or model type. Any failure is shown on the caption bar instead of the page.
 */
using System;
using System.Text;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ARIS_ON_BRIRITOR_View : AlfaExecutable
    {
      [AlfaMethod("ViewHandler", "OnEnterView")]
      public virtual void OnEnterView(PrideRen.IAlfaView aView)
      {
      }

      [AlfaMethod("ViewHandler", "OnGetPresentationData")]
      public void OnGetHtml(AlfaPresentationHtml anObject)
      {
        try
        {
          StringBuilder sb = new StringBuilder();

          sb.AppendLine("<!DOCTYPE html>");
          sb.AppendLine("<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">");
          sb.AppendLine("<head>");
          sb.AppendLine("<meta charset=\"utf-8\"/>");
          sb.AppendLine("<title></title>");
          sb.AppendLine("</head>");

          sb.AppendLine("<body>");

          sb.AppendLine("<table style=\"width:100%;text-align:center;font-size:20pt;font-weight:bold;color:blue;background-color:lightgray;border-spacing:20px;\">");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td >ARIS</td>");
          sb.AppendLine("</tr>");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td style=\"font-size:16pt;color:white;\">on</td>");
          sb.AppendLine("</tr>");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td style=\"color:red;\">BRIRITOR PLATFORM</td>");
          sb.AppendLine("</tr>");
          sb.AppendLine("</table>");
          sb.AppendLine("<br /><br />");

          sb.AppendLine("<table style=\"width:100%;text-align:left;\">");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td>ARIS IMPORTED CONTENT from <b>'Contoso Vehicles'</b>:</td>");
          sb.AppendLine("</tr>");
          sb.AppendLine("</table>");


          sb.AppendLine("<table style=\"text-align:left;font-size:10pt;\">");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td colspan=\"2\"><b>Classes</b></td>");
          sb.AppendLine("</tr>");
          // Only direct children are counted, not deeper descendants. If ARIS_CLASS is missing,
          // the rows and the total are dropped but the header and the closing tag remain.
          AlfaClass obj = Cntx.ModelSource.FindClassByName("ARIS_CLASS");
          if (obj != null)
          {
            int sum = 0;
            for (int i = 0; i < obj.Children.Count; ++i)
            {
              AlfaClass ch = obj.Children[i];
              // Classes without a table are skipped entirely rather than shown with zero.
              if (ch.HasTable)
              {
                string cmd = string.Format("SELECT COUNT(REFSTR) FROM {0}", ch.TechName);
                object res = Cntx.ModelSource.DB.ExecuteScalar(cmd);
                int cnt = 0;
                // A null or DBNull result counts as zero, and the row is still written.
                if (res != null && !(res is DBNull))
                {
                  cnt = ((int)res);
                  sum += cnt;
                }
                sb.AppendFormat("<tr><td><i>Class:</i> {0}</td><td>{1}</td>", ch.Name, cnt);
                sb.AppendLine();
                sb.AppendLine("</tr>");
              }
            }
            // The total is appended without a trailing line break, directly before the closing
            // table tag.
            sb.AppendFormat("<tr><td>Total Obects Count:</td><td><b>{0}</b></td></tr>", sum);
          }
          sb.AppendLine("</table>");

          sb.AppendLine("<table style=\"text-align:left;font-size:10pt;\">");
          sb.AppendLine("<tr>");
          sb.AppendLine("<td colspan=\"2\"><b>Models</b></td>");
          sb.AppendLine("</tr>");
          obj = Cntx.ModelSource.FindClassByName("ARIS_Diagram");
          if (obj != null)
          {
            // The distinct model types come from the class's own table, while the counts below
            // query ARIS_DIAGRAM by name.
            string cmd = string.Format("SELECT DISTINCT ARIS_MODELTYPE FROM {0}", obj.TechName);
            AlfaDataSet types = Cntx.ModelSource.GetDataSetSql(cmd);
            int sum = 0;
            for (int i = 0; i < types.Count; ++i)
            {
              string tp = types.GetString(i, "ARIS_MODELTYPE");
              // Quotes in the type are doubled so the literal stays intact. A null type becomes an
              // empty literal through string.Format.
              cmd = string.Format("SELECT COUNT(REFSTR) FROM ARIS_DIAGRAM WHERE ARIS_MODELTYPE = '{0}'", tp?.Replace("'", "''"));
              object res = Cntx.ModelSource.DB.ExecuteScalar(cmd);
              int cnt = 0;
              if (res != null && !(res is DBNull))
              {
                cnt = ((int)res);
                sum += cnt;
              }
              // The raw type code is shown, not a display name.
              sb.AppendFormat("<tr><td><i>Model:</i> {0}</td><td>{1}</td>", tp, cnt);
              sb.AppendLine();
              sb.AppendLine("</tr>");
            }
            sb.AppendFormat("<tr><td>Total Models Count:</td><td><b>{0}</b></td></tr>", sum);
          }
          sb.AppendLine("</table>");

          sb.AppendLine("</body>");
          sb.AppendLine("</html>");

          // The page is handed over only once it is fully built, so a failure partway through
          // leaves HtmlText unset.
          anObject.HtmlText = sb.ToString();
        }
        catch (Exception exc)
        {
          anObject.CaptionBarException = exc;
        }
      }

    }
}
