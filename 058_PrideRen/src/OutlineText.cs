using QuanoLix;
using System;
using System.Net;

namespace PrideRen;

// This class provides a way to work with outputted html text whilst preserving the text as is, even if there are newlines and/or multiple spaces in a row. The modified text is fed to an html control.
public class OutlineText : Html.LiteralControl
{
    public OutlineText(string aText) : base(aText)
    {
        base.Text = ToHtml(aText);
    }

    /// <summary>
    /// Encodes first so that the entities and breaks added afterwards are not escaped again. Throws
    /// on null. Whitespace-only input becomes a single "&amp;nbsp;", which FromHtml maps back to
    /// "".
    /// </summary>
    public static string ToHtml(string aText)
    {
        if (aText.Trim() != "")
        {
            aText = WebUtility.HtmlEncode(aText);
            aText = Utils.ReplaceNewLinesWithHtmlBreaks(aText);
            string res = "";
            // A single space is held back and written as a plain space before the next non-blank
            // char. A run of n >= 2 spaces becomes n "&nbsp;" entities. Example: "a b" gives "a
            // b", and "a   b" gives "a&nbsp;&nbsp;&nbsp;b".
            bool bPreviousIsBlank = false;
            bool bPreviousReplacedByNBSP = false;
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                if (c != ' ')
                {
                    if (bPreviousReplacedByNBSP) // this char is not blank, avoid line breaks.
                        res += " ";
                    res += c;
                    bPreviousIsBlank = false;
                    bPreviousReplacedByNBSP = false;
                }
                else
                {
                    // The second blank of a run also pays for the held-back first one, which is
                    // why two entities are written here and one per blank after that.
                    if (bPreviousIsBlank) // Here we find the second blank, make it an white space shown and breakable using &nbsp;.
                    {
                        res += "&nbsp;";
                        if (bPreviousReplacedByNBSP)
                        {
                            bPreviousReplacedByNBSP = false;
                            res += "&nbsp;"; //Add another &nbsp; to make sure there are 2 since the html entity amounts to 1 space.
                        }
                    }
                    else
                    {
                        bPreviousIsBlank = true;
                        bPreviousReplacedByNBSP = true;
                    }
                }
            }
            if (bPreviousReplacedByNBSP)
                res += " ";
            if (res != aText)
                aText = res;
        }
        else
        {
            aText = "&nbsp;";
        }
        return aText;
    }

    /// <summary>
    /// Reverses ToHtml only for breaks written exactly as "&lt;br&gt;". Entities are turned
    /// into spaces before decoding.
    /// </summary>
    public static string FromHtml(string aText)
    {
        if (aText == "&nbsp;")
        {
            aText = "";
        }
        else
        {
            aText = aText.Replace("<br>", "\r\n");
            aText = aText.Replace("&nbsp;", " ");
            aText = WebUtility.HtmlDecode(aText);
        }
        return aText;
    }

    public override string Text
    {
        get
        {
            // The getter returns decoded text, not the stored HTML, so reading and writing back
            // re-encodes.
            return FromHtml(base.Text);
        }
        set
        {
            base.Text = ToHtml(value);
        }
    }
}
