/*
 * Shows a dialog for passing on the URL of the current view by email, either as a plain link or,
 * in assistance mode, as a request addressed to given recipients. For each bookmark link it
 * renders a mailto anchor, or in the mobile app only an instruction, plus a read-only field with
 * the URL. Explorer bookmarks get a separate section. The frame height grows for the explorer
 * section and for the recipient field.
 */
using System;
using System.Collections.Generic;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;
using System.Web;
using System.Drawing;

namespace TelbeVo
{
    public class SendMailForm : ModalDialogForm
    {
        private List<AppBookmarkLink> bmLinks = null;
        private Boolean bSuperUserAssistance = false;
        /// <summary>
        /// Recipient list passed to the assistance constructor; it is shown verbatim in the
        /// read-only field and URL-encoded in the mailto address.
        /// </summary>
        private String toSuperUserMails = "";

        public SendMailForm(IContentProvider anOwner, List<AppBookmarkLink> aBmLinks)
            : base(anOwner)
        {
            ID = "sendMailForm";
            varName = this.ID;
            bmLinks = aBmLinks;
        }

        /// <summary>
        /// This overload turns on assistance mode, which changes the caption, adds the recipients
        /// and a subject to the mailto links, and adds the recipient field.
        /// </summary>
        public SendMailForm(IContentProvider anOwner, List<AppBookmarkLink> aBmLinks, String toSuperUserMails)
            : base(anOwner)
        {
            ID = "sendMailForm";
            varName = this.ID;
            bmLinks = aBmLinks;
            bSuperUserAssistance = true;
            this.toSuperUserMails = toSuperUserMails;
        }

        protected override Size GetFrameSize()
        {
            // Base height 195 px, plus 100 when the second link is an explorer bookmark and 100
            // more in assistance mode. Two links with an explorer second, plus assistance, give
            // 620 by 395.
            int Height = 195;

            if ( bmLinks != null && bmLinks.Count > 1 && bmLinks[1].Bookmark.BookmarkType == BookmarkType.Explorer)
            {
                Height += 100;
            }
            if (bSuperUserAssistance) Height += 100;
            return new Size(620, Height);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            // With no links the body stays empty, without even a caption.
            if (bmLinks != null && bmLinks.Count > 0)
            {
                if (bSuperUserAssistance) SetDlgCaption(Tr.Translate("Request User Assistance"));
                else SetDlgCaption(Tr.Translate("Send Express View"));

                aViewDiv.AddClass("sendmailcont");

                foreach (AppBookmarkLink link in bmLinks)
                {
                    // Explorer bookmarks get the separate section; every other type is treated as
                    // a view link.
                    switch (link.Bookmark.BookmarkType)
                    {
                        case BookmarkType.Explorer:
                            CreateTargetExplorerControls(aViewDiv, link);
                            break;

                        default:
                            CreateTargetViewControls(aViewDiv, link);
                            break;
                    }
                }

                if (bSuperUserAssistance)
                {
                    CreateSuperUserEmailsControl(aViewDiv);
                }
            }
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            WebButton btClose = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
            btClose.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            // The client object is created with the fixed ID sendMailForm as both variable name
            // and element ID.
            string strControlScript = this.varName + " = new SendMailForm(\"" + this.varName + "\", \"" + this.ID + "\");" + System.Environment.NewLine;
            owner.AddContentObject("", null, strControlScript);
        }

        private void CreateSuperUserEmailsControl(GenericControl aParentControl)
        {
            // Only used in assistance mode: a label and a read-only field listing the recipients.
            GenericControl sp = aParentControl.CreateControl("span");
            sp.InnerText = Tr.Translate("User Assistant recipient/s:");

            Edit edt = new Edit(owner);
            aParentControl.Controls.Add(edt);
            edt.ID = "_sendMailLinkTo";
            edt.ReadOnly = true;
            edt.Text = toSuperUserMails;
            edt.TabIndex = tabIndex++;
            edt.AddClass(FocusMarkerClass);
            edt.CreateContent(true);
        }

        private void CreateTargetViewControls(GenericControl aParentControl, AppBookmarkLink aLink)
        {
            GenericControl sp = aParentControl.CreateControl("span");

            // In the mobile app no mailto anchor is offered; only the instruction and the URL
            // field below are shown.
            if (owner.MobileApp)
            {
                sp.InnerText = Tr.Translate("Copy the URL to your email program.");
            }
            else
            {
                GenericControl a = sp.CreateControl("a");

                if (bSuperUserAssistance)
                {
                    // Recipients are URL-encoded for the mailto address; the subject and the body
                    // link are encoded as well.
                    String toSuperUserMailsEncoded = System.Web.HttpUtility.UrlEncode(toSuperUserMails);

                    // The subject is built from the bookmark's view caption and escaped with
                    // Uri.EscapeDataString, while the body link uses UrlEncode, which writes
                    // spaces as plus signs.
                    a.Attributes["href"] = "mailto:" + toSuperUserMailsEncoded +
                        "?Subject=" + Uri.EscapeDataString(String.Format(Tr.Translate("Assistance is needed for the view {0}"), aLink.Bookmark.ViewCaption)) +"&Body=" + System.Web.HttpUtility.UrlEncode(aLink.Link);
                }
                else a.Attributes["href"] = "mailto:?body=" + System.Web.HttpUtility.UrlEncode(aLink.Link);

                a.InnerText = Tr.Translate("Click here to send the URL of the view via your email program...");
                a.AddClass(FocusableClass);
                a.AddClass(FocusMarkerClass);
                a.SetTabIndexAttribute(tabIndex++);

                sp = aParentControl.CreateControl("span");
                sp.InnerText = Tr.Translate("...or copy the URL to your email program.");
            }

            Edit edt = new Edit(owner);
            aParentControl.Controls.Add(edt);
            edt.ID = "_sendMailLink";
            edt.ReadOnly = true;
            // The field shows the raw link so it can be copied as is.
            edt.Text = aLink.Link;
            edt.TabIndex = tabIndex++;
            edt.AddClass(FocusMarkerClass);
            edt.CreateContent(true);
        }

        private void CreateTargetExplorerControls(GenericControl aParentControl, AppBookmarkLink aLink)
        {
            // A separator line with a fixed, untranslated Target Explorer heading starts the
            // explorer section.
            GenericControl cont = aParentControl.CreateControl("div");
            cont.ClassName = "sep_line";
            GenericControl divcaption = cont.CreateControl("div");
            divcaption.ClassName = "sep_caption";
            GenericControl span = divcaption.CreateControl("span");
            span.InnerText = "Target Explorer";

            // span is reused: it now refers to the instruction line added after the separator.
            span = aParentControl.CreateControl("span");

            if (owner.MobileApp)
            {
                span.InnerText = Tr.Translate("Copy the URL to your email program.");
            }
            else
            {
                GenericControl a = span.CreateControl("a");

                if (bSuperUserAssistance)
                {
                    String toSuperUserMailsEncoded = System.Web.HttpUtility.UrlEncode(toSuperUserMails);

                    a.Attributes["href"] = "mailto:" + toSuperUserMailsEncoded +
                        "?Subject=" + Uri.EscapeDataString(String.Format(Tr.Translate("Assistance is needed for the view {0}"), aLink.Bookmark.ViewCaption)) + "&Body=" + System.Web.HttpUtility.UrlEncode(aLink.Link);
                }
                else a.Attributes["href"] = "mailto:?body=" + HttpUtility.UrlEncode(aLink.Link);

                a.InnerText = Tr.Translate("Click here to send the URL of the explorer view via your email program...");

                span = aParentControl.CreateControl("span");
                span.InnerText = Tr.Translate("...or copy the URL to your email program.");
            }

            Edit edt = new Edit(owner);
            aParentControl.Controls.Add(edt);
            // The explorer URL field has its own ID, distinct from the view field's _sendMailLink.
            edt.ID = "_sendMailLinkEx";
            edt.ReadOnly = true;
            edt.Text = aLink.Link;
            edt.CreateContent(true);
        }
    }
}
