/*
 * Widespread change carrying a content-area view definition along with its session ID.
 */
using QuanoLix;


namespace AlfaCore.Infrastructure.WidspreadChanges;
public class WidespreadChangeContentArea : WidspreadChangeBase
{
    public WidespreadChangeContentArea(string sessionID, AlfaObjectViewDef aDef) : base(sessionID)
    {
        this.ContentAreaDef = aDef;
    }

    public AlfaObjectViewDef ContentAreaDef { get; set; }
}
