/*
 * Opens the User_ChangePassword editor on the signed-in user's own instance. Cancelling the editor
 * logs the user out. When the base edit handling leaves the event stopped, the user is logged in
 * again by name without a password check, and the browser goes back to the query string saved at
 * Start.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure.WidspreadChanges;
using PrideRen.NextGen;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// Обработчик события смены пароля
    /// </summary>
    internal class AlfaPresentationHandlerUserChangePassword : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// Query string of the request that started the change; it becomes the navigation target
        /// once the change completes.
        /// </summary>
        private string _originalQueryString;
        /// <summary>
        /// Kept for CreateLogoutModel on cancel.
        /// </summary>
        private AlfaPresentationManager _aMngr;

        public IServiceProvider BriritorServicesProvider => ModelSource.ServiceProvider;

        public AlfaPresentationHandlerUserChangePassword(AlfaPresentationManager aMngr) : base(aMngr)
        {
            _aMngr = aMngr;
        }

        public override void HandleEvent(PresentationEvent e)
        {
            bool doLogOut = false;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    _originalQueryString = e.UrlQuery;
                    // A ready-made Edit button is built only when the event carries no button.
                    if (e.ActionInfo?.Button == null)
                    {
                        AlfaButton btn = new AlfaButton(ButtonOperation.Edit)
                        {
                            ApplyTo = "System",
                            View = "User_ChangePassword",
                            Transaction = false,
                            Name = "ChangePassword"
                        };
                        e.ActionInfo = new AlfaActionInfo(btn);
                        e.ActionInfo.Instance = ms.GetInstance(ms.User.Reference);
                        // SubType Edit makes the base handler open the editor on the current
                        // user's instance.
                        e.SubType = ButtonOperation.Edit;
                    }
                    break;
                case PresentationEventType.Editor_Cancel:
                    doLogOut = true;
                    break;
            }
            base.HandleEvent(e);
            // Cancelling ends in a logout model and skips the re-login below.
            if (doLogOut)
            {
                _aMngr.CreateLogoutModel(e);
                return;
            }
            if (e.Stop)
            {
                try
                {
                    // Re-login refreshes the session user: profiles are checked, but the password,
                    // login details and licence tables are left untouched.
                    AlfaLoginInfo li = new AlfaLoginInfo
                    {
                        Username = ms.User.Name,
                        CheckProfiles = true,
                        IsCheckPassword = false,
                        UpdateUserLoginDetail = false,
                        UpdateLicenceTables = false
                    };
                    AlfaUser su = ms.LoginNamedUser(li, null);
                    manager.App.SetUser(su);

                    // A missing saved query becomes an empty string, and the page opens in the
                    // same window.
                    NavigateUrlModel newUrlModel = NavigateUrlModelFactory.Create(this._originalQueryString ?? "",
                        NavigationTargetOptions.SameWindow, null, NavigateUrlModel.NavigationUrlNature.Normal);
                    e.ResponseParts.Add(newUrlModel);
                }
                catch (Exception)
                {
                    // If re-login fails, a user-password change for this session is added to the
                    // widespread changes collection when that service is registered, and the error
                    // is then rethrown.
                    var span = ms.ServiceProvider?.GetService<IWidespreadChangesCollection>();
                    if (span != null)
                    {
                        var ch = new WidespreadChangeUserPassword(ms.WebSessionID, ms.User.Name);
                        span.Add(ch);
                    }
                    throw;
                }
            }
        }
    }
}
