#region Using directives

using MibeNor.Model.Authentication;

#endregion Using directives

namespace MibeNor.Model.Authentication
{
    /// <summary>
    /// Return result of the PSM SSOLogin event being triggered in the Presentation Session via BrowserEvent metadata mechanism
    ///
    /// </summary>
    public class SAMLAssertionResponseModel : SSOResponseModel
    {
        /// <summary>
        /// Uses the base constructor, so the response type is GuiUpdate.
        /// </summary>
        public SAMLAssertionResponseModel()
        {
        }
    }
}
