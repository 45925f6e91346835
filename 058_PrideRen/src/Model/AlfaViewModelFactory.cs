/*
 * Builds client response models for a whole view and for partial control refreshes. Create fills
 * an AlfaViewModel with caption, subcaption, filter-popup flag and data quality findings, then
 * chooses a control list and hands it to ChildControlsFactory, which fills the model's Controls.
 * When ViewFilterHelper splits a view's filter controls off, the filter part is rendered under a
 * separate derived id by calling Create with bFilterOnly set. The update methods repeat the same
 * split, so each refreshed control is sent under the id of the part that rendered it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQuality;
using PrideRen.DataWorkbench;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using PrideRen.Infrastructure;
using MibeNor.Model;
using MibeNor.Model.Response.AlfaControlModels;
using DataQualityFindingModel = MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingModel;
using DataQualityFindingsModel = MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel;
using PrideRen.NextGen;

using PrideRen.NextGen.PresentationModelFactories;

namespace PrideRen.Model
{
    public class AlfaViewModelFactory : BasePresentationFactory, IViewModelFactory
    {
        private readonly ChildControlsFactory _childControlsFactory;

        public AlfaViewModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory) : base(aPmAccessor)
        {
            _childControlsFactory = childControlsFactory;
        }

        /// <summary>
        /// With bFilterOnly set and a filter split off, only the filter controls are rendered,
        /// under the derived filter id, with no caption, subcaption or filter popup; otherwise the
        /// rest of the view is rendered with its caption.
        /// </summary>
        public ResponseModelPart Create(AlfaView aView, bool bFilterOnly = false)
        {
            string sCaption = string.Empty;
            string sSubcaption = "";
            // Stays true, which marks the view as embedded, unless the view is not embedded in a
            // content area item and is not an explorer view; only in that case are caption and
            // subcaption filled.
            bool bNamedView = true;

            {
                if (aView.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded && !aView.IsExplorerView())
                {
                    bNamedView = false;
                    sCaption = AlfaCore.Tr.TranslateMM(aView.Caption);
                    // In the cloud script editor a non-empty caption gets the design-mode
                    // subcaption appended, except for views shown inside a subview.
                    if (!string.IsNullOrEmpty(sCaption) && pm.App.WebAppMode == AlfaWebAppMode.CloudScriptEditor && !pm.IsInSubView(aView))
                        sCaption += " " + AlfaView.GetSubcaptionForDesignMode(aView);

                    sSubcaption = AlfaCore.Tr.TranslateMM(aView.SubCaption);
                }
            }

            var filterViewHelper = new ViewFilterHelper(aView);
            var viewSplitResult = filterViewHelper.TrySplitOffFilter();

            // The subcaption is sent only when the solution's platform configuration enables view
            // descriptions in the header.
            bool viewDescriptionEnabled = pm.App.ModelSource.Solution.PlatformConfiguration.ShowViewDescriptionInHeader;

            var viewModel = new MibeNor.Model.Response.AlfaViewModel()
            {
                Id = bFilterOnly && viewSplitResult.viewSplitResult == ViewFilterHelper.ViewSplitResult.HasFilter
                    ? ViewFilterHelper.GetViewModelId(aView.Id)
                    : aView.Id,
                Caption = !bFilterOnly ? sCaption : string.Empty,
                Subcaption = !bFilterOnly && viewDescriptionEnabled ? sSubcaption : string.Empty,
                HasFilterPopup = !bFilterOnly && (viewSplitResult.viewSplitResult == ViewFilterHelper.ViewSplitResult.HasFilter),
                IsViewEmbedded = bNamedView,
                DataQualityFindings = CreateDataQualityViolationModel(aView)
            };

            AlfaControlArray viewControls = null;
            AlfaControl virtualStackPanel = null;

            // Any split result other than None picks one side of the split: the filter controls
            // when bFilterOnly is set, the unfiltered ones otherwise.
            if (viewSplitResult.viewSplitResult != ViewFilterHelper.ViewSplitResult.None)
            {
                viewControls = bFilterOnly ? viewSplitResult.filterControls : viewSplitResult.unFilteredControls;
                if (bFilterOnly)
                {
                    // Only the filter part is wrapped in a virtual stack panel; the first entry of
                    // the returned array is taken as that panel, or null when the array is empty.
                    viewControls = ChildControlsFactory.AddVirtualStackPanel(viewControls, bFilterOnly);
                    virtualStackPanel = viewControls.Any() ? viewControls[0] : null;
                }
            }
            else if (AlfaView.IsHostingSubViewStackLayout(aView) || (aView.IsEditor && !ControlDockingHelper.IsDockedLayout(aView.Controls)))
            {
                // Without a split, views hosting a subview stack layout and editors whose controls
                // are not in a docked layout are also wrapped; all other views pass their controls
                // as they are, with no panel.
                viewControls = ChildControlsFactory.AddVirtualStackPanel(aView.Controls, bFilterOnly);
                virtualStackPanel = viewControls.Any() ? viewControls[0] : null;
            }
            else
            {
                viewControls = aView.Controls;
            }

            // The virtual stack panel, when one was created, is passed as the parent of the listed
            // controls.
            _childControlsFactory.CreateControls(aView, virtualStackPanel, viewControls, viewModel.Controls);

            return viewModel;
        }

        /// <summary>
        /// Creating view model for AlfaDataQualityFindings object.
        /// </summary>
        /// <param name="aView"> Current view for which the Data Quality findings is to be generated</param>
        private DataQualityFindingsModel CreateDataQualityViolationModel(AlfaView aView)
        {
            DataQualityFindingsModel dqRootModel = null;

            // A null view, or one without violated findings, yields null, so the view model then
            // carries no findings object.
            if (aView is null)
                return dqRootModel;

            if (aView.HasViolatedDataQualityFindingsCurrentView())
            {
                dqRootModel = new DataQualityFindingsModel();
                dqRootModel.ServerEventTypeName = PresentationEventType.OpenDataQualityFindingsSubview.ToString();

                // Only the part before the first '|' is kept, so a name such as "Orders|2" becomes
                // "Orders".
                string viewName = aView.Name.Split('|')[0];

                if (aView.IsDataWorkbench && aView.ViewDef is not null)
                {
                    // For a data workbench view whose definition is owned by an AlfaDataWorkbench,
                    // the workbench definition's name replaces the view name.
                    AlfaDataWorkbench dwBench = aView.ViewDef.OwnerTag as AlfaDataWorkbench;
                    if (dwBench != null && dwBench is not null)
                    {
                        viewName = dwBench.Def.Name;
                    }
                }

                // A name without ':' is prefixed with the view type and a colon; a finding is
                // listed only when its rule's ResolutionView equals this string exactly.
                if (!viewName.Contains(":"))
                    viewName = aView.ViewType.ToString() + ":" + viewName;

                foreach (DataQualityFinding df in aView.ViolatedDataQualityRules.DataQualityFindings)
                {
                    if (df.DataQualityRule != null && df.DataQualityRule.ResolutionView == viewName)
                    {
                        DataQualityFindingModel dqfModel = new DataQualityFindingModel();
                        dqfModel.Severity = df.DataQualityRule.Severity;
                        dqfModel.FindingRef = df.Reference.ToString();
                        dqfModel.ResolutionView = df.DataQualityRule.ResolutionView;
                        dqfModel.BaseObjectRef = df.ObjectRef.ToString();
                        // -1 stays for a severity without a numeric prefix: "2 - High" contains
                        // '-', its first part trims to "2" and SeverityInt becomes 2, while "High"
                        // keeps -1.
                        dqfModel.SeverityInt = -1;

                        int severityInt;
                        if (dqfModel.Severity.Contains('-') && Int32.TryParse(dqfModel.Severity.Split('-')[0].Trim(), out severityInt))
                        {
                            dqfModel.SeverityInt = severityInt;
                        }
                        dqfModel.Hint = df.DataQualityRule.Description;

                        // When the severity enumeration has an item whose native value matches the
                        // rule's severity, that item supplies the HTML background, text and border
                        // colours and, if non-empty, the displayed caption.
                        AlfaEnum sverityEnum = AlfaCore.DataQualityRules.DataQualityRulesManager.GetSeverityEnumerationCollection(aView.ModelSource.EnumManager);
                        if (sverityEnum is not null)
                        {
                            AlfaEnumItem enumItem = sverityEnum.Items.FindByNative(df.DataQualityRule.Severity);
                            if (enumItem is not null)
                            {
                                dqfModel.BgColor = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetBackgroundColor(enumItem));
                                dqfModel.Color = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetForegroundColor(enumItem));
                                dqfModel.BorderColor = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetBorderColor(enumItem));
                                if (!string.IsNullOrEmpty(enumItem.Caption))
                                {
                                    dqfModel.Severity = enumItem.Caption;
                                }
                            }
                        }
                        dqfModel.Severity = AlfaCore.Tr.TranslateMM(dqfModel.Severity);
                        dqRootModel.Findings.Add(dqfModel);
                    }
                }
            }
            return dqRootModel;
        }

        /// <summary>
        /// The submitted control is appended after the controls the view lists for rescan, so it is
        /// refreshed as well.
        /// </summary>
        public ResponseModelPart UpdateControls(AlfaControl submittedControl)
        {
            var view = submittedControl.View;

            var controlsToUpdate = view.GetControlsForRescanOnSubmit(submittedControl);

            controlsToUpdate.Add(submittedControl);

            return UpdateControlsImpl(view, controlsToUpdate);
        }

        public ResponseModelPart UpdateAllControls(AlfaView aView)
        {
            return UpdateControlsImpl(aView, aView.TraverseControls());
        }

        /// <summary>
        /// With a split, controls are sorted by membership into filter and unfiltered groups, and
        /// controls in neither list are not sent. Both groups non-empty gives a
        /// MultipleViewUpdateModel with the filter part first; one non-empty group is returned
        /// directly; both empty returns null.
        /// </summary>
        private ResponseModelPart UpdateControlsImpl(AlfaView view, IEnumerable<AlfaControl> controls)
        {
            var filterViewHelper = new ViewFilterHelper(view);
            var viewSplitResult = filterViewHelper.TrySplitOffFilter();

            ResponseModelPart model = null;

            if (viewSplitResult.viewSplitResult != ViewFilterHelper.ViewSplitResult.None)
            {
                var updateFilter = controls.Where(c => viewSplitResult.filterControls.Contains(c)).ToList();
                var updateNoFilter = controls.Where(c => viewSplitResult.unFilteredControls.Contains(c)).ToList();

                if (updateFilter.Count > 0 && updateNoFilter.Count > 0)
                    model = new MultipleViewUpdateModel();

                if (updateFilter.Count > 0)
                {
                    // Filter controls use the same derived id that Create gives the filter-only
                    // model.
                    var filterModel = DoUpdateControls(ViewFilterHelper.GetViewModelId(view.Id), updateFilter);
                    if (model is not null)
                        model.Parts.Add(filterModel);
                    else
                        model = filterModel;
                }

                if (updateNoFilter.Count > 0)
                {
                    var regularModel = DoUpdateControls(view.Id, updateNoFilter);
                    if (model is not null)
                        model.Parts.Add(regularModel);
                    else
                        model = regularModel;
                }
            }
            else
                model = DoUpdateControls(view.Id, controls);

            return model;
        }

        private ResponseModelPart DoUpdateControls(string aViewId, IEnumerable<AlfaControl> controls)
        {
            IList<AlfaControlModelBase> response = _childControlsFactory.UpdateControls(controls).ToArray();

            return new AlfaViewUpdateModel()
            {
                Controls = response,
                Id = aViewId
            };
        }
    }
}
