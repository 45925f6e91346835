using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Splits a report or graphic view into its main content and its filter controls.
    /// </summary>
    class ViewFilterHelper
    {
        const string filterViewModelPrefix = "_filter_view_";
        AlfaView view;
        internal enum ViewSplitResult
        {
            None,
            HasFilter,
            HasEmptyFilter,
        };

        public ViewFilterHelper(AlfaView aView) {
            view = aView;
        }

        /// <summary>
        /// Example: "V1" gives "_filter_view_V1", and GetViewId turns that back into "V1".
        /// </summary>
        public static string GetViewModelId(string aViewId)
        {
            return filterViewModelPrefix + aViewId;
        }

        public static string GetViewId(string aSenderId)
        {
            // Removes every occurrence of the prefix, not only a leading one.
            return aSenderId.Replace(filterViewModelPrefix, "");
        }

        public static Boolean IsFilterViewId(String anId)
        {
            // True only when the id starts with the prefix.
            return anId.IndexOf(filterViewModelPrefix) == 0;
        }

        /// <summary>
        /// HasFilter means there is main content and at least one non-button filter control.
        /// HasEmptyFilter means the filter controls are all buttons. Otherwise the result is None,
        /// while the returned arrays can still be non-null.
        /// </summary>
        public (ViewSplitResult viewSplitResult, AlfaControlArray unFilteredControls, AlfaControlArray filterControls) TrySplitOffFilter() 
        {
            var splitResult = ViewSplitResult.None;
            AlfaControlArray tmpControls = null;
            AlfaControlArray controlsInFilter = null;

            if (view.SplitOffFilter) 
            {
                if ((view.IsReportView || view.ViewType == AlfaViewType.Graphic) && 
                    !view.HostedByWizardOrEditor) 
                {
                    var allControls = view.GetAllControls();

                    // if the view has tabs, no need to split. let's keep the view as it is
                    if (!allControls.Any(c => c.Type == "Tab"))
                    {
                        var filterControls = allControls.Where(c => AlfaViewDef.IsFilterControl(c.Type)).ToList();
                        if (filterControls.Count > 0)
                        {
                            controlsInFilter = new AlfaControlArray();
                            // When every filter control is a button, the filter array stays empty,
                            // which leads to HasEmptyFilter.
                            if (filterControls.Any(c => c.Type != "Button"))
                                controlsInFilter.AddRange(filterControls);
                        }

                        // For a hosted graphic view, only its presentation control becomes the
                        // main content.
                        if (view.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.GraphicView)
                        {                            
                            var graphicView = view.GetPresObjForContentAreaItemView().Item2;

                            // when the content area is hosting a graphic view we should not
                            // mix primary (non-filter) and filter controls as this could give
                            // rise to drag-and-drop issues caused by placing of several
                            // controls at the same coordinates
                            if (graphicView != null)
                            {
                                tmpControls = new AlfaControlArray();
                                tmpControls.Add(graphicView);
                            }
                        }
                        else
                        {
                            // Controls without a presentation object are left out of the main
                            // content.
                            var primaryControls = allControls.Where(c => c.PresentationObject != null &&
                                                                         !AlfaViewDef.IsFilterControl(c.Type)).ToList();

                            if (primaryControls.Count > 0)
                            {
                                PositionPrimaryControls(primaryControls);
                                tmpControls = new AlfaControlArray(primaryControls);
                            }
                        }

                        if (tmpControls != null && tmpControls.Count > 0 && controlsInFilter != null)
                        {
                            splitResult = controlsInFilter.Count > 0 ? ViewSplitResult.HasFilter : ViewSplitResult.HasEmptyFilter;
                        }
                    }
                }
            }

            return (splitResult, tmpControls, controlsInFilter);
        }

        /// <summary>
        /// Every control except the last is docked Top with a fixed height of 800, and the last one
        /// fills the rest. Example: with three controls, two are Top at 800 each and the third is
        /// Fill.
        /// </summary>
        void PositionPrimaryControls(List<AlfaControl> controls) 
        {
            for (var i = 0; i < controls.Count; i++) 
            {
                var control = controls[i];
                if (i < controls.Count - 1)
                {
                    // wokraround for grids that resize incorrectlly with dock='Top'
                    control.Height = 800;
                    control.Dock = "Top";
                }
                else
                    control.Dock = "Fill";
            }
        }
    }
}
