/*
 * Builds the model for a widget text control from the control's Data. Invalid XML characters are
 * stripped from the text, the style comes from the exact style factory, and base properties are
 * applied last.
 */
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using QuanoLix;

namespace PrideRen.NextGen.PresentationModelFactories;

internal class WidgetTextControlModelFactory : AlfaControlModelFactoryBase
{
    private readonly ExactControlStyleModelFactory _styleFactory;

    public WidgetTextControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ExactControlStyleModelFactory styleFactory) : base(aPmAccessor)
    {
        _styleFactory = styleFactory;

    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        var modelInputText = new WidgetTextControlModel { Text=aControl.Data.CleanInvalidXmlChars() };
        modelInputText.Style = _styleFactory.Create(aControl);
        // This is true only for a non-null, non-empty RefImage, because a null result compared
        // with false is false.
        modelInputText.IsInteractive = aControl.RefImage?.IsEmpty == false;
        SetBaseControlProps(modelInputText, aControl);
        return modelInputText;
    }
}
