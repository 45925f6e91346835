/*
 * Edits the discussion items attached to a view's base object on behalf of the logged-in person.
 * OnEnterView finds the current person and builds a discussion dataset through a
 * DiscussionGroupManager, keeping both in fields. OnGetItems hands that dataset to the grid with
 * preview enabled, and a confirmed OnExitView writes it back through the same manager. OnGetHeader
 * renders an HTML header naming the base object and the person. Failures are recorded in the
 * view's error state rather than thrown to the caller.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using QuanoLix.Cryptography;
using PrideRen;
using System.IO;
using System.Net;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DSC_ItemsEditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Discussion dataset built in OnEnterView; it stays null when no person is logged in or
		/// creation throws, which OnExitView checks before saving.
		/// </summary>
		private AlfaDataSet dsItems;
		/// <summary>
		/// Logged-in person's info, used for the header's second row and passed to
		/// UpdateDiscussionItems when saving.
		/// </summary>
		private PersonInfo personInfo;
		/// <summary>
		/// The same manager instance builds dsItems on entry and writes it back on exit, so it must
		/// be set before OnExitView saves.
		/// </summary>
		private DiscussionGroupManager dgm;

		public DSC_ItemsEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaReference loggedPerson = PersonManager.GetCurrentPerson(Cntx);
				// With no logged-in person every field stays null: the grid then receives a null
				// dataset and exit saves nothing.
				if (loggedPerson.IsEmpty)
				{
					return;
				}
				personInfo = PersonManager.GetPersonInfo(Cntx, loggedPerson);

				AlfaReference aBaseRef = aView.BaseReference;
				dgm = new DiscussionGroupManager(Cntx);
				dsItems = dgm.CreateDiscussionDataSet(aBaseRef, loggedPerson, false);
				dgm.SetItemRowReferences(dsItems, false);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetHeader")]
		public string OnGetHeader(IAlfaView aView)
		{
			try
			{
				return GetHeaderHtml(aView.BaseReference);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
				// On failure the header shows the literal text None instead of HTML.
				return "None";
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetItems(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = dsItems;
				anObject.HasToolBar = false;
				anObject.HasPreview = true;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false bRes means the view closed without confirmation, so edits are discarded.
			if (!bRes)
			{
				return;
			}
			try
			{
				if (dsItems == null)
				{
					return;
				}
				dgm.UpdateDiscussionItems(aView.BaseReference, dsItems, personInfo);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}

		/// <summary>
		/// Builds a full HTML document holding a table with one or two rows: the base object's
		/// class caption and image, then, only when personInfo is set, the person's class caption
		/// and full name. All cell text is HTML-encoded.
		/// </summary>
		private string GetHeaderHtml(AlfaReference aBaseRef)
		{
			string rowContent;
			string headerText = "";
			MemoryStream capObj = new MemoryStream(1024);
			try
			{
				TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(capObj);
				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);
				string htmlBodyTag = "<body>";
				writer.WriteLine(htmlBodyTag);
				writer.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%;\" cellspacing=\"0px\" cellpadding=\"0px\">");

				string valImage = Cntx.ModelSource.GetRefImage(aBaseRef).Image;
				string caption = Cntx.GetClassCaption(aBaseRef);
				writer.WriteLine("   <tr>");
				rowContent = "      <td class=\"label\" style=\"padding-left:3px;\">" +
					WebUtility.HtmlEncode(caption) + "</td>";
				writer.WriteLine(rowContent);
				rowContent = "      <td class=\"value\" style=\"padding-left:3px;\">" +
					WebUtility.HtmlEncode(valImage) + "</td>";
				writer.WriteLine(rowContent);
				writer.WriteLine("   </tr>");

				if (personInfo != null){
					AlfaReference personRef = personInfo.Reference;
					caption = Cntx.GetClassCaption(personRef);
					valImage = personInfo.FullName;
					writer.WriteLine("   <tr>");
					rowContent = "      <td class=\"label\" style=\"padding-left:3px;\">" +
						WebUtility.HtmlEncode(caption) + "</td>";
					writer.WriteLine(rowContent);
					rowContent = "      <td class=\"value\" style=\"padding-left:3px;\">" +
						WebUtility.HtmlEncode(valImage) + "</td>";
					writer.WriteLine(rowContent);
					writer.WriteLine("   </tr>");
				}


				writer.WriteLine("</table>");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");

				// Flushing first puts all buffered text into the stream before GetStreamText reads
				// it back.
				writer.Flush();
				headerText = AlfaHtmlUtility.GetStreamText(capObj);
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Runs whether or not building succeeded, so the stream is closed on both paths.
				capObj.Close();
			}
			return headerText;
		}

	}
}
