/*
 * Builds and describes a secondary view that hangs off a primary AlfaView, following a
 * SecondaryViewDef. The constructor keeps the primary view, its model source and the definition.
 * CreateView then makes the secondary AlfaView from either a graphic view definition or a report,
 * and gives it the primary view's local variables and context. An instance can be stored in a
 * button's Tag and read back from it, so a button carries the secondary view it stands for.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class SecondaryView
    {
        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        public int AddToTop { get => addToTop; set => addToTop = value; }

        private AlfaView primaryView;
        /// <summary>
        /// Holds the view last built by CreateView or set from outside. CreateView clears it first,
        /// so a build that finds nothing leaves it null.
        /// </summary>
        private AlfaView view;
        private SecondaryViewDef secViewDef;
        private int addToTop = 0;
        /// <summary>
        /// Model source of the primary view, taken once in the constructor and used for the view,
        /// report and solution lookups.
        /// </summary>
        private AlfaModelSource ms;


        public SecondaryView(AlfaView aPrimaryView, SecondaryViewDef aSecondaryViewDef)
        {
            primaryView = aPrimaryView;
            ms = aPrimaryView.ModelSource;
            secViewDef = aSecondaryViewDef;
        }

        public static SecondaryView GetFromButton(AlfaButton aBtn)
        {
            // Gives null when the Tag is empty or holds any other kind of object, because 'as'
            // does not throw.
            return aBtn.Tag as SecondaryView;
        }

        public static void AssignToButton(AlfaButton aBtn, SecondaryView aSecView)
        {
            aBtn.Tag = aSecView;
        }

        public AlfaView PrimaryView
        {
            get
            {
                return primaryView;

            }
        }

        public AlfaView View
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

        public String Id
        {
            get
            {
                // Made from the primary view's Id and this object's position in the primary's
                // SecondaryViews list. For example, primary Id "Main" at position 2 gives
                // "Main_sv_2". The Id therefore changes if that list is reordered, and CreateView
                // gives this Id to the view it builds.
                return primaryView.Id + "_sv_" + primaryView.SecondaryViews.IndexOf(this);
            }
        }

        public AlfaView CreateView()
        {
            // Cleared first, so a lookup that finds nothing, or a view type other than the two
            // handled below, makes the method return null.
            view = null;

            switch (secViewDef.ViewType)
            {
                case QuanoLix.AlfaViewType.GraphicView:

                    AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(secViewDef.ViewName);

                    // CanShow throws for restricted or excluded views, so such a view raises
                    // TorlafenSolutionException instead of giving null.
                    if (viewDef != null && CanShow(viewDef))
                    {
                        view = new AlfaView(ms, viewDef, Id);
                        view.PrimaryView = primaryView;
                        // Before Init runs, the new view gets the primary's local variables and
                        // its context: arguments, base reference, context instance and value hash.
                        view.LocalVars.Set(primaryView.LocalVars);

                        view.ContextArgs = primaryView.ContextArgs;
                        view.SetBaseReference(primaryView.BaseReference);
                        view.ContextInstance = primaryView.ContextInstance;
                        view.ContextValueHash = primaryView.ContextValueHash;

                        view.Init();
                    }
                    else
                        new AlfaSolutionException(string.Format(Tr.Translate("View {0} is not found."), secViewDef.ViewName));
                    

                    break;

                case QuanoLix.AlfaViewType.Report:

                    AlfaReport report = ms.ReportManager.GetReport(secViewDef.ViewName);

                    if (report != null)
                    {
                        // Unlike the graphic branch, this view is made without a definition.
                        // CreateFromString then fills it from an id built from the report-type
                        // prefix and the report's reference.
                        view = new AlfaView(ms, Id);
                        view.PrimaryView = primaryView;
                        view.LocalVars.Set(primaryView.LocalVars);

                        view.ContextArgs = primaryView.ContextArgs;
                        view.SetBaseReference(primaryView.BaseReference);
                        view.ContextInstance = primaryView.ContextInstance;
                        view.ContextValueHash = primaryView.ContextValueHash;

                        string report_id = PrideRen.AlfaView.GetPrefixForViewName(AlfaViewType.Report) + report.Reference;

                        view.CreateFromString(report_id);
                    }
                    else
                        new AlfaSolutionException(string.Format(Tr.Translate("Report {0} is not found."), secViewDef.ViewName));


                    break;


            }


            // Links the result to the primary view whichever branch built it; each branch also
            // sets this link itself.
            if (view != null)
                view.PrimaryView = primaryView;

            return view;

        }

        /// <summary>
        /// Never returns false. It either returns true or throws TorlafenSolutionException.
        /// </summary>
        private bool CanShow(AlfaViewDef aViewDef)
        {
            // Profile restriction is checked before solution exclusion, so a view that is both
            // restricted and excluded gives the profile message.
            bool bShow = true;

            if (AlfaView.IsViewProfileRestricted(ms, aViewDef))
                throw new AlfaSolutionException(string.Format(Tr.Translate("Your current user profile does not permit navigating to the view {0}."), aViewDef.Name));

            if (ms.Solution.IsViewExcluded(aViewDef))
                throw new AlfaSolutionException(string.Format(Tr.Translate("Access to the view {0} is denied."), aViewDef.Name));

            return bShow;
        }

    }


}
