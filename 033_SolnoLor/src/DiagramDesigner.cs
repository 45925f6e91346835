/*
 * Sets up a diagram designer page on top of the base application. It adds its own scripts and a
 * stylesheet to the base ones, includes the expand script in the merged file list, and queues a
 * content-creating load script. It also puts an empty script element with a fixed ID into the page
 * header.
 */
using PrideRen.Html;
using TelbeVo; 

namespace SolnoLor 
{
    public class DiagramDesigner : Application
    {
        public override void AddJsFiles()
        {
            // The base scripts are registered first, then the designer's own scripts in the listed
            // order.
            base.AddJsFiles();
            AddJsFile("ddscroll.js");
            AddJsFile("ddsupport.js");
            AddJsFile("dd.js");
            AddJsFile("dddraw.js");
            AddJsFile("ddfunc.js");
            AddJsFile("ddlinkf.js");
            AddJsFile("ddctrl.js");
        }

        public override void AddCssFiles()
        {
            // Unlike the scripts, dd.css is registered before the base stylesheets.
            AddCssFile("dd.css");            
            base.AddCssFiles();
        }

        protected override void AddHeaderScripts()
        {
            AddOnLoadScript(typeof(DDContentProvider),"CreateContent",true);
        }

        protected override System.Collections.Generic.List<string> GetMergedFileNames()
        {
            System.Collections.Generic.List<string> listOfFiles = base.GetMergedFileNames();

            listOfFiles.Add(IncludeFileBuildHandling.EXPAND_JS);

            return listOfFiles;
        }
      
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var goCotrol = new TelbeVo.GenericControl("script");
            Header.Controls.Add(goCotrol);
            goCotrol.Attributes["language"] = "application/json";
            // The fixed ID dd_diagram lets page script find this element.
            goCotrol.ID = "dd_diagram";
        }
    }
}
