using MibeNor.Model.Response;

using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Response part telling the client that the button toolbar of the presentation object with the
    /// given reference has changed and is to be rendered again.
    /// </summary>
    public class ButtonToolbarChanged : ResponseModelPart
    {
        public ButtonToolbarChanged(AlfaReference aReference)
        {
            Reference = aReference;
        }

        /// <summary>Reference of the object whose toolbar changed.</summary>
        public AlfaReference Reference { get; set; }
    }
}
