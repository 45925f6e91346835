#region Using directives

using MibeNor.Model.Authentication;
using MibeNor.Model.Response;

using System;

#endregion Using directives

namespace MibeNor.Model.Authentication
{
    /// <summary>
    /// Return result of the PSM SSOLogin event being triggered in the Presentation Session via BrowserEvent metadata mechanism
    ///
    /// </summary>
    public class SSOResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Fixes the response to GuiUpdate with an empty string and a zero TimeSpan.
        /// </summary>
        public SSOResponseModel() : base(string.Empty, TimeSpan.Zero, PresentationResponseTypes.GuiUpdate)
        {
        }

        /// <summary>
        /// URL the browser is sent to after sign-on.
        /// </summary>
        public string RedirectURL { get; set; }
    }
}
