namespace MibeNor.Model.Response
{
    /// <summary>
    /// The model used to render a login page. Note this will usually correspond
    /// to the root page if you are using the original Alfa Browser 
    /// driven app, but if you wish to brand your customized login page you should 
    /// implement your own landing page class.
    /// </summary>
    public class LoginPageModel : ResponseModelPart
    {
        /// <summary>
        /// The input and button models start null and must be assigned before the page is rendered.
        /// </summary>
        public TextInputControlModel UserName { get; set; }
        public TextInputControlModel Password { get; set; }
        public ButtonModel LoginButton { get; set; }


        /// <summary>
        /// If not set, will not show any message box.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Toast.SystemMessageToastModel LoginNotification { get; set; }

        /// <summary>
        /// Gets or sets the login message. This is usually used in place of 
        /// a pop-up dialog when the user first attempts to login.
        /// </summary>
        public string LoginMessage { get; set; }

        /// <summary>
        /// Gets or sets the error message. this is usually used for a pop-up
        /// in case the user fails one of the other login schemes such as checksum.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the display name of the alias, or user login which
        /// in terms of the logic of Alfa is really
        /// a detailed breakdown of the user's configuration.
        /// </summary>
        public string AliasDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the encrypted data containing superlogin credentials.
        /// </summary>
        public string EncryptionData { get; set; }

        /// <summary>
        /// Every member from here on starts null, including ShowForgotPassword, where null differs
        /// from false.
        /// </summary>
        public CopyrightModel Copyright { get; set; }
        public bool? ShowForgotPassword { get; set; }
        public string ForgotPasswordCaption { get; set; }

        public string InfoMessage { get; set; }

        public string ProductLogoPath { get; set; }

        /// <summary>
        /// The access request URL and its caption go together, and both start null.
        /// </summary>
        public string RequestAccessCredentialsURL { get; set; }

        public string RequestAccessCredentialsCaption { get; set; }

    }
}
