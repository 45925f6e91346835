/*
 * Backs the editor for a discussion contribution tied to an Object and a Group. OnEnterView reads
 * both references and, when an object is present, snapshots the record's Status and Comments along
 * with the current person. The header handlers render the object and group as a small HTML table,
 * and OnGetStatuses fills the status list and defaults a blank status. OnExitView compares the
 * saved values with the snapshot and, only on a change, stamps the date, writes a history item and
 * optionally notifies group members.
 */
using System.IO;
using System.Net;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DSC_ContributionEditorHandler : AlfaExecutable
	{
		private AlfaReference objRef = AlfaReference.Empty;
		private AlfaReference groupRef = AlfaReference.Empty;

		private PersonInfo personInfo = null;

		/// <summary>
		/// Status and Comments as they stood on entry. OnExitView compares against this snapshot,
		/// so it is meaningful only after OnEnterView ran with a non-empty Object.
		/// </summary>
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

				// Without an object, the snapshot and person lookup are skipped, leaving
				// dsPrevInfo unset and personInfo null.
				if(objRef.IsEmpty)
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
				// On failure, the header text is the literal None and the error is recorded on the
				// view.
				return "None";
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetHeaderData(AlfaPresentationHtml anObject)
		{
			try
			{
				anObject.HtmlText = GetHeaderHtml();
			}
			catch (System.Exception anErr)
			{
				anObject.ErrorState.Set(anErr, AppError.Error);
				anObject.CaptionBarString = anErr.Message;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetStatuses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try 
			{
				AlfaDataSet ds = dgm.GetGroupStatusesDataSet(objRef, groupRef);

				string status = Cntx.GetStrValue(aView.BaseReference, "Status", false);
				// A blank status defaults to the first value of the first row of the status list
				// and is saved back. With an empty list, it stays blank.
				if (status == "" && ds.Count > 0)
				{
					status = ds[0].GetString(0, true);
					Cntx.PutValue(aView.BaseReference, "Status", status);
				}
				ds.Select(status, true);
				aCtrl.DataSet = ds;
			}
			catch (System.Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (bRes)
			{
				try
				{
					AlfaDataSet ds = Cntx.GetTransactionalDataSet(aView.BaseReference, "Status,Comments", "");

					string status = dsPrevInfo.GetString(0, "Status", false);
					string text = dsPrevInfo.GetString(0, "Comments");

					string status2 = ds.GetString(0, "Status", false);
					string text2 = ds.GetString(0, "Comments");

					// Saving with Status and Comments unchanged from the entry snapshot produces
					// no date change, history item or mail.
					if (status != status2 || text != text2)
					{
						AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
						if (inst == null)
							throw new AlfaSolutionException(SolTr.Translate("The base object has not been found."));

						System.DateTime dt = System.DateTime.Today;

						// ChangeDate is set to today only when the status changed. A comment-only
						// edit still creates a history item.
						if (status != status2)
							Cntx.PutValue(inst, "ChangeDate", dt);

						dgm.CreateDiscussionHistoryItem(inst, personInfo);

						IAlfaControl ctrl = aView.FindControl("NotifyGroupMembers");
						// Mail goes out only when the NotifyGroupMembers control exists with data
						// True and a current person was found on entry.
						bool bSendMail = ctrl != null && ctrl.Data == "True";

						if (personInfo != null & bSendMail)
						{
							dgm.SendContributionNotificationMail(inst, personInfo);
						}
					}
				}
				catch (System.Exception anErr)
				{
					aView.ErrorState.Set(anErr, AppError.Error);
				}
			}
		}
		#endregion Event handlers 

		/// <summary>
		/// Writes a two-row table: the object's class caption beside its reference image text, then
		/// the same for the group, with every cell HTML-encoded. The memory stream is closed in
		/// finally whether or not writing succeeds.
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
				writer.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%\" cellspacing=\"0px\" cellpadding=\"0px\">");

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
	}
}
