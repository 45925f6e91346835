using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace PrideRen
{
    /// <summary>
    /// This class is responsible for providing the menu structure for header menu of WC and FC.
    /// </summary>
    public class ContentAreaMenuProvider
    {
        private readonly AlfaObjectView _objectView;
        private readonly AlfaModelSource _modelSource;
        private readonly Dictionary<Type, Func<IContentAreaMenu>> _menuFactories;
        /// <summary>
        /// Consturctor.
        /// </summary>
        /// <param name="alfaModelSource">Alfa Model Source</param>
        /// <param name="objectView">Alfa Object View.</param>
        public ContentAreaMenuProvider(AlfaModelSource alfaModelSource, AlfaObjectView objectView) 
        {
            _modelSource = alfaModelSource;
            _objectView = objectView;
            // Factories are keyed by the menu's concrete type, so each menu class has at most one
            // factory; the four built-in menus are registered here, after both fields are set,
            // because the lambdas capture them.
            _menuFactories = new Dictionary<Type, Func<IContentAreaMenu>>();
            RegisterMenuTypes();
        }
        /// <summary>
        /// Registering the menus which are to be shown with the menu handler.
        /// </summary>
        private void RegisterMenuTypes()
        {
            Register(typeof(HideViewMenu), () => new HideViewMenu(_objectView, _modelSource));
            Register(typeof(MoveItemViewMenu), () => new MoveItemViewMenu(_objectView, _modelSource));
            Register(typeof(UserPageMenu), () => new UserPageMenu(_objectView, _modelSource));
            Register(typeof(AddPageContentMenu), () => new AddPageContentMenu(_objectView, _modelSource));
        }
        /// <summary>
        /// Registering a type that is already present replaces its factory instead of throwing, so
        /// callers can override a built-in menu.
        /// </summary>
        public void Register(Type menu, Func<IContentAreaMenu> factory)
        {
            _menuFactories[menu] = factory;
        }
        /// <typeparam name="T">Menu Type.</typeparam>
        public IContentAreaMenu Create<T>() where T : IContentAreaMenu
        {
            // Returns null for a type that was never registered, so callers must check the result
            // before calling IsEnabled.
            if (_menuFactories.TryGetValue(typeof(T), out var factory))
            {
                return factory();
            }
            return null; 
        }
    }

    /// <summary>
    /// Provides the base implementation for the ContentAreaMenu.
    /// </summary>
    public abstract class ContentAreaMenu : IContentAreaMenu
    {
        public readonly AlfaObjectView _objectView;
        public readonly AlfaModelSource _alfaModelSource;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="objectView">Logical Alfa Object View.</param>
        /// <param name="alfaModelSource">Alfa Model Source.</param>
        public ContentAreaMenu(AlfaObjectView objectView, AlfaModelSource alfaModelSource) 
        {
            _objectView = objectView;
            _alfaModelSource = alfaModelSource;
        }

        public abstract bool IsEnabled();

        public abstract bool IsEnabled(AlfaButton aBtn);
    }

    /// <summary>
    /// Handles the menu item to hide object view.
    /// </summary>
    public class HideViewMenu : ContentAreaMenu
    {
        public HideViewMenu(AlfaObjectView objectView, AlfaModelSource alfaModelSource) : base(objectView, alfaModelSource)
        {
        }

        /// <summary>
        /// Button-based check; the parameterless IsEnabled of this menu always returns false.
        /// </summary>
        public override bool IsEnabled(AlfaButton aBtn)
        {
            // The profile flag is the starting point; class content-area conditions, a
            // workflow-step view entry or cockpit edit mode can only turn it off, never on.
            bool isEnabled = _alfaModelSource.User.CurrentProfile.EnableCIHideButton;

            var ciSettings = _alfaModelSource.Solution.GetClassContentAreaSettings(_objectView.FullClassName, _objectView.Name);
            // A null settings object or null condition list makes the comparison false, so the
            // profile flag alone decides.
            if (isEnabled && ciSettings?.HideViewVisibilityConditions?.Count > 0)
            {   // Hide view hidebutton visibility conditions are set
                isEnabled = _objectView.ExecutionConditions(ciSettings.HideViewVisibilityConditions, string.Format(Tr.Translate("Object View {0} Hide Content Item Button"), _objectView.Name));
            }

            // OvRuntimeOptions attaches an empty options object when the button has no tag, so
            // ovInfo is not null for an untagged button.
            var ovInfo = aBtn.OvRuntimeOptions();
            if (isEnabled && ovInfo != null && ovInfo.ViewEntry is WorkflowStepRuntimeViewEntry)
            {              
                isEnabled = false;          // Block hiding for wfs OVs
            }

            // Repeats the workflow-step check without the isEnabled guard; removing either block
            // leaves the same result.
            if (ovInfo != null && ovInfo.ViewEntry is WorkflowStepRuntimeViewEntry)
            {
                isEnabled = false;
            }
            if (isEnabled && _objectView.ObjectViewMode == ObjectViewMode.CockpitEdit)
            {
                isEnabled = false;
            }

            return isEnabled;
        }
        public override bool IsEnabled()
        {
            return false;
        }
    }

    /// <summary>
    /// Handles the menu item to move content items up and down.
    /// </summary>
    public class MoveItemViewMenu : ContentAreaMenu
    {
        public MoveItemViewMenu(AlfaObjectView objectView, AlfaModelSource alfaModelSource): base(objectView, alfaModelSource)
        {
        }

        public override bool IsEnabled()
        {
            return false;
        }

        /// <summary>
        /// With no profile the move action defaults to allowed; a view entry on the button then
        /// decides through its own flag.
        /// </summary>
        public override bool IsEnabled(AlfaButton aBtn)
        {
            // In general moving items in view is allowed
            var val = (_alfaModelSource.User.CurrentProfile?.EnableCIMove ?? true);
            // OvRuntimeOptions throws an InvalidCastException if the button's tag holds another
            // type.
            if (val && aBtn.OvRuntimeOptions().ViewEntry != null)
            {
                val = aBtn.OvRuntimeOptions().ViewEntry?.AllowMoveContentPageItems == true;
            }
            return val;
        }
    }

    /// <summary>
    /// Handles the menu item to add content.
    /// </summary>
    public class AddPageContentMenu : ContentAreaMenu
    {
        public AddPageContentMenu(AlfaObjectView objectView, AlfaModelSource alfaModelSource) : base(objectView, alfaModelSource)
        {
        }

        /// <summary>
        /// Conditions are evaluated only when the profile allows adding content, so they are
        /// skipped when the flag is already false.
        /// </summary>
        public override bool IsEnabled()
        {
            var isPageContentAddEnabled = _alfaModelSource.User.CurrentProfile.EnablePageAddContent;


            var ciSettings = _alfaModelSource.Solution.GetClassContentAreaSettings(_objectView.FullClassName, _objectView.Name);
            // The null-conditional stops at ciSettings; a settings object with a null
            // EnableAddContentConds throws here.
            if (isPageContentAddEnabled && ciSettings?.EnableAddContentConds.Count > 0)
            {   // Add content conditions are set
                isPageContentAddEnabled = _objectView.ExecutionConditions(ciSettings.EnableAddContentConds, string.Format(Tr.Translate("Object View {0} Add Content Conditions"), _objectView.Name));
            }

            return isPageContentAddEnabled ;
        }

        public override bool IsEnabled(AlfaButton aBtn)
        {
            return false;
        }
    }

    /// <summary>
    /// Handles the menu item which user can create and remove the custom pages.
    /// </summary>
    public class UserPageMenu : ContentAreaMenu
    {
        public UserPageMenu(AlfaObjectView objectView, AlfaModelSource alfaModelSource) : base(objectView, alfaModelSource)
        {
        }

        public override bool IsEnabled()
        {
            var isUserCreatedPagesEnabled = _alfaModelSource.User.CurrentProfile.EnableCreatedPages;

            var ciSettings = _alfaModelSource.Solution.GetClassContentAreaSettings(_objectView.FullClassName, _objectView.Name);
            // As with add content, a settings object whose EnableUserPagesConds is null throws on
            // Count.
            if (isUserCreatedPagesEnabled && ciSettings?.EnableUserPagesConds.Count > 0)
            {   // User Created Page add conditions are set
                isUserCreatedPagesEnabled = _objectView.ExecutionConditions(ciSettings.EnableUserPagesConds, string.Format(Tr.Translate("Object View {0} Enable User Page Conditions"), _objectView.Name));
            }
            return isUserCreatedPagesEnabled;
        }

        public override bool IsEnabled(AlfaButton aBtn)
        {
            return false;
        }
    }
}
