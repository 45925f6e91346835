/*
 * Builds an icon response model for an icon control. Link properties come from the inherited link
 * factory, the control subtype picks the gallery icon type, and the runtime path manager turns the
 * control's picture into a virtual path. A non-empty background colour is sent as an HTML colour
 * string, and behaviour settings are copied only when the definition asks for animation.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.Infrastructure;
using AlfaCore;
using PrideRen.Infrastructure;
using System.Drawing;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class IconModelFactory : AppLinkControlModelFactory
    {
        private readonly IRuntimePathManager _runtimePathManager;

        public IconModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager runtimePathManager) : 
            base(aPmAccessor)
        {
            _runtimePathManager = runtimePathManager;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            IconModel rtn = new IconModel();
            SetLinkControlProps(rtn, aControl);
            var iconType = AlfaIconType.Unknown;
            // Subtypes other than large, free and the "SVGImage" string fall back to Unknown,
            // which is still passed to the path manager.
            switch(aControl.SubType)
            {
                case AlfaControl.SubTypes.IconLarge:
                    iconType = AlfaIconType.Large;
                    break;
                case AlfaControl.SubTypes.IconFree:
                    iconType = AlfaIconType.Free;
                    break;

                case "SVGImage":
                    iconType = AlfaIconType.SVG;
                    break;

                default:
                    iconType = AlfaIconType.Unknown;
                    break;
            }

            // An empty colour leaves BgColor unset on the model.
            if (!aControl.BgColor.IsEmpty)
            {
                rtn.BgColor = ColorTranslator.ToHtml(aControl.BgColor);
            }
            rtn.IconSource = _runtimePathManager.GetGalleryIconVirtualPath(aControl.Picture, iconType);

            // A control without a definition stays non-animated; animation copies the main
            // dimension, mapped to the model's own enum, and the container percentage.
            if (aControl.ControlDef?.IconBehaviour.BehaviourType == IconControlBehaviour.Type.Animated)
            {
                rtn.Behaviour = IconModel.BehaviourType.Animated;
                rtn.MainDimention = aControl.ControlDef.IconBehaviour.MainDimention == IconControlBehaviour.Dimention.Width ? IconModel.Dimention.Width : IconModel.Dimention.Height;
                rtn.PercentOfContainer = aControl.ControlDef.IconBehaviour.PercentOfContainer;
            }

            return rtn;
        }
    }
}
