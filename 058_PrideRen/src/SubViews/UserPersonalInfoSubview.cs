/*
 * Shows the user's personal info at 40% width, with stacked layout and filters not split off. When
 * it is hidden with a view Tag of true, it runs the view's exit method and the OnHideAction hook.
 * It then appends a same-window navigation to the event's URL query to the response, and base
 * hiding runs in every case.
 */
using MibeNor.Model.Response;
using System.Collections.Generic;
using static MibeNor.Model.Response.NavigateUrlModel;

namespace PrideRen.SubViews
{
    internal class UserPersonalInfoSubview : SubView
    {
        public static readonly string SubviewName = "userpersonalinfo_subview";
        public override bool SplitOffViewFilters { get; protected set; }

        public override bool StackedViewLayout { get; protected set; }

        public UserPersonalInfoSubview(AlfaView view) : base(view)
        {
            SplitOffViewFilters = false;
            Width = "40%";
            StackedViewLayout = true;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
        }

        public override void OnHide(PresentationEvent e)
        {
            // Only a boxed bool true in Tag triggers the exit work. A null view, a Tag of another
            // type or false goes straight to base.OnHide.
            if (view?.Tag is bool any && any)
            {
                view.OnExitMethod(true);
                OnHideAction(e);
                List<ResponseModelPart> responses = e.ResponseParts;
                NavigateUrlModel response = NextGen.NavigateUrlModelFactory.Create(e.UrlQuery, NavigationTargetOptions.SameWindow);
                responses.Add(response);
            };
            base.OnHide(e);
        }
        /// <summary>
        /// This empty hook is called only from OnHide's true-Tag branch, after OnExitMethod and
        /// before the navigation response is added.
        /// </summary>
        protected virtual void OnHideAction(PresentationEvent e)
        { 
        }
    }
}
