/*
 * Builds the model for a widget picture control. The icon path comes from the runtime path
 * manager's gallery lookup using the definition's icon name and type. The style comes from the
 * exact style factory, and base control properties are applied last.
 */
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using AlfaCore.Infrastructure;

namespace PrideRen.NextGen.PresentationModelFactories;

internal class WidgetPictureControlModelFactory : AlfaControlModelFactoryBase
{
    private readonly IRuntimePathManager _runtimePathManager;
    private readonly ExactControlStyleModelFactory _styleFactory;

    public WidgetPictureControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager runtimePathManager, ExactControlStyleModelFactory styleFactory) : base(aPmAccessor)
    {
        _runtimePathManager = runtimePathManager;
        _styleFactory = styleFactory;
    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        var aWdgPict = aControl.ControlDef.WidgetPictureDef;

        // The icon is marked as a relative path, so IconSource carries the virtual path returned
        // by GetGalleryIconVirtualPath.
        var modelImage = new WidgetPictureControlModel { Icon = new IconModel{ IconSourceType = IconModel.IconSourceTypes.IconRelativePath, IconSource = _runtimePathManager.GetGalleryIconVirtualPath(aWdgPict.IconName,aWdgPict.IconType)}};
        modelImage.Style = _styleFactory.Create(aControl);
        // A null RefImage gives null == false, which is false, so the picture is interactive only
        // when a reference exists and is not empty.
        modelImage.IsInteractive = aControl.RefImage?.IsEmpty == false;
        SetBaseControlProps(modelImage, aControl);
        return modelImage;
    }
}
