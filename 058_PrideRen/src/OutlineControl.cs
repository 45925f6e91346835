/*
 * Extends Html.HtmlGenericControl with typed, mostly write-only properties that store into its
 * Attributes and Style collections, and lowercases the tag name on construction. Numbers are
 * written with the invariant culture plus a unit, colors go through ColorTranslator, and enum
 * values are written by name. AlfaID hands out a generated id on first read.
 */
using QuanoLix;
using System;
using System.Drawing;
using System.Globalization;

namespace PrideRen;

public class OutlineControl : Html.HtmlGenericControl
{
    /// <summary>
    /// Mirrors whatever was assigned to ID, so TorlafenID can tell whether an ID was ever set. It
    /// stays "" until then.
    /// </summary>
    private string id = "";

    public OutlineControl(string aTag) : base(aTag.ToLowerInvariant())
    {
    }

    /// <summary>
    /// The setter updates both the base ID and the mirror field that AlfaID checks; the getter
    /// reads only the base value.
    /// </summary>
    public override string ID
    {
        set
        {
            base.ID = value;
            id = value;
        }
        get
        {
            return base.ID;
        }
    }

    public string ToolTip
    {
        set
        {
            Attributes["title"] = value;
        }
    }

    /// <summary>
    /// Returns "" rather than null when no class is set, which AddClass relies on.
    /// </summary>
    public string CssClass
    {
        get
        {
            string res = Attributes["class"] ?? "";
            return res;
        }
        set
        {
            Attributes["class"] = value;
        }
    }

    /// <summary>
    /// With no color style it reports Black rather than an empty color; a stored value is parsed
    /// back with ColorTranslator.FromHtml. BackColor below works the same way but defaults to
    /// Transparent.
    /// </summary>
    public Color ForeColor
    {
        get
        {
            Color color = Color.Black;
            string colorHtml = Style["color"];
            if (!string.IsNullOrEmpty(colorHtml))
                color = ColorTranslator.FromHtml(colorHtml);
            return color;
        }
        set
        {
            Style["color"] = ColorTranslator.ToHtml(value);
        }
    }

    public Color BackColor
    {
        get
        {
            Color color = Color.Transparent;
            string colorHtml = Style["background-color"];
            if (!string.IsNullOrEmpty(colorHtml))
                color = ColorTranslator.FromHtml(colorHtml);
            return color;
        }
        set
        {
            Style["background-color"] = ColorTranslator.ToHtml(value);
        }
    }

    public short TabIndex
    {
        set
        {
            Attributes["tabindex"] = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// WidthPx and WidthPercent share the width key, so the last one set wins: WidthPx 120 writes
    /// "120px", and a later WidthPercent 50 replaces it with "50%". The height pair behaves the
    /// same way.
    /// </summary>
    public int WidthPx
    {
        set
        {
            Style["width"] = value.ToString(CultureInfo.InvariantCulture) + "px";
        }
    }

    public int HeightPx
    {
        set
        {
            Style["height"] = value.ToString(CultureInfo.InvariantCulture) + "px";
        }
    }

    public int WidthPercent
    {
        set
        {
            Style["width"] = value.ToString(CultureInfo.InvariantCulture) + "%";
        }
    }

    public int HeightPercent
    {
        set
        {
            Style["height"] = value.ToString(CultureInfo.InvariantCulture) + "%";
        }
    }

    public HorizontalAlign HorizontalAlign
    {
        set
        {
            Attributes["align"] = value.ToString().ToLowerInvariant();
        }
    }

    public VerticalAlign VerticalAlign
    {
        set
        {
            Attributes["valign"] = value.ToString().ToLowerInvariant();
        }
    }

    public Color BorderColor
    {
        set
        {
            Style["border-color"] = ColorTranslator.ToHtml(value);
        }
    }

    /// <summary>
    /// Unlike the align setters, this writes the enum name without lowercasing it.
    /// </summary>
    public BorderStyle BorderStyle
    {
        set
        {
            Style["border-style"] = value.ToString();
        }
    }

    public int BorderWidth
    {
        set
        {
            Style["border-width"] = value.ToString(CultureInfo.InvariantCulture) + "px";
        }
    }

    /// <summary>
    /// false writes nowrap="true"; true removes the attribute rather than writing false.
    /// </summary>
    public bool Wrap
    {
        set
        {
            if (value)
                Attributes.Remove("nowrap");
            else
                Attributes["nowrap"] = "true";
        }
    }

    /// <summary>
    /// Each assignment appends a new literal child and replaces nothing, so setting Text twice
    /// renders both strings.
    /// </summary>
    public string Text
    {
        set
        {
            Html.LiteralControl control = new Html.LiteralControl(value);
            Controls.Add(control);
        }
    }

    /// <summary>
    /// Generates an id only while no id has been assigned through ID: the tag name plus the runtime
    /// counter. It assigns that id through ID, so the mirror field is filled and later reads return
    /// the same id.
    /// </summary>
    public string AlfaID
    {
        set
        {
            ID = value;
        }
        get
        {
            if (id == "")
                ID = TagName.ToLowerInvariant() + AlfaCore.AlfaRunTimeEnv.GetCounterAsString();
            return ID;
        }
    }

    /// <summary>
    /// A null font changes nothing. font-weight is always written, but font-style is set only for
    /// italic, so an earlier italic is not cleared. Underline is written after line-through, so a
    /// font with both ends up as underline, and with neither it is reset to none.
    /// </summary>
    public void SetFontAttributes(TextAttributes aFont)
    {
        if (!(aFont is null))
        {
            Style["font-family"] = aFont.Name;
            Style["font-size"] = aFont.Size.ToString(CultureInfo.InvariantCulture) + "pt";
            if (aFont.Bold)
                Style["font-weight"] = "bold";
            else
                Style["font-weight"] = "normal";
            if (aFont.Italic)
                Style["font-style"] = "italic";
            if (aFont.Strikeout)
                Style["text-decoration"] = "line-through";
            if (aFont.Underline)
                Style["text-decoration"] = "underline";
            if (!aFont.Underline && !aFont.Strikeout) // make sure to remove.
                Style["text-decoration"] = "none";
            if (aFont.Color != Color.Transparent && aFont.Color != Color.Empty)
                Style["color"] = ColorTranslator.ToHtml(aFont.Color);
        }
    }

    /// <summary>
    /// Follows the same rules, except that the point size is truncated (10.5 gives "10pt") and no
    /// color is written.
    /// </summary>
    public void SetFontAttributes(Font aFont)
    {
        if (aFont is not null)
        {
            Style["font-family"] = aFont.Name;
            Style["font-size"] = ((int)aFont.SizeInPoints).ToString(CultureInfo.InvariantCulture) + "pt";
            if (aFont.Bold)
                Style["font-weight"] = "bold";
            else
                Style["font-weight"] = "normal";
            if (aFont.Italic)
                Style["font-style"] = "italic";
            if (aFont.Strikeout)
                Style["text-decoration"] = "line-through";
            if (aFont.Underline)
                Style["text-decoration"] = "underline";
            if (!aFont.Underline && !aFont.Strikeout) // make sure to remove.
                Style["text-decoration"] = "none";
        }
    }

    /// <summary>
    /// Joins names with one space and does not check for duplicates: "" plus "cbx" gives "cbx",
    /// then adding "x" gives "cbx x", and adding "cbx" again gives "cbx x cbx".
    /// </summary>
    public void AddClass(string aClassName)
    {
        string sClasses = CssClass;
        if (sClasses == "")
            sClasses = aClassName;
        else
            sClasses += " " + aClassName;
        CssClass = sClasses;
    }
}
