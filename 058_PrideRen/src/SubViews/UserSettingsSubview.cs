/*
 * Settings variant of the personal-info subview. When it is hidden with a true view Tag, it also
 * sets the breadcrumb's culture from the presentation application before the base hook runs.
 */
using PrideRen.Infrastructure;
using PrideRen.NextGen;

namespace PrideRen.SubViews
{
    internal class UserSettingsSubview : UserPersonalInfoSubview
    {
        /// <summary>
        /// Hides the base class's SubviewName with its own value.
        /// </summary>
        public static readonly string SubviewName = "usersettings_subview";
        private readonly IUserPresentationApplicationAccessor _appAccessor;

        public UserSettingsSubview(AlfaView view, IUserPresentationApplicationAccessor appAccessor) : base(view)
        {
            _appAccessor = appAccessor;
        }
        /// <summary>
        /// Runs only through the base OnHide's true-Tag branch, after the view's exit method and
        /// before the navigation response is appended.
        /// </summary>
        protected override void OnHideAction(PresentationEvent e)
        {
            var app = _appAccessor.PresentationApp;
            app.Breadcrumb.SetCulture(app);
            base.OnHideAction(e);
        }
    }
}
