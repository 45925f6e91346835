/*
 * Renders the discussion history of one Object and Group. OnEnterView reads both references and,
 * when an object is present, snapshots Status and Comments along with the current person.
 * OnGetHeader builds a two-row HTML table naming the object and group, and OnGetHistoryData
 * renders every entry returned by the discussion group manager. Rendering failures are recorded on
 * the view or on the presentation object, and in the latter case the message also appears in the
 * caption bar.
 */
using System.IO;
using System.Net;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DSC_HistoryEditorHandler : AlfaExecutable
	{
		private AlfaReference objRef = AlfaReference.Empty;
		private AlfaReference groupRef = AlfaReference.Empty;

		private PersonInfo personInfo = null;

		AlfaDataSet dsPrevInfo;
		DiscussionGroupManager dgm;

		#region Event handlers
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{ 
				dgm = new DiscussionGroupManager(Cntx);
				
				objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
				groupRef = Cntx.GetRefValue(aView.BaseReference, "Group");

				// Without an object, the snapshot and person lookup are skipped, but both
				// references are already set for the rendering methods.
				if (objRef.IsEmpty)
					return;

				dsPrevInfo = Cntx.GetTransactionalDataSet(aView.BaseReference, "Status,Comments", "");
				AlfaReference personRef = PersonManager.GetCurrentPerson(Cntx);
				if (!personRef.IsEmpty)
				{
					personInfo = PersonManager.GetPersonInfo(Cntx, personRef);
				}
			}
			catch (System.Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetHeader")]
		public string OnGetHeader(IAlfaView aView)
		{
			try
			{ 
				return GetHeaderHtml();
			}
			catch (System.Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
				// On failure, the header becomes the literal None and the error is stored on the
				// view.
				return "None";
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetHistoryData(AlfaPresentationHtml anObject)
		{
			try
			{
				anObject.HtmlText = GetHistoryHtml();
			}
			catch (System.Exception anErr)
			{
				anObject.ErrorState.Set(anErr, AppError.Error);
				anObject.CaptionBarString = anErr.Message;
			}
		}

		#endregion Event handlers 

		/// <summary>
		/// Two rows, each a class caption beside reference image text, first for the object and
		/// then for the group. Both values are HTML-encoded, and the stream is closed in finally.
		/// </summary>
		string GetHeaderHtml()
		{
			string result = "";

			MemoryStream stream = new MemoryStream(1024);

			try
			{
				TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(stream);

				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);

				string sBodyStyle = "<body>";
				
				writer.WriteLine(sBodyStyle);
				writer.WriteLine("<table class=\"contenttable\" style=\"width:100%;margin:0px;\" cellspacing=\"0px\" cellpadding=\"0px\">");

				string image = Cntx.ModelSource.GetRefImage(objRef).Image;
				string sClass1 = Cntx.GetClassCaption(objRef);

				writer.WriteLine("   <tr>");
				writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(sClass1) + "</td>");
				writer.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(image) + "</td>");
				writer.WriteLine("   </tr>");

				sClass1 = Cntx.GetClassCaption(groupRef);
                image = Cntx.ModelSource.GetRefImage(groupRef).Image;

                writer.WriteLine("   <tr>");
				writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(sClass1) + "</td>");
				writer.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(image) + "</td>");
				writer.WriteLine("   </tr>");

				writer.WriteLine("</table>");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");
				writer.Flush();

				result = AlfaHtmlUtility.GetStreamText(stream);
			}
			catch (System.Exception anErr)
			{
				throw anErr;
			}
			finally
			{
				stream.Close();
			}

			return result;
		}

		string GetHistoryHtml()
		{
			string sResult = "";

			// History is fetched before the stream is created, so a failure here propagates with
			// no stream to close.
			AlfaDataSet ds = dgm.GetDiscussionHistory(objRef, groupRef);

			MemoryStream stream = new MemoryStream(1024);

			try
			{
				TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(stream);

				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);

				string sBodyStyle = "<body>";

				writer.WriteLine(sBodyStyle);

				// An outer one-cell table adds 5px padding around the inner content table that
				// holds the entries.
				writer.WriteLine("   <table cellspacing=\"0px\" cellpadding=\"0px\" style=\"width:100%;\">");
				writer.WriteLine("   <tr>");
				writer.WriteLine("      <td style=\"padding:5px;\">");
				writer.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%;\" cellspacing=\"0px\" cellpadding=\"0px\">");

				// With no history rows, the inner table is written with no rows.
				if(ds.Count > 0)
                {
					
					// Each history row becomes three table rows: date plus user, then translated
					// status label plus status, then the comments.
					for(int ii=0; ii<ds.Count; ii++)
                    {
						System.DateTime date = ds.GetDate(ii, "ChangeDate");

						string sPerson = ds.GetString(ii, "Person");
						string sStatus = ds.GetString(ii, "Status", false);
						string sComments = ds.GetString(ii, "Comments");
						

						writer.WriteLine("   <tr>");
						writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">");
						// The date uses DateTime.ToString(), so its format follows the current
						// culture. The whole line, including the translated label, is encoded
						// before writing.
						string s = date.ToString() + " " + SolTr.Translate("User") + ": " + sPerson;
						s = WebUtility.HtmlEncode(s);
						writer.WriteLine(s);
						writer.WriteLine("      </td>");
						writer.WriteLine("   </tr>");
						writer.WriteLine("   <tr>");
						writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">");
						s = SolTr.Translate("Discussion Status") + ": " + sStatus;
						s = WebUtility.HtmlEncode(s);
						writer.WriteLine(s);
						writer.WriteLine("      </td>");
						writer.WriteLine("   </tr>");
						writer.WriteLine("   <tr>");
						writer.WriteLine("      <td class=\"value\" style=\"margin:0px;padding-left:3px;\">");
						// Comments are HTML-encoded before ReplaceNewLinesWithHtmlBreaks runs, so
						// markup that call adds is not escaped, while markup typed into the
						// comment is.
						sComments = QuanoLix.Utils.ReplaceNewLinesWithHtmlBreaks(WebUtility.HtmlEncode(sComments));
						writer.WriteLine(sComments);
						writer.WriteLine("      </td>");
						writer.WriteLine("   </tr>");
					}

				}

				writer.WriteLine("</table>");

				writer.WriteLine("      </td>");
				writer.WriteLine("   </tr>");
				writer.WriteLine("</table>");

				writer.WriteLine("</body>");
				writer.WriteLine("</html>");
				writer.Flush();

				sResult = AlfaHtmlUtility.GetStreamText(stream);
			}
			catch (System.Exception anErr)
			{
				throw anErr;
			}
			finally
			{
				stream.Close();
			}

			return sResult;
		}
	}
}
