/*
 * Builds the data quality findings subview. It creates the findings view definition from the model
 * source, attaches the parameters, and initialises the view without data. The view is wrapped in a
 * closable, click-away subview, which is registered before its position, boundary and caption are
 * set.
 */
using System.Globalization;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using PrideRen.Infrastructure;
using PrideRen.ViewHandlers;

namespace PrideRen.SubViews;

internal class DataQualityFindingsSubviewFactory : SubViewFactoryBase<DataQualityFindingsParameters>
{
    public DataQualityFindingsSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
    {
    }

    public override SubView Create(DataQualityFindingsParameters findingParams)
    {
        AlfaViewDef viewDef = DataQualityFindingsViewHelper.CreateDataQualityFindingsControlViewDef(pm.ModelSource);
        // The parameters travel on the view definition's TagObject rather than through the view
        // constructor.
        viewDef.TagObject = findingParams;

        var view = new AlfaView(pm.ModelSource, viewDef, "dataqualityfindings_subview");
        view.InitWithoutGetData();
        view.CompleteInit();

        var subView = new DataQualityFindingsSubview(view)
        {
            HasCloseButton = true,
            ClickAway = true
        };
        RegisterSubView(subView);
        // Right-to-left cultures place it at the right top, others at the right bottom.
        subView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.RightTop : PositionType.RightBottom;
        subView.Boundary = Boundaries.MainContent;
        subView.Caption = Tr.Translate(AlfaUIControlTexts.DataQualityFindings.GetDescription()!);
        return subView;
    }
}
