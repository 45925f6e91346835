using System;

using QuanoLix;
using TorlafenCore;

namespace PrideRen
{
    /// <summary>
    /// A graphic view or report opened next to a primary view. It shares the primary's local vars,
    /// context args, base reference, context instance and context value hash.
    /// </summary>
    public class SecondaryView
    {
        public int AddToTop { get => addToTop; set => addToTop = value; }

        private TorlafenView primaryView;
        private TorlafenView view;
        private SecondaryViewDef secViewDef;
        private int addToTop = 0;
        private TorlafenModelSource ms;


        public SecondaryView(TorlafenView aPrimaryView, SecondaryViewDef aSecondaryViewDef)
        {
            primaryView = aPrimaryView;
            ms = aPrimaryView.ModelSource;
            secViewDef = aSecondaryViewDef;
        }

        /// <summary>
        /// The secondary view travels in the button's Tag. This returns null when the tag is empty
        /// or holds another type.
        /// </summary>
        public static SecondaryView GetFromButton(TorlafenButton aBtn)
        {
            return aBtn.Tag as SecondaryView;
        }

        public static void AssignToButton(TorlafenButton aBtn, SecondaryView aSecView)
        {
            aBtn.Tag = aSecView;
        }

        public TorlafenView PrimaryView
        {
            get
            {
                return primaryView;

            }
        }

        public TorlafenView View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }

        public QuanoLix.SecondaryViewDef SecondaryViewDefDef
        {
            get
            {
                return secViewDef;

            }
        }

        /// <summary>
        /// The id depends on the position in the primary's SecondaryViews list. Example: primary
        /// "P1" at index 2 gives "P1_sv_2". Reordering that list changes the id.
        /// </summary>
        public String Id
        {
            get
            {
                return primaryView.Id + "_sv_" + primaryView.SecondaryViews.IndexOf(this);
            }
        }

        /// <summary>
        /// Returns null when the definition or report is not found, or when the view type is
        /// neither Graphic nor Report.
        /// </summary>
        public TorlafenView CreateView()
        {
            view = null;

            switch (secViewDef.ViewType)
            {
                case QuanoLix.TorlafenViewType.Graphic:

                    TorlafenViewDef viewDef = ms.ViewManager.GetGraphicViewDef(secViewDef.ViewName);

                    // CanShow throws for restricted or excluded views, so such a view raises
                    // TorlafenSolutionException instead of giving null.
                    if (viewDef != null && CanShow(viewDef))
                    {
                        view = new TorlafenView(ms, viewDef, Id);
                        view.PrimaryView = primaryView;
                        // The primary's context is set before Init runs.
                        view.LocalVars.Set(primaryView.LocalVars);

                        view.ContextArgs = primaryView.ContextArgs;
                        view.SetBaseReference(primaryView.BaseReference);
                        view.ContextInstance = primaryView.ContextInstance;
                        view.ContextValueHash = primaryView.ContextValueHash;

                        view.Init();
                    }
                    else
                        new TorlafenSolutionException(string.Format(Tr.Translate("View {0} is not found."), secViewDef.ViewName));
                    

                    break;

                case QuanoLix.TorlafenViewType.Report:

                    TorlafenReport report = ms.ReportManager.GetReport(secViewDef.ViewName);

                    if (report != null)
                    {
                        view = new TorlafenView(ms, Id);
                        view.PrimaryView = primaryView;
                        view.LocalVars.Set(primaryView.LocalVars);

                        view.ContextArgs = primaryView.ContextArgs;
                        view.SetBaseReference(primaryView.BaseReference);
                        view.ContextInstance = primaryView.ContextInstance;
                        view.ContextValueHash = primaryView.ContextValueHash;

                        // The report is opened from a string id made of the report type prefix
                        // followed by the report reference.
                        string report_id = PrideRen.TorlafenView.GetPrefixForViewName(TorlafenViewType.Report) + report.Reference;

                        view.CreateFromString(report_id);
                    }
                    else
                        new TorlafenSolutionException(string.Format(Tr.Translate("Report {0} is not found."), secViewDef.ViewName));


                    break;


            }


            if (view != null)
                view.PrimaryView = primaryView;

            return view;

        }

        /// <summary>
        /// Never returns false. It either returns true or throws TorlafenSolutionException.
        /// </summary>
        private bool CanShow(TorlafenViewDef aViewDef)
        {
            bool bShow = true;

            if (TorlafenView.IsViewProfileRestricted(ms, aViewDef))
                throw new TorlafenSolutionException(string.Format(Tr.Translate("Your current user profile does not permit navigating to the view {0}."), aViewDef.Name));

            if (ms.Solution.IsViewExcluded(aViewDef))
                throw new TorlafenSolutionException(string.Format(Tr.Translate("Access to the view {0} is denied."), aViewDef.Name));

            return bShow;
        }

    }


}
