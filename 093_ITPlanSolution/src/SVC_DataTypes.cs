/*
 * Renders the data type descriptions of a service and of each of its operations as one HTML page.
 * The service text comes from the DataTypes property of the object its DataTypes reference points
 * to. Each operation adds a heading line, its text and a blank line. The text goes into a
 * paragraph styled to keep its line breaks, rendered through a memory stream into HtmlText.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SVC_DataTypes : AlfaExecutable
	{
		public SVC_DataTypes() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationHtml anObject)
		{
			try
			{
				AlfaReference svcRef = anObject.BaseReference;
				anObject.HtmlText = "";

				string s;

				StringBuilder sb = new StringBuilder();

				// An empty reference skips the service-level text, and the operations are still
				// listed.
				AlfaReference svcDataRef = this.Cntx.GetRefValue(svcRef, "DataTypes");

				if (!svcDataRef.IsEmpty)
				{
					s = this.Cntx.GetStrValue(svcDataRef, "DataTypes");

					sb.AppendLine(s);
				}

				AlfaRefArray iArray = this.Cntx.GetRefArrayValue(svcRef, "Operations");

				if(iArray.Count > 0)
				{
					// All operations are read with one query over their references.
					AlfaSelectSql OperationsSql = new AlfaSelectSql("ServiceOperation", iArray, "Name,DataTypes");

					AlfaDataSet OperationsDataSet = this.Cntx.GetDataSet(OperationsSql);

					for(int i=0; i<OperationsDataSet.Count; i++) {

						string operationName = OperationsDataSet.GetString(i, "Name");
						s = OperationsDataSet.GetString(i, "DataTypes");
						sb.AppendLine(CommonUtil.GetClassTrCaption(this.Cntx, "ServiceOperation") + " " + operationName);
						sb.AppendLine(s);
						sb.AppendLine();
					}
				}

				// Output into a memory stream
				TextAttributes attrs = new TextAttributes("Arial",8.00f, FontStyle.Regular, ColorTranslator.FromHtml("#333333") );

				OutlineControl objectsText = new OutlineControl("p");

				objectsText.SetFontAttributes(attrs);
				objectsText.Style["color"] = ColorTranslator.ToHtml(attrs.Color);
				objectsText.InnerText = sb.ToString();
				// "pre-line" keeps the newlines of the accumulated text visible in the rendered
				// paragraph.
				objectsText.Style["white-space"] = "pre-line";

				MemoryStream ms = new MemoryStream();
				try
				{
					// First we write out the text to a stream
					TextWriter tw = new StreamWriter(ms, Encoding.UTF8);

					tw.WriteLine("<html>");
					tw.WriteLine("<body>");
					objectsText.RenderHtml(tw);
					tw.WriteLine("</body>");
					tw.WriteLine("</html>");

					// Flush pushes buffered text into the stream, and the position is reset so the
					// reader starts at the beginning.
					tw.Flush();

					// from which we can read it back into the string
					ms.Position = 0;
					StreamReader reader = new StreamReader(ms);
					// Each "<br>" in the rendered output is rewritten to the self-closed "<br/>"
					// form.
					anObject.HtmlText = reader.ReadToEnd()
						.Replace("<br>", "<br/>");
					// Avoid problem in HTML/XHTML violation issue 3541496

				} finally {
					ms.Close();
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
