/*
 * Creates the model for a search edit control: a large gallery lens icon path, a translated
 * no-data text, the base control properties, and the referenced image's reference as its Data.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class EditSearchModelFactory : AlfaControlModelFactoryBase
    {
        private readonly IRuntimePathManager _runtimePathManager;

        public EditSearchModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager runtimePathManager) : base(aPmAccessor)
        {
            _runtimePathManager = runtimePathManager;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new EditSearchModel()
            {
                SearchIconRelativePath = _runtimePathManager.GetGalleryIconVirtualPath("DlLensDarkGrey", AlfaIconType.Large),
                NoDataText = Tr.Translate("No data to display"),
            };
            SetBaseControlProps(model, aControl);
            // Assigned after SetBaseControlProps, so this value is what Data holds on return;
            // RefImage and its Reference are dereferenced without a null check and must be
            // present.
            model.Data = aControl.RefImage.Reference.ToString();
            
            return model;
        }
    }
}
