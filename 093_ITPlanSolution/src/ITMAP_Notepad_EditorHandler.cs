/*
 * Shows and adds notes tied to a combination of one IT map object with one X object and one Y
 * object. OnEnterView reads the three references from the view's base reference, fills the history
 * control, and fixes the author name and time for a new note. The two presentation handlers render
 * a history page and a header page naming the three objects, both written as HTML into a memory
 * stream. The history lists stored notes queried for that exact triple, newest first. On exit with
 * bRes true, OnExitView creates an ITMapNotepad instance from the entered text and the stored
 * fields and may send a notification mail.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
   /// Editor handler for IT Map Notepad.
   /// </summary>
   [AlfaClass("EditorHandler")]
   public class ITMAP_Notepad_EditorHandler : AlfaExecutable
   {
      /// <summary>
      /// References read in OnEnterView from the view's BASE, XObject and YObject attributes; the
      /// history query and every new note use all three together.
      /// </summary>
      private AlfaReference objRef = AlfaReference.Empty;
      private AlfaReference xRef = AlfaReference.Empty;
      private AlfaReference yRef = AlfaReference.Empty;
      /// <summary>
      /// Time and author shown for the new note. They are captured when the view is entered and
      /// written to the note on exit, so the saved note carries the time the view was opened, not
      /// the time it was saved.
      /// </summary>
      private DateTime noteDate = DateTime.Now;
      private string noteUser = "";
		
      #region Constructors

      /// <summary>
      /// Constructor.
      /// </summary>
      public ITMAP_Notepad_EditorHandler() {}
      #endregion

      #region Methods
      #region OnEnterView
		
      /// <summary>
      /// Handles EnterView for IT Map Notepad.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            IAlfaControl iCtrl = null;
            this.objRef = Cntx.GetRefValue(aView.BaseReference, "BASE");
            this.xRef = Cntx.GetRefValue(aView.BaseReference, "XObject");
            this.yRef = Cntx.GetRefValue(aView.BaseReference, "YObject");

            // Without a base object the handler stops here: the history control is not filled and
            // noteUser stays empty. noteDate keeps the time the handler was created, and the note
            // info is not shown.
            if (this.objRef.IsEmpty)
            {
               return;
            }

            iCtrl = aView.FindControl("NotesHistory");
            if (iCtrl != null)
            {
               iCtrl.Data = GetHtml();
            }

            // Author defaults to "Unknown". It is replaced by the person's name image from Name
            // and FirstName only when a rights manager gives a non-empty person that has a data
            // row.
            this.noteUser = "Unknown";			

            AlfaReference personRef = AlfaReference.Empty;
            if (Cntx.RightsManager != null)
            {
               personRef = Cntx.RightsManager.PersonRef;
            }
            if (!personRef.IsEmpty)
            {
               AlfaDataSet nameDS = Cntx.GetDataSet(personRef, "Name,FirstName", "");
               if (nameDS.Count > 0)
               {
                  this.noteUser = nameDS.GetRefImage(0, " ").Image;
               }
            }
            this.noteDate = DateTime.Now;

            // Note info
            SetNoteInfo(aView);
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetPresentationData

      /// <summary>
      /// Handles GetPresentationData for IT Map Notepad.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetPresentationData")]
      public void OnGetData(AlfaPresentationHtml anObject)
      {
         try
         {
            // Failures go to the error state, and the exception message is also shown in the
            // caption bar.
            anObject.HtmlText = GetHtml();
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
            anObject.CaptionBarString = e.Message;
         }
      }

      /// <summary>
      /// Handles GetPresentationData for IT Map Notepad.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetPresentationData")]
      public void OnGetHeaderData(AlfaPresentationHtml anObject)
      {
         try
         {
            // Carries the same OnGetPresentationData attribute as OnGetData, but returns the
            // header page naming the three objects instead of the history.
            anObject.HtmlText = GetHeaderHtml();
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
            anObject.CaptionBarString = e.Message;
         }
      }
      #endregion
      #region OnExitView
      /// <summary>
      /// Handles ExitView for IT Map Notepad.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         if (bRes)
         {
            try
            {
               string noteText = Cntx.GetStrValue(aView.BaseReference, "NoteText");
               // An empty text adds no note. Otherwise a new ITMapNotepad instance receives the
               // text, the date and user fixed in OnEnterView, and the three references. The user
               // is stored as a display string, not as a reference.
               if (noteText != "")
               {
                  AlfaInstance notepadEntry = Cntx.CreateInstance("ITMapNotepad");
                  notepadEntry.PutValue("NoteText", noteText);
                  notepadEntry.PutValue("NoteDate", this.noteDate);
                  notepadEntry.PutValue("Object", this.objRef);
                  notepadEntry.PutValue("XObject", this.xRef);
                  notepadEntry.PutValue("YObject", this.yRef);
                  notepadEntry.PutValue("NoteUser", this.noteUser);                  
                  // A mail is sent only when a current person exists and the NotifyMapResponsible
                  // flag on the view's base object is set.
                  AlfaReference ownerRef = PersonManager.GetCurrentPerson(Cntx);
                  if (!ownerRef.IsEmpty && Cntx.GetBoolValue(aView.BaseReference, "NotifyMapResponsible"))
                  {
                     ITStrategyManager.SendNotepadMail(Cntx, notepadEntry, ownerRef);
                  }
               }
            }
            catch (Exception e)
            {
               aView.ErrorState.Set(e, AppError.Error);
            }
         }
      }
      #endregion
      #region SetNoteInfo
      /// <summary>
      /// Sets date/user info.
      /// </summary>
      private void SetNoteInfo(IAlfaView aView)
      {
         string noteInfo = GetNoteInfo(this.noteDate, this.noteUser);
         IAlfaControl iCtrl = aView.FindControl("NoteInfo");
         if (iCtrl != null)
         {
            iCtrl.Data = noteInfo;
         }
      }
      #endregion
      #region GetNoteInfo
      /// <summary>
      /// Returns info string for note.
      /// </summary>
      private string GetNoteInfo(DateTime aDate, string aUser)
      {
         // The date is formatted by DateTime.ToString with the current culture. The whole string
         // is HTML-encoded, so a user name containing markup characters shows as plain text; for
         // example, user Unknown gives the date followed by " User: Unknown".
         return WebUtility.HtmlEncode(aDate.ToString() + " User: "+ aUser);
      }
      #endregion
      #region GetHtml
      /// <summary>
      /// Returns full page html.
      /// </summary>
      private string GetHtml()
      {
         string result = "";
         MemoryStream stream = new MemoryStream(1024);
         try
         {
            // Writes an outer table with one padded cell that holds the content table; each note
            // adds two rows to the content table.
            TextWriter htmlWriter = AlfaHtmlUtility.CreateHtmlWriter((Stream)stream);
            htmlWriter.WriteLine("<html>");
            AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(htmlWriter, false);
            string line = "<body>";
            htmlWriter.WriteLine(line);
            htmlWriter.WriteLine("   <table cellspacing=\"0px\" cellpadding=\"0px\" style=\"width:100%\">");
            htmlWriter.WriteLine("   <tr>");
            htmlWriter.WriteLine("      <td style=\"padding:5px;\">");
            htmlWriter.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%;\" cellspacing=\"0px\" cellpadding=\"0px\">");			
            // Selects NoteDate, NoteUser and NoteText of notes whose Object, XObject and YObject
            // all equal the stored references, which are written as text into the filter. Sorting
            // by NoteDate descending puts the newest note first. With no match, only the empty
            // table frame is written.
            AlfaSql sql = new AlfaSql("ITMapNotepad", "NoteDate,NoteUser,NoteText", "NoteDate");
            sql.Where = "(AND ";
            sql.Where += "Object = '" + this.objRef + "' XObject = '" + this.xRef + "' YObject = '" + this.yRef + "' ";
            sql.Where += ")";
            sql.SortOrder = SqlSortOrder.Descending;
			
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count > 0)
            {
               for (int i = 0; i < ds.Count; i++)
               {
                  htmlWriter.WriteLine("   <tr>");
                  htmlWriter.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">");
                  string noteInfo = GetNoteInfo(ds.GetDate(i, "NoteDate"), ds.GetString(i, "NoteUser"));
                  htmlWriter.WriteLine(noteInfo);
                  htmlWriter.WriteLine("      </td>");
                  htmlWriter.WriteLine("   </tr>");
                  htmlWriter.WriteLine("   <tr>");
                  htmlWriter.WriteLine("      <td class=\"value\" style=\"margin:0px;padding-left:3px;\">");
                  string noteText = ds.GetString(i, "NoteText");
                  // The text is HTML-encoded before new lines become breaks, so the inserted break
                  // tags stay markup while markup typed by users is shown as text.
                  noteText = Utils.ReplaceNewLinesWithHtmlBreaks(WebUtility.HtmlEncode(noteText));
                  htmlWriter.WriteLine(noteText);
                  htmlWriter.WriteLine("      </td>");
                  htmlWriter.WriteLine("   </tr>");
               }
            }

            htmlWriter.WriteLine("</table>");
            htmlWriter.WriteLine("      </td>");
            htmlWriter.WriteLine("   </tr>");
            htmlWriter.WriteLine("</table>");

            htmlWriter.WriteLine("</body>");
            htmlWriter.WriteLine("</html>");
            // The writer is flushed before the stream is read so buffered text is included in the
            // result. The finally block closes the stream on both success and failure.
            htmlWriter.Flush();
            result = AlfaHtmlUtility.GetStreamText(stream);
         }
         catch(Exception e)
         {
            throw (e);
         }
         finally
         {
            stream.Close();
         }
         return result;
      }
      #endregion
      #region GetHeaderHtml
      /// <summary>
      /// Returns header html.
      /// </summary>
      private string GetHeaderHtml()
      {
         string result = "";
         MemoryStream stream = new MemoryStream(1024);
         try
         {
            TextWriter htmlWriter = AlfaHtmlUtility.CreateHtmlWriter((Stream)stream);
            htmlWriter.WriteLine("<html>");
            AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(htmlWriter, false);
            string line = "<body>";
            htmlWriter.WriteLine(line);
            htmlWriter.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%;\" cellspacing=\"0px\" cellpadding=\"0px\">");
            string image = "";
            string caption = "";
            string className = "";
            string props = "";
            AlfaDataSet ds;
            // First row: the translated class caption of the base object, and its image built from
            // its class's default image properties joined with spaces. The image stays empty if no
            // data row is found.
            caption = Tr.TranslateMM(Cntx.GetClassCaption(this.objRef));
            className = Cntx.GetClassName(this.objRef);
            props = Cntx.ModelSource.ViewManager.GetDefaultImageProperties(className);
            ds = Cntx.GetDataSet(this.objRef, props, "");
            if (ds.Count > 0)
            {
               image = ds.GetCombinedString(0, props, " ", true);
            }
            htmlWriter.WriteLine("   <tr>");
            htmlWriter.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(caption) + "</td>");
            htmlWriter.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(image) + "</td>");
            htmlWriter.WriteLine("   </tr>");

            caption = Tr.TranslateMM(Cntx.GetClassCaption(this.xRef));
            className = Cntx.GetClassName(this.xRef);
            // The X object's image always uses LevelID and Name instead of its class's default
            // image properties.
            props = "LevelID,Name";
            ds = Cntx.GetDataSet(this.xRef, props, "");
            // image is reset before each lookup, so an object without a data row shows an empty
            // value instead of the previous object's image.
            image = "";
            if (ds.Count > 0)
            {
               image = ds.GetCombinedString(0, props, " ", true);
            }
            htmlWriter.WriteLine("   <tr>");
            htmlWriter.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(caption) + "</td>");
            htmlWriter.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(image) + "</td>");
            htmlWriter.WriteLine("   </tr>");

            // The Y object uses its class's default image properties, like the base object.
            caption = Tr.TranslateMM(Cntx.GetClassCaption(this.yRef));
            className = Cntx.GetClassName(this.yRef);
            props = Cntx.ModelSource.ViewManager.GetDefaultImageProperties(className);
            ds = Cntx.GetDataSet(this.yRef, props, "");
            image = "";
            if (ds.Count > 0)
            {
               image = ds.GetCombinedString(0, props, " ", true);
            }
            htmlWriter.WriteLine("   <tr>");
            htmlWriter.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(caption) + "</td>");
            htmlWriter.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(image) + "</td>");
            htmlWriter.WriteLine("   </tr>");

            htmlWriter.WriteLine("</table>");

            htmlWriter.WriteLine("</body>");
            htmlWriter.WriteLine("</html>");
            htmlWriter.Flush();
            result = AlfaHtmlUtility.GetStreamText(stream);
         }
         catch(Exception e)
         {
            throw (e);
         }
         finally
         {
            stream.Close();
         }
         return result;
      }
      #endregion
      #endregion
   }
}
