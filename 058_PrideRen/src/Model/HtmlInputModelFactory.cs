/*
 * Builds the response model for an HTML input control. The control's rich-text data becomes the
 * HTML content when it is non-empty; otherwise the control's plain data is converted to rich text.
 * The shared base control properties are then copied from the control.
 */
using QuanoLix.Utilities;
using AlfaCore.Infrastructure;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>Модель данных для создания представления контролов типа <see cref="T:TorlafenControl.ControlTypes.HtmlInput"/></summary>
    /// <remarks><b>Дата создания:</b> 06/11/2023</remarks>
    internal class HtmlInputModelFactory : AlfaControlModelFactoryBase
    {
        public HtmlInputModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            AlfaControlModelBase rsp = new HtmlInputControlModel { 
                HtmlContent = !string.IsNullOrEmpty(aControl.RichTextData) ? aControl.RichTextData :
                aControl.Data.ConvertPlainTextToRichText(true)
            };
            SetBaseControlProps(rsp, aControl);
            return rsp;
        }
    }
}
