/*
 * Renders a "head" element through the base control and adds a line break after its end tag; it
 * also holds a settable title string.
 */
using System.IO;

namespace TelbeVo
{
public class PageHead : GenericControl
{
    private string title = "BRIRITOR";
    public PageHead(IContentProvider anOwner)
        : base(anOwner, "head")
    {

    }
    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
        }
    }
    /// <summary>
    /// The base end tag is written first, so the added line break follows it.
    /// </summary>
    protected override void RenderEndTag(TextWriter writer)
    {
        base.RenderEndTag(writer);
        try
        {
            writer.WriteLine("");
            
        }
        finally { }
    }

}
}
