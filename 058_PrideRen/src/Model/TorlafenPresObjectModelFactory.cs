/*
 * Base for factories that model controls hosting a presentation object.
 * SetCommonPresentationObjectProperties layers the presentation object's id, caption, toolbar and
 * caption bar onto the common control properties.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    public abstract class AlfaPresObjectModelFactory : AlfaControlModelFactoryBase
    {
        protected readonly PresentationObjectToolbarModelFactory _toolbarFactory;
        private readonly PresentationObjectCaptionbarModelFactory _captionbarFactory;
        internal AlfaPresObjectModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor)
        {
            _toolbarFactory = toolbarFactory;
            _captionbarFactory = captionbarFactory;
        }

        protected void SetCommonPresentationObjectProperties(PresentationObjectModel presModel, AlfaControl control)
        {
            // Calls the base version directly and skips the override below. Id is therefore
            // replaced only when a presentation object exists, while ControlId keeps the control's
            // own Id.
            base.SetBaseControlProps(presModel, control);
            presModel.ControlId = control.Id;
            var presObject = control.PresentationObject;
            if (presObject != null)
            {
                presModel.Id = presObject.Id;
                // An empty presentation-object caption leaves the control caption in place,
                // including any mandatory asterisk; a non-empty one replaces it without the
                // asterisk.
                if (!string.IsNullOrEmpty(presObject.Caption))
                {
                    presModel.Caption = presObject.Caption;
                }

                // Both Has flags are set whichever way each check goes, while Toolbar and
                // Captionbar are assigned only when shown.
                if (presObject.ShowToolbar())
                {
                    presModel.Toolbar = _toolbarFactory.Create(presObject, AlfaIconType.Small);
                    presModel.HasToolbar = true;
                }
                else
                {
                    presModel.HasToolbar = false;
                }

                if (presObject.ShowCaptionBar())
                {
                    presModel.Captionbar = _captionbarFactory.Create(presObject);
                    presModel.HasCaptionbar = true;
                }
                else
                {
                    presModel.HasCaptionbar = false;
                }
                presModel.PresentationObjectContainerId = presObject.GetPresentationObjectContainerId();
            }
        }

        protected override void SetBaseControlProps(AlfaControlModelBase aModel, AlfaControl aControl)
        {
            base.SetBaseControlProps(aModel, aControl);
            // Null when the control has no presentation object.
            aModel.Id = aControl.PresentationObject?.Id;
        }
    }

}
