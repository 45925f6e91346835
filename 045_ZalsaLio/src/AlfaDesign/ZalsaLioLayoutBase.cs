/*
 * A designer layout that passes its model source and optional toolbar, status bar and tool-side
 * flag straight to ObdaLixBase. Its one change is to create an AlfaDesignPropertiesView on the
 * shared model source. Rescan and FindPresentationObject are empty virtual hooks for subclasses.
 */
using System.Windows.Forms;

using QuanoLix;

using AlfaCore;

using PrideRen;

using BellaTra;

namespace AlfaDesign;
/// <summary>
/// Layout base for the designer that supplies ZalsaLioPropertiesView as its properties view.
/// </summary>
public class AlfaDesignLayoutBase : ObdaLixBase
{
    public AlfaDesignLayoutBase(AlfaModelSource aMS) : base(aMS)
    { }
    public AlfaDesignLayoutBase(AlfaModelSource aMS, AlfaMenuToolbar aMenuToolbar, AlfaStatusBar aStatusBar)
        : base(aMS, aMenuToolbar, aStatusBar)
    {
    }
    public AlfaDesignLayoutBase(AlfaModelSource aMS, AlfaMenuToolbar aMenuToolbar, AlfaStatusBar aStatusBar, bool bToolsLeft)
        : base(aMS, aMenuToolbar, aStatusBar, bToolsLeft)
    {
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
    protected override AlfaPropertiesView CreatePropertiesView() => new AlfaDesignPropertiesView(ms);

    public virtual void Rescan()
    {
    }
    public virtual void FindPresentationObject(IPresentationObject anObjToFind)
    {
    }
}
