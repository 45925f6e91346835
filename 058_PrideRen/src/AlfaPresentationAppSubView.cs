using QuanoLix;
using MibeNor.Model.Response;
using System.Collections.Generic;

namespace PrideRen
{
    /// <summary>
    /// Base class for all application subviews
    /// </summary>
    public class AlfaPresentationAppSubView : SubView
    {
        /// <summary>
        /// Key names shared with other code through view names and globals; changing a value breaks
        /// every lookup that uses the old string.
        /// </summary>
        public static string UserSettingsSubView = "usersettings_subview";
        public static string UserPersonalInfoSubView = "userpersonalinfo_subview";
        public static string ButtonOperation = "usersettings_subview_ButtonOperation";
        public static string GlobalVarsObjectKey = "usersettings_subview_pres_obj";
        public static string GlobalVarsObjectPresentationManager = "usersettings_subview_presmanager";
        public static string LanguageChanged = "LanguageChangedBool";
        public static string UserPictureChanged = "UserPictureChangedBool";
        //User Settings page
        //List
        public static string ListNotificationsControlName = "list_control_notifications";
        /// <summary>
        /// Control ids used to find the lists inside the user settings page.
        /// </summary>
        public static string ListSystemPreferencesControlName = "list_control_systempreferences";
        //Buttons
        public static string SubmitLanguageButtonControlName = "SubmitLanguageButton";
        /// <summary>
        /// Button ids compared with the id of the submitting button.
        /// </summary>
        public static string SubmitSystemPreferencesButtonControlName = "SubmitSystemPreferences";
        public static string SubmitPersonalSettingsButtonControlName = "SubmitPersonalSettings";
        public static string SubmitPicturePersonalSettingsButtonControlName = "SubmitPicturePersonalSettingsButtonControlName";
        public static string SubmitPassPersonalSettingsButtonControlName = "SubmitPassPersonalSettingsButtonControlName";
        public static string SubmitEmailPersonalSettingsButtonControlName = "SubmitEmailPersonalSettingsButtonControlName";
        public static string SubmitNotificationSettingsButtonControlName = "SubmitNotificationSettings";
        //Controls
        public static string CmbProfile = "cmbProfile";
        /// <summary>
        /// Control ids inside the settings and personal info pages.
        /// </summary>
        public static string CmbTheme = "cmbTheme";
        public static string EnableAnimations = "chkEnableAnimations";
        public static string ChangePassword = "chkChangePassword";
        public static string UserPicture = "UserPicture";
        public static string OldPassword = "OldPwd";
        public static string Email = "Email";
        public static string NewPassword1 = "NewPwd1";
        public static string NewPassword2 = "NewPwd2";
        public static string StaticPwdMessage = "StaticPwdMessage";
        public static string RadioButtonLanguages = "RadioButtonLanguages";

        /// <summary>
        /// Kept so OnHide can restore the breadcrumb culture for this application.
        /// </summary>
        private readonly AlfaPresentationApp _app;

        /// <summary>
        /// Whether or not this view will handle its own filter structure
        /// </summary>
        public override bool SplitOffViewFilters { get; protected set; }

        /// <summary>
        /// Stacked layout
        /// </summary>
        public override bool StackedViewLayout { get; protected set; } = false;

        /// <summary>
        /// Set this control to show own layout
        /// </summary>
        public void SetStackedViewLayout(bool bStacked)
        {
            // Lets a caller switch the layout after construction, since the setter of the property
            // itself is protected.
            StackedViewLayout = bStacked;
        }

        /// <summary>
        /// Application specific Constructor
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="app"></param>
        public AlfaPresentationAppSubView(AlfaView aView, AlfaPresentationApp app) : base(aView)
        {
            // This subview does not manage its own filters.
            SplitOffViewFilters = false;
            _app = app;
        }

        /// <summary>
        /// Override to handle the hiding and close of user setting subview
        /// </summary>
        /// <param name="e"></param>
        public override void OnHide(PresentationEvent e)
        {
            // Tag holds a bool that is true only when the settings view was submitted; a missing
            // or non-bool Tag skips the exit handling and the view is just disposed.
            if (view != null && view.Name == AlfaPresentationAppSubView.UserSettingsSubView && view.Tag is bool && (bool)view.Tag==true)
            {
                // Runs the view exit logic before the culture is read again, so a changed language
                // is already applied.
                view.OnExitMethod(true);
                // Must follow OnExitMethod so the breadcrumb picks up the culture chosen in the
                // settings.
                _app.Breadcrumb.SetCulture(_app);//Retreive the culture after language is changed from system settings

                // Closing subview_submit, the navigation part doesn't work so we have to navigate to previuos page
                NavigateUrlModel ModelChild = NextGen.NavigateUrlModelFactory.Create(e.UrlQuery, NavigationTargetOptions.SameWindow);
                // Navigates back to the calling page in the same window, because closing a
                // submitted subview does not navigate by itself.
                e.ResponseParts.Add(ModelChild);
            }else if (view != null && view.Name == AlfaPresentationAppSubView.UserPersonalInfoSubView && view.Tag is bool && (bool)view.Tag == true)
            {
                // Same exit handling as for the settings view, but without a culture refresh.
                view.OnExitMethod(true);
                // Closing subview_submit, the navigation part doesn't work so we have to navigate to previuos page
                NavigateUrlModel ModelChild = NextGen.NavigateUrlModelFactory.Create(e.UrlQuery, NavigationTargetOptions.SameWindow);
                // Reloads the calling page so the changed personal data is shown.
                e.ResponseParts.Add(ModelChild);
            }
            // Disposal happens on every hide, submitted or cancelled, after any response parts
            // were added.
            if (view != null)
            {
                view.Dispose();
            }
        }

        /// <summary>
        /// Override to handle View’s Submission   
        /// </summary>
        /// <param name="e"> Presentation event</param>
        /// <param name="pm">Presentation manager</param>
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // Submission needs no response here; closing is handled in OnHide.
            return;
        }
    }
}
