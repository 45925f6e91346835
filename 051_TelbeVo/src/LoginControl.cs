using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

using QuanoLix;
using AlfaCore;
using AlfaCore.Authentication;
using PrideRen;

namespace TelbeVo
{
    public class LoginControl : GenericControl
    {
        /// <summary>
        /// Serves twice in the emitted script: as the global variable that is assigned, and as the
        /// first string argument to the LoginForm constructor.
        /// </summary>
        private string jsVarName = "loginForm";

        /// <summary>
        /// Fallback logo file name, resolved through GetSystemIconFullPath when neither the scheme
        /// nor the alias supplies a usable custom logo.
        /// </summary>
        public static string LoginProductOwnerLogoImageName = "briritor-login-co-logo.SVG";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anOwner"></param>
        /// <param name="aTagName"></param>
        public LoginControl(IContentProvider anOwner, string aTagName)
            : base(anOwner, aTagName)
        {
            this.ID = "loginform";
            // The form starts hidden; nothing in this class sets display back.
            this.Style["display"] = "none";

        }

        protected void AddEmbededScripts()
        {
            // Requested anew on each call, so every emitted script carries the data produced for
            // that call.
            EncryptedLoginData lData = this.owner.RecreateEncryptedLoginData();

            //***************
            // add embeded scripts
            StringBuilder sb = new StringBuilder();

            // {0} appears twice, so the script reads loginForm = new LoginForm("loginForm", ...).
            // The third argument joins four values with semicolons, for example a;b;c;d for user
            // attribute, password attribute, UKey and PKey.
            string scriptStr = String.Format("{0} = new LoginForm(\"{0}\", \"{1}\", \"{2}\");",
                jsVarName, owner.SubSessionUid, lData.UserAttr + ";" + lData.PwdAttr + ";" + lData.UKey + ";" + lData.PKey);

            sb.AppendLine(scriptStr);

            // Registered with an empty id and no control, so the content object carries only the
            // script text.
            this.owner.AddContentObject("", null, sb.ToString());
        }

        /// <summary>
        /// CreateContent
        /// </summary>
        public void CreateContent()
        {
            // Just in case if browser does not have permition to access locale
            try
            {
                // Any failure while setting the browser culture is swallowed so the form is still
                // built.
                this.owner.SetDefaultBrowserCulture();
            }
            catch
            {
                // Ignore the error
            }

            //*************
            GenericControl mainDiv = CreateControl("div");

            // The notice goes into mainDiv, which is a sibling of tabDiv under this control, not
            // part of the table.
            AddCopyrightNotice(mainDiv);

            GenericControl tabDiv = CreateControl("div");
            //
            // <table>
            GenericControl tbl = tabDiv.CreateControl("table");

            // row
            GenericControl tr = tbl.CreateControl("tr");
            // The first outer row only gets an empty cell; td is reused for later cells.
            GenericControl td = tr.CreateControl("td");

            // row
            tr = tbl.CreateControl("tr");
            // This row holds the whole form; the logo row added at the end is the third outer row.
            tr.AddClass("form_row");

            // <td>
            GenericControl td2 = tr.CreateControl("td");
            // <div>
            //
            GenericControl div2 = td2.CreateControl("div");
            div2.AddClass("form_div");
            //

            //
            // <table>
            GenericControl tbl2 = div2.CreateControl("table");
            tbl2.AddClass("form_table");

            // <tr>
            tr = tbl2.CreateControl("tr");
            // <td>
            td = tr.CreateControl("td");
            td.AddClass("welcome");
            // ToHtml turns the scheme color into CSS text such as a named color or #RRGGBB.
            td.Style["color"] =
                ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormForeColor);
            td.InnerText = Tr.Translate("WELCOME");
            //
            // <tr>

            tr = tbl2.CreateControl("tr");
            // <td>
            td = tr.CreateControl("td");
            td.AddClass("plslogin");
            td.InnerText = Tr.Translate("Please Log In");
            td.Style["color"] =
                ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormForeColor1);

            tr = tbl2.CreateControl("tr");
            td = tr.CreateControl("td");
            td.AddClass("ctrl");
            GenericControl tb1 = td.CreateControl("input");
            tb1.Attributes["type"] = "text";
            tb1.ID = "lgctrl_tb_usr";
            tb1.SetPlaceholderAttribute(Tr.Translate("User Name"));
            tb1.Style["border-color"] =
                ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormFieldBorderColor);
            // Name attributes are set only when the license has the developer flag; otherwise the
            // inputs have ids but no names.
            if (AlfaRunTimeEnv.License.HasDeveloper)
                tb1.Attributes["name"] = "lgnf_usrname";
            // Pre-fills the user name with EasyIn when it is non-empty.
            if (!String.IsNullOrEmpty(this.owner.EasyIn))
                tb1.Attributes["value"] = this.owner.EasyIn;
            // Empty span placed after the input; the same variable is reused for the password row.
            GenericControl sp1 = td.CreateControl("span");
            sp1.AddClass("ctrlimgspan");

            tr = tbl2.CreateControl("tr");
            td = tr.CreateControl("td");
            td.AddClass("ctrl");
            GenericControl tb2 = td.CreateControl("input");
            tb2.Attributes["type"] = "password";
            tb2.ID = "lgctrl_tb_pwd";
            tb2.SetPlaceholderAttribute(Tr.Translate("Password"));
            tb2.Style["border-color"] =
                ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormFieldBorderColor);
            if (AlfaRunTimeEnv.License.HasDeveloper)
                tb2.Attributes["name"] = "lgnf_pwd";
            sp1 = td.CreateControl("span");
            sp1.AddClass("ctrlimgspan");

            tr = tbl2.CreateControl("tr");
            td = tr.CreateControl("td");
            td.AddClass("ctrl");
            GenericControl btn1 = td.CreateControl("button");
            btn1.ID = "login_ok";
            btn1.Style["background-color"] = ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormBtnBackColor);
            btn1.Style["color"] = ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormBtnTextColor);
            btn1.InnerHtml = Tr.Translate("Log In");

            tr = tbl2.CreateControl("tr");
            td = tr.CreateControl("td");
            td.AddClass("ctrl");
            GenericControl btn2 = td.CreateControl("buttonForgotPass");
            btn2.ID = "resetPass_ok";
            btn2.Style["background-color"] = ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormBtnTextColor);
            btn2.Style["color"] = ColorTranslator.ToHtml(this.owner.GuiScheme.LinkForeColor);
            btn2.InnerHtml=Tr.Translate("I forgot my password");

            // Hides the button when authentication is not Windows and either single sign-on is off
            // or relogin is disallowed. Example: a non-Windows alias with single sign-on on and
            // AllowRelogin true keeps it visible here.
            if (this.owner.MainModelSource.Alias.AuthConfiguration.AuthenticationMode != MibeNor.Model.Configuration.AuthenticationModes.Windows &&
                (!this.owner.MainModelSource.Alias.SingleSignOn || !this.owner.MainModelSource.Alias.ServerOptions.AllowRelogin))
            {
                btn2.Disabled = true;
                btn2.Visible = false;
            }

            // A second, independent gate: with EnableForgotPass false the button is hidden even if
            // the check above left it visible.
            bool allowForgotPass = this.owner.MainModelSource.Alias.ServerOptions.EnableForgotPass;
            if (allowForgotPass == false)
            {
                btn2.Disabled = true;
                btn2.Visible = false;
            }

            // Set whether or not the button was hidden above.
            btn2.Attributes["result-message"]=Tr.Translate("Further instructions have been sent to your email account");

            // apply single signon mode ajak to login form
            if (this.owner.MainModelSource.Alias.SingleSignOn && 
                !this.owner.MainModelSource.Alias.ServerOptions.AllowRelogin)
            {
                // With single sign-on and no relogin, the inputs and log-in button are still
                // rendered but disabled.
                tb1.Disabled = true;
                tb2.Disabled = true;
                btn1.Disabled = true;
            }

            // aliasName
            tr = tbl2.CreateControl("tr");
            td = tr.CreateControl("td");
            td.AddClass("alias");
            td.Style["color"] =
                ColorTranslator.ToHtml(this.owner.GuiScheme.LoginFormForeColor2);
            // Name comes from App.ModelSource, while the button checks above read MainModelSource.
            td.InnerText = this.owner.App.ModelSource.Alias.Name;

            // login err msg
            tr = tbl2.CreateControl("tr");
            // Empty rows marked by class, left as placeholders for login error and reset-password
            // messages.
            tr.AddClass("login_err");
            td = tr.CreateControl("td");
            td.AddClass("login_err");

            // resetpass msg
            tr = tbl2.CreateControl("tr");
            tr.AddClass("resetpass_msg");
            td = tr.CreateControl("td");
            td.AddClass("resetpass_msg");

            if (this.owner.MainModelSource.Alias.SingleSignOn)
            {
                // login single signon link
                tr = tbl2.CreateControl("tr");
                tr.AddClass("single_signon_link");
                td = tr.CreateControl("td");
                GenericControl aSso = td.CreateControl("a");
                string ssoUrl = "";
                // IndexOf > 0 picks the separator: page.aspx?a=1 gets &, page.aspx gets ?, giving
                // for example page.aspx?a=1&<param>=true.
                if (this.owner.PageUrl.IndexOf("?") > 0)
                    ssoUrl = "&";
                else
                    ssoUrl = "?";
                ssoUrl = ssoUrl + BriritorPageStructure.EnforceSingleSignOnUrlParam + "=true";
                aSso.Attributes["href"] = (this.owner.PageUrl + ssoUrl);
                aSso.Style["color"] =
                    ColorTranslator.ToHtml(this.owner.GuiScheme.LinkForeColor);
                aSso.InnerText = Tr.Translate("Click here for single sign-on");
            }

            // request credentials
            string aRequestCredsUrl = this.owner.MainModelSource.Alias.ServerOptions.RequestCredentialsUrl;

            // Only a non-empty URL adds the row, and never on an expand content provider.
            if ((aRequestCredsUrl != "") && !this.owner.IsExpandContentProvider)
            {
                tr = tbl2.CreateControl("tr");
                tr.AddClass("single_signon_link");
                td = tr.CreateControl("td");
                GenericControl aCred = td.CreateControl("a");
                aCred.InnerText = Tr.Translate("Click here to request access credentials");
                // A mailto URL, matched case-insensitively at the start, gets a subject appended
                // with ? or & as needed; any other URL opens in a new window instead.
                if (aRequestCredsUrl.ToLowerInvariant().IndexOf("mailto")==0)
                {
                    aRequestCredsUrl = aRequestCredsUrl + (aRequestCredsUrl.IndexOf('?')>0 ? "&" : "?") +
                        "subject=" + Tr.Translate("Access Credential Request");

                }
                else
                    aCred.Attributes["target"] = "_blank";
                aCred.Attributes["href"] = aRequestCredsUrl;
                aCred.Style["color"] =
                        ColorTranslator.ToHtml(this.owner.GuiScheme.LinkForeColor);
             }

            // </table>
            //

            tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");

            // Priority: the current scheme's LoginLogoRelPath, then the App model source's custom
            // logo, then the main model source's one, then the system fallback icon.
            var logoRelPath = "";

            if (!String.IsNullOrEmpty(AlfaGuiScheme.CurrentScheme.LoginLogoRelPath))
                logoRelPath = AlfaGuiScheme.CurrentScheme.LoginLogoRelPath;
            else
            {
                var customLogoPath = this.owner.App.ModelSource.GuiScheme.CustomLogoRelPath;
                //
                // app level logo takes priority
                //
                var customLogoLocation = this.owner.App.ModelSource.Alias.CustomLogoLocation;
                // An empty app-level path switches both path and location to the main model
                // source, keeping the pair from the same source.
                if (customLogoPath == "")
                {
                    //
                    // pick the logo from the main model source
                    //
                    customLogoPath = this.owner.MainModelSource.GuiScheme.CustomLogoRelPath;
                    customLogoLocation = this.owner.MainModelSource.Alias.CustomLogoLocation;
                }
                else
                {
                    customLogoLocation = this.owner.App.ModelSource.Alias.CustomLogoLocation;
                }

                // A custom path is used only when its location is RightsAndLogin; for any other
                // location the fallback icon is used even if a path exists.
                if (!String.IsNullOrEmpty(customLogoPath) &&
                    customLogoLocation == CustomLogoLocation.RightsAndLogin)
                    logoRelPath = customLogoPath;
                else        
                    logoRelPath = AlfaRunTimeEnv.GetSystemIconFullPath(LoginProductOwnerLogoImageName);
            }
            // The logo is added to this control, after tabDiv, not into the cell just created, so
            // that cell stays empty.
            AddLogoImage(this, logoRelPath);
            // Script is emitted only after the whole form has been built.
            AddEmbededScripts();
        }

        /// <summary>
        /// Returns the created img so callers can adjust it; the alt text is translated.
        /// </summary>
        public static GenericControl AddLogoImage(GenericControl aParent, string anIamgeSrource)
        {
            GenericControl divLogo = aParent.CreateControl("img");
            divLogo.Attributes["src"] = anIamgeSrource;
            divLogo.Attributes["alt"] = Tr.Translate("Briritor Product Logo");
            return divLogo;
        }

        /// <summary>
        /// Adds a span with classes foot and cpright holding a fixed legal text whose lines are
        /// joined by CRLF.
        /// </summary>
        public static void AddCopyrightNotice(GenericControl aParent)
        {
            // \u00A9 == copyright symbol
            GenericControl divLegal = aParent.CreateControl("span");
            divLegal.AddClass("foot");

            divLegal.AddClass("cpright");
            divLegal.InnerHtml = "Copyright \u00A9 2025 Briritor BD GmbH, Berlin, " +
                                 "Germany and/or its subsidiaries \r\nand/or its " +
                                 "affiliates and/or their licensors. \r\nCopyright " +
                                 "\u00A9 1997-2012 Briritor GmbH, Berlin. \r\n" +
                                 "Use, reproduction, transfer, publication " +
                                 "or disclosure is prohibited except as specifically provided for in License Agreement with Briritor BD GmbH This software includes the following software code owned or provided by third-party licensors:\r\n" +
                                 "Use, reproduction, transfer, publication " +
                                 "or disclosure is prohibited except as specifically provided for in ___las___License Agreement___lae___ with Briritor BD GmbH";
            // The whole assembled text, including the delimited phrase in its last sentence, goes
            // through InsertLicenseAgreementLink and its result replaces InnerHtml.
            divLegal.InnerHtml = AboutDialog.InsertLicenseAgreementLink(divLegal.InnerHtml);

        }
    }
}
