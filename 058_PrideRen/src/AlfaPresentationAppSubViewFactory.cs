/*
 * Picks which application subview to build from the button operation string stored in the app's
 * globals. It hands off to a separate factory for user settings, personal info or help, and passes
 * on this factory's presentation manager accessor and user application accessor.
 */
using QuanoLix;
using PrideRen.Infrastructure;


namespace PrideRen
{
   /// <summary>
   /// Creator of subviews for the App presentation
   /// </summary>
   internal class AlfaPresentationAppSubViewFactory : SubViewFactoryBase<AlfaPresentationApp>
    {
        protected readonly IUserPresentationApplicationAccessor _appAccessor;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aPmAccessor"></param>
        /// <param name="appAccessor"></param>
        public AlfaPresentationAppSubViewFactory(IAlfaPresentationManagerAccessor aPmAccessor, IUserPresentationApplicationAccessor appAccessor)
            : base(aPmAccessor)
        {
            _appAccessor = appAccessor;
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public override SubView Create(AlfaPresentationApp app)
        {
            // The stored value must be a string or null: any other type makes this cast throw, and
            // null matches none of the branches below.
            string op = (string)app.Globals[AlfaPresentationObjectSubView.ButtonOperation];
            if (op == ButtonOperation.UserSettings.ToString())
                return new UserSettingsFactory(this.pmAccessor, _appAccessor).Create(app);
            if (op == ButtonOperation.UserPersonalInfo.ToString())
                return new UserPersonalInfoFactory(this.pmAccessor, _appAccessor).Create(app);
            if (op == AlfaViewType.Help.ToString())
                return new HelpContextFactory(this.pmAccessor, _appAccessor).Create(app);
            // A missing or unrecognised operation ends up here, so each new operation needs its
            // own branch above.
            throw new PrideRenException("The subview cannot be created: Button Operation not defined.");
        }
    }
}
