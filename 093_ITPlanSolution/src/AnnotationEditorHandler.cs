/*
 * Edits an annotation while showing the thread of notes attached to the same object. OnEnterView
 * records the view's annotation along with its Object and Parent, fills NotesHistory, and stamps
 * NoteInfo with the entry time and user. The presentation callbacks render the same history and a
 * header that names the object. GetHtml lays out the object's annotation tree as indented nested
 * tables, narrowed to the Parent's branch when one is set, and highlights the annotation being
 * edited.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Threading;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class AnnotationEditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Created in OnEnterView; GetHtml depends on it, so OnEnterView must run first.
		/// </summary>
		AnnotationManager am;
		private AlfaReference baseRef = AlfaReference.Empty;
		/// <summary>
		/// The object whose annotation tree is shown; when it is empty, OnEnterView stops before
		/// any rendering.
		/// </summary>
		private AlfaReference objRef = AlfaReference.Empty;
		/// <summary>
		/// When set, limits the rendered tree to this annotation's subtree and its ancestors.
		/// </summary>
		private AlfaReference parentRef = AlfaReference.Empty;
		/// <summary>
		/// Shown in NoteInfo; reset to the entry time in OnEnterView.
		/// </summary>
		private DateTime noteDate = DateTime.Now;
		private string noteUser = "";

		public AnnotationEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try {
				base.OnEnterView(aView);
				am = new AnnotationManager(Cntx);
				IAlfaControl ctrl = null;

				baseRef = aView.BaseReference;
				objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
				parentRef = Cntx.GetRefValue(aView.BaseReference, "Parent");
				// Without an object there is no tree to show, so NotesHistory and NoteInfo are
				// left as they were.
				if(objRef.IsEmpty) return;

				ctrl = aView.FindControl("NotesHistory");
				if (ctrl!= null) {
					ctrl.Data = GetHtml();
				}

				// Stays "Unknown" when there is no rights manager, no person reference or no
				// matching row.
				noteUser = "Unknown";
				AlfaReference usr = AlfaReference.Empty;
				if (Cntx.RightsManager != null) {
					usr = Cntx.RightsManager.PersonRef;
				}
				if (!usr.IsEmpty) {
					AlfaDataSet ds=Cntx.GetDataSet(usr, "Name,FirstName", "");
					if(ds.Count>0) noteUser = ds.GetRefImage(0," ").Image;
				}
				noteDate = DateTime.Now;

				SetNoteInfo(aView);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationHtml anObject)
		{
			try {
				anObject.HtmlText = GetHtml();
			} catch(Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
				anObject.CaptionBarString = ex.Message;
			}
		}

		/// <summary>
		/// Registered under the same event name as OnGetData, but it returns only the header.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetHeaderData(AlfaPresentationHtml anObject)
		{
			try {
				anObject.HtmlText = GetHeaderHtml();
			} catch(Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
				anObject.CaptionBarString = ex.Message;
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			base.OnExitView(aView, bRes);
		}

		private void SetNoteInfo(IAlfaView aView)
		{
			string s = GetNoteInfo(noteDate, noteUser);
			IAlfaControl ctrl = aView.FindControl("NoteInfo");
			if (ctrl != null) ctrl.Data = s;
		}

		private string GetNoteInfo(DateTime aDate, string aUser)
		{
			// The whole line, date included, is HTML-encoded, so markup characters in a user name
			// show as plain text.
			return WebUtility.HtmlEncode(aDate.ToString() + " User: " + aUser);
		}

		private string GetHtml()
		{
			String result = "";
			MemoryStream strm = new MemoryStream(1024);
			try {
				TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(strm);
				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);

				string s = "<body>";
				writer.WriteLine(s);

				writer.WriteLine("   <table cellspacing=\"0px\" cellpadding=\"0px\" style=\"width:100%;\">");

				AlfaDataSet ds = am.GetAnnotationTree(objRef);

				if (!AlfaDataSet.IsNullOrEmpty(ds)) {
					AlfaRefArray refs = new AlfaRefArray();
					ds.ExpandAllRows();

					// idx is the first row written unconditionally and stopIdx the first row not
					// written; by default they cover the whole tree.
					int idx = 0;
					int stopIdx = ds.Count;
					int parentLevel = -1;
					if (!parentRef.IsEmpty) {
						for (int i = 0; i < ds.Count; i++) {
							if (ds[i].Reference.Equals(parentRef)) {
								idx = i;
								parentLevel = ds[i].Level;
								AlfaDataSetRowArray defaultArr = new AlfaDataSetRowArray();
								ds[i].GetAllParentRows(defaultArr);
								for (int j = 0; j < defaultArr.Count; j++) {
									refs.Add(defaultArr[j].Reference);
								}
							} else if (parentLevel != -1 && ds[i].Level <= parentLevel) {
								stopIdx = i;
								break;
							}
						}
					}

					if (parentLevel == -1) {
						parentLevel = 0;
					}

					int levelMultiplier = 30;

					for (int i = 0; i < stopIdx; i++) {
						// Rows before idx are written only if they are ancestors of Parent, which
						// keeps the path down to the branch visible.
						if (i >= idx || refs.Contains(ds[i].Reference)) {
							int lvl = ds[i].Level;
							writer.WriteLine("   <tr>");
							// Indent is 30 px per level; for example, level 2 gives 60 px.
							writer.WriteLine(String.Format("      <td style=\"padding-left:{0}px;\">", lvl * levelMultiplier));

							writer.WriteLine("<table class=\"contenttable\" style=\"width:100%;margin:0px;\" cellspacing=\"0px\" cellpadding=\"0px\">");

							writer.WriteLine("   <tr>");
							string nfo = GetNoteInfo(ds.GetDate(i, "Annotation.LAST_UPDATE"), ds.GetString(i, "Person.Name"));
							writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">");
							writer.WriteLine(nfo);
							writer.WriteLine("      </td>");
							writer.WriteLine("   </tr>");

							writer.WriteLine("   <tr>");
							string stl = "";
							// The annotation open in this editor is shown in bold on a tinted
							// background.
							if (ds[i].Reference.Equals(baseRef)) {
								stl = "font-weight:bold;background-color:azure;";
							}
							string sVal = String.Format("      <td class=\"value\" style=\"margin:0px;padding-left:3px;{0}\">", stl);
							writer.WriteLine(sVal);

							AlfaValue value = ds.GetValue(i, "Annotation.Annotation");
							if (value.Defined() && value is AlfaTextValue) {
								AlfaTextValue textVal = value as AlfaTextValue;
								CultureInfo c = Thread.CurrentThread.CurrentCulture;
								string content = null;
								// Rich text is written as returned for the current culture; plain
								// text is HTML-encoded and its line breaks turned into HTML
								// breaks.
								if (textVal.RichTextDatum != null) {
									content = textVal.GetRichText(c.LCID, Cntx.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode);
								} else {
									content = WebUtility.HtmlEncode(textVal.ToString());
									content = Utils.ReplaceNewLinesWithHtmlBreaks(content);
								}
								writer.WriteLine(content);
							}
							writer.WriteLine("      </td>");
							writer.WriteLine("   </tr>");

							writer.WriteLine("</table>");

							writer.WriteLine("      </td>");
							writer.WriteLine("   </tr>");
						}
					}
				}

				writer.WriteLine("</table>");

				writer.WriteLine("</body>");
				writer.WriteLine("</html>");

				writer.Flush();
				result = AlfaHtmlUtility.GetStreamText(strm);
			} catch (Exception ex) {
				throw ex;
			} finally {
				// The stream is closed whether or not writing fails.
				strm.Close();
			}

			return result;
		}

		private string GetHeaderHtml()
		{
			String result = "";
			MemoryStream strm = new MemoryStream(1024);
			try {
				TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(strm);
				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);

				string s = "<body>";
				writer.WriteLine(s);

				// The header is a single row: the object's class caption beside its display name,
				// both HTML-encoded.
				writer.WriteLine("<table class=\"contenttable\" style=\"width:100%;margin:0px;\" cellspacing=\"0px\" cellpadding=\"0px\">");

				string objName = Cntx.ModelSource.GetRefImage(objRef).Image;
				string objType = Cntx.GetClassCaption(objRef);
				writer.WriteLine("   <tr>");
				writer.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(objType) + "</td>");
				writer.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" + WebUtility.HtmlEncode(objName) + "</td>");
				writer.WriteLine("   </tr>");

				writer.WriteLine("</table>");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");

				writer.Flush();

				result = AlfaHtmlUtility.GetStreamText(strm);
			} catch (Exception ex) {
				throw ex;
			} finally {
				strm.Close();
			}

			return result;
		}
	}
}
