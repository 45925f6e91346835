/*
 * Wraps report body text into a full HTML page for the base object; GetReportText supplies the
 * body and returns an empty string here. GetTemlate fetches a template body for a class and
 * records its style sheets in usedCss. GetHtmlText inlines the Contents of every recorded sheet in
 * a style block, so templates must be fetched inside GetReportText, which runs before the head is
 * written.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectsHtmlTemplateReport : AlfaExecutable
	{
		/// <summary>
		/// Grows across calls on the same instance, since nothing in this class clears it.
		/// </summary>
		private AlfaRefArray usedCss = new AlfaRefArray();

		public ObjectsHtmlTemplateReport() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationHtml anObject)
		{
			try
			{
				anObject.HtmlText = GetHtmlText(anObject.BaseReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		protected virtual string GetReportText(AlfaReference aBaseReference)
		{
			return "";
		}

		protected string GetHtmlText(AlfaReference aBaseReference)
		{
			string strCss = "";
			string strHtml = "<html>\r\n<head>\r\n";

			string strBody = GetReportText(aBaseReference);

			// A style block is written only when some fetched template contributed style sheets.
			if (usedCss.Count > 0)
			{
				for (int i = 0; i < usedCss.Count; i++)
				{
					strCss += Cntx.GetStrValue(usedCss[i], "Contents")  + "\r\n";
				}
				
				strHtml += "<style>\r\n";
				strHtml += strCss;
				strHtml += "</style>\r\n";
			}

			strHtml += "</head>\r\n<body>\r\n";
			strHtml += strBody;
			strHtml += "\r\n</body>\r\n</html>\r\n";

			return strHtml;
		}

		protected string GetTemlate(string className, string templateName)
		{
			string oTemplate = "";

			AlfaSql sql = new AlfaSql("HTML_TemplateBody", "");
			// Builds a prefix condition such as "( AND ClassName ='X' Name='Y' )"; an empty
			// templateName matches any template of the class, and the first row returned is used.
			sql.Where = "( AND ClassName ='" + className + "'";

			if (templateName != "")
			{
				sql.Where += " Name='" + templateName + "' ";
			}
			sql.Where += ")";

			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count > 0)
			{
				AlfaReference aRef = ds.Rows[0].Reference;
				AlfaTextValue t = (AlfaTextValue)Cntx.GetValue(aRef, "Contents");					   
												 
				// A missing or empty body yields an empty string, and that template's style sheets
				// are not recorded.
				if (t != null && t.Defined() && t.Datum != "")
				{
					oTemplate = t.Datum;

					AlfaRefArray r = Cntx.GetRefArrayValue(aRef, "StyleSheets");
					if (r != null)
					{
						for (int i = 0; i < r.Count; i++)
						{
							usedCss.Adjoin(r[i]);
						}
					}
				}
			}
			return oTemplate;
		}
	}
}
