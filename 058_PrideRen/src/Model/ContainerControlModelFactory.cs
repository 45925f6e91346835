/*
 * Gives container factories child rendering and the IsStackLayout decision on whether a container
 * control is laid out as a stack. Child rendering passes the container as parent to
 * ChildControlsFactory, which fills the container model's Controls. The stack decision checks
 * widget ancestry, then the stacked-layout flag on the definition, then the view's subview stack
 * layout and filter-panel docking, and last a rule for each control type.
 */
using QuanoLix;
using MibeNor.Model.Response;
using System;
using System.Linq;

namespace PrideRen.Model
{
    internal abstract class ContainerControlModelFactory : AlfaControlModelFactoryBase
    {
        private readonly ChildControlsFactory _childControlsFactory;

        internal ContainerControlModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory) : base(aPmAccessor)
        {
            _childControlsFactory = childControlsFactory;
        }

        protected void CreateChildControls(ContainerControlModel ctrl, AlfaControl aControl)
        {
            _childControlsFactory.CreateControls(aControl.View, aControl, aControl.Controls, ctrl.Controls);
        }

        private static bool IsWidgetControl(AlfaControl ctrl)
        {
            return ctrl.Type == "Presentation" && ctrl.SubType == "Widget";
        }
        
        private static bool HasWidgetControlAsParent(AlfaControl ctrl)
        {
            // The walk includes the control itself and stops at the first parent that is not an
            // AlfaControl.
            while (ctrl != null)
            {
                if (IsWidgetControl(ctrl))
                {
                    return true;
                }
                AlfaControl parent = ctrl.Parent as AlfaControl;
                ctrl = parent;
            }

            return false;
        }
        public static bool IsStackLayout(AlfaControl aControl)
        {
            // Inside a widget, the widget itself included, the answer is always false, as it is
            // when the definition's stacked-layout flag is not set.
            if (HasWidgetControlAsParent(aControl))
            {
                return false;
            }

            if (PanelDef.IsStackedLayoutFlagNotSet(aControl.ControlDef))
            {
                return false;
            }


            AlfaView aView = aControl.View;

            bool bLayoutCheck = (AlfaView.IsHostingSubViewStackLayout(aView) || IsUndockedOrVerticallyDockedFilterPanel(aControl));
            if(bLayoutCheck == false)
            {
                AlfaControl uppeMostContainer = GetUppeMostContainer(aControl);
                // A Page is a stack when its view is hosted by a wizard or editor and its children
                // are not in a docked layout; a Panel when it is a virtual stack panel or has the
                // stacked flag; an Accordion only as a virtual stack panel; other types stay
                // false.
                switch (aControl.Type)
                {
                    case "Page": // hosting (Editor) Page
                        bLayoutCheck = (aView.HostedByWizardOrEditor && !ControlDockingHelper.IsDockedLayout(aControl.Controls));
                        break; 
                    case "Panel": // may be VirtualStackPanel
                        bLayoutCheck = ChildControlsFactory.IsVirtualStackPanel(aControl)? true: PanelDef.IsStackedLayoutFlagSet(aControl.ControlDef);
                        break;
                    case "Accordion": // may be VirtualStackPanel
                        bLayoutCheck = ChildControlsFactory.IsVirtualStackPanel(aControl);
                        break;
                }
            }

            return bLayoutCheck;
        }

        private static AlfaControl GetUppeMostContainer(AlfaControl aControl)
        {
            // Walks up from the control, itself included, to the nearest Page or virtual stack
            // panel, or to the topmost AlfaControl when there is none.
            bool isContainer(AlfaControl ctrl)
            {
                if (ctrl.Type == "Page")
                    return true;
                if (ChildControlsFactory.IsVirtualStackPanel(ctrl))
                    return true;
                return false;
            }
            AlfaControl parent, ctrl = aControl;
            while (true)
            {
                if (isContainer(ctrl))
                    break;
                parent = ctrl.Parent as AlfaControl;
                if (parent == null)
                    break;
                ctrl = parent;
            }
            return ctrl;
        }

        private static bool IsUndockedOrVerticallyDockedFilterPanel(AlfaControl aControl)
        {
            if (aControl.Type == "Panel") // container panel
            {
                // Undocked panels count; panels docked Top or Bottom do not; panels with any other
                // docking count only when none of their direct children is a Presentation control;
                // non-panels never count.
                if (AlfaCore.AlfaDocking.IsDocked(aControl.Dock)) // only docked filter panels
                {
                    if(aControl.Dock == "Top" || aControl.Dock == "Bottom")
                        return false;
                    else 
                        return System.Linq.Enumerable.Any(aControl.Controls.Where(c => c.Type == "Presentation")) != true; // no objects in container panel
                }
                else // all undocked
                {
                    return true;
                }
            }
            return false;
        }
    }
}
