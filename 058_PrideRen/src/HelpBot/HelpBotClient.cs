/*
 * Decides whether the help bot can be offered for the buttons of a view, and gathers the help
 * pages for those buttons. A caller first passes context through SetHelpBotValues. CanShowHelpBot
 * then checks the model source, user settings, profile and an English culture, and calls
 * GetSourceContents. GetSourceContents resolves the view and the object's class, downloads one
 * HTML page per button from the help server and lets AdaptSourceContents write class and button
 * captions into each page. It clears the stored context when it ends, so each SetHelpBotValues
 * call serves a single check. Init separately creates the bot once and keeps it only if it reports
 * itself active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using MibeNor;
using Microsoft.AspNetCore.Mvc;
using static System.Net.Mime.MediaTypeNames;

namespace PrideRen.HelpBot
{
    /// <summary>
    /// Popup presentation object for the help bot; the constructor always sets its Id to CtrlId.
    /// </summary>
    public class HelpBotClient : AlfaPresentationObject
    {
		// Members
		public const string CtrlId = "_help_bot_popup";
		public const string ActionButtonName = "_help_bot_popup";
		protected IHelpBot bot = null;
		/// <summary>
		/// Set on the first Init call, before the bot is built, so a failed creation is not tried
		/// again.
		/// </summary>
		protected bool bHasBeenInitialized = false;

		/// <summary>
		/// When true, SetHelpBotValues ignores the caller's context and keeps the stored values.
		/// </summary>
		protected bool bExtendedFAQBot = false;

		// values to pass from caller
		private string viewName = "";
		private string presentationObjectName = "";
		private AlfaReference viewRef = AlfaReference.Empty;
		/// <summary>
		/// The caller's list itself is stored, not a copy, so ClearHelpBotValues also empties the
		/// caller's list.
		/// </summary>
		private List<string> buttonNames = new List<string>();

		/// <summary>
		/// Class and stereotype name of the base object. Only GetSourceContents sets it and
		/// ClearHelpBotValues resets it, so it is looked up again on each check.
		/// </summary>
		private string className = "";
		private AlfaReference refstr = AlfaReference.Empty;

		/// <summary>
		/// Help pages collected by the last GetSourceContents call, one per button whose page was
		/// downloaded and adapted.
		/// </summary>
		private List<ContextHelpContents> htmlContents = new List<ContextHelpContents>();

		private string viewType = "";

		public List<ContextHelpContents> HtmlContents
		{
			get { return htmlContents; }
			set { htmlContents = value; }
		}

		public bool ExtendedFAQBot
		{
			get { return bExtendedFAQBot; }
			set { bExtendedFAQBot = value; }
		}

		// Constructors

		public HelpBotClient(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
		{
			Id = CtrlId;
		}

        public IHelpBot Bot
        {
			get { return bot;}
        }

        public bool IsInitialized
		{
			// Depends only on the bot, not on the init flag, so it stays false after a failed or
			// inactive creation.
			get { return (bot != null); }
		}

		/// <summary>
		/// Stores the context for the next CanShowHelpBot call; an empty viewName makes
		/// GetSourceContents look up the view by aViewRef.
		/// </summary>
		public void SetHelpBotValues(string viewName, string presentationObjectName, List<string> buttonNames, AlfaReference aBaseRef, AlfaReference aViewRef, string viewType = "") 
		{
			if (!bExtendedFAQBot)
			{
				this.viewName = viewName;
				this.presentationObjectName = presentationObjectName;
				this.buttonNames = buttonNames;
				this.refstr = aBaseRef;
				this.viewRef = aViewRef;
				this.viewType = viewType;
			}
		}

		private void ClearHelpBotValues()
		{
			this.className = "";
			this.viewName = "";
			this.presentationObjectName = "";
			// Null-conditional, because SetHelpBotValues may have stored a null list.
			this.buttonNames?.Clear();
			this.refstr = AlfaReference.Empty;
			this.viewRef = AlfaReference.Empty;
			this.viewType = "";
		}

		private string HelpBotDocUrl()
		{
			// Pages live under FAQBotDocuments in a folder named after the culture's numeric LCID,
			// e.g. 1033 for en-US. Backslashes from Path.Combine are turned into slashes for the
			// URL.
			string sServerRelativePath = System.IO.Path.Combine("FAQBotDocuments", ms.CurrentCulture.LCID.ToString());
			string url = System.IO.Path.Combine(ms.GetHelpServer(), sServerRelativePath).Replace(@"\", "/");
			return url;
		}

		private bool GetSourceContents()
		{
			try
			{
				// A fresh list on each call, so pages from an earlier view never remain.
				this.HtmlContents = new List<ContextHelpContents>();

				if (this.buttonNames == null || this.buttonNames.Count == 0)
				{
					return false;
				}

				if (string.IsNullOrEmpty(viewName))
				{
					// A null reference is replaced by AlfaReference.Empty before the lookup; if no
					// view def is found, the check fails.
					if (AlfaReference.IsNullOrEmpty(this.viewRef))
					{
						viewRef = AlfaReference.Empty;
					}
					AlfaViewDef aViewDef = ms.ViewManager.Views.FindByReference(viewRef);
					if (aViewDef != null)
					{
						viewName = aViewDef.Name;
						viewType = aViewDef.Type.ToString();
					}
					else
					{
						return false;
					}
				}

				// The base object's instance supplies the class and stereotype name; without an
				// instance there is no help.
				if (string.IsNullOrEmpty(className))
				{
					if (AlfaReference.IsNullOrEmpty(this.refstr))
					{
						this.refstr = AlfaReference.Empty;
					}
					AlfaInstance aInstance = ms.GetInstance(this.refstr);
					if (aInstance != null)
					{
						this.className = aInstance.ClassAndStereotypeName;
					}
					else
					{
						return false;
					}

				}

				for (int i = 0; i < buttonNames.Count; i++)
				{
					string buttonName = buttonNames[i];
					// Pages are named view_button.html, so view Orders and button Save give
					// Orders_Save.html.
					string fileName = viewName + "_" + buttonName + ".html";
                    string url = System.IO.Path.Combine(HelpBotDocUrl(), fileName);
					TimedWebClient client = new TimedWebClient(60000);
					try
					{
						// The download waits on the task. A failure for one button is logged and
						// the loop moves on to the next button.
						byte[] reesult = client.GetByteArrayAsync(url).Result;
						var content = System.Text.Encoding.UTF8.GetString(reesult, 0, reesult.Length - 1);

						if (!string.IsNullOrEmpty(content))
						{
							var cont = AdaptSourceContents(content, buttonName, url);
							if (cont != null)
							{
								this.HtmlContents.Add(cont);
							}
						}
					}
					catch(Exception ex1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, ex1.Message);
						continue;
					}
				} 

					// Succeeds when at least one page was collected.
					return (HtmlContents != null && HtmlContents.Count > 0);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
				// Pages gathered before an unexpected error still count.
				return (HtmlContents != null && HtmlContents.Count > 0);
			}
			finally
			{
				// Runs on every exit path, including the early false returns, so the stored
				// context never outlives one check.
				ClearHelpBotValues();
			}
		}

		private ContextHelpContents AdaptSourceContents(string content, string buttonName, string url)
		{
			string buttonCaption = buttonName;
			string htmlContent = content;

			string className = "";
			string stereoName = "";
			// Splits the stored name into class and stereotype. The raw names passed through
			// Tr.TranslateMM are the fallback captions when no class def or caption is found.
			className = AlfaClass.ParseClassName(this.className, ref stereoName);

			AlfaClass classDef = ms.FindClassByName(className);
			string aClassCaption = Tr.TranslateMM(className);
			string aStereoCaption = Tr.TranslateMM(stereoName);

			if (classDef != null)
			{
				if (!string.IsNullOrEmpty(classDef.Caption))
				{
					aClassCaption = Tr.TranslateMM(classDef.Caption);
				}
				if (!string.IsNullOrEmpty(stereoName))
				{
					AlfaStereotype stereoType = classDef.Stereotypes.Find(stereoName);
					if (stereoType != null)
					{
						if (!string.IsNullOrEmpty(stereoType.Caption))
						{
							aStereoCaption = Tr.TranslateMM(stereoType.Caption);
						}
					}
				}
			}

			string classCaption = aClassCaption;
			// With a stereotype, the caption is the class and stereotype joined by a colon, e.g.
			// Pump:Electric.
			if (!string.IsNullOrEmpty(stereoName))
			{
				classCaption = aClassCaption + ":" + aStereoCaption;
			}
			// The inner text of every class span is replaced by that caption.
			htmlContent = ReplaceStr(htmlContent, "<span class=\"class\">", "</span>", "<span class=\"class\">" + classCaption + "</span>");

			string aButtonCaption = buttonName;
			AlfaViewDef viewDef = null;
			// When the view type is known, it narrows the lookup of the view def.
			if (string.IsNullOrEmpty(this.viewType))
			{
				viewDef = ms.ViewManager.Views.FindByName(this.viewName);
			}
			else
			{
				viewDef = ms.ViewManager.Views.FindByNameAndType(this.viewName, this.viewType);
			}
			if (viewDef != null)
			{
				AlfaPresentationDef poDef = null;
				// The presentation def is searched in the view first, then among all
				// presentations; the button caption falls back to the button name.
				poDef = viewDef.PresentationObjects.FindByName(this.presentationObjectName);
				if (poDef == null)
				{
					poDef = ms.ViewManager.Presentations.FindByName(this.presentationObjectName);
				}

				if (poDef != null)
				{
					AlfaButton aButton = poDef.GetAllButtons().FindByName(buttonName);
					if (aButton != null)
					{
						if (!string.IsNullOrEmpty(aButton.Caption))
						{
							aButtonCaption = aButton.Caption;
						}
					}
				}
			}
			string displayButtonCaption = Tr.TranslateMM(aButtonCaption);
			// Every InterfaceElement span gets this caption; the returned item keeps both the raw
			// button name and the caption.
			htmlContent = ReplaceStr(htmlContent, "<span class=\"InterfaceElement\">", "</span>", "<span class=\"InterfaceElement\">" + displayButtonCaption + "</span>");

			buttonCaption = displayButtonCaption;

			return new ContextHelpContents()
			{
				ViewName = this.viewName,
				PresentationObjectName = this.presentationObjectName,
				ClassName = this.className,
				ClassCaption = classCaption,
				ButtonName = buttonName,
				ButtonCaption = buttonCaption,
				HelpContent = htmlContent,
				HelpUrl = url
			};
		}
		/// <summary>
		/// Replaces each span from iniElement to the next endElement with newElement. Example:
		/// "a&lt;x&gt;b&lt;/x&gt;c" becomes "a" + new + "c". An unmatched start tag is kept
		/// together with the text after it.
		/// </summary>
		private string ReplaceStr(string fromString, string iniElement, string endElement, string newElement)
		{
			string toString = fromString;
			string newString = "";
			// Each pass consumes one start tag and the text up to the next end tag after it; an
			// end tag that comes before any start tag stays as it is.
			while (toString.Contains(iniElement))
			{
				int ixInit = toString.IndexOf(iniElement);
				string preString = toString.Substring(0, ixInit);
				toString = toString.Substring(ixInit + iniElement.Length);

				// remove substring until end
				ixInit = toString.IndexOf(endElement);
				// With no end tag, the text is kept as it was, e.g. a<x>b stays a<x>b.
				if (ixInit < 0)
				{
					newString = newString + preString + iniElement;
					break;
				}
				toString = toString.Substring(ixInit + endElement.Length);
				
				// add new string
				newString = newString + preString + newElement;
			}

			// add remaining string
			toString = newString + toString;

			return toString;
		}

        public bool CanShowHelpBot()
        {
			// Checks run from cheapest to costliest; GetSourceContents comes last because it
			// downloads pages and clears the stored context.
			if (ModelSource == null)
			{
				return false;
			}

			AlfaUser currUser = ModelSource.User;
			if (currUser == null)
			{
				return false;
			}
			if (currUser.UserSettings == null || !currUser.UserSettings.EnableHelpBot)
			{
				return false;
			}

			AlfaUserProfile aProfile = currUser.CurrentProfile;
			if (aProfile == null || !aProfile.HelpBotEnabled)
			{
				return false;
			}

			 if (ModelSource.CurrentCulture.TwoLetterISOLanguageName != "en")
			{
				return false; // so far we only support English
			}

			if (!GetSourceContents())
			{
				return false;
			}

			return true;
		}

        public static HelpBotClient Create(AlfaModelSource ms)
		{
			// Presentation objects are always tied to an AlfaView, so create one - it will be reusable, so we don't need to create it for each instance
			AlfaViewDef viewDef = new AlfaViewDef();
			viewDef.Name = "HelpBotClientRuntimeViewDef";
			AlfaControlDef ctrlDef = new AlfaControlDef();
			ctrlDef.Type = "Presentation";
			ctrlDef.SubType = "HelpBot";
			viewDef.Controls.Add(ctrlDef);
			AlfaView view = new AlfaView(ms, viewDef, "helpBotClientRuntimeView");
			AlfaControl aControl = new AlfaControl(view, ctrlDef, CtrlId);
			view.Controls.Add(aControl);
			// Create
			HelpBotClient ipro = new HelpBotClient(view, aControl);
			aControl.PresentationObject = ipro;
			return ipro;
		}

		public static bool IsHelpBotEvent(PresentationEvent ev)
		{
			// An event belongs to the help bot when its help_bot attribute is non-empty.
			return !string.IsNullOrEmpty(ev.XmlAttributes["help_bot"]);
		}

        public override void Init()
		{
			if (!bHasBeenInitialized)
			{
				bHasBeenInitialized = true;
				// create document bot
				try
				{
					// A creation error is logged, and bot stays null.
					bot = CreateHelpBotManager();
				}
				catch (Exception ex)
				{
					LogHelper.WriteError(LogSubjects.Exception, "Unable to create help bot object.", ex);
				}
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected IHelpBot CreateHelpBotManager()
		{
			// An inactive manager is discarded, so callers get null and IsInitialized stays false.
			IHelpBot bot = new HelpBotManager(ms);
            if (bot != null)
			{
				if (!bot.IsActive())
				{
					bot = null;
				}
			}
			return bot;
		}
	}
}
