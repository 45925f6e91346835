using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.TorlafenControlModels.PresentationObjectsModels.Widget;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using QuanoLix;

namespace PrideRen.NextGen.PresentationModelFactories;

/// <summary>
/// Builds a text widget from the control's data with its exact style.
/// </summary>
internal class WidgetTextControlModelFactory : TorlafenControlModelFactoryBase
{
    private readonly ExactControlStyleModelFactory _styleFactory;

    public WidgetTextControlModelFactory(ITorlafenPresentationManagerAccessor aPmAccessor, ExactControlStyleModelFactory styleFactory) : base(aPmAccessor)
    {
        _styleFactory = styleFactory;

    }

    public override ResponseModelPart Create(TorlafenControl aControl)
    {
        // Characters invalid in XML are stripped from the data before it is sent to the client.
        var modelInputText = new WidgetTextControlModel { Text=aControl.Data.CleanInvalidXmlChars() };
        modelInputText.Style = _styleFactory.Create(aControl);
        // Same rule as the picture widget: a null or empty RefImage means not interactive.
        modelInputText.IsInteractive = aControl.RefImage?.IsEmpty == false;
        SetBaseControlProps(modelInputText, aControl);
        return modelInputText;
    }
}
