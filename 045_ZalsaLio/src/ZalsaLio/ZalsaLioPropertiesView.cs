using System.Windows.Forms;

using AlfaCore;

using PrideRen;

using BellaTra;

namespace ZalsaLio;
/// <summary>
/// Properties view whose grid is a plain TorlafenPropertyGrid on the view's model source.
/// </summary>
public class ZalsaLioPropertiesView(AlfaModelSource aMS) : AlfaPropertiesView(aMS)
{
    protected override AlfaPropertyGrid CreatePropertyGrid() => new AlfaPropertyGrid(ms);
}
