/*
 * Shows help content for the current context in a stacked subview. RefreshView rescans the view
 * and fills the first accordion item of the help panel from the first row of the given data set.
 * The caption comes from the IMAGE column, and the rich text comes from IMAGE_NATIVE with the help
 * placeholder replaced by the icons path. The footer is filled with help center content chosen by
 * the FILENAME column, and the updated panel is sent back as one response part. Hiding and
 * submitting the view do nothing.
 */
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using QuanoLix.Cryptography;

using PrideRen.Infrastructure;
using MibeNor.Model;
using MibeNor.Model.Response;
using System;
using System.Linq;
using System.Text;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using System.Security.Cryptography;
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
    internal class HelpContextSubView : SubView
    {
        /// <summary>
        /// Gives access to the user's model source, whose help content manager supplies the footer
        /// text.
        /// </summary>
        private readonly IUserSessionModelSourceAccessor _msAccessor;

        /// <summary>
        /// Control names passed in by the creator; they locate the panel, the accordion inside it
        /// and the footer.
        /// </summary>
        private readonly string _helpParentPanelName;
        private readonly string _helpAccordianContentName;
        private readonly string _helpFooterCtrlName;

        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; } = true;

        public HelpContextSubView(AlfaView aView, IUserSessionModelSourceAccessor msAccessor,
            string helpParentPanelName, string helpAccordianContentName, string helpFooterCtrlName) : base(aView)
        {
            this.view.HostingSubView = null;
            _msAccessor = msAccessor;

            _helpParentPanelName = helpParentPanelName;
            _helpAccordianContentName = helpAccordianContentName;
            _helpFooterCtrlName = helpFooterCtrlName;
        }
        

        public override void OnHide(PresentationEvent e)
        {   
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
        }

        /// <summary>
        /// Update the help context view with the anDsToShow dataset
        /// </summary>
        /// <param name="anDsToShow">dataset to show</param>
        internal void RefreshView(PresentationEvent e, IViewModelFactory viewModelFactory, AlfaCore.AlfaDataSet anDsToShow, string sIconsPath)
        {
            // The view is rescanned before the panel is looked up.
            this.View.RescanObject();

            var panel = this.View.FindControlByName(_helpParentPanelName);
            // Nothing is updated when the data set is null or empty, or when the panel is missing
            // or has no child controls; the panel then keeps its previous content.
            if (anDsToShow is null || anDsToShow.Rows.Any() == false 
                || panel is null || panel.Controls is null || panel.Controls.Any() == false)
            {
                return;
            }
                             
            var helpAccordion = panel.FindControl(_helpAccordianContentName);
            // The image column names are upper-cased to IMAGE and IMAGE_NATIVE before lookup.
            var helpImageColIndex = anDsToShow.GetColIndex("image".ToUpperInvariant());
            var helpImageColnativeIndex = anDsToShow.GetColIndex("image_native".ToUpperInvariant());
            var helpFileNameColIndex = anDsToShow.GetColIndex("FILENAME");    //because filename can contain special symbols, we do not make it uppercase
            // Only the first row is used; any further rows are ignored.
            var firstRow = anDsToShow.Rows.FirstOrDefault();

            var helpimage = firstRow?.GetString(helpImageColnativeIndex);
            // The native image content may contain TorlafenHelpManager.helpReplacePath. That
            // placeholder is replaced by the icons path only when an icons path is given.
            if (string.IsNullOrWhiteSpace(sIconsPath) == false && helpimage?.Contains(AlfaHelpManager.helpReplacePath) == true)
            {
                helpimage = helpimage.Replace(AlfaHelpManager.helpReplacePath, sIconsPath);
            }

            // The accordion's first child is filled, expanded and made visible, so the accordion
            // needs at least one child.
            helpAccordion.Controls[0].Caption = firstRow?.GetString(helpImageColIndex);
            helpAccordion.Controls[0].RichTextData = helpimage;
            helpAccordion.Controls[0].IsExpanded = true;
            helpAccordion.Controls[0].Visible = true;

            var helpFooter = panel.FindControl(_helpFooterCtrlName);
            helpFooter.UseRichTextData = true;
            var helpFileNameColIndexex = firstRow?.GetString(helpFileNameColIndex);
            // The file name from the first row selects the help center content shown in the footer
            // as rich text.
            helpFooter.RichTextData = _msAccessor.UserModelSource.HelpContentManager.GetHelpCenterContent(helpFileNameColIndexex);


            // The whole panel, accordion and footer included, goes back in a single response part.
            var modelPart = viewModelFactory.UpdateControls(panel);
            e.ResponseParts.Add(modelPart);
        }

       

    }
}
