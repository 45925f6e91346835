/*
 * Builds the login page client model as one login form control. The form holds the username input,
 * the password input and the login button, and it also holds a toast when the page has a login
 * notification. The simple controls go through static converters. The toast goes through the
 * injected converter, and only its first output is kept. The form is yielded once, after all of
 * its children have been added.
 */
using System.Collections.Generic;
using System.Linq;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Toast;

namespace TalleRia.PresentationResponseConverters
{
    public class LoginResponseConverter : IPresentationModelToClientModelConverter<LoginPageModel>
    {
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly IPresentationModelToClientModelConverter<SystemMessageToastModel> _sysMessageToastConverter;

        public LoginResponseConverter(ViewToStringRenderer viewRenderer,
            IPresentationModelToClientModelConverter<SystemMessageToastModel> sysMessageToastConverter)
        {
            _viewRenderer = viewRenderer;
            _sysMessageToastConverter = sysMessageToastConverter;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(LoginPageModel model)
        {
            // The client variable name is fixed at "loginForm", and the model's encryption data is
            // carried through unchanged in eData.
            var retVal = new AlfaLoginPageClientModel { varName = "loginForm", eData = model.EncryptionData };
            AlfaTextInputControlClientModel userNameModel = TextInputConverter.Convert(model.UserName);
            // Controls are added in display order: username, password, button, then the optional
            // toast.
            retVal.controls.Add(userNameModel);
            AlfaTextInputControlClientModel passwordModel = TextInputConverter.Convert(model.Password);
            retVal.controls.Add(passwordModel);
            AlfaButtonControlClientModel loginButtenModel = ButtonConverter.Convert(model.LoginButton);
            retVal.controls.Add(loginButtenModel);
            // With no notification the form holds three controls, and otherwise four. FirstAsync
            // throws if the toast converter yields nothing.
            if (model.LoginNotification != null)
                retVal.controls.Add(await _sysMessageToastConverter.Convert(model.LoginNotification).FirstAsync());
            yield return retVal;
        }
    }
}
