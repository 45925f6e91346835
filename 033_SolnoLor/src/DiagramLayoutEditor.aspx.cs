/*
 * Sets up the diagram layout editor page. It adds the diagram script and style files to those of
 * the base application page, has CreateContent of DiagramLayoutEditorContentProvider run on load,
 * and puts an empty JSON script element with id dd_diagram in the page header for the diagram
 * control.
 */
using System.Collections.Generic;
using TelbeVo;
using SolnoLor.Common;

namespace SolnoLor
{
	public partial class DiagramLayoutEditor : Application
	{
		# region HandlingScripts
        public override void AddJsFiles()
        {
            base.AddJsFiles();

            this.AddJsFile("ddscroll.js");
            this.AddJsFile("ddsupport.js");
            this.AddJsFile("dd.js"); 
            this.AddJsFile("dddraw.js");
            this.AddJsFile("ddfunc.js");
            this.AddJsFile("ddlinkf.js");
            this.AddJsFile("ddctrl.js");
        }
  
        public override void AddCssFiles()
        {
            // dd.css is added before the base styles, while the diagram scripts are added after
            // the base scripts.
            this.AddCssFile("dd.css");
            base.AddCssFiles();
        }

        protected override void AddHeaderScripts()
        {
            this.AddOnLoadScript(typeof(DiagramLayoutEditorContentProvider), "CreateContent", true);
        }

        protected override List<string> GetMergedFileNames()
        {
            List<string> aResult = base.GetMergedFileNames();
           	aResult.Add(IncludeFileBuildHandling.EXPAND_JS);

            return aResult;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
			
            //////////// for diagram control
            GenericControl aControl = new GenericControl("script");
            this.Header.Controls.Add(aControl);
            aControl.Attributes["language"] = "application/json";
            aControl.ID = "dd_diagram";
        }

		# endregion

    }
}
