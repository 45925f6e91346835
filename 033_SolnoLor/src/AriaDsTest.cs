/*
 * Builds a fixed-size ARIA grid as an HTML table inside a div, for testing grid accessibility in
 * the browser. The constructor marks the wrapper div and fixes its ID. CreateContent then adds a
 * 40-row by 20-column table whose first row and first column are headers. When asked, it also
 * emits a script that binds a client-side AriaDsTest object to the div through a global variable
 * named from that ID.
 */
using SolnoLor.Common;
using System;
using TelbeVo;
using PrideRen.Html;
using AlfaCore;
using System.Globalization;
using QuanoLix;

namespace SolnoLor
{
    public class AriaDsTest : GenericControl
    {
        public AriaDsTest(ContentProvider anOwner) : base(anOwner, "div")
        {
            AddClass("ads_main_div");
            Style["pointer-events"] = "all";
            Attributes["role"] = "grid";
            // This fixed ID feeds JsVarName and every row and cell ID, so two of these grids on
            // one page would repeat the same IDs.
            ID = "ariads";
            Attributes["aria-roledescription"] = Tr.Translate("Dataset grid");
        }

        public string JsVarName
        {
            get
            {
                return "js_" + ID;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            var d = CreateControl("table");
            d.AddClass("ads_main_table");
            Attributes["role"] = "grid";

            // A fixed seed makes the random cell text come out in the same sequence each time the
            // table is built.
            Random rnd = new Random(1000000);

            for (int r = 0; r < 40; r++)
            {
                var tr = d.CreateControl("tr");
                tr.ID = "ada_r" + r.ToString(CultureInfo.InvariantCulture);
                if (r != 0)
                    tr.AddClass("ads_dr");
                tr.Attributes["role"] = "row";

                for (int i = 0; i < 20; i++)
                {
                    GenericControl el = null;

                    // Row 0 and column 0 both use th, so the corner cell is treated as a column
                    // header.
                    if (r == 0 || i == 0)
                    {
                        el = tr.CreateControl("th");
                    }
                    else
                    {
                        el = tr.CreateControl("td");
                    }

                    if (r == 0)
                    {
                        // header
                        el.Attributes["role"] = "columnheader";
                        el.InnerText = "COCO " + i.ToString();
                    }
                    else
                    {
                        if (i == 0)
                        {
                            el.Attributes["role"] = "rowheader";
                            el.InnerText = "RORO " + r.ToString();
                        }
                        else
                        {
                            el.InnerText = "This is a cell " + rnd.Next(0, 1000000).ToString("X");
                            el.Attributes["role"] = "gridcell";
                        }
                    }

                    // Cell IDs combine row and column, so row 3, column 7 gives "ada_r3c7".
                    // Invariant culture keeps the digits plain whatever the server culture is.
                    el.ID = "ada_r" + r.ToString(CultureInfo.InvariantCulture) + "c" + i.ToString(CultureInfo.InvariantCulture);
                }
            }
            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // This yields js_ariads= new AriaDsTest("js_ariads", "ariads"); which passes both the
            // variable name and the element ID to the client constructor.
            var sc = JsVarName + "= new AriaDsTest(\"" + JsVarName + "\", \"" + ID +  "\");";
            owner.AddContentObject("", null, sc);
        }
    }
}
