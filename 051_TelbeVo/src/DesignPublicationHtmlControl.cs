/*
 * Builds the designer panel for an HTML publication: a full-height wrapper holding an iframe that
 * shows the publication, with a property grid docked on the right. The constructor takes its ID
 * from the designer object and sets the CSS classes. CreateContent builds both children and lays
 * them out through DockingSupport. When asked, it then adds a script that creates the client-side
 * object named by JsVarName.
 */
using PrideRen;
using System;
using AlfaCore;
using System.Globalization;
using PrideRen.Html;

namespace TelbeVo
	{
	public class DesignPublicationHtmlControl : POControl
	{
		protected AlfaPresentationPublicationHtml designer = null;

		public const int SplitterWidth = 4;

		int treeWidth = 400;

		public DesignPublicationHtmlControl(IContentProvider anOwner, AlfaPresentationPublicationHtml anObj)
		  : base(anOwner, anObj)
		{
			designer = anObj;

			Style["overflow"] = "auto";



			ID = designer.Id ;
			varName = designer.Id + "_app";

			AddClass("dsgn_tree_w_grd");
			AddClass("po");
			AddClass("jsobj");

			// The constructor parameter is the publication type, so this cast only succeeds when
			// the passed object is also a TorlafenPresentationDesignTree; otherwise it throws.
			treeWidth = ((AlfaPresentationDesignTree)anObj).ExplorerWidth;
		}

		public string JsVarName
		{
			get
			{
				// ID is set to designer.Id in the constructor, so a designer id of "p1" gives
				// "dtjs_p1". This differs from varName, which gets the "_app" suffix.
				return GetJsVarName(ID);
			}
		}

		public static string GetJsVarName(string anId)
		{
			return "dtjs_" + anId;
		}

		protected void AddEmbededScripts()
		{

			string aCommand =
				Environment.NewLine
				+ JsVarName + " = new DesignPublicationHtmlControl(\"" + JsVarName + "\", \"" + ID + "\", \"" + designer.Id + "\");"
				+ Environment.NewLine;

			// The script goes in as a content object with an empty id and no control. This is the
			// same form the tree control uses for its script-only commands.
			owner.AddContentObject("", null, aCommand);
		}

		public override void CreateContent(bool bInsertScript)
		{
			int gridWidth = 300;

			var viewWrapper = CreateControl("div");
			viewWrapper.ID = designer.Id + "_viewwrapper";
			viewWrapper.Style["position"] = "absolute";
			viewWrapper.Style["top"] = "0px";
			viewWrapper.Style["bottom"] = "0px";
			viewWrapper.Style["background-color"] = "green";

			var iframeView = viewWrapper.CreateControl("iframe");
			iframeView.ID = designer.Id + "extview";
			iframeView.Style["position"] = "absolute";
			iframeView.Style["left"] = "0px";
			iframeView.Style["top"] = "0px";
			iframeView.Style["width"] = "100%";
			iframeView.Style["height"] = "100%";
			iframeView.Style["background-color"] = "white";
			iframeView.Style["border"] = "solid 0px black";
			

			if (!string.IsNullOrEmpty(designer.PublicationPath))
				{
				string aFileName = WebUtils.NormalizeFileName(designer.PublicationPath);

				// The iframe gets a src only when a path is set; otherwise it stays empty.
				iframeView.Attributes["src"] = designer.PublicationPath;
				}

		


			var gridControl = new PropertyGridControl(owner, designer.Grid);
			this.Controls.Add(gridControl);
			// The grid's element id is the grid object's own id, not one derived from this
			// control's ID.
			gridControl.ID = designer.Grid.Id;
			gridControl.Style["position"] = "absolute";
			gridControl.Style["top"] = "0px";
			gridControl.Style["bottom"] = "0px";
			// gridWidth is also passed to the docking call below, so the CSS width and the docked
			// width stay equal at 300 px.
			gridControl.Style["width"] = gridWidth.ToString(CultureInfo.InvariantCulture) + "px";

			gridControl.SetTabIndexAttribute(3000);

			// Passing true lets the grid add its own embedded script as well as its markup.
			gridControl.CreateContent(true);

			DockedControlsArry dks = new DockedControlsArry(owner);

			// The view wrapper takes whatever space the 300 px right-docked grid leaves.
			dks.AddFillControl(viewWrapper, false, true);
			dks.AddDockedControl(gridControl, VSPanelDocking.Right, gridWidth, "");

			DockingSupport.DockControls(this, dks);

			if (bInsertScript) AddEmbededScripts();
		}



	}
}
