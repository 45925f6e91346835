using System.Windows.Forms;

using TorlafenCore;

using PrideRen;

using BellaTra;

namespace ZalsaLio;
/// <summary>
/// Properties view whose grid is a plain TorlafenPropertyGrid on the view's model source.
/// </summary>
public class ZalsaLioPropertiesView(TorlafenModelSource aMS) : TorlafenPropertiesView(aMS)
{
    protected override TorlafenPropertyGrid CreatePropertyGrid() => new TorlafenPropertyGrid(ms);
}
