/*
 * Renders the usage-terms acknowledgement form: a div holding an iframe that loads the configured
 * terms page and an agree button captioned with the translated configured text, followed by a
 * script that creates the client UsageTermsAknowledgementForm bound to this div's ID.
 */
using System.Globalization;
using System.Text;

namespace TelbeVo
{
    using System;
    using AlfaCore;
    using PrideRen;
    using PrideRen.Html;

    public class UsageTermsAknowledgementControl : GenericControl
	{
	    private string jsVarName = "usageTermsAknowledgementForm"; 

        public UsageTermsAknowledgementControl(IContentProvider anOwner)
			: base(anOwner, "div")
		{
            this.ID = "usagetermsaknowledgementform";
            AddClass("aknowledgement_form");
		}

        public override void CreateContent(bool bInsertScript)
		{
			GenericControl dvIframe = this.CreateControl("div");
				
			dvIframe.Attributes["ifwrap"] = "";
			 
			GenericControl iframe = dvIframe.CreateControl("iframe");
			// The nc query value is the current tick count, so each render requests a new URL and
			// avoids a cached copy of the terms page.
			iframe.Attributes["src"] = owner.App.ModelSource.GuiScheme.UsageTermsAknowledgementOptions.Url + "?nc=" + DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);

			WebButton agreeBtn = new WebButton(owner);
            agreeBtn.ID = ID + "_btn";
		    agreeBtn.Caption = Tr.TranslateMM(owner.App.ModelSource.GuiScheme.UsageTermsAknowledgementOptions.ButtonText);
			agreeBtn.CreateContent(true);
            Controls.Add(agreeBtn);

            if (bInsertScript)
                this.AddEmbededScripts();
		}
	    
       protected void AddEmbededScripts()
        {
            StringBuilder s = new StringBuilder();
            // jsVarName serves both as the global variable and as a string argument to the client
            // constructor.
            string str = string.Format("{0} = new UsageTermsAknowledgementForm(\"{0}\",\"{1}\");",
               jsVarName, ID);
            s.AppendLine(str);
            owner.AddContentObject("", null, s.ToString());
        }
    }
}
