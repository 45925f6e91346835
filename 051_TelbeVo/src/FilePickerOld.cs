/*
 * Older file picker variant whose text box shows a Text value set by the caller. Its client object
 * is created as FilePickerOld.
 */
using AlfaCore;
using TelbeVo.AjaxReflection;
using PrideRen;
using PrideRen.Html;
using System;

namespace TelbeVo
{
    public class FilePickerOld : FilePickerBase
	{
		private string text = "";

		public FilePickerOld(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl)
		{
		}

		public FilePickerOld(IContentProvider anOwner)
			: this(anOwner, null)
		{
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);
			// Text must be set before CreateContent; later changes do not reach the markup.
			edt.Attributes["value"] = text;
		}

		protected override void AddEmbededScripts()
		{
			string sScript = Environment.NewLine + JsVarName + " = new FilePickerOld(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;

			owner.AddContentObject("", null, sScript);
		}
	}
}
