/*
 * Adds notes to an assignment's notepad. OnEnterView resolves the root assignment, the base
 * assignment's ID, the current person's name and the note time, and keeps them in fields. It then
 * fills the "NotesHistory" control with HTML listing earlier notes and shows a one-line info text.
 * OnExitView, on OK with a non-empty note, creates an AssignmentNotepad instance from those
 * fields, relates it to the root assignment and may send a notification mail. OnGetData returns
 * the same history HTML. The fields are set only in OnEnterView, so the other handlers fall back
 * to the initial values if it returned early or never ran.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class AssignmentNotepadEditorHandler : AlfaExecutable
  {
    /// <summary>
    /// These fields are captured on entry and reused on exit, so the saved note carries the same
    /// date, user and ID that the info text showed.
    /// </summary>
    private AlfaReference   rootAssignmentRef = AlfaReference.Empty;
    private AlfaReference   noteAssignmentRef = AlfaReference.Empty;
    private DateTime        noteDate          = DateTime.Now;
    private String          noteAssignmentId  = "";
    private String          noteUser          = "";

    public AssignmentNotepadEditorHandler() : base()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        IAlfaControl   control;

        this.rootAssignmentRef = this.Cntx.GetRefValue(aView.BaseReference, "RootAssignment");
        // Without a root assignment the handler stops here. The fields keep their initial values,
        // and neither the history nor the info control is filled.
        if (this.rootAssignmentRef.IsEmpty == true)
        {
          return;
        }

        this.noteAssignmentRef = this.Cntx.GetRefValue(aView.BaseReference, "BASE");
        // "Unknown" stays as the ID when the view has no BASE reference.
        noteAssignmentId       = "Unknown";
        if (this.noteAssignmentRef.IsEmpty == false)
        {
          this.noteAssignmentId = this.Cntx.GetStrValue(this.noteAssignmentRef, "ID");
        }

        control = aView.FindControl("NotesHistory");
        if (control != null)
        {
          control.Data = this.GetHtml();
        }

        String   s;

        // Build note info text
        noteUser = "Unknown";
        AlfaReference anRef = AlfaReference.Empty;
        // Without a rights manager, or with an empty person reference, noteUser stays "Unknown".
        if (this.Cntx.RightsManager != null)
        {
          anRef = this.Cntx.RightsManager.PersonRef;
        }

        if (anRef.IsEmpty == false)
        {
          AlfaDataSet anUserDs = this.Cntx.GetDataSet(anRef, "Name,FirstName", "");
          if (anUserDs.Count > 0)
          {
            // The name is row 0's reference image over the requested Name and FirstName columns,
            // with " " passed as the separator.
            noteUser = anUserDs.GetRefImage(0, " ").Image;
          }
        }

        // This time, not the exit time, becomes NoteDate of the saved note.
        this.noteDate = DateTime.Now;
        s             = this.CreateNoteInfo(this.noteDate, this.noteUser, this.noteAssignmentId);
        control       = aView.FindControl("NoteInfo");
        if (control != null)
        {
          control.Data = s;
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaPresentationHtml anObject)
    {
      try
      {
        anObject.HtmlText = this.GetHtml();
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
        anObject.CaptionBarString = ex.Message;
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (bRes == true)
      {
        try
        {
          String noteText = this.Cntx.GetStrValue(aView.BaseReference, "NoteText");
          // An empty note creates nothing and sends no mail.
          if (noteText != "")
          {
            AlfaInstance newObj = this.Cntx.CreateInstance("AssignmentNotepad");
            newObj.PutValue("NoteText", noteText);
            newObj.PutValue("NoteDate", this.noteDate);
            newObj.PutValue("NoteAssignmentID", this.noteAssignmentId);
            newObj.PutValue("NoteUser", this.noteUser);
            this.Cntx.AddRelation(newObj.Reference, "RootAssignment", this.rootAssignmentRef);

            // The note is created even when no current person is found; only the mail is skipped.
            // The mail is given the BASE assignment, not the root.
            AlfaReference currentPerson = PersonManager.GetCurrentPerson(this.Cntx);
            if (!currentPerson.IsEmpty)
            {
              bool notifyOriginator = this.Cntx.GetBoolValue(aView.BaseReference, "NotifyOriginator");
              bool notifyAssignee = this.Cntx.GetBoolValue(aView.BaseReference, "NotifyAssignee");
              AssignmentManager.SendAssignmentNoteMail(Cntx, noteText, noteAssignmentRef, currentPerson, notifyOriginator, notifyAssignee);
            }
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Error);
        }
      }
    }

    private String CreateNoteInfo(DateTime aDate, String aUser, String anObjectId)
    {
      // The date and time use the current culture's short formats, then the user and ID follow,
      // e.g. "<date> <time> User: Unknown for Assignment: Unknown".
      return aDate.ToShortDateString() + " " + aDate.ToShortTimeString() + " User: " + aUser + " for Assignment: " + anObjectId;
    }

    private String GetHtml()
    {
      String result = "";

      System.IO.MemoryStream stream = new System.IO.MemoryStream(1024);
      try
      {
        System.IO.TextWriter sw = AlfaHtmlUtility.CreateHtmlWriter(stream);
        sw.WriteLine("<html>");
        AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(sw, false);

        String bodyTag = "<body>";
        sw.WriteLine(bodyTag);
        sw.WriteLine("   <table cellspacing=\"0px\" cellpadding=\"0px\" style=\"width:100%;\">");
        sw.WriteLine("   <tr>");
        sw.WriteLine("      <td style=\"padding:5px;\">");
        sw.WriteLine("<table class=\"contenttable\" style=\"width:100%;margin:0px;\" cellspacing=\"0px\" cellpadding=\"0px\">");

        // This selects every note related to the root assignment, sorted ascending by NoteDate so
        // the oldest note comes first.
        AlfaSql    aSql = new AlfaSql("AssignmentNotepad", "NoteDate,NoteAssignmentID,NoteUser,NoteText", "NoteDate");
        aSql.Where    = "RootAssignment Contains '" + this.rootAssignmentRef.ToString() + "'";
        aSql.SortOrder = SqlSortOrder.Ascending;
        AlfaDataSet  aDs = this.Cntx.GetDataSet(aSql);
        if (aDs.Count > 0)
        {
          for (Int32 i = 0; i < aDs.Count; i++)
          {
            sw.WriteLine("   <tr>");
            sw.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">");
            // The info line is HTML-encoded, because user names and IDs come from stored data.
            sw.WriteLine(System.Net.WebUtility.HtmlEncode(this.CreateNoteInfo(aDs.GetDate(i, "NoteDate"), aDs.GetString(i, "NoteUser"), aDs.GetString(i, "NoteAssignmentID"))));
            sw.WriteLine("      </td>");
            sw.WriteLine("   </tr>");
            sw.WriteLine("   <tr>");
            sw.WriteLine("      <td class=\"cell\" style=\"margin:0px;padding-left:3px;\">");
            String text = aDs.GetString(i, "NoteText");
            // Encoding happens before newlines become break tags, so the inserted tags are not
            // escaped.
            text = System.Net.WebUtility.HtmlEncode(text);
            text = Utils.ReplaceNewLinesWithHtmlBreaks(text);
            sw.WriteLine(text);
            sw.WriteLine("      </td>");
            sw.WriteLine("   </tr>");
          }
        }

        sw.WriteLine("</table>");
        sw.WriteLine("      </td>");
        sw.WriteLine("   </tr>");
        sw.WriteLine("</table>");
        sw.WriteLine("</body>");
        sw.WriteLine("</html>");
        // The writer is flushed before the stream text is read, so buffered output is included.
        sw.Flush();

        result = AlfaHtmlUtility.GetStreamText(stream);
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        // The stream is closed on both success and failure.
        stream.Close();
      }

      return result;
    }
  }
}
