/*
 * Collects string constants under the user settings name: a button operation name, view global
 * keys, two change markers and the names of the settings controls.
 */
namespace PrideRen;

public static class UserInfoSubviewsDefinitions
{
    public static string ButtonOperation = "usersettings_subview_ButtonOperation";

    public static string GlobalVarsObjectKey = "usersettings_subview_pres_obj";

    public static string GlobalVarsObjectPresentationManager = "usersettings_subview_presmanager";

    /// <summary>
    /// These two values are key names ending in Bool, not flags themselves.
    /// </summary>
    public static string LanguageChanged = "LanguageChangedBool";

    public static string UserPictureChanged = "UserPictureChangedBool";

    public static string ListNotificationsControlName = "list_control_notifications";

    public static string ListSystemPreferencesControlName = "list_control_systempreferences";

    public static string SubmitLanguageButtonControlName = "SubmitLanguageButton";

    public static string SubmitSystemPreferencesButtonControlName = "SubmitSystemPreferences";

    public static string SubmitPersonalSettingsButtonControlName = "SubmitPersonalSettings";

    /// <summary>
    /// These three values repeat their own field names, while the other submit buttons use shorter
    /// names, so lookups must use the value.
    /// </summary>
    public static string SubmitPicturePersonalSettingsButtonControlName = "SubmitPicturePersonalSettingsButtonControlName";

    public static string SubmitPassPersonalSettingsButtonControlName = "SubmitPassPersonalSettingsButtonControlName";

    public static string SubmitEmailPersonalSettingsButtonControlName = "SubmitEmailPersonalSettingsButtonControlName";

    public static string SubmitNotificationSettingsButtonControlName = "SubmitNotificationSettings";

    public static string CmbProfile = "cmbProfile";

    public static string CmbTheme = "cmbTheme";

    public static string EnableAnimations = "chkEnableAnimations";

    public static string ChangePassword = "chkChangePassword";

    public static string UserPicture = "UserPicture";

    /// <summary>
    /// Password control names are shortened: OldPwd, NewPwd1 and NewPwd2.
    /// </summary>
    public static string OldPassword = "OldPwd";

    public static string Email = "Email";

    public static string NewPassword1 = "NewPwd1";

    public static string NewPassword2 = "NewPwd2";

    public static string StaticPwdMessage = "StaticPwdMessage";

    public static string RadioButtonLanguages = "RadioButtonLanguages";
}
