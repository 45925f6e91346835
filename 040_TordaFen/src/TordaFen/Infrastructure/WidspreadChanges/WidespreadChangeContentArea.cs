using QuanoLix;


namespace TordaFen.Infrastructure.WidspreadChanges;
/// <summary>
/// Change that carries the content area view definition it affects.
/// </summary>
public class WidespreadChangeContentArea : WidspreadChangeBase
{
    public WidespreadChangeContentArea(string sessionID, TorlafenObjectViewDef aDef) : base(sessionID)
    {
        this.ContentAreaDef = aDef;
    }

    public TorlafenObjectViewDef ContentAreaDef { get; set; }
}
