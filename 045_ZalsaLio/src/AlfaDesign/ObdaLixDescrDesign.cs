/*
 * Keeps one layouter definition object per layouter type next to the description, so each type has
 * its own cached object in the designer. Both constructors align the current layouter with
 * layouterType through ChangeCurrentDesignLayouter. The seven read-only properties expose the
 * cached objects under the names used by the descriptor's visibility code and the template.
 */
using ObdaLix;

namespace AlfaDesign;

public class ObdaLixDescrDesign : ObdaLixDescr
{
    /// <summary>
    /// Each field is created once with the instance and never reassigned in this class, so each
    /// property always returns the same object for its type.
    /// </summary>
    private CircularLayouterDef circularLayouter = new CircularLayouterDef();

    private SmartOrganicLayouterDef smartOrganicLayouter = new SmartOrganicLayouterDef();

    private HierarchicLayouterDef hierarchicLayouter = new HierarchicLayouterDef();

    private OrthogonalLayouterDef orthogonalLayouter = new OrthogonalLayouterDef();

    private GenericTreeLayouterDef genericTreeLayouter = new GenericTreeLayouterDef();

    private BalloonLayouterDef balloonLayouter = new BalloonLayouterDef();

    private SingleCycleLayouterDef singleCycleLayouter = new SingleCycleLayouterDef();

    //-----------------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------------
    public ObdaLixDescrDesign()
    {
        // layouterType and layouter come from the base class. This call replaces layouter with the
        // cached object for that type.
        ChangeCurrentDesignLayouter(layouterType);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public ObdaLixDescrDesign(ObdaLixDescr aDef) : base(aDef)
    {
        // Runs after the base constructor, so it uses whatever layouterType that constructor left.
        ChangeCurrentDesignLayouter(layouterType);
    }

    //---------------------------------------------------------------------------------
    public CircularLayouterDef CircularLayouter => circularLayouter;

    //---------------------------------------------------------------------------------
    public SmartOrganicLayouterDef SmartOrganicLayouter => smartOrganicLayouter;

    //---------------------------------------------------------------------------------
    public HierarchicLayouterDef HierarchicLayouter => hierarchicLayouter;

    //---------------------------------------------------------------------------------
    public OrthogonalLayouterDef OrthogonalLayouter => orthogonalLayouter;

    //---------------------------------------------------------------------------------
    public GenericTreeLayouterDef GenericTreeLayouter => genericTreeLayouter;

    //---------------------------------------------------------------------------------
    public BalloonLayouterDef BalloonLayouter => balloonLayouter;

    //---------------------------------------------------------------------------------
    public SingleCycleLayouterDef SingleCycleLayouter => singleCycleLayouter;

    //---------------------------------------------------------------------------------
    private void UpdateDesignLayouters()
    {
        // Passes the current layouter to the Set method of each of the seven cached definitions in
        // turn.
        circularLayouter.Set(layouter);
        smartOrganicLayouter.Set(layouter);
        hierarchicLayouter.Set(layouter);
        orthogonalLayouter.Set(layouter);
        genericTreeLayouter.Set(layouter);
        balloonLayouter.Set(layouter);
        singleCycleLayouter.Set(layouter);
    }

    //---------------------------------------------------------------------------------
    public void ChangeCurrentDesignLayouter(CoreLayouterType aLayoutType)
    {
        CanonicMultiStageLayouterDef l = null;
        // aLayoutType must be one of the seven cases below. For any other value l stays null and
        // the Set call after the switch throws a NullReferenceException.
        switch (aLayoutType)
        {
            case CoreLayouterType.BalloonLayouter:
                l = balloonLayouter;
                break;
            case CoreLayouterType.CircularLayouter:
                l = circularLayouter;
                break;
            case CoreLayouterType.GenericTreeLayouter:
                l = genericTreeLayouter;
                break;
            case CoreLayouterType.HierarchicLayouter:
                l = hierarchicLayouter;
                break;
            case CoreLayouterType.OrthogonalLayouter:
                l = orthogonalLayouter;
                break;
            case CoreLayouterType.SingleCycleLayouter:
                l = singleCycleLayouter;
                break;
            case CoreLayouterType.SmartOrganicLayouter:
                l = smartOrganicLayouter;
                break;
        }

        // The chosen object receives the outgoing layouter through Set before it replaces it.
        // Example: going from Hierarchic to Orthogonal passes the hierarchic definition to
        // orthogonalLayouter.Set, then layouter points to orthogonalLayouter.
        l.Set(layouter);
        layouter = l;

    }
}
