/*
 * Builds a small ARIA treegrid as a focusable HTML table: a header row of four columns followed by
 * eight data rows. Each data row is tagged with aria-level, aria-setsize and aria-posinset, so
 * rows 3 and 6 read as level-1 parents and the rest as level-2 children. CreateContent fills the
 * table and, on request, adds a script that creates the client object for the div through a
 * variable named from its fixed ID.
 */
using SolnoLor.Common;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.Html;
using System;
using System.Globalization;

namespace SolnoLor
{
    public class AriaTreeDsTest : GenericControl
    {
        public AriaTreeDsTest(ContentProvider anOwner) : base(anOwner, "div")
        {
            AddClass("ads_main_div");
            Style["pointer-events"] = "all";
            ID = "ariads";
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
            d.Attributes["role"] = "treegrid";
            d.AddClass("focusable");
            // Tab index 2 lets keyboard focus land on the table itself.
            d.SetTabIndexAttribute(2);
            int tableLines = 8;
            int columns = 4;

            // The fixed seed repeats the same cell text on every build.
            Random rnd = new Random(1000000);
            var t = d.CreateControl("thead");
            var tr = t.CreateControl("tr");
            GenericControl el = null;
            for (int c = 0; c < columns; c++)
            {
                el = tr.CreateControl("th");
                el.Attributes["role"] = "columnheader";
                el.InnerText = "COCO " + c.ToString();
            }

            for (int r = 0; r < tableLines; r++)
            {
                tr = d.CreateControl("tr");
                tr.Attributes["role"] = "row";
                // Rows 3 and 6 become expanded level-1 entries. With tableLines 8, their set size
                // is 8/4 = 2, and r/4+1 gives them positions 1 and 2.
                if (r % 3 == 0 && r != 0)
                {
                    tr.Attributes["aria-level"] = "1";
                    tr.Attributes["aria-expanded"] = "true";
                    tr.Attributes["aria-setsize"] = (tableLines / 4).ToString(CultureInfo.InvariantCulture);
                    tr.Attributes["aria-posinset"] = (r / 4 + 1).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    tr.Attributes["aria-level"] = "2";
                    tr.Attributes["aria-setsize"] = 3.ToString(CultureInfo.InvariantCulture);
                    // Rows 0, 1 and 2 get positions 1, 2 and 3 from r+1. Later rows use r%3, so
                    // rows 4, 5 and 7 get 1, 2 and 1.
                    tr.Attributes["aria-posinset"] = (r < 3 ? r + 1 : r % 3).ToString(CultureInfo.InvariantCulture);
                    tr.Attributes["aria-hidden"] = "false";
                }

                tr.ID = "ada_r" + r.ToString(CultureInfo.InvariantCulture);
                tr.AddClass("ads_dr");
                tr.Attributes["role"] = "row";

                for (int c = 0; c < columns; c++)
                {
                    if (c == 0)
                        el = tr.CreateControl("th");
                    else
                        el = tr.CreateControl("td");
                    // For the first column this role is replaced by rowheader just below, so only
                    // data cells keep gridcell.
                    el.Attributes["role"] = "gridcell";
                    if (c == 0)
                    {
                        el.Attributes["role"] = "rowheader";
                        el.InnerText = "RORO " + r.ToString();
                    }
                    else
                    {
                        el.InnerText = "This is a cell " + rnd.Next(0, 1000000).ToString("X");
                        el.Attributes["role"] = "gridcell";
                    }
                    // Cell IDs follow the flat grid's pattern, so row 2, column 3 gives
                    // "ada_r2c3".
                    el.ID = "ada_r" + r.ToString(CultureInfo.InvariantCulture) + "c" + c.ToString(CultureInfo.InvariantCulture);
                }
            }
            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // The tree variant also creates its client object with the AriaDsTest constructor,
            // passing the variable name and the element ID.
            var sc = JsVarName + "= new AriaDsTest(\"" + JsVarName + "\", \"" + ID + "\");";
            owner.AddContentObject("", null, sc);
        }

    }
}
