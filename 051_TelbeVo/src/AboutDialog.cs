/*
 * Builds a modal about dialog in one of two forms, chosen by the menu item passed to the
 * constructor: product information or details of the current session. CreateDlgViewControls sets
 * the caption and fills the view with a one-column table that has one cell per row.
 * CreateFooterControls adds a single Close button. AddEmbededScripts registers a client
 * AboutDialog object under the fixed varName and ID set in the constructor.
 */
using System.Drawing;

using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
	public class AboutDialog : ModalDialogForm
	{
		/// <summary>
		/// Compared case-insensitively: "About" selects the product content, and every other value
		/// selects the session content.
		/// </summary>
		private string menuItem = "About";
		public AboutDialog(IContentProvider anOwner, string aMenuItem)
			: base(anOwner)
		{
			menuItem = aMenuItem;
			// ID and varName are fixed, so they are the same for every instance of this dialog.
			ID = "aboutdialog";

            varName = "js_aboutdialog";
		}

		/// <summary>
		/// Replaces the ___las___ and ___lae___ markers with an opening and a closing anchor tag,
		/// so "see ___las___terms___lae___" becomes "see &lt;a ...&gt;terms&lt;/a&gt;", which opens
		/// in a new window; text without markers is returned unchanged.
		/// </summary>
		public static string InsertLicenseAgreementLink(string aText)
		{
			aText = aText.Replace("___las___", "<a target=\"_blank\" style=\"color:blue;\" href=\"https://docs.example/legal/notices.txt\">");
			aText = aText.Replace("___lae___", "</a>");
			return aText;
		}

		protected override Size GetFrameSize()
		{
			return new Size(600, 475);
		}

		public override void CreateDlgViewControls(GenericControl aViewDiv)
		{
			string strCaption = "";			
			// Caption and content are chosen separately, so an unknown menu item gets the generic
			// "About" caption but, not being "About", still shows session content.
			if (menuItem.Equals("About", System.StringComparison.InvariantCultureIgnoreCase))
				strCaption = Tr.Translate("About Briritor");
			else if (menuItem.Equals("AboutSession", System.StringComparison.InvariantCultureIgnoreCase))
				strCaption = Tr.Translate("About Current Session");
			else
				strCaption = Tr.Translate("About");

			SetDlgCaption(strCaption);

			aViewDiv.AddClass("aboutdlg");
			if (menuItem.Equals("About", System.StringComparison.InvariantCultureIgnoreCase))
				CreateAboutContent(aViewDiv);
			else
				CreateAboutSessionContent(aViewDiv);
		}


		public override void CreateFooterControls(GenericControl aFooter)
		{
			// The only button returns DlgResCancel, is labelled Close, and gets the primary style.
			WebButton okBtn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
			okBtn.SetPrimaryStyle();
		}


		protected override void AddEmbededScripts()
		{
			// Yields js_aboutdialog = new AboutDialog("js_aboutdialog", "aboutdialog"); followed
			// by a newline.
			string aScript = string.Format("{0} = new AboutDialog(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
			owner.AddContentObject("", null, aScript);
		}

		/// <summary>
		/// Rows in order: logo, then configuration name and version when set, then the fixed
		/// product name and version, then product info with its link markers expanded.
		/// </summary>
		private void CreateAboutContent(GenericControl aParent)
		{
			GenericControl aTableDiv = aParent.CreateControl("table");

			//Create First row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");

				// The empty lg, pn and pi attributes tag each cell by kind and carry no value.
				aColDiv.Attributes["lg"] = "";
                GenericControl aLogoControl = aColDiv.CreateControl("img");
				aLogoControl.Attributes["src"] = owner.GetSysMenuLogo(owner.GuiScheme);
            }

			// The configuration row is skipped when ConfigName is null, empty or whitespace, so
			// ConfigVersion is never shown on its own.
			if (!string.IsNullOrWhiteSpace(owner.MainModelSource.EnvOptions.ConfigName))
			{
				GenericControl aRow1 = aTableDiv.CreateControl("tr");

				GenericControl aColDiv1 = aRow1.CreateControl("td");

				aColDiv1.Attributes["pn"] = "";
				aColDiv1.InnerText = owner.MainModelSource.EnvOptions.ConfigName + " " +owner.MainModelSource.EnvOptions.ConfigVersion;
			}


			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");

				aColDiv.Attributes["pn"] = "";
				aColDiv.InnerText = "Briritor 10.15.6";
			}


			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");

                aColDiv.Attributes["pi"] = "";

                // Set as InnerHtml rather than InnerText, so the anchor produced by
                // InsertLicenseAgreementLink renders as a link.
                aColDiv.InnerHtml = InsertLicenseAgreementLink(owner.ProductInfo);;
			}
		}

		/// <summary>
		/// After the logo and a timestamp, shows user, user type, profile, alias and mandate as
		/// label/value pairs: a bold label row, then a value row, then a spacer row.
		/// </summary>
		private void CreateAboutSessionContent(GenericControl aParent)
		{
			GenericControl aTableDiv = aParent.CreateControl("table");

            //Create First row
            {
                GenericControl anRow = aTableDiv.CreateControl("tr");

                GenericControl aColDiv = anRow.CreateControl("td");

                aColDiv.Attributes["lg"] = "";
                GenericControl aLogoControl = aColDiv.CreateControl("img");
                aLogoControl.Attributes["src"] = owner.GetSysMenuLogo(owner.GuiScheme);
            }

			{
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

				GenericControl aColDiv = anRow.CreateControl("td");
                // The date comes from Today in long form and the time from Now in short form, both
                // formatted with the current thread culture.
                aColDiv.InnerText = System.DateTime.Today.ToLongDateString() + " " + System.DateTime.Now.ToShortTimeString();
			}

			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
                // The non-breaking space keeps the spacer row from collapsing to zero height.
                aColDiv.InnerHtml = "&nbsp;";
            }

			{
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

                GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = Tr.Translate("User");
			}

			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");

				// Names are passed through CleanInvalidXmlChars before being set as text.
				aColDiv.InnerText = owner.App.ModelSource.User.PersonFullName.CleanInvalidXmlChars();
			}
			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
                aColDiv.InnerHtml = "&nbsp;";
            }

            //Create Row
            {
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

                GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = Tr.Translate("User Type");
			}

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
				// Only Anonymous and Visitor get their own label; every other user type is
				// reported as Named.
				if (owner.App.ModelSource.User.Type == UserType.Anonymous)
					aColDiv.InnerText = Tr.Translate("Anonymous");
				else if (owner.App.ModelSource.User.Type == UserType.Visitor)
					aColDiv.InnerText = Tr.Translate("Visitor");
				else
					aColDiv.InnerText = Tr.Translate("Named");
			}


			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
                aColDiv.InnerHtml = "&nbsp;";
            }

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

                GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = Tr.Translate("Current User Profile");
			}

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
				// With no current profile, the value row is still created but left empty.
				if (owner.App.ModelSource.User.CurrentProfile != null)
					aColDiv.InnerText = (owner.App.ModelSource.User.CurrentProfile.Name).CleanInvalidXmlChars();
			}

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
                aColDiv.InnerHtml = "&nbsp;";
            }

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

                GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = Tr.Translate("Alias");
			}
			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = owner.App.ModelSource.Alias.Name.CleanInvalidXmlChars();
			}

			//Create Row
			{
				GenericControl anRow = aTableDiv.CreateControl("tr");

				GenericControl aColDiv = anRow.CreateControl("td");
                aColDiv.InnerHtml = "&nbsp;";
            }
            {
				GenericControl anRow = aTableDiv.CreateControl("tr");
                anRow.Style["font-weight"] = "bold";

                GenericControl aColDiv = anRow.CreateControl("td");
				aColDiv.InnerText = Tr.Translate("Mandate");
			}

			// Unlike the profile, the mandate value row is omitted entirely when the name is the
			// empty string, leaving the Mandate label as the last row.
			string strMandateName = AlfaPresentationApp.GetCurrentMandateName(owner.App.ModelSource);
			if (strMandateName != "")
			{
				GenericControl anRow2 = aTableDiv.CreateControl("tr");

				GenericControl aColDiv2 = anRow2.CreateControl("td");
				aColDiv2.InnerText = strMandateName.CleanInvalidXmlChars();
			}
        }
	}
}
