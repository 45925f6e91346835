using System.Collections.Generic;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

namespace PrideRen.NextGen.PresentationModelFactories;

/// <summary>
/// Builds the container of a widget presentation: the widget root control is styled with its
/// exact style, as the text and picture widgets are, and its child controls are built inside it
/// (inferred from WidgetPresentationControlModel and AlfaPresentationWidget).
/// </summary>
internal class WidgetPresentationControlFactory : AlfaControlModelFactoryBase
{
    private readonly ExactControlStyleModelFactory _styleFactory;
    private readonly ChildControlsFactory _childControlsFactory;

    public WidgetPresentationControlFactory(IAlfaPresentationManagerAccessor aPmAccessor, ExactControlStyleModelFactory styleFactory,
        ChildControlsFactory childControlsFactory) : base(aPmAccessor)
    {
        _styleFactory = styleFactory;
        _childControlsFactory = childControlsFactory;
    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        var widget = aControl.PresentationObject as AlfaPresentationWidget;
        AlfaControl root = widget?.WidgetRootControl ?? aControl;

        var model = new WidgetPresentationControlModel();
        SetBaseControlProps(model, aControl);
        model.Style = _styleFactory.Create(root);
        model.Controls = new List<AlfaControlModelBase>();
        _childControlsFactory.CreateControls(root.View, root, root.Controls, model.Controls);
        return model;
    }
}
