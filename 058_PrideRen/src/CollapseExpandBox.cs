/*
 * Create builds a div of class cbx that holds two child divs, cbxm and then cbxv. It stores the
 * cbxv div's generated id in the root's vertdivid attribute, and Expanded drives only that div's
 * CSS display.
 */
namespace PrideRen;

public class CollapseExpandBox : OutlineControl
{
    private OutlineControl vertDiv;
    /// <summary>
    /// Private, so Create is the only way to build one, and Create always sets vertDiv before
    /// Expanded can be used.
    /// </summary>
    private CollapseExpandBox() : base("div")
    {
    }

    public static CollapseExpandBox Create()
    {
        CollapseExpandBox res = new CollapseExpandBox();
        res.AddClass("cbx");

        OutlineControl spanMainDiv = new OutlineControl("div");
        res.Controls.Add(spanMainDiv);
        spanMainDiv.AddClass("cbxm");

        OutlineControl spanVertDiv = new OutlineControl("div");
        res.vertDiv = spanVertDiv;
        res.Attributes["vertdivid"] = spanVertDiv.AlfaID;
        res.Controls.Add(spanVertDiv);
        spanVertDiv.AddClass("cbxv");

        return res;
    }

    internal bool Expanded
    {
        set
        {
            // true writes none and false clears the value; the getter reads true back only for
            // none, in any letter case.
            string display = value ? "none" : "";
            vertDiv.Style["display"] = display;
        }
        get
        {
            bool bCollapsed = false;
            string p = vertDiv.Style["display"];
            if (p is not null && p.ToLowerInvariant() == "none")
                bCollapsed = true;
            return bCollapsed;
        }
    }
}
