/*
 * Builds the response for one web request of the presentation layer. A provider is created per
 * request from the request context and browser session. InitSubSession parses the XML request body
 * and finds or creates the SubSession that holds the user's application state; CreateContent is an
 * empty hook that derived providers fill by queuing ContentObjects (HTML controls, scripts, CSS,
 * events). FlushContent sorts that queue by kind, appends a session countdown script and any
 * pending-event script, and writes the XML to the response stream. Most members go through
 * subSession, so they need InitSubSession to have run first. The rest builds theme-driven CSS that
 * mirrors left and right for right-to-left cultures, and handles login, session expiry and the
 * logout of affected subsessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Globalization;
using System.Drawing;
using System.Threading;
using System.Collections.Specialized;

using QuanoLix;
using PrideRen;
using AlfaCore;
using TelbeVo;
using Microsoft.Owin.Security;

using SolnoLor.Code;
using PrideRen.Html;
using static AlfaCore.AutomatedHelp;
using System.Web.UI.HtmlControls;
using System.Security.Policy;
using System.IO;
using System.Web.UI.WebControls;

namespace SolnoLor.Common
{
	/// <summary>
	/// Per-request base provider. It holds the output queue and the state taken from the request.
	/// App, PresentationManager, SubSessionUid and most helpers dereference subSession without a
	/// null check, so they throw NullReferenceException until InitSubSession, or the copy
	/// constructor from an initialized provider, has set it.
	/// </summary>
	public class ContentProvider : IContentProvider
	{
		/// <summary>
		/// Static accessor for a [ThreadStatic] field, so each thread reads and writes its own
		/// value, independent of requests running at the same time on other threads.
		/// </summary>
		public static PrideRen.IPresentationObject OperatingPresentationObject { get=>_operatingPresentationObject; set=>_operatingPresentationObject=value; }
		/// <summary>
		/// Element IDs under which AddAriaControlDescriptions creates hidden description divs.
		/// Changing a value changes the id written into the page, so any markup that points to the
		/// old id no longer finds its description.
		/// </summary>
		public static class AriaControlDescriptionIds
		{
			public const string CheckedListBox = "ariachlbx";
			public const string ComboboxMultisel = "ariacbxmlt";
			public const string EditSearch = "ariaedtsrch";
			public const string ColorPicker = "ariacolorpicker";
			public const string DatePicker = "ariadatepicker";
		}

		public const string HomeSourceUrlParamName = "home_source";
		/// <summary>
		/// With [ThreadStatic], the field initializer runs only for the first thread that touches
		/// the class; on every other thread the field starts as null anyway, so the explicit null
		/// is the only safe start value.
		/// </summary>
		[ThreadStatic]
		private static PrideRen.IPresentationObject _operatingPresentationObject = null;
		/// <summary>
		/// Client flavour this provider asks for. InitSubsessionInternal compares it with the type
		/// of a reused subsession and then either takes over the subsession's type or forces the
		/// subsession to this one.
		/// </summary>
		protected AppClientType appClientType = AppClientType.Standard;
		protected IAlfaRequestContext context = null;
		protected IAlfaSessionState session = null;
		protected SubSession subSession = null;
		protected List<ClientScript> headerScripts = new List<ClientScript>();
		protected AlfaStrArray scriptFiles = new AlfaStrArray();
		protected AlfaStrArray cssFiles = new AlfaStrArray();
		/// <summary>
		/// Output queue for this request. AddContentObject and PutEventIntoResponce append to it,
		/// MoveContentObjectTop reorders it, and FlushContent serializes it in kind order and then
		/// empties it.
		/// </summary>
		protected List<ContentObject> contentObjects = new List<ContentObject>();
		/// <summary>
		/// Root element of the parsed request, set by InitSubSession. Url and CheckLoginRequired
		/// read its url attribute and throw NullReferenceException if called before it is set.
		/// </summary>
		protected XmlElement args = null;

		protected WebXmlObject reqXml = null;

		private bool bMobileBrowser = false;
		private InternetBrowser browser = InternetBrowser.Legacy;
		/// <summary>
		/// Both sizes default to 1920x1080 until a caller sets ScreenSize or WindowSize.
		/// SetWebDeviceContext copies whatever values are current into the model source.
		/// </summary>
		private Size screenSize = new Size(1920, 1080);
		private Size windowSize = new Size(1920, 1080);
		private string pageUrl = "";
		private float devicePixelRatio = 1.0F;
		/// <summary>
		/// Set only by HandlePollingRequest. When true, FlushContent leaves out the session
		/// countdown script, so a polling response does not call alfaSessionCountdown.Start again.
		/// </summary>
		protected bool bPollingRequest = false;

		#region -------------------
		/// <summary>
		/// XML declaration that ReadRequestXml puts in front of the empty &lt;alfarequest&gt;
		/// document it builds for file-upload requests.
		/// </summary>
		public static string XmlProlog = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";

		/// <summary>
		/// Keeps the request context and session and works out the browser from the user agent.
		/// Only Safari or Opera are flagged as mobile browsers. subSession and args stay null until
		/// InitSubSession runs.
		/// </summary>
		public ContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSession)
		{
			context = aContext;
			session = aSession;
			browser = WebUtils.GetBrowser(context.UserAgent);
			bMobileBrowser = browser == InternetBrowser.Safari || browser == InternetBrowser.Opera;
		}

		public bool IsEmbeddedWebServer => AlfaWebApplication.IsEmbeddedWebServer;
		public bool IsApplicationDebugMode => AlfaWebApplication.DebugMode;
		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this means Firefox of any version, or Chrome
		/// from major version 86. The names are compared case-insensitively; for example "Chrome"
		/// with major version 85 gives false.
		/// </summary>
		public bool IsFireFoxOrChromeV86OrLater => context.BrowserName.ToLowerInvariant() == "firefox" 
			|| context.BrowserName.ToLowerInvariant() == "chrome" && context.BrowserMajorVersion >= 86;

		/// <summary>
		/// Takes over the request-level state of an initialized provider so a second provider can
		/// render into the same subsession. The content queue, header scripts, script and CSS
		/// lists, screen and window sizes and page URL are not copied and start at their defaults.
		/// </summary>
		public ContentProvider(ContentProvider aProvider)
			: this(aProvider.context, aProvider.Session)
		{
			subSession = aProvider.subSession;
			args = aProvider.args;
			browser = aProvider.browser;
			bMobileBrowser = aProvider.bMobileBrowser;
			appClientType = aProvider.appClientType;
		}

		//------------------------------------------------------------------------
		#region -----------------  Properties등------------------
		public string RuntimeStyleId => "runtime_styles";
		public PrideRen.AppClientType AppClientType => appClientType;
		public IAlfaSessionState Session => session;
		public string Url
		{
			get
			{
				// XmlElement.GetAttribute gives an empty string when the attribute is missing, so
				// a request without url yields "" rather than null.
				return args.GetAttribute("url");
			}
		}
		public string PageUrl { get { return pageUrl; } set { pageUrl = value; } }
		public SubSession SubSession { get { return subSession; } set { subSession = value; } }
		public List<ClientScript> HeaderScripts => headerScripts;
		public AlfaStrArray ScriptFiles => scriptFiles;
		public AlfaStrArray CssFiles => cssFiles;
		/// <summary>
		/// Falls back to the global current scheme while no subsession exists, so CSS can still be
		/// built before InitSubSession; once a subsession is set, its scheme is used.
		/// </summary>
		public AlfaGuiScheme GuiScheme
		{
			get
			{
				AlfaGuiScheme gs = AlfaGuiScheme.CurrentScheme;
				if (null != subSession)
					gs = subSession.GuiScheme;
				return gs;
			}
		}
		/// <summary>
		/// False until a subsession exists. When true, several methods below leave out their popup
		/// and slide-in work.
		/// </summary>
		public bool UseAria
		{
			get
			{
				bool b = false;
				if (null != subSession)
					b = subSession.UseAria;
				return b;
			}
		}
		#endregion
		#endregion

		//------------------------------------------------------------------------
		#region  --------- Virtual functions -----------------
		public virtual void CreateContent()
		{
		}
		#endregion
		#region  --------- Retrieve content from HTTP Request Context -----------------
		/// <summary>
		/// Header scripts are kept in their own list and are not part of contentObjects, so
		/// FlushContent does not write them.
		/// </summary>
		public void AddScript(ClientScript aScript)
		{
			headerScripts.Add(aScript);
		}
		/// <summary>
		/// Moves the input stream back to offset 0 before reading, so the whole body is returned
		/// even if an earlier step already read part of it. This needs a seekable input stream.
		/// </summary>
		protected string GetRequestContent()
		{
			context.InputStream.Seek(0, SeekOrigin.Begin);
			using (AlfaXmlStreamReader sr = new AlfaXmlStreamReader(context.InputStream))
			{
				string s = sr.ReadToEnd();
				return s;
			}
		}
		/// <summary>
		/// A request with uploaded files is not parsed as XML. It gets a built empty
		/// &lt;alfarequest&gt; root whose sp_tag is copied from the _subsessionid header, so
		/// InitSubSession can still find the subsession. Any other request body is parsed by
		/// LoadRequestFromString.
		/// </summary>
		protected WebXmlObject ReadRequestXml()
		{
			WebXmlObject req = new WebXmlObject();
			if (context.Files.Count > 0)
			{
				string s = XmlProlog + "<alfarequest></alfarequest>";
				req.LoadXml(s);
				string subSessionId = context.Headers["_subsessionid"];
				if (!string.IsNullOrEmpty(subSessionId))
					req.DocumentElement.SetAttribute("sp_tag", subSessionId);
				return req;
			}
			else
			{
				string requestcontent = GetRequestContent();
				return LoadRequestFromString(req, requestcontent);
			}
		}

		/// <summary>
		/// Puts a DOCTYPE header, built from the application's root path, in front of the body
		/// before parsing. If parsing fails, the error is logged and the caller's aXmlReq is
		/// returned. From ReadRequestXml that is an empty, unloaded document, so InitSubSession
		/// then finds no DocumentElement and raises WEB_MALFORMED_REQUEST_XML.
		/// </summary>
		protected WebXmlObject LoadRequestFromString(WebXmlObject aXmlReq, string aStrXml)
		{
			try
			{
				WebXmlObject req = new WebXmlObject();
				string s = WebXmlObject.GetDocTypeHeader(context.MapPath("~/")) + aStrXml;
				LogHelper.WriteInfo(LogSubjects.Presentation, "LoadRequestFromString: " + aStrXml);
				req.LoadXml(s);
				LogHelper.WriteInfo(LogSubjects.Presentation, "LoadRequestFromString: LoadCompleted.");
				return req;
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Presentation, "LoadRequestFromString: Exception: " + ex.Message, ex);
			}
			return aXmlReq;
		}
		#endregion
		/// <summary>
		/// Queues a client script that stores the subsession uid in the browser's sessionStorage
		/// under the key 'subsessionid'.
		/// </summary>
		public void SetClientSubsessionId(SubSession aSubsession)
		{
			AddContentObject("", null, "sessionStorage.setItem('subsessionid', '" + aSubsession.Uid + "');");
		}
		#region  --------- Initializing sub session -----------------
		/// <summary>
		/// Must run before almost all other members. It parses the request, keeps its root in args,
		/// reads the first tab number from the url, checks sp_tag, and then resolves the
		/// subsession. A failure while reading is logged and raised again as
		/// WEB_MALFORMED_REQUEST_XML with a translated message.
		/// </summary>
		public virtual void InitSubSession()
		{
			WebXmlObject req;
			try
			{
				req = ReadRequestXml();
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Presentation, "InitSubSession: Exception: " + ex.Message, ex);
				throw new AlfaException(AlfaError.WEB_MALFORMED_REQUEST_XML, AlfaCore.Tr.Translate("Error reading request XML:") + Environment.NewLine + ex.Message);
			}
			args = req.DocumentElement;
			if (null == args)
				throw new AlfaException(AlfaError.WEB_MALFORMED_REQUEST_XML, AlfaCore.Tr.Translate("Error reading request XML:"));

			// Only the first comma-separated entry of the tab parameter counts: tab=2,5 gives 2. A
			// non-numeric first entry is silently ignored and leaves 0, which
			// InitSubsessionInternal treats as "no new tab".
			int iInitTab = 0;
			string s = args.GetAttribute("url");
			if (!string.IsNullOrEmpty(s))
			{
				NameValueCollection col = WebUtils.GetUrlParams(s);
				string strTab = col["tab"];
				if (!string.IsNullOrEmpty(strTab))
				{
					AlfaStrArray ar = new AlfaStrArray(strTab, ',');
					try
					{
						iInitTab = int.Parse(ar[0]);
					}
					catch { }
				}
			}
			string newGuid = args.GetAttribute("new_subsession");
			string subSessionId = args.GetAttribute("sp_tag");
			// A subsession id that fails the alphanumeric check ends the request here, before it
			// is used as a lookup key or as the id of a new subsession.
			if (!WebUtils.IsStringAlphaNumeric(subSessionId, false))
				throw new Exception(AlfaCore.Tr.Translate("Invalid request."));
			InitSubsessionInternal(subSessionId, iInitTab, newGuid, s);

			// Any non-empty audio_enabled attribute turns audio on. Nothing here turns it off, so
			// on a reused subsession it stays on, and the audio init script is queued on every
			// request while it is on.
			string audio_enabled = args.GetAttribute("audio_enabled");
			if (!string.IsNullOrEmpty(audio_enabled) && null != subSession)
				subSession.AudioEnabled = true;
			if (subSession.AudioEnabled)
			{
				string strScript = AudioSupport.GetInitScript(this);
				AddContentObject("", null, strScript);
			}
		}
		/// <summary>
		/// Counterpart of the EnterSessionRequest call in InitSubsessionInternal.
		/// ExitSessionRequest is called only when the model source is an AlfaWebModelSource, so
		/// callers should pair this with a successful InitSubSession.
		/// </summary>
		public virtual void ReleaseSubSession()
		{
			if (null != subSession && subSession.ModelSource is AlfaWebModelSource)
			{
				AlfaWebModelSource ms = subSession.ModelSource as AlfaWebModelSource; 
				ms.ExitSessionRequest();
			}
		}

		/// <summary>
		/// Chooses the SubSession for this request while holding a lock on the session's
		/// SubSessionManager, so two requests of the same browser session cannot create or swap
		/// subsessions at the same time. An empty id creates a subsession under a new GUID. A known
		/// id reuses it. An unknown id first tries a subsession saved for a new window or tab and
		/// forks a child under that id; without one, a fresh subsession is created under the
		/// requested id. A positive tab number forks a child of the found subsession.
		/// </summary>
		protected virtual void InitSubsessionInternal(string aSubSessionId, int aNewTab, string aNewGuid, string anUrl)
		{
			// A requested new GUID always means a new tab, whatever the url's tab parameter said.
			if (!String.IsNullOrEmpty(aNewGuid))
				aNewTab = 1;
			SubSessionManager subsessionMgr = SubSessionManager.GetFromSession(session);
			if (null == subsessionMgr)
				throw new Exception("SubSessionManager has not been initialized.");
			lock (subsessionMgr)
			{
				subSession = null;
				if (!String.IsNullOrEmpty(aSubSessionId))
				{
					subSession = subsessionMgr.FindSubSession(aSubSessionId);
					if(subSession == null)
					{
						// An unknown id can belong to a window just opened from another one. The
						// saved subsession then becomes the parent and the requested id is reused
						// as the child's GUID, so the id the client already holds stays valid.
						subSession = SubSession.GetSavedSubsessionForNewWindowOrTab(session);
						if (null != subSession)
						{
							aNewGuid = aSubSessionId;
							aNewTab = 1;
						}
					}
				}
				else
				{
					aSubSessionId = AlfaGuid.New();
				}
				// The saved new-window subsession is removed on every request, used or not, so a
				// later request cannot pick it up again.
				SubSession.RemoveSavedSubsessionForNewWindowOrTab(session);

				if (null == subSession)
				{
					// A fresh subsession takes its locale from the current thread culture. That
					// locale is turned into a culture LCID further down.
					subSession = subsessionMgr.CreateNewSubSession(this, aSubSessionId, appClientType);
					subSession.LoginInfo.Locale = Thread.CurrentThread.CurrentCulture.Name;
				}
				else
				{
					subSession.IsNew = false;

					// A reused subsession of another client type is handled in one of two ways.
					// PreviewProvider and the dashboard provider adopt the subsession's type. Any
					// other provider takes the subsession over: it rebuilds its model source,
					// clears the stored username, password and profile, and marks it new.
					if (subSession.AppClientType != appClientType)
					{
						if (this is PreviewProvider || this is SolnoLor.DevExpressDashboard.DevExpDashboardContentProvider)
							appClientType = subSession.AppClientType;
						else
						{
							subSession.AppClientType = appClientType;
							subSession.CreateModelSource(this);
							subSession.LoginInfo.Username = "";
							subSession.LoginInfo.Password = "";
							subSession.LoginInfo.Profile = "";
							subSession.IsNew = true;
						}
					}
					// Writes the current user name and, if set, the expand tag into named data
					// slots of the current thread. App resolves through subSession.Application, so
					// these reflect the reused subsession.
					if (null != App.ModelSource && null != App.ModelSource.User)
						Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_USER"), App.ModelSource.User.Name);
					if (null != App.ModelSource && null != App.ModelSource.ExpandManager && !string.IsNullOrEmpty(App.ModelSource.ExpandManager.Tag))
						Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_Tag"), App.ModelSource.ExpandManager.Tag);

					// Forks a child subsession under the new or requested GUID. The child copies
					// the parent's state together with the request url, logs in with the copied
					// login info, counts the usage terms as acknowledged, and replaces the parent
					// as this provider's subsession.
					if (aNewTab > 0) //Create new sub session
					{
						if (String.IsNullOrEmpty(aNewGuid))
							aNewGuid = AlfaGuid.New();
						SubSession newSubSession = subsessionMgr.CreateNewSubSession(this, aNewGuid, appClientType);
						newSubSession.CopyFromParentSubSession(subSession, anUrl);
						newSubSession.LoginUser(newSubSession.LoginInfo);
						subSession = newSubSession;
						subSession.IsNew = true;
						subSession.ModelSource.UsageTermsAknowledged = true;
					}
				}
				// Entered only after the final subsession is chosen, so a forked child, not its
				// parent, is the one marked as serving the request.
				AlfaWebModelSource ams = subSession.ModelSource as AlfaWebModelSource;
				if (null != ams)
					ams.EnterSessionRequest();
				// new CultureInfo throws CultureNotFoundException for an unknown locale name. The
				// same LCID is applied to both the metamodel culture and the data culture.
				var culture = new CultureInfo(subSession.LoginInfo.Locale);
				subSession.Application.ModelSource.SetMMCulture(culture.LCID);
				subSession.Application.ModelSource.SetDataCulture(culture.LCID);

				subSession.PrepareForRequest();

				// Keeps a URL to return to after errors: the request url, or else the referrer's
				// path. A request with neither stores null.
				if (!string.IsNullOrEmpty(anUrl))
					subSession.LastSuccessUrl = anUrl;					
				else
					subSession.LastSuccessUrl = context.UrlReferrer?.AbsolutePath;


				// Copies the session timeout into the model source. Two page URL flags can then
				// override this subsession's authentication mode: the single-sign-on flag restores
				// the main model's configured mode; the standard-login flag forces Standard unless
				// the configured mode is Windows-user SSO. PageUrl is empty unless a caller set it
				// earlier, and then neither override applies.
				var mainMS = AlfaWebApplication.MainMS;
				if (null != subSession.ModelSource)
				{
					subSession.ModelSource.WebSessionTimeout = session.Timeout;

					MibeNor.Model.Configuration.AuthenticationModes authcfgMode = mainMS.Alias.AuthConfiguration.AuthenticationMode;
					AlfaModelSource ms = subSession.ModelSource;
					if (PageUrl.Contains(BriritorPageStructure.EnforceSingleSignOnUrlParam + "=true"))
					{
						subSession.ModelSource.Alias.AuthConfiguration.AuthenticationMode = authcfgMode;
					}
					else if (PageUrl.Contains(BriritorPageStructure.EnforceStandardLoginUrlParam + "=true"))
					{
						subSession.ModelSource.Alias.AuthConfiguration.AuthenticationMode = authcfgMode == MibeNor.Model.Configuration.AuthenticationModes.SSO_WinUser ? MibeNor.Model.Configuration.AuthenticationModes.SSO_WinUser : MibeNor.Model.Configuration.AuthenticationModes.Standard;
					}
					// Uses whatever screen and window sizes and pixel ratio were set before
					// InitSubSession, or else the 1920x1080 and 1.0 defaults.
					SetWebDeviceContext();
				}
			}
		}
		public bool IsMobileBrowser { get { return bMobileBrowser; } }
		public QuanoLix.InternetBrowser Browser { get { return browser; } }
		public AlfaPresentationApp App
		{
			get
			{
				return subSession.Application;
			}
		}
		public AlfaCore.AlfaWebAppMode GlobalWebAppMode => AlfaWebApplication.AppMode;
		public AlfaPresentationManager PresentationManager { get { return subSession.PM; } }
		public IList<ContentObject> ContentObjects { get { return contentObjects; } }
		public bool MobileApp => MobileApplicationHelper.IsMobileClient(session);
		public bool IsIE
		{
			get
			{
				// Exact, case-sensitive match on the browser name, unlike IsFirefox, which
				// searches the user agent.
				return context.BrowserName == "InternetExplorer";
			}
		}
		public bool IsFirefox
		{
			get
			{
				// Case-insensitive search for "firefox" anywhere in the raw user agent string.
				return context.UserAgent.ToLowerInvariant().IndexOf("firefox") >= 0;
			}
		}
		public System.Drawing.Size ScreenSize { get { return screenSize; } set { screenSize = value; } }
		public System.Drawing.Size WindowSize { get { return windowSize; } set { windowSize = value; } }
		public float DevicePixelRatio { get { return devicePixelRatio; } set { devicePixelRatio = value; } }
		public AlfaModelSource ModelSource { get => App.ModelSource; }
		public AlfaModelSource MainModelSource{ get => AlfaWebApplication.MainMS; }
		/// <summary>
		/// True only when the presentation manager and its model source both exist and report a
		/// right-to-left culture. It is worked out again on every call, and the CSS builder calls
		/// it many times per request.
		/// </summary>
		public bool IsRTL
		{
			get
			{
				bool b = false;
				if (null != PresentationManager && null != PresentationManager.ModelSource && PresentationManager.ModelSource.IsRightToLeftCulture)
					b = true;
				return b;
			}
		}
		public bool ClientPollingRequest => bPollingRequest;
		public String SubSessionUid => subSession.Uid;
		public String CurrentSessionInfoPosition => AlfaWebApplication.CurrentSessionInfoPosition;
		public PrideRen.AlfaView CurrentView => App.CurrentView;
		public bool Text2SpeechEnabled => SubSession.Text2SpeechEnabled(this);

		public string ProfileId => subSession.ProfileId;

		public bool UseNcUrlParam => AlfaWebApplication.UseNcUrlParam;

		public ObjectViewInplaceEditHelper ObjeViewInplaceHelper => subSession.ObjeViewInplaceHelper;

		public void GetEditControlsForClass(AlfaClass aClass) => subSession.GetEditControlsForClass(this, aClass);

		/// <summary>
		/// Returns null when nothing is stored under the key. A stored value of another type makes
		/// the cast throw InvalidCastException.
		/// </summary>
		public AlfaCore.InplaceColumnFilterSet GetFiltersFromSubSession(String aPresentationObjectFiltersKey)
		{
			AlfaCore.InplaceColumnFilterSet cf = null;
			if (subSession.ContainsKey(aPresentationObjectFiltersKey))
				cf = (AlfaCore.InplaceColumnFilterSet)subSession[aPresentationObjectFiltersKey];
			return cf;
		}

		public void SaveFiltersToSubSession(AlfaCore.InplaceColumnFilterSet aFilterSet, String aPresentationObjectFiltersKey)
		{
			subSession[aPresentationObjectFiltersKey] = aFilterSet;
		}

		/// <summary>
		/// A missing key gives page 0. The stored object is unboxed straight to int, so the key
		/// must only hold values written by SaveDataSetPageToSubSession.
		/// </summary>
		public int GetDataSetPageFromSubSession(String aKey)
		{
			int page = 0;
			if (subSession.ContainsKey(aKey))
				page = (int)subSession[aKey];
			return page;
		}

		public void SaveDataSetPageToSubSession(int page, String aKey)
		{
			subSession[aKey] = page;
		}

		public void InitPersInfoTopic() => App.InitPersInfoTopic();

		public string CreateStreamFilePath(string aFileName, string aTargetFileName, bool bDeleteFileAfterStreaming = true) => FileExportHandler.CreateStreamFilePath(this, aFileName, aTargetFileName, bDeleteFileAfterStreaming);

		#endregion
		//------------------------------------------------------------------------
		#region --------- Child content object management -----------------
		public int GenerateTreeId() => subSession.GenerateTreeId();
		/// <summary>
		/// Same as the three-argument overload, but also sets how the client inserts the HTML.
		/// </summary>
		public ContentObject AddContentObject(string aSourceId, GenericControl aControl, string aScript, HtmlInsertType aHtmlType)
		{
			var content = AddContentObject(aSourceId, aControl, aScript);
			content.HtmlInsertType = aHtmlType;
			return content;
		}
		/// <summary>
		/// Appends in call order. FlushContent later sorts with a stable sort, so objects of the
		/// same kind keep this order; for example, scripts A then B still run as A then B.
		/// </summary>
		public ContentObject AddContentObject(string aSourceId, GenericControl aControl, string aScript)
		{
			ContentObject content = new ContentObject(aSourceId, aControl);
			content.Script = aScript;
			contentObjects.Add(content);
			return content;
		}
		/// <summary>
		/// Moves the object to index 0, so after FlushContent's sort it comes first among objects
		/// of its kind. An object not in the list is simply inserted, since List.Remove returns
		/// false without throwing.
		/// </summary>
		public void MoveContentObjectTop(ContentObject anObj)
		{
			contentObjects.Remove(anObj);
			contentObjects.Insert(0, anObj);
		}
		private void SetPageLanguage()
		{
			// Sends the two-letter ISO language of the thread culture, for example "de" for de-DE.
			AddContentObject("", null, "SetPageLanguage(\"" + Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName + "\")");
		}
		public string AntiXSS_HtmlEncode(string aSource) => Microsoft.Security.Application.Encoder.HtmlEncode(aSource);
		public bool IsSysMenuLogoImageBriritorBySAG(AlfaGuiScheme aScheme) => AlfaWebApplication.IsSysMenuLogoImageBriritorBySAG(aScheme);
		public string GetSysMenuLogo(AlfaGuiScheme aScheme) => AlfaWebApplication.GetSysMenuLogo(aScheme);
		public virtual void RefreshExplorer(AlfaPresentationExplorer poExpl, PresentationEvent ev, bool bSelectRoot)
		{
		}
		/// <summary>
		/// Two separate signals. A non-empty _appclient header is stored in the session as the
		/// client flavour, and an iPad or iPhone user agent then sets it to "ios". The session
		/// keeps the value, so IsMobileClient and the flavour checks still answer true on later
		/// requests that lack the header.
		/// </summary>
		public bool CheckAndRememberIfMobileClient()
		{
			bool bMobileClient = false;
			string appClient = context.Headers["_appclient"];
			bMobileClient = !string.IsNullOrEmpty(appClient);
			if (bMobileClient)
			{
				session["_appclient"] = appClient;
			}
			if (context.UserAgent != null && (context.UserAgent.ToLowerInvariant().Contains("ipad") || context.UserAgent.ToLowerInvariant().Contains("iphone")))
			{
				session["_appclient"] = "ios";
				bMobileClient = true;
			}
			return bMobileClient;
		}
		public bool IsMobileClient
		{
			get
			{
				string appClient = (string)session["_appclient"];
				return !string.IsNullOrEmpty(appClient);
			}
		}
		public bool IsAndroidMobileApp => IsMobileAppOfFlavour("android");
		public bool IsIOSMobileApp => IsMobileAppOfFlavour("ios");
		public bool IsWinMobileApp => IsMobileAppOfFlavour("mswin");
		public string SolutionTitle => AlfaWebApplication.SolutionTitle;
		/// <summary>
		/// Lower-cases the stored value before comparing, so a stored "Android" matches "android".
		/// aFlavour itself is used as given and must be lower case.
		/// </summary>
		private bool IsMobileAppOfFlavour(string aFlavour)
		{
			string appClient = (string)session["_appclient"];
			return !string.IsNullOrEmpty(appClient) && appClient.ToLowerInvariant() == aFlavour;
		}
		public string ProductInfo => AlfaWebApplication.ProductInfo;
		/// <summary>
		/// Replaces any earlier object under the lgnencrdt settings key with a fresh one and
		/// returns it. GetEncryptedLoginDataFromSession reads back the same key.
		/// </summary>
		public EncryptedLoginData RecreateEncryptedLoginData()
		{
			EncryptedLoginData data = new EncryptedLoginData();
			subSession.Settings["lgnencrdt"] = data;
			return data;
		}
		public EncryptedLoginData GetEncryptedLoginDataFromSession() => (EncryptedLoginData)subSession.Settings["lgnencrdt"];
		public void SetDefaultBrowserCulture() => ResponseHelper.SetDefaultBrowserCulture(context);
		public string EasyIn => AlfaWebApplication.EasyIn;
		private void SetTextDirection()
		{
			if (IsRTL)
			{
				AddContentObject("", null, "SetRTLTextDirection();");
			}
		}
		/// <summary>
		/// Sets the global window.UsingAria flag on the client to the subsession's accessibility
		/// setting, followed by a newline.
		/// </summary>
		private void SetAriaFlag()
		{
			string s = "window.UsingAria = " + (UseAria ? "true" : "false") + Environment.NewLine;
			AddContentObject("", null, s);
		}
		/// <summary>
		/// Has the presentation manager build automated help first, then shows or clears the help
		/// button through the overload below.
		/// </summary>
		protected void AddAutomatedHelpToClent()
		{
			PresentationManager.CreateAutomatedHelp();
			AlfaCore.AutomatedHelp.HelpEntry helpEntry = PresentationManager.GetAutomatedHelpUrl();
			AddAutomatedHelpToClent(helpEntry);
		}

		/// <summary>
		/// Finds the first view that has secondary views. If that view sits in a wizard and both
		/// coordinates were passed, the wizard keeps them as the secondary-view position;
		/// int.MinValue in either argument leaves the position unchanged. The secondary-views
		/// section of the main slide-in toolbar is then rebuilt from that view, or left empty when
		/// there is none, and queued for the client.
		/// </summary>
		protected void CheckForSecondaryViews(int top = int.MinValue, int left = int.MinValue)
		{
			PrideRen.PresentationObjectArray poArr = PresentationManager.GetAllPresentationObjects();
			AlfaView av = null;
			for (int i = 0; i < poArr.Count; i++)
			{
				PrideRen.IPresentationObject poObj = poArr[i];
				AlfaView avObj = poObj as AlfaView;
				if (avObj != null && avObj.SecondaryViews.Count > 0)
				{
					if (avObj.Parent != null)
					{
						AlfaCore.AlfaWizard AWParentObj = avObj.Parent as AlfaCore.AlfaWizard;
						if (AWParentObj != null)
						{
							if (top != int.MinValue
								&& left != int.MinValue)
							{
								AWParentObj.TopForSecView = top;
								AWParentObj.LeftForSecView = left;
							}
						}
					}
					av = avObj;
					break;
				}
			}

			//There will be only one view with secondary view or none
			App.MainSlideIn.ClearSection(MainSlideInToolbar.SectionType.SecondaryViews);
			if (av != null)
			{
				App.MainSlideIn.AddSecondaryViews(av);
				MainSlideInToolbar.Section s = App.MainSlideIn.GetSection(MainSlideInToolbar.SectionType.SecondaryViews);
			}
			MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.SecondaryViews);
		}

		/// <summary>
		/// Outside accessibility mode, removes any existing broadcast layer before maybe adding a
		/// new one, so repeated calls replace the layer rather than stack copies. The broadcast
		/// section of the slide-in toolbar is refreshed either way.
		/// </summary>
		protected void ShowHideBroadcastMessage()
		{
			if (!UseAria)
			{
				PopupContent.RemoveLayer(this, BroadcastMessageWindow.JsVarName);
				App.ShowHideBroadcastMessage();
				PrideRen.BroadcastMsg bMsg = App.GetBroadcastMessage();
				if (null != bMsg)
				{
					var ixvivan = new TelbeVo.BroadcastMessageWindow(this, bMsg);
					ixvivan.CreateContent(true);
					PopupContent.AddLayer(this, ixvivan, BroadcastMessageWindow.JsVarName);
				}
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.BroadcastMessage);
			}
		}
		/// <summary>
		/// Same search as CheckForSecondaryViews, but it only updates the wizard's stored position
		/// and leaves the toolbar alone.
		/// </summary>
		protected void RefreshWizardPosForSecondaryViews(int top = int.MinValue, int left = int.MinValue)
		{
			PrideRen.PresentationObjectArray poArr = PresentationManager.GetAllPresentationObjects();
			AlfaView av = null;
			for (int i = 0; i < poArr.Count; i++)
			{
				PrideRen.IPresentationObject poObj = poArr[i];
				AlfaView avObj = poObj as AlfaView;
				if (avObj != null && avObj.SecondaryViews.Count > 0)
				{
					AlfaCore.AlfaWizard AWParentObj = null;
					if (avObj.Parent != null)
					{
						AWParentObj = avObj.Parent as AlfaCore.AlfaWizard;
						if (AWParentObj != null)
						{
							if (top != int.MinValue
								&& left != int.MinValue)
							{
								AWParentObj.TopForSecView = top;
								AWParentObj.LeftForSecView = left;
							}
						}
					}
					av = avObj;
					break;
				}
			}
		}
		/// <summary>
		/// Marks the request as a poll (see bPollingRequest) and checks for server-side events. In
		/// accessibility mode nothing happens and the flag stays false.
		/// </summary>
		protected void HandlePollingRequest()
		{
			if (!UseAria)
			{
				bPollingRequest = true;
				WebPolling.CheckForEvents(this, false);
			}
		}
		/// <summary>
		/// Scans all presentation objects and skips secondary views and anything that is neither a
		/// graphic view nor a view inside a wizard. The last match wins. A graphic view whose name
		/// already starts with its type and a colon is not taken, so an earlier match can remain
		/// the result.
		/// </summary>
		private AlfaView FeedbackBotCurrentView()
		{
			AlfaView currentView = null;

			PresentationObjectArray ar = PresentationManager.GetAllPresentationObjects();

			for (int j = 0; j < ar.Count; j++)
			{
				AlfaView view = null;
				String CurrentId = "";
				if (ar[j] is AlfaView)
				{
					view = (AlfaView)ar[j];
					if (view.IsSecondaryView)
						continue;

					bool parentIsWizard = false;
					if (view.Parent != null)
					{
						if (view.Parent is AlfaCore.AlfaWizard)
						{
							parentIsWizard = true;
						}
					}
					if (view.ViewType != AlfaViewType.GraphicView
						&& !parentIsWizard)
						continue;

					if (view.ViewType == AlfaViewType.GraphicView)
					{
						CurrentId = view.Name;
						if (!(view.Name).Contains(view.ViewType.ToString() + ":"))
						{
							CurrentId = view.ViewType.ToString() + ":" + view.Name;
							currentView = view;
						}
					}
					else if (parentIsWizard)
					{
						AlfaCore.AlfaWizard wiz = (AlfaCore.AlfaWizard)view.Parent;
						string wizName = wiz.Name;
						if (!(wiz.Name).Contains("Wizard:"))
							wizName = "Wizard:" + wizName;
						CurrentId = wizName + " -> " + CurrentId;
						currentView = view;
					}
				}
			}

			return currentView;
		}

		/// <summary>
		/// Builds an identifier for the feedback bot. A graphic view gives "GraphicView:name". A
		/// wizard page gives "Wizard:wizard -&gt; view" with a caption built the same way. If
		/// neither gives a name, one is derived from the application's bookmarks. Returns null when
		/// no name could be built.
		/// </summary>
		public AlfaView GetCurrentViewForFeedbackCheck(out string currentViewName, out string currentViewCaption)
		{
			AlfaView av = null;
			AlfaView currentView = FeedbackBotCurrentView();
			currentViewName = "";
			currentViewCaption = "";
			if (currentView != null)
			{
				if (currentView.ViewType == AlfaViewType.GraphicView)
				{
					currentViewName = currentView.Name;
					if (!(currentView.Name).Contains(currentView.ViewType.ToString() + ":"))
					{
						currentViewName = currentView.ViewType.ToString() + ":" + currentView.Name;
					}
					currentViewCaption = currentView.Caption;
				}
				else if (currentView.Parent != null && currentView.Parent is AlfaCore.AlfaWizard)
				{
					AlfaCore.AlfaWizard AWParentObj = (AlfaCore.AlfaWizard)currentView.Parent;
					string wizName = AWParentObj.Name;
					if (!(AWParentObj.Name).Contains("Wizard:"))
						wizName = "Wizard:" + wizName;
					currentViewName = wizName + " -> " + currentView.Name;
					currentViewCaption = AWParentObj.Caption + " -> " + currentView.Caption;
				}
			}
			// arBms and arLinks are indexed together, so CreateBookmarkLinks must return one entry
			// per bookmark in the same order. Each link overwrites the name, so the last non-null
			// link decides, while the caption comes from the first link that has a non-empty one.
			if (string.IsNullOrEmpty(currentViewName))
			{
				try
				{
					AppBookMarkArray arBms = App.CreateBookmark();
					var arLinks = App.CreateBookmarkLinks(arBms);
					for (int i = 0; i < arLinks.Count; i++)
					{
						if (arLinks[i] != null)
						{
							if (!string.IsNullOrEmpty(arLinks[i].Bookmark.Cockpit))
							{
								currentViewName = "ObjectCockpit:" + arLinks[i].Bookmark.Cockpit;
							}
							else
							{
								// Without a cockpit, the name starts with the bookmark type and a
								// colon. A view, object view, explorer, business function or
								// report name is added after it; for example, a report bookmark
								// gives "Report:" followed by the report's name.
								currentViewName = arLinks[i].Bookmark.BookmarkType.ToString() + ":";
								if (!string.IsNullOrEmpty(arBms[i].View))
								{
									currentViewName = currentViewName + arLinks[i].Bookmark.View;
								}
								else if (!string.IsNullOrEmpty(arBms[i].ObjectView))
								{
									currentViewName = currentViewName + arLinks[i].Bookmark.ObjectView;
								}
								else if (arLinks[i].Bookmark.BookmarkType == BookmarkType.Dashboard)
								{
									if (!string.IsNullOrEmpty(arBms[i].Explorer))
										currentViewName = currentViewName + arLinks[i].Bookmark.Explorer;
									else
									{
										// For a custom-view function the explorer name is read
										// from the function's XML definition. A parse failure is
										// logged at debug level and leaves only the "Type:"
										// prefix.
										AlfaBFunction sff = App.ModelSource.ViewManager.GetBusinessFunctionDef(arLinks[i].Bookmark.Function);
										if (sff != null)
										{
											if (sff.FunctionType == BusinessFunctionType.CustomView)
											{
												try
												{
													ExplorerDef asd = new ExplorerDef();
													asd.ReadXml(sff.XmlDef);
													currentViewName = currentViewName + asd.Name;
												}
												catch (Exception aee)
												{
													LogHelper.WriteDebug(LogSubjects.Presentation, aee.Message, aee);
												}
											}
											else
												currentViewName = currentViewName + sff.Name;
										}
									}
								}
								if (arLinks[i].Bookmark.BookmarkType == BookmarkType.Report)
								{
									if (!string.IsNullOrEmpty(arLinks[i].Bookmark.ReportReference))
									{
										AlfaReport ar = App.ModelSource.ReportManager.GetReport(arLinks[i].Bookmark.ReportReference);
										if (ar != null)
										{
											currentViewName = currentViewName + ar.Name;
										}
									}
								}
							}

							if (string.IsNullOrEmpty(currentViewCaption))
								currentViewCaption = arLinks[i].Bookmark.Caption;

							// Only a reference with a positive instance id is passed to the
							// feedback bot, together with its instance if the model source can
							// load it.
							string sXref = arLinks[i].Bookmark.BaseReference;
							if (!string.IsNullOrEmpty(sXref))
							{
								AlfaReference aref = new AlfaReference(sXref);
								if (!AlfaReference.IsNullOrEmpty(aref) && aref.InstanceId > 0)
								{
									App.FeedbackBot.BaseObjectReference = aref;
									AlfaInstance ai = App.ModelSource.GetInstance(aref);
									if (ai != null)
										App.FeedbackBot.BaseInstance = ai;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, "GetCurrentViewForFeedbackCheck " + ex.Message);
				}
			}
			// A name found only through bookmarks returns the application's current view, which
			// may itself be null.
			if (!string.IsNullOrEmpty(currentViewName))
			{
				if (currentView != null)
					av = currentView;
				else
					av = App.CurrentView;
			}
			return av;
		}

		/// <summary>
		/// Reads the view name the previous call stored in the first item's Tag1, then clears and
		/// refreshes the section, so the empty state reaches the client even when this returns
		/// early. The item is added again only when both bots are initialized and the check bot has
		/// data. Its flag is "true" when the view changed and "false" when it is the same: moving
		/// from view A to B gives "true", staying on B gives "false". Errors are logged at debug
		/// level and ignored.
		/// </summary>
		protected void CheckFeedbackForSameObject(bool bUpdateSection = true)
		{
			if (!UseAria)
			{
				PopupContent.RemoveLayer(this, FeedbackSameObjectBotControl.JsVarName);
			}
			String val = "";

			try
			{
				MainSlideInToolbar.Section s = App.MainSlideIn.GetSection(MainSlideInToolbar.SectionType.CheckFeedbackObject);
				if (s != null && s.Count > 0)
				{
					try
					{
						val = (string)s[0].Tag1;
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
					}
				}
				App.MainSlideIn.ClearSection(MainSlideInToolbar.SectionType.CheckFeedbackObject);
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.CheckFeedbackObject);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
			}

			AlfaCore.AlfaDataSet args = null;
			AlfaView av = null;
			String currentViewName = "", currentViewCaption = "";
			if (App.CheckFeedbackObjectBot != null && App.CheckFeedbackObjectBot.IsInitialized
				  && App.FeedbackBot != null && App.FeedbackBot.IsInitialized)
			{
				av = GetCurrentViewForFeedbackCheck(out currentViewName, out currentViewCaption);
				if (av != null)
				{
					App.CheckFeedbackObjectBot.CanShowBot(currentViewName, currentViewCaption);
					args = App.CheckFeedbackObjectBot.CurrentData;
				}
			}

			if ((args == null) || (args.Count == 0))
				return;

			if (currentViewName != val)
				App.MainSlideIn.AddCheckFeedbackForObject(currentViewName, "true");
			else
				App.MainSlideIn.AddCheckFeedbackForObject(currentViewName, "false");

			if (bUpdateSection)
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.CheckFeedbackObject);
		}
		/// <summary>
		/// Always clears and refreshes the help-bot section first. The button is then added only
		/// when the help bot is initialized, is not an extended FAQ bot, and says it can show.
		/// </summary>
		protected void CheckHelpBot(bool bUpdateSection = true)
		{
			try
			{
				MainSlideInToolbar.Section s = App.MainSlideIn.GetSection(MainSlideInToolbar.SectionType.HelpBot);
				App.MainSlideIn.ClearSection(MainSlideInToolbar.SectionType.HelpBot);
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.HelpBot);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
			}

			bool b = false;
			if (App.HelpBot != null && App.HelpBot.IsInitialized)
			{
				if (App.HelpBot.ExtendedFAQBot)
				{
					b = false;
				}
				else
				{
					b = App.HelpBot.CanShowHelpBot();
				}
			}

			if (!b)
				return;

			App.MainSlideIn.AddHelpBotButton();					
			if (bUpdateSection)
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.HelpBot);
		}
		protected void CheckGuidedNavRecordTool()
		{
			// Adds the recording tool with no condition, unlike CheckGuidedNavPlayTool below,
			// which asks the guided-navigation client first.
			App.MainSlideIn.AddGuidedNavRecordTool();
			MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.RecordGuidedNavFlow);
		}
		protected void CheckGuidedNavPlayTool()
		{
			if (!App.GuidedNavClient.CanShowPlayTool())
				return;

			App.MainSlideIn.AddGuidedNavPlayTool();
			MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.PlayGuidedNavFlow);
		}
		/// <summary>
		/// _addtotop is "0" unless auto-show is asked for; then _au is set and the caller's offset
		/// is used. For example, bAutoShow with addtotop 40 gives _au=true and _addtotop=40.
		/// </summary>
		public void ShowPopupViewWindow(PrideRen.AlfaView aView, string aCaption, AlfaGuiScheme.AutomatedWinSkinType skinType, AlfaGuiScheme.AutomatedHelpWindowPos winPos, bool bAutoShow, int addtotop = 0)
		{
			var w = new PopupViewWindow(this, aView, aCaption, skinType, winPos);
			w.Attributes["_addtotop"] = "0";
			if (bAutoShow)
			{
				w.Attributes["_au"] = "true";
				w.Attributes["_addtotop"] = addtotop.ToString();
			}
			w.CreateContent(true);
			PopupContent.AddLayer(this, w, w.JsVarName);
		}
		/// <summary>
		/// A null entry does nothing and leaves any open help popup in place; otherwise the popup
		/// is replaced.
		/// </summary>
		public void ShowAutomatedHelp(HelpEntry aHelpEntry)
		{
			if (aHelpEntry != null)
			{
				PopupContent.RemoveLayer(this, HelpAssistantPopup.JsVarName);
				HelpAssistantPopup hap = new HelpAssistantPopup(this, aHelpEntry);
				hap.CreateContent(true);
				PopupContent.AddLayer(this, hap, HelpAssistantPopup.JsVarName);
			}
		}
		/// <summary>
		/// Does nothing in accessibility mode. Otherwise it closes the help popup, then adds a help
		/// button keyed by the entry, or, for a null entry, clears the HelpBot section that
		/// CheckHelpBot also clears and fills.
		/// </summary>
		protected void AddAutomatedHelpToClent(AlfaCore.AutomatedHelp.HelpEntry aHelpEntry)
		{
			if (!UseAria)
			{
				PopupContent.RemoveLayer(this, HelpAssistantPopup.JsVarName);
				if (aHelpEntry != null)
				{
					App.MainSlideIn.AddHelpAssistantButton(aHelpEntry.Key);					
				}
				else
					App.MainSlideIn.ClearSection(MainSlideInToolbar.SectionType.HelpBot);
				MainSlideInToolbarControl.UpdateSection(this, MainSlideInToolbar.SectionType.HelpBot);
			}
		}
		//------------------------------------------------------------------------
		protected virtual void AddUserDependentInfo()
		{
			SetPageLanguage();
			SetTextDirection();
			SetAriaFlag();

			AddUserDependentStyleControl();
			if((this is HomeContentProvider && !(App.StartGuidePage == null || !(App.StartGuidePage is GPStartPage)) || (this is GPDesignerContentProvider)))
			{
				GPProject project = null;
				if (this is GPDesignerContentProvider)
				{
					GPDesignerContentProvider dcp = this as GPDesignerContentProvider;
					if(dcp.Designer != null && dcp.Designer.Project != null)
						project = dcp.Designer.Project;
				}
				else
					project = App.StartGuidePage.Project;
				if(project != null)
					UpdateGPDesignCSS(project);
			}

			// Client session-storage script from ShieldControl, queued after all the styles.
			ShieldControl.AddScriptForClientSessionStorage(this);
		}

		/// <summary>
		/// Queued under the id runtime_styles with OuterHtml insert and source types, so the client
		/// swaps the element with that id as a whole.
		/// </summary>
		protected void AddUserDependentStyleControl()
		{
			GenericControl crRuntimeStyleControl = CreateUserDependentStyleControl();
			ContentObject content = AddContentObject(RuntimeStyleId, crRuntimeStyleControl, "");
			content.HtmlInsertType = HtmlInsertType.OuterHtml;
			content.HtmlSourceType = HtmlSourceType.OuterHtml;
		}

		/// <summary>
		/// Builds one CSS block from the current GUI scheme. Colors go through
		/// ColorTranslator.ToHtml (named colors as names, others as #RRGGBB). Numbers use the
		/// invariant culture, so a locale with a decimal comma cannot break the CSS. Every
		/// horizontal rule uses the *Rule helpers, which swap left and right when IsRTL. The block
		/// must be built again when the scheme, text direction or accessibility mode change.
		/// </summary>
		public GenericControl CreateUserDependentStyleControl()
		{
			bool bIsRTL = IsRTL;

			String strCss = Environment.NewLine + "#mainbody { color:" + ColorTranslator.ToHtml(GuiScheme.AppFontColor) + " !important;font-family:" + GuiScheme.GetFontFamilyStyleString(AlfaRunTimeEnv.ModelSource.Alias.ServerOptions.AllowRuntimeFonts) + " !important;}" + Environment.NewLine;
			// Right-to-left placeholder text for the vendor-prefixed placeholder selectors of
			// different browser engines.
			if (bIsRTL)
			{
				strCss += Environment.NewLine + "::-webkit-input-placeholder { direction: rtl; }" + Environment.NewLine;
				strCss += Environment.NewLine + "::-moz-placeholder { direction: rtl; text-align: right; }" + Environment.NewLine;
				strCss += Environment.NewLine + ":-ms-input-placeholder { direction: rtl; }" + Environment.NewLine;
			}

			strCss+= Environment.NewLine + ".ds_container_div { color:" + ColorTranslator.ToHtml(GuiScheme.AppFontColor) + "; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".gpMenuTopItemSpan:hover { color:" + ColorTranslator.ToHtml(GuiScheme.NaviMenuForeColorMouseHover) + " !important; }" + Environment.NewLine;
			// Specific colors for  common GPTopLevelMenu when a submenu is shown
			strCss += Environment.NewLine + ".gpMenuTopItemCell[ddshown=true] { background-color:" + ColorTranslator.ToHtml(GuiScheme.NaviMenuTopItemBackColorDropDownShown) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".gpMenuTopItemCell[ddshown=true] .gpMenuTopItemSpan { color:" + ColorTranslator.ToHtml(GuiScheme.NaviMenuTopItemForeColorDropDownShown) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".gpMenuTopItemCell:focus .gpMenuTopItemSpan { background-color:" + ColorTranslator.ToHtml(GuiScheme.FocusBackgroundColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.FocusForegroundColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + "#mtlbr_tb_srch { color:" + ColorTranslator.ToHtml(GuiScheme.GlobalSearchStyle.ForeColor) + " !important; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".ddmenu_table tr._it { background-color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemBackColor) + " !important;color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table tr._it td, .ddmenu_table tr._it button { color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table tr._it:hover { background-color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemMouseOverBackColor) + " !important;color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemMouseOverForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table tr._it:hover td, .ddmenu_table tr._it:hover button { color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemMouseOverForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table tr._it[keyrow] { background-color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemKeySelectBackColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table tr._it[keyrow] td, .ddmenu_table tr._it[keyrow] button { color:" + ColorTranslator.ToHtml(GuiScheme.SubmenuItemKeySelectForeColor) + " !important; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it { background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemBackColor) + " !important;color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it td, .ddmenu_table[main_tlbr] tr._it button { color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it:hover { background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemMouseOverBackColor) + " !important;color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemMouseOverForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it:hover td, .ddmenu_table[main_tlbr] tr._it:hover button { color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemMouseOverForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it[keyrow] { background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemKeySelectBackColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it[keyrow] td, .ddmenu_table[main_tlbr] tr._it[keyrow] button { color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemKeySelectForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it[selected=true] { background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemSelectedBackColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] tr._it[selected=true] td, .ddmenu_table[main_tlbr] tr._it[selected=true] button { color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderSubmenuItemSelectedForeColor) + " !important; }" + Environment.NewLine;
			// The submenu arrow image path comes from the icon gallery, so the scheme chooses the
			// picture by name.
			strCss += Environment.NewLine + ".ddmenu_table[main_tlbr] td.rarrow { background-image:url('" + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath(GuiScheme.AppHeaderSubmenuRightArrowImg, AlfaIconType.OriginalImage) + "') !important; background-repeat:no-repeat; background-position:10px 10px !important; }" + Environment.NewLine;					

			strCss += Environment.NewLine + "#loginform button:active, #loginform button:hover {background-color:" + ColorTranslator.ToHtml(GuiScheme.LoginFormBtnBackColorHover) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "#loginform input[type=text]:focus, #loginform input[type=password]:focus {border:solid 1px " + ColorTranslator.ToHtml(GuiScheme.LoginFormFieldBorderColorFocus) + ";box-shadow: 0px 0px 4px 0px " + ColorTranslator.ToHtml(GuiScheme.LoginFormFieldBorderColorFocus) + ";}" + Environment.NewLine;
			// The login form's corner labels, logo, text alignment, icon offsets and input padding
			// are mirrored as a whole for right-to-left layouts.
			if (bIsRTL)
			{
				strCss += Environment.NewLine + "#loginform span.pwrdby { left: 20px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform span.cpright { right: 20px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform > img { right: 30px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform .form_table td.welcome, #loginform .form_table td.plslogin, #loginform .form_table td.ctrl, #loginform .form_table td.alias { text-align: right; padding-right: 75px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform input[type=text] + span.ctrlimgspan, #loginform input[type=password] + span.ctrlimgspan { right: -292px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform input[type=text], #loginform input[type=password] { padding: 0px 40px 0px 6px; }" + Environment.NewLine;
			}
			else
			{
				strCss += Environment.NewLine + "#loginform span.cpright { left: 20px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform span.pwrdby { right: 20px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform > img { left: 30px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform .form_table td.welcome, #loginform .form_table td.plslogin, #loginform .form_table td.ctrl, #loginform .form_table td.alias { text-align: left; padding-left: 75px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform input[type=text] + span.ctrlimgspan, #loginform input[type=password] + span.ctrlimgspan { left: -292px; }" + Environment.NewLine;
				strCss += Environment.NewLine + "#loginform input[type=text], #loginform input[type=password] { padding: 0px 6px 0px 40px; }" + Environment.NewLine;
			}

			// Apply colors to scrollbars
			strCss += Environment.NewLine + "::-webkit-scrollbar-thumb {background-color:" + ColorTranslator.ToHtml(GuiScheme.ScrollbarThumbColor) + ";}" + Environment.NewLine;
			strCss += Environment.NewLine + "* {scrollbar-face-color:" + ColorTranslator.ToHtml(GuiScheme.ScrollbarThumbColor) + ";}" + Environment.NewLine;

			strCss += Environment.NewLine + ".vc_comment, .vc_val_undef, .no_data { color:" + ColorTranslator.ToHtml(GuiScheme.SecondaryAppFontColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".view_cap { color:" + ColorTranslator.ToHtml(GuiScheme.ViewCaptionFontColor) + " !important; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".view_subcap, .objview_tabs > ul > li { color:" + ColorTranslator.ToHtml(GuiScheme.ViewSubcaptionFontColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".objview_tabs > ul > li {padding-bottom:" + GuiScheme.TabBottomPaddings.ObjectProfileTab.ToString(CultureInfo.InvariantCulture) + "px !important; border-bottom: Solid 3px " + ColorTranslator.ToHtml(GuiScheme.ViewSubcaptionFontColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".objview_tabs > ul > li.objview_tab_act, .help_link { color:" + ColorTranslator.ToHtml(GuiScheme.LinkForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".objview_tabs > ul > li.objview_tab_act { border-bottom:  Solid 3px " + ColorTranslator.ToHtml(GuiScheme.LinkForeColor) + " !important; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".tab_page, .edt_st_lt div.group_capt[_pg] > span { border-bottom-width:" + GuiScheme.ActiveViewTabUnderlineHeight.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".tab_page_act, .edt_st_lt div.group_capt[_pg] > span { border-bottom-color:" + ColorTranslator.ToHtml(GuiScheme.ActiveViewTabUnderlineColor) + " !important; }" + Environment.NewLine;

			strCss += Environment.NewLine + ".edt_st_lt div.group_capt[_pg] > span { padding-bottom:" + GuiScheme.TabBottomPaddings.ViewTab.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".tab_page { padding-bottom:" + GuiScheme.TabBottomPaddings.ViewTab.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".tab_page > a { color:" + ColorTranslator.ToHtml(GuiScheme.ViewTabForeColor) + " !important; }" + Environment.NewLine;
			strCss += Environment.NewLine + ".tab_page_act.tab_page > a { color:" + ColorTranslator.ToHtml(GuiScheme.ActiveViewTabForeColor) + " !important; }" + Environment.NewLine;


			strCss += Environment.NewLine + ".main_slide_in, .main_slide_in_notch { border-color:" + ColorTranslator.ToHtml(GuiScheme.SlideInBorderColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".main_slide_in { background-color:" + ColorTranslator.ToHtml(GuiScheme.SlideInBackgroundColor) + " !important; border-width:" + GuiScheme.SlideInBorderWidth.ToString(CultureInfo.InvariantCulture) + "px;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ctr_hint_win { border-color:" + ColorTranslator.ToHtml(GuiScheme.ControlHintLWSkin.BorderColor) + " !important;background-color:" + ColorTranslator.ToHtml(GuiScheme.ControlHintLWSkin.BackColor) + " !important;color:" + ColorTranslator.ToHtml(GuiScheme.ControlHintLWSkin.FontColor) + " !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".gpSectionDiv._tm {border-bottom: solid " + GuiScheme.NaviMenuBoundaryLineWidth.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(GuiScheme.NaviMenuBoundaryLineColor) + " !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + "#main_toolbar_div {background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderBackColor) + ";color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderForeColor) + ";}" + Environment.NewLine;
			// Without the reduced-height option, the toolbar's main table stretches to the full
			// height of the toolbar div.
			if(!GuiScheme.MainToolbarReducedHeight)
				strCss += Environment.NewLine + "#main_toolbar_div > table.main_tbl {height:100%;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".main_toolbar_btn[ddshown] {background-color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderBtnBackColorDropDownShown) + ";color:" + ColorTranslator.ToHtml(GuiScheme.AppHeaderBtnForeColorDropDownShown) + ";}" + Environment.NewLine;
			strCss += Environment.NewLine + ".po_tool_rec {color:" + ColorTranslator.ToHtml(GuiScheme.SecondaryAppFontColor) + ";}" + Environment.NewLine;

			strCss += Environment.NewLine + "input:-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "input[type]:-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "textarea:-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "input::-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "input[type]::-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "textarea::-ms-input-placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "input::placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + "textarea::placeholder {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".web_cmbx > table td.txt.plchldr {color:" + ColorTranslator.ToHtml(GuiScheme.PlaceholderTextColor) + " !important;}" + Environment.NewLine;

			// The logical-side helpers turn "left" into the leading edge, so under RTL this writes
			// padding-right.
			strCss += PaddingLeftRule(".web_cmbx > table td.txt", "4px");
			strCss += PaddingLeftRule(".web_cmbx > table td.cmbinpt", "4px");

			// Class names are passed without a leading dot; AddGSFontStyle adds it.
			AddGSFontStyle("vc_cap", GuiScheme.ValueControlCaptionFontStyle, ref strCss);
			AddGSFontStyle("vc_group_cap", GuiScheme.AttributesGroupCaptionFontStyle, ref strCss);
			AddGSFontStyle("float_groupbox > span[lgnd]", GuiScheme.AttributesGroupCaptionFontStyle, ref strCss);
			AddGSFontStyle("hlp_ctrl_cap", GuiScheme.HlpCtrlCaptionFontStyle, ref strCss);
			AddGSFontStyle("preview_prop_cap", GuiScheme.PreviewPropCaptionFontStyle, ref strCss);
			AddGSFontStyle("flpnl_pres_cap", GuiScheme.FlPnlPresCaptionFontStyle, ref strCss);
			AddGSFontStyle("workspace_cap", GuiScheme.WorkspaceCaptionFontStyle, ref strCss);

			strCss += Environment.NewLine + "textarea, input[type] {color:" + ColorTranslator.ToHtml(GuiScheme.TextInputControlsForeColor) + " !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".alfa_tal {text-align:" + (bIsRTL ? "right" : "left") + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".alfa_tar {text-align:" + (bIsRTL ? "left" : "right") + " !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".alfa_fleft {float:" + (bIsRTL ? "right" : "left") + " !important;display:inline; !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".alfa_fright {float:" + (bIsRTL ? "left" : "right") + " !important;display:inline; !important;}" + Environment.NewLine;

			// Picks one of two embedded PNG data URIs for the closed tree sign according to text
			// direction.
			strCss += Environment.NewLine + ".tree_sign_closed {background: url(data:image/png;base64," +
					(!bIsRTL ?
					"iVBORw0KGgoAAAANSUhEUgAAAA0AAAANCAYAAABy6+R8AAAAXElEQVR42s2QUQrAMAhDe/IqHqA3qFAvIZ4uox+FMhhYGGyB4E8ewZTyiXrvOIZqrWBmuDuOICLCvK01pKG7zQypptW2LCLP4Arv0BgD7/80gbleROTXU1WUX+kCea1aBxKmeDoAAAAASUVORK5CYII=" :
					"iVBORw0KGgoAAAANSUhEUgAAAA0AAAANCAYAAABy6+R8AAAAKnRFWHRDcmVhdGlvbiBUaW1lAERpIDEgQXVnIDIwMTcgMTQ6NTI6MDEgKzAxMDB9StJ2AAAAB3RJTUUH4QgBDDQkFzOgYQAAAAlwSFlzAAALEgAACxIB0t1+/AAAAARnQU1BAACxjwv8YQUAAACISURBVHjaY/z//z8DqYCJZB3Eapo/fz6Kc1jwKd61a9f/48ePM6B7Aaem/v7+/x8+fGBgZGQkrGnRokX/7969C2bDNIBonJqam5v///nzB0UBNptQAqK2tpZRRUUFzgcpxhYlGM6LjY1lJOQnnEFeWFjIaGlpieEfFCfgw3Pnzv2PzGekWzICALzlZRPwzs/+AAAAAElFTkSuQmCC") +
					");}" + Environment.NewLine;
			strCss += BorderLeftRule(".tree_row", "7px solid #f2f2f2");
			strCss += BorderLeftRule(".tree_row_cur, .design_tree_panel div.tree_row_cur.tree_row_focus", "7px solid #128eb7");
			strCss += MarginLeftRule(".tree_node_name", "5px");
			strCss += GetPopupSkinCss(this);

			strCss += MarginLeftRule(".aut_popup_win_cont > div[hdr] > span", "5px");
			strCss += MarginRightRule(".aut_popup_win_cont > div[hdr] > div[hbtn]", "3px");
			strCss += MarginRightRule(".aut_popup_win_min > div[hdr] > div[hbtn]", "3px");

			strCss += MarginLeftRule(".edt_header .help_btn, .edt_header .toogle_dlg_state_btn, .edt_header .close_btn", "6px");
			strCss += PaddingRightRule(".edt_header", "6px");

			strCss += MarginLeftRule(".aut_popup_win_cont > div[hdr] > span", "5px");
			strCss += MarginLeftRule(".aut_popup_win_cont > div[hdr] > span", "5px");
			strCss += PosRightRule(".design_tree_panel .tree_row .tree_menu_sign", "1px");
			strCss += PosRightRule(".ds_header_has_filter img.ds_filter_clear", "4px");
			strCss += PosRightRule(".ds_filter_sprite", "4px");
			strCss += PosRightRule(".ds_filter_sprite[_off]", "22px");
			strCss += PosRightRule(".close_cross", "4px");

			strCss += Environment.NewLine + ".ds_row .tree_sign.open, .ds_row_sel .tree_sign.open {background: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA0AAAANCAYAAABy6+R8AAAAKnRFWHRDcmVhdGlvbiBUaW1lAERpIDEgQXVnIDIwMTcgMTk6Mjc6MjggKzAxMDAiyS5hAAAAB3RJTUUH4QgBERwkXpA+6AAAAAlwSFlzAAALEgAACxIB0t1+/AAAAARnQU1BAACxjwv8YQUAAABsSURBVHjaY/z//z8DqYCJZB101cQCYxw8ePD/gQMHsCpycHBgsLe3Z8SwCSQIksQGkDVgOM/KygpDQ0BAAH4/sbKyMoIUPX78GO4sfX19RryaQACkKDY2FqfNOENPQEAAbAvIZmzyjIM7RQAA50wZOZF2Qi4AAAAASUVORK5CYII=)}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row .tree_sign.closed, .ds_row_sel .tree_sign.closed {background: url(data:image/png;base64," +
				(bIsRTL ?
					"iVBORw0KGgoAAAANSUhEUgAAAA0AAAANCAYAAABy6+R8AAAAKnRFWHRDcmVhdGlvbiBUaW1lAERpIDEgQXVnIDIwMTcgMTk6MzE6MjYgKzAxMDC+Zvq7AAAAB3RJTUUH4QgBER80aAp9TwAAAAlwSFlzAAALEgAACxIB0t1+/AAAAARnQU1BAACxjwv8YQUAAAB4SURBVHjazZK5DcAgDEVxBGOwCA0rsCMLMAI09GxCT/ETt1yCLpbc2H76vgiAuLXnmjiBUko4hlprYCDGOOTkDCilIISwVJd9ca1VeO+F1vpsJga4nR0wKFlryRiDnLOYzbJchFKKGHbOraX4uDv/FNHH6D8fMbMXWQBWDM5VdyoAAAAASUVORK5CYII=" :
					"iVBORw0KGgoAAAANSUhEUgAAAA0AAAANCAYAAABy6+R8AAAAKnRFWHRDcmVhdGlvbiBUaW1lAERpIDEgQXVnIDIwMTcgMTk6MzA6MTQgKzAxMDBItIdPAAAAB3RJTUUH4QgBER40cRFMDgAAAAlwSFlzAAALEgAACxIB0t1+/AAAAARnQU1BAACxjwv8YQUAAAB8SURBVHjaY/z//z8DqYCJZB1U03Tw4EGC7sXQdODAAYbGxsb/Fy9e/E+0JhjYsGED2Nbfv3//J1oTzNa2tjYMJ+PV9PjxYwYHBwcGAQEBFHEWfJpyc3MZ9PX1GdHFsWoCmW5lZcXAysrKiNU0UIpAxkB//EcXQ8eMdEtGABKaT+hFbVXmAAAAAElFTkSuQmCC") +
					")}" + Environment.NewLine;

			strCss += PosLeftRule(".gpNavLeftPaneDiv", "0px");
			strCss += PosRightRule(".popup .close", "26px");
			strCss += PosRightRule(".gpNavRightPaneDiv", "0px");
			strCss += PaddingRightRule(".gpTopicLinksCell a ", "5px");

			strCss += PosRightRule(".cstm_btn.on_editor", "10px");
			strCss += PosRightRule(".cstm_btn.on_editor.on_expand_customize", "40px");
			strCss += MarginRightRule("span.view_cap > img", "4px");
			strCss += PosRightRule(".main_slide_in", "1px");
			strCss += PosRightRule(".main_slide_in_notch", "0px");
			strCss += PosRightRule(".slide_in_tab", "1px");

			// Left to right this gives "margin: 2px 2px 2px 0px"; right to left, "2px 0px 2px
			// 2px", so the 2px gap stays on the trailing side.
			strCss += Environment.NewLine + ".po {margin: 2px " + (IsRTL ? "0" : "2") + "px 2px " + (IsRTL ? "2" : "0") + "px;}" + Environment.NewLine;

			// Floats this whole list of view and editor elements to the leading side: left, or
			// right under RTL.
			strCss += Environment.NewLine + @"
				.objview_tabs > ul > li,
				.vc_group,
				.vc_group_cap,
				.float_groupbox > span[lgnd],
				.workspace_cap,
				.prf_view_link,
				.vc,
				.vc_comment,
				.vc_cap,
				.hlp_ctrl_cap,
				.preview_prop_cap,
				.flpnl_pres_cap,
				.vc_val_undef,
				.vc_val,
				.cardsview div[_fl] div[_cd],
				.cardsview div[_cd] div[_ctrldiv],
				.lceditor .lce_ph_cont .lce_phbar,
				.lceditor .lce_keepdur_pane > button.viewctrl,
				.lceditor .lce_curphase_pane span,
				.lceditor .lce_ctrl_pane > div,
				.lceditor .lce_ctrl_pane > div:nth-child(3) input[type=text],
				.lceditor .lce_ctrl_pane > div:nth-child(3) span{ float:" + (bIsRTL ? "right" : "left") + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + @"
				.lceditor .lce_ph_cont > input[type=checkbox],
				.lceditor .lce_keepdur_pane > label,
				.lceditor .lce_keepdur_pane > input[type=checkbox] {float:" + (bIsRTL ? "left" : "right") + ";}" + Environment.NewLine;
			// The wider 14px gap stays on the leading side: left 14 and right 4 left to right,
			// swapped right to left.
			strCss += Environment.NewLine + ".edt_view_wrapper {left:" + (IsRTL ? "4" : "14") + "px; right:" + (IsRTL ? "14" : "4") + "px !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".lceditor > div:nth-child(1) {border-" + (bIsRTL ? "left" : "right") + ":solid 1px #C8C8C8;}" + Environment.NewLine;
			strCss += MarginLeftRule(".lceditor .lce_keepdur_pane > label", "4px");
			strCss += MarginLeftRule(".lceditor .lce_scales_pane", "12px");
			strCss += PaddingLeftRule(".lceditor .lce_scales_pane .lce_rarrimgcell", "2px");
			strCss += PosLeftRule(".lceditor .lce_scales_pane .lce_posdiv .lce_resizediv", "0px");
			strCss += PosLeftRule(".lceditor .lce_scales_pane .lce_posdiv", "19px");
			strCss += MarginLeftRule(".lceditor .lce_curphase_pane span:nth-child(2)", "33px");

			strCss += MarginRightRule(".aut_popup_win_cont > span", "20px");

			strCss += PaddingLeftRule(".lceditor .lce_ctrl_pane", "12px");
			strCss += PaddingRightRule(".lceditor .lce_scales_pane .lce_larrimgcell", "2px");
			strCss += PaddingRightRule(".lceditor .lce_scales_pane .lce_edgecell", "2px");
			strCss += MarginRightRule(".lceditor .lce_ctrl_pane > div", "14px");
			strCss += MarginRightRule(".lceditor .lce_ctrl_pane > div:nth-child(3) input[type=text]", "12px");

			// PaddingRule swaps the second and fourth parts under RTL, so "12px 47px 12px 8px"
			// becomes "12px 8px 12px 47px".
			strCss += PaddingRule(".lceditor > div:nth-child(1)", "12px 47px 12px 8px");
			strCss += PaddingRule(".lceditor .lce_capt", "28px 0px 0px 18px");
			strCss += PaddingRule(".lceditor .lce_keepdur_pane", "0px 28px 0px 12px");
			strCss += PaddingRule(".lceditor .lce_curphase_pane", "12px 0px 0px 12px");

			// PosRule reads "leading,trailing": left to right this gives left:8px;right:2px, right
			// to left right:8px;left:2px.
			strCss += PosRule(".po_toolbar_ov", "8px,2px");
			strCss += Environment.NewLine + ".po_toolbar.po_toolbar_ov  {border-color:" + ColorTranslator.ToHtml(GuiScheme.ObjectPrifileToolbarStyle.BorderColor) + " !important; background-color:" + ColorTranslator.ToHtml(GuiScheme.ObjectPrifileToolbarStyle.BackColor) + " !important; border-width:" + GuiScheme.ObjectPrifileToolbarStyle.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			if (GuiScheme.ObjectPrifileToolbarStyle.GrayScaleIcons)
				strCss += Environment.NewLine + ".po_toolbar.po_toolbar_ov img  {-webkit-filter: grayscale(100%) !important;filter: grayscale(100%) !important}" + Environment.NewLine;

			strCss += Environment.NewLine + ".po_toolbar.po_toolbar_presobj  {border-color:" + ColorTranslator.ToHtml(GuiScheme.PresObjectToolbarStyle.BorderColor) + " !important; background-color:" + ColorTranslator.ToHtml(GuiScheme.PresObjectToolbarStyle.BackColor) + " !important; border-width:" + GuiScheme.PresObjectToolbarStyle.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			// Suffix added to several toolbar selectors when the scheme asks for grayscale icons.
			string presIcons = " img  {-webkit-filter: grayscale(100%) !important;filter: grayscale(100%) !important}";
			if (GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
				strCss += Environment.NewLine + ".po_toolbar.po_toolbar_presobj" + presIcons + Environment.NewLine;

			strCss += Environment.NewLine + ".po_toolbar.teams_po_toolbar  {border-color:" + ColorTranslator.ToHtml(GuiScheme.PresObjectToolbarStyle.BorderColor) + " !important; background-color:" + ColorTranslator.ToHtml(GuiScheme.PresObjectToolbarStyle.BackColor) + " !important; border-width:" + GuiScheme.PresObjectToolbarStyle.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px !important; }" + Environment.NewLine;
			if (GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
				strCss += Environment.NewLine + ".po_toolbar.teams_po_toolbar" + presIcons + Environment.NewLine;

			string cName = ".po_toolbar.panel_exportbar ";
			strCss += Environment.NewLine + cName + "{border: 1px solid lightgray!important; background-color:" + ColorTranslator.ToHtml(GuiScheme.PresObjectToolbarStyle.BackColor) + " !important;overflow:hidden}" + Environment.NewLine;
			if (GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
				strCss += Environment.NewLine + cName + presIcons + Environment.NewLine;

			strCss += MarginRule(".vc_group", "0px 4px 4px 0px");
			strCss += MarginRule(".vc_group_cap", "4px 4px 4px 8px");
			strCss += MarginRule(".float_groupbox > span[lgnd]", "14px 4px 4px 8px");
			strCss += MarginRule(".vc", "4px 4px 4px 8px");
			strCss += MarginRule(".workspace_cap", "4px 4px 4px 8px");
			strCss += TextAlignLeftRule(".gpTopicLinksCell");
			strCss += TextAlignLeftRule(".gpTopicsText");

			strCss += MarginLeftRule(".viewpanel div.ctrl_row .globe_image","4px");

			// Extra focus rules for accessibility mode. Internet Explorer gets a border instead of
			// an outline, and the negative outline-offset of the same width draws the outline
			// inside the element.
			if (UseAria)
			{
				// needed for WAI, if outline is used.
				string borderOrOutline = IsIE ? "border" : "outline";
				strCss += Environment.NewLine + @"
									.welcomeMainDiv *:focus {" + borderOrOutline + ": " + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture) + "px " + GuiScheme.FocusOutlineStyle.ToString().ToLowerInvariant()
																	 + " " + ColorTranslator.ToHtml(GuiScheme.FocusOutlineColor) + " !important;outline-offset: -" + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture) + "px}" + Environment.NewLine;

				strCss += Environment.NewLine + @"
									.gpTopicsPageTable:focus, .gpTopicsPageTable *:focus {" + borderOrOutline + ": " + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture) + "px " + GuiScheme.FocusOutlineStyle.ToString().ToLowerInvariant()
																			 + " " + ColorTranslator.ToHtml(GuiScheme.FocusOutlineColor) + " !important;outline-offset: -" + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture) + "px}" + Environment.NewLine;
			}

			// Focus outline for all these controls in every mode; the width, style and color come
			// from the scheme.
			strCss += Environment.NewLine + @"
									select:focus,
									.po_captionbar_txt:focus,
									.download_btn:focus,
									#_expcollbtn:focus,
									.wzd_step_help:focus,
									.btn-selectall-14:focus,
									.btn-unselectall-14:focus,
									button.main_toolbar_btn[tabindex]:focus img:nth-child(1),
									.lceditor input[type=checkbox]:focus,
									.gpMenuTopItemCell:focus .gpMenuTopItemSpan,
									a img:focus,
									img:focus,
									.gpNavItemMainDiv:focus td.txt > a,
									.gpTopicLinksCell a:focus,
									#cl_key_nav div:focus,
									.brdcst_close:focus,
									.fileselector:focus,
									.alfabtn:focus,
									.web_pctpckr_button:focus,
									div:focus.viewctrl.web_lbx,
									.help_link:focus,
									.help_item:focus,
									.close_cross:focus,
									.close_btn:focus,
									.help_btn:focus,
									.toogle_dlg_state_btn:focus,
									.panel_control .options_btn:focus,
									.cllb_pane span.clbreflink:focus,
									.web_rdb_row:focus,
									.web_chkbox:focus,
									.ds_header_cell:focus > span,
									.tab_page_link:focus,
									textarea:focus,
									a[mtla]:focus > img,
									input[type=text]:focus,
									input[type=password]:focus,
									.web_chklbx .dtlstcont:focus,
									.view_link:focus,
									.prf_view_link:focus,
									.ref_link:focus,
									.objview_tab:focus,
									.view_syscap:focus,
									#_GP_container:focus,
									button:focus,
									span.static_text:focus,
									.vc_cap:focus,
									.flpnl_pres_cap:focus,
									.vc_group_cap:focus,
									.float_groupbox > span[lgnd]:focus,
									.workspace_cap:focus,
									.hlp_ctrl_cap:focus,
									.preview_prop_cap:focus,
									.vc_val:focus,
									.vc_val_undef:focus,
									.gv_link:focus,
									input[type=search]:focus,
									.viewhtmlcontctrl a:focus,
									table.ref_table span.fcs:focus,
									span.preview_capt:focus,
									fieldset.grbox legend:focus,
									.dshf_view *:focus,
									.edt_stack_collapse_all_tabs:focus,
									.edt_st_lt div.group_capt:focus > span,
									.viewctrl:focus {outline: " + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture)
																	+ "px " + GuiScheme.FocusOutlineStyle.ToString().ToLowerInvariant()
																	+ " " + ColorTranslator.ToHtml(GuiScheme.FocusOutlineColor) + " !important;}" + Environment.NewLine;
			// Focusable containers show focus with a border, and their border width is set to the
			// focus width ahead of time.
			strCss += Environment.NewLine + ".focusable[tabindex]:focus, .tree_panel[tabindex]:focus, .design_tree_panel[tabindex]:focus {border:"
										   + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture)
										   + "px "
										   + GuiScheme.FocusOutlineStyle.ToString().ToLowerInvariant()
										   + " " + ColorTranslator.ToHtml(GuiScheme.FocusOutlineColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".focusable[tabindex] {border-width:" + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture) + "px !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".view_syscap[tabindex]:focus {background-color:" + ColorTranslator.ToHtml(GuiScheme.FocusBackgroundColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.FocusForegroundColor) + " !important;}" + Environment.NewLine;


			// Toolbar buttons are fully opaque or half transparent, depending on the scheme flag.
			strCss += Environment.NewLine + ".po_tool > li > button {opacity:"+ (GuiScheme.POToolFullButtonsOpacity ? "1.0" : "0.5") + "; !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".po_submenu td > button:focus {outline:none !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dtlstcont .itemstable tr:hover {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowHoverBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowHoverForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row:hover, .ds_row:hover td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowHoverBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowHoverForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row_focus, .ds_row_focus td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowFocusBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowFocusForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row_sel, .ds_row_sel td, .cardsview div[_cd][_sel] {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row_sel.ds_row_focus, .ds_row_sel.ds_row_focus td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelFocusBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelFocusForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".ds_row_sel:hover, .ds_row_sel:hover td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelHoverBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsRowSelHoverForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".cardsview div[_filter] > table, .ds_header_table, .gantt_header {background-color:" + ColorTranslator.ToHtml(GuiScheme.DatasetHeaderSkin.BackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DatasetHeaderSkin.ForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".tree_row_cur, .tree_row_sel, .design_tree_panel div.tree_row_cur.tree_row_focus {background-color:" + ColorTranslator.ToHtml(GuiScheme.ExplorerTreeNodeSelBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.ExplorerTreeNodeSelForeColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".tree_row_cur:hover, .tree_row_sel:hover {background-color:" + ColorTranslator.ToHtml(GuiScheme.ExplorerTreeNodeSelHoverBackColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dSecDiv {border-color:" + ColorTranslator.ToHtml(GuiScheme.ThirdPartyServiceDataSecurityInfoSkin.BorderColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dSecDiv > div[cpt] {color:" + ColorTranslator.ToHtml(GuiScheme.ThirdPartyServiceDataSecurityInfoSkin.CaptionFontColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dSecDiv > div[txt] > span[tx1] {color:" + ColorTranslator.ToHtml(GuiScheme.ThirdPartyServiceDataSecurityInfoSkin.Text1FontColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dSecDiv > div[txt] > span[tx2] {color:" + ColorTranslator.ToHtml(GuiScheme.ThirdPartyServiceDataSecurityInfoSkin.Text2FontColor) + " !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".dSecDiv > div[txt] > a {color:" + ColorTranslator.ToHtml(GuiScheme.ThirdPartyServiceDataSecurityInfoSkin.LinkFontColor) + " !important;}" + Environment.NewLine;


            // Checkbox and radio images follow the aria-checked attribute, so the client only has
            // to toggle that attribute to change the picture.
            strCss += Environment.NewLine + ".web_chkbox[aria-checked=true] tr > td:nth-child(1) > span {background-image: url('"
                          + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("DlCheckboxChecked_darkgrey", AlfaIconType.OriginalImage) + "') !important;}" + Environment.NewLine;
            strCss += Environment.NewLine + ".web_chkbox[aria-checked=false] tr > td:nth-child(1) > span {background-image: url('"
                          + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("DlCheckboxUnchecked_darkgrey", AlfaIconType.OriginalImage) + "') !important;}" + Environment.NewLine;

            strCss += Environment.NewLine + ".web_rdb_row[aria-checked=true] span {background-image: url('"
                            + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("DlRadioCheckedDarkGrey", AlfaIconType.OriginalImage) + "') !important;}" + Environment.NewLine;
            strCss += Environment.NewLine + ".web_rdb_row[aria-checked=false] span {background-image: url('"
                          + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("DlRadioUncheckedDarkGrey", AlfaIconType.OriginalImage) + "') !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".btn-selectall-14 {background-image: url('"
						  + GenericControl.SysGalleryImagePaths.SelectAll + "') !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".btn-unselectall-14 {background-image: url('"
						  + GenericControl.SysGalleryImagePaths.UnselectAll + "') !important;}" + Environment.NewLine;

			strCss += Environment.NewLine + ".btn-ok-14 {background-image: url('"
						+ GenericControl.SysGalleryImagePaths.PopupBtnCloseOk + "') !important;}" + Environment.NewLine;
			strCss += Environment.NewLine + ".btn-cancel-14 {background-image: url('"
						+ GenericControl.SysGalleryImagePaths.PopupBtnCloseCancel+ "') !important;}" + Environment.NewLine;
			
			strCss += Environment.NewLine + ".web_chklbx div.btmpanel {border-top-color:" + ColorTranslator.ToHtml(GuiScheme.ViewControlsSkin.BorderTop.Color) + " !important;}" + Environment.NewLine;			
			strCss += Environment.NewLine + ".dtlstdd div.btmpanel {border-top-color:" + ColorTranslator.ToHtml(GuiScheme.ViewControlsSkin.BorderTop.Color) + " !important;}" + Environment.NewLine;			

            // Row and cell highlight colors for the accessible dataset table, emitted only in
            // accessibility mode.
            if (UseAria)
			{
				strCss += Environment.NewLine + "table.ads_main_table tr.ads_act_row td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsWAIRowActBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsWAIRowActForeColor) + " !important;}" + Environment.NewLine;
				strCss += Environment.NewLine + "table.ads_main_table tr.ads_sel_row td {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsWAIRowSelBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsWAIRowSelForeColor) + " !important;}" + Environment.NewLine;
				strCss += Environment.NewLine + "table.ads_main_table tr.ads_act_row td.ads_act_cell {background-color:" + ColorTranslator.ToHtml(GuiScheme.DsWAICellActBackColor) + " !important; color:" + ColorTranslator.ToHtml(GuiScheme.DsWAICellActForeColor) + " !important;}" + Environment.NewLine;
			}

			AddGSFontStyle("chat_bot_control .cb_feed_div td[ci_bot] table.cb_sel_table td[_opt]", GuiScheme.ChatBotOptStyles.OptionStyle.Style, ref strCss);
			AddGSFontStyle("chat_bot_control .cb_feed_div td[ci_bot] table.cb_sel_table td[_opt]:hover", GuiScheme.ChatBotOptStyles.OptionStyle.MouseOverStyle, ref strCss);
			AddGSFontStyle("chat_bot_control .cb_feed_div td[ci_bot] table.cb_sel_table td[_int]", GuiScheme.ChatBotOptStyles.IntentStyle.Style, ref strCss);
			AddGSFontStyle("chat_bot_control .cb_feed_div td[ci_bot] table.cb_sel_table td[_int]:hover", GuiScheme.ChatBotOptStyles.IntentStyle.MouseOverStyle, ref strCss);

			AddGSFontStyle("guidedNav_control .guidedNav_feed_div td[_int]", GuiScheme.ChatBotOptStyles.IntentStyle.Style, ref strCss);
			AddGSFontStyle("guidedNav_control .guidedNav_feed_div td[_int]:hover", GuiScheme.ChatBotOptStyles.IntentStyle.MouseOverStyle, ref strCss);

			AddGlobalControlStyle(this, "_globalViewCtrl", GuiScheme.ViewControlsSkin, ref strCss);
			AddGlobalControlStyle(this, "_globalPrmBtn", GuiScheme.PrimaryButtonSkin, ref strCss);
			AddGlobalControlStyle(this, "_globalSecBtn", GuiScheme.SecondaryButtonSkin, ref strCss);
			// Limits which properties of the common container skin are written for the calendar
			// container: background, foreground and radius, but no padding or margin.
			AlfaControlStyle style = new AlfaControlStyle();
			style.Set(GuiScheme.CommonContainerSkin,true);
			style.PropUsage.BackColor = true;
			style.PropUsage.ForeColor = true;
			style.PropUsage.BorderRadius = true;
			style.PropUsage.Padding = false;
			style.PropUsage.Margin = false;
			//teams calendar
			AddGlobalControlStyle(this, "teams_clbr_container", style, ref strCss);

            // Cards get the container skin's margin but no background or padding.
            AlfaControlStyle cardStyle = new AlfaControlStyle();
			cardStyle.Set(GuiScheme.CommonContainerSkin,true);
			cardStyle.PropUsage.BackColor = false;
			cardStyle.PropUsage.Padding = false;
			cardStyle.PropUsage.Margin = true;
            AddGlobalControlStyle(this, "cardsview div[_cd][_ucs]", cardStyle, ref strCss);
            AddGlobalControlStyle(this, "download_btn", GuiScheme.PrimaryButtonSkin, ref strCss);
			strCss += Environment.NewLine + ".download_btn span.pic {background-image: url('"
						 + AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("DlFileDownloadWhite", AlfaIconType.OriginalImage) + "') !important;}" + Environment.NewLine;

			// matrix visual selection layout
			AlfaGuiScheme.VisualSelectionLayout layout = GuiScheme.MatrixVisualSelectionLayout;
			string corner_size_str = layout.MarkerWidthAndHeight.ToString(CultureInfo.InvariantCulture);
			strCss +=
				Environment.NewLine +
				".matrix_selector_corner { position: absolute;width: "+ corner_size_str + "px;height: "+ corner_size_str + "px;background-color: " + ColorTranslator.ToHtml(layout.MarkerColor) +
				";opacity: " + layout.Opacity.ToString(CultureInfo.InvariantCulture) + "; }";


			// The third-party widget classes get the same runtime font family as #mainbody.
			strCss += Environment.NewLine + ".dx-theme-generic-typography, .dx-theme-generic-typography input, .dx-theme-generic-typography textarea, .dx-widget, .dx-widget input, .dx-widget textarea, .dx-field, .dx-field input, .dx-field textarea, .dx-overlay-wrapper, .dx-overlay-wrapper input, .dx-overlay-wrapper textarea, .dx-menu-base, .dx-menu-base input, .dx-menu-base textarea, .dx-datagrid-column-chooser input, .dx-datagrid-column-chooser textarea, .dx-treelist-column-chooser, .dx-treelist-column-chooser input, .dx-treelist-column-chooser textarea, .dx-pivotgrid .dx-ie .dx-pivotgrid-fields-area input, .dx-pivotgrid .dx-ie .dx-pivotgrid-fields-area, .dx-pivotgrid .dx-ie .dx-pivotgrid-fields-area textarea" + Environment.NewLine +
				"{ font-family: " + GuiScheme.GetFontFamilyStyleString(AlfaRunTimeEnv.ModelSource.Alias.ServerOptions.AllowRuntimeFonts)+ "; }";
			
			strCss += Environment.NewLine + ".dx-htmleditor.dx-htmleditor-outlined"+" {" +Environment.NewLine+
				"border-radius: 0px;" + Environment.NewLine +"}"+ Environment.NewLine;

			// The outlined HTML editor shows its active or focused state with the same border
			// width, style and color as the other focus rules.
			strCss += Environment.NewLine + ".dx-htmleditor.dx-htmleditor-outlined.dx-state-active, .dx-htmleditor.dx-htmleditor-outlined.dx-state-focused" + " {" + Environment.NewLine +
			" border: " + GuiScheme.FocusOutlineWidth.ToString(CultureInfo.InvariantCulture)
							   + "px "
							   + GuiScheme.FocusOutlineStyle.ToString().ToLowerInvariant()
							   + " " + ColorTranslator.ToHtml(GuiScheme.FocusOutlineColor) + " !important;}" + Environment.NewLine + "}" + Environment.NewLine;

			// The finished CSS is wrapped as literal text inside a <style> control.
			GenericControl style1Control = new GenericControl(this, "style");
			var lc = new LiteralControl(strCss);
			style1Control.Controls.Add(lc);
			return style1Control;
		}
		
		/// <summary>
		/// Appends ".name {color:...", then one declaration for each CharStyle flag that is set
		/// (uppercase, italic, underline, bold), then a closing brace. Flags combine, so
		/// Bold|Italic adds both declarations. No font size or family is written.
		/// </summary>
		private void AddGSFontStyle(string aClassName, QuanoLix.AlfaGuiScheme.GSFontStyle aStyle, ref string aStr)
		{
			aStr += Environment.NewLine + "." + aClassName + " {color:" + ColorTranslator.ToHtml(aStyle.Color) + " !important;";
			if (aStyle.Style.HasFlag(QuanoLix.AlfaGuiScheme.GSFontStyle.CharStyle.Uppercase))
				aStr += " text-transform:uppercase !important;";
			if (aStyle.Style.HasFlag(QuanoLix.AlfaGuiScheme.GSFontStyle.CharStyle.Italic))
				aStr += " font-style: italic !important;";
			if (aStyle.Style.HasFlag(QuanoLix.AlfaGuiScheme.GSFontStyle.CharStyle.Underline))
				aStr += " text-decoration: underline !important;";

			if (aStyle.Style.HasFlag(QuanoLix.AlfaGuiScheme.GSFontStyle.CharStyle.Bold))
				aStr += " font-weight: bold !important;";
			aStr += Environment.NewLine + "}" + Environment.NewLine;
		}

		/// <summary>
		/// Background (which also removes any background image), foreground and radius are written
		/// only when their PropUsage flag is set. All four borders are always written. Margin is
		/// written only when flagged, with left and right swapped under RTL. A non-empty box shadow
		/// has its x offset negated under RTL, so an XOffset of 3 becomes -3px.
		/// </summary>
		private static void AddGlobalControlStyle(ContentProvider anOwner, string aClassName, AlfaControlStyle aStyle, ref string aStr)
		{
			aStr += Environment.NewLine + "." + aClassName + " {" + Environment.NewLine;
			if (aStyle.PropUsage.BackColor)
			{
				aStr += "background-color: " + ColorTranslator.ToHtml(aStyle.BgColor) + " !important;" + Environment.NewLine;
				aStr += "background-image: none !important;" + Environment.NewLine;
			}
			if (aStyle.PropUsage.ForeColor)
				aStr += "color: " + ColorTranslator.ToHtml(aStyle.ForeColor) + " !important;" + Environment.NewLine;
			if (aStyle.PropUsage.BorderRadius)
                aStr += "border-radius: " + aStyle.BorderRadius.ToString(CultureInfo.InvariantCulture) + "px !important;" + Environment.NewLine;
			AddBorderRule("border-left", aStyle.BorderLeft, ref aStr);
			AddBorderRule("border-top", aStyle.BorderTop, ref aStr);
			AddBorderRule("border-right", aStyle.BorderRight, ref aStr);
			AddBorderRule("border-bottom", aStyle.BorderBottom, ref aStr);

            if (aStyle.PropUsage.Margin)
            {
				AlfaPadding m = aStyle.Margin;
				aStr += "Margin:" + m.Top.ToString(CultureInfo.InvariantCulture) + "px "
					+ (anOwner.IsRTL ? m.Left : m.Right).ToString(CultureInfo.InvariantCulture) + "px "
					+ m.Bottom.ToString(CultureInfo.InvariantCulture) + "px "					
					+ (anOwner.IsRTL ?  m.Right : m.Left).ToString(CultureInfo.InvariantCulture) + "px !important;" + Environment.NewLine;
            }

            if(!aStyle.BoxShadow.IsEmpty)
            {
				BoxShadow bs = aStyle.BoxShadow;
				int xOffset = bs.XOffset * (anOwner.IsRTL ? -1 : 1);
				aStr += "box-shadow: " + xOffset.ToString(CultureInfo.InvariantCulture) + "px "+ bs.YOffset.ToString(CultureInfo.InvariantCulture) + "px "+ bs.BlurRadius.ToString(CultureInfo.InvariantCulture) + "px " + bs.Spread.ToString(CultureInfo.InvariantCulture) + "px "+ColorTranslator.ToHtml(bs.Color)+ " !important" + Environment.NewLine;
			}

			aStr += "}" + Environment.NewLine;
		}

		/// <summary>
		/// Always a solid border. For example, width 1 and an RGB 200,200,200 color give
		/// "border-left: solid 1px #C8C8C8 !important;".
		/// </summary>
		private static void AddBorderRule(string aRuleName, AlfaBorderStyle aBorderStyle, ref string aStr)
		{
			aStr += aRuleName + ": solid " + aBorderStyle.Border.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(aBorderStyle.Color) + " !important;" + Environment.NewLine;
		}
		/// <summary>
		/// Writes one set of rules per window skin, scoped by [skin_name=WinClass]: container,
		/// header, slide-in tab and notch button. With the classic caption style, slide-in tabs get
		/// a white background and a 4px colored edge on the leading side (left, or right under
		/// RTL). Otherwise the fly-in color fills the tab.
		/// </summary>
		private string GetPopupSkinCss(ContentProvider anOwner)
		{
			string s = "";

			var skins= GuiScheme.GetAllWinSkins();
			for (int i = 0; i < skins.Count; i++)
			{
				AlfaGuiScheme.AutomatedHelpWindowSkin skin = skins[i];
				string skinName = "[skin_name=" + skin.WinClass.ToString() + "]";
				
				s += Environment.NewLine + ".aut_popup_win_cont" + skinName + " {background-color:" + ColorTranslator.ToHtml(skin.WindowBackColor) + " !important;border-color:" + ColorTranslator.ToHtml(skin.BorderColor) + " !important;border-width:" + skin.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px;}" + Environment.NewLine;
				s += Environment.NewLine + ".aut_popup_win_cont" + skinName + " > div[hdr] {color:" + ColorTranslator.ToHtml(skin.CaptionForeColor) + " !important;background-color:" + ColorTranslator.ToHtml(skin.CaptionBackColor) + " !important;border-bottom-color:" + ColorTranslator.ToHtml(skin.BorderColor) + " !important;}" + Environment.NewLine;
				if(anOwner.GuiScheme.WinCaptStyles.SecWin == AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle.ClassicWindowCaption)
				{
					s += Environment.NewLine + ".slide_in_tab" + skinName + " {background-color:white !important;color:" + ColorTranslator.ToHtml(skin.CaptionForeColor) + " !important;border-color:" + ColorTranslator.ToHtml(skin.BorderColor) + ";border-width:" + skin.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px;border-" + (anOwner.IsRTL ? "right" : "left") + "-color:" + ColorTranslator.ToHtml(skin.FlyInBackColor) + " !important;border-" + (anOwner.IsRTL ? "right" : "left") + "-width:4px !important;}" + Environment.NewLine;
				}
				else
				{
					s += Environment.NewLine + ".slide_in_tab" + skinName + " {background-color:" + ColorTranslator.ToHtml(skin.FlyInBackColor) + " !important;color:" + ColorTranslator.ToHtml(skin.CaptionForeColor) + " !important;border-color:" + ColorTranslator.ToHtml(skin.BorderColor) + " !important;border-width:" + skin.BorderWidth.ToString(CultureInfo.InvariantCulture) + "px;}" + Environment.NewLine;
				}
				s += Environment.NewLine + ".slide_in_notch_btn" + skinName + " {background-color:" + ColorTranslator.ToHtml(skin.NotchTabBackColor) + " !important; border-color:" + ColorTranslator.ToHtml(skin.NotchTabBackColor) + " !important;}" + Environment.NewLine;
			}

			return s;
		}
		/// <summary>
		/// Under RTL the value must have four space-separated parts; fewer makes the array indexing
		/// throw IndexOutOfRangeException. Left to right the value is used as given.
		/// </summary>
		private string PaddingRule(string aClassName, string aValue)
		{
			if (IsRTL)
			{
				var arr = aValue.Split(' ');
				// in rtl Top Right pading is actually left right
				aValue = arr[0] + " " + arr[3] + " " + arr[2] + " " + arr[1];
			}
			return Environment.NewLine + aClassName + " {padding:" + aValue + ";}" + Environment.NewLine;
		}
		/// <summary>
		/// Same swap as PaddingRule: under RTL, "0px 4px 4px 0px" becomes "0px 0px 4px 4px".
		/// </summary>
		private string MarginRule(string aClassName, string aValue)
		{
			if (IsRTL)
			{
				var arr = aValue.Split(' ');
				// in rtl Top Right pading is actually left right
				aValue = arr[0] + " " + arr[3] + " " + arr[2] + " " + arr[1];
			}

			return Environment.NewLine + aClassName + " {margin:" + aValue + ";}" + Environment.NewLine;
		}
		/// <summary>
		/// The value must be a comma-separated pair, "leading,trailing"; without a comma, arr[1]
		/// throws IndexOutOfRangeException.
		/// </summary>
		private string PosRule(string aClassName, string aValue)
		{
			var arr = aValue.Split(',');
			// in rtl Top Right pading is actually left right

			string firstRule = (IsRTL ? "right" : "left") + ":" + arr[0];
			string secondRule = (IsRTL ? "left" : "right") + ":" + arr[1];

			return Environment.NewLine + aClassName + " {" + firstRule + ";" + secondRule + ";}" + Environment.NewLine;
		}
		/// <summary>
		/// The single-side helpers below write the logical side: "left" means the leading edge.
		/// </summary>
		private string TextAlignLeftRule(string aClassName)
		{
			return Environment.NewLine + aClassName + " {text-align:" + (IsRTL ? "right" : "left") + " !important;}" + Environment.NewLine;
		}
		/// <summary>
		/// For example, ('.x', '5px') gives ".x {margin-left:5px;}" left to right and ".x
		/// {margin-right:5px;}" right to left.
		/// </summary>
		private string MarginLeftRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {margin-" + (IsRTL ? "right" : "left") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string MarginRightRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {margin-" + (IsRTL ? "left" : "right") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string PaddingLeftRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {padding-" + (IsRTL ? "right" : "left") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string PaddingRightRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {padding-" + (IsRTL ? "left" : "right") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string PosLeftRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {" + (IsRTL ? "right" : "left") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string PosRightRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {" + (IsRTL ? "left" : "right") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string BorderLeftRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {border-" + (IsRTL ? "right" : "left") + ":" + aValue + ";}" + Environment.NewLine;
		}
		private string BorderRightRule(string aClassName, string aValue)
		{
			return Environment.NewLine + aClassName + " {border-" + (IsRTL ? "left" : "right") + ":" + aValue + ";}" + Environment.NewLine;
		}
		#endregion

		#region --------------------------------------------------
		/// <summary>
		/// True when the response must show a form instead of content: either CheckLoginRequired
		/// built the login form, or the user is in but the model source still needs the usage terms
		/// to be acknowledged, in which case that form is built here.
		/// </summary>
		public virtual bool LoginRequired(AppBookMark bm)
		{
			bool bRes = CheckLoginRequired(bm);
			if (!bRes && App.ModelSource.NeedsUsageTermsAknowledgement)
			{
				bRes = true;
				CreateUsageTermsAknowledgementForm();
			}
			return bRes; 
		}
		/// <summary>
		/// Decides sign-in for this request. The return value means "login form shown". bRes is set
		/// only on the paths where an existing login, a visitor or a performance test is kept, and
		/// the finally block then checks the request IP against the session. Order: logged-in user
		/// without a pending password change; visitor without a bookmark on a standard client;
		/// bookmark naming a user; single sign-on alias; else the login form, unless a visitor
		/// bookmark allows a visitor login.
		/// </summary>
		private bool CheckLoginRequired(AppBookMark bm)
		{
			bool bRes = false;
			try
			{
				string s = args.GetAttribute("url");
				// When the url carries the session-expired marker added by HandleSessionExpired, a
				// script is queued to remove it from the client URL.
				bool bSessionExpired = ControlRenderingHelper.HasSessionExpiredUrlParam(s);
				if (bSessionExpired)
					ControlRenderingHelper.AddRemoveSessionExpiredUrlParamScrip(this, s);
				if (null != bm)
					subSession.Session["external_access"] = bm;

				if (!String.IsNullOrEmpty(subSession.UserName) && !App.ModelSource.User.ChangePassword)
				{
					bRes = true;
					return false;
				}
				if (bm == null && subSession.LoginInfo.IsVisitor && this.App.AppClientType == AppClientType.Standard)
				{
					bRes = true;
					return false;
				}
				bool bAuthSingleSignOn = true;
				AlfaMSAlias alias = App.ModelSource.Alias;
				// A new login info for the current alias with an empty user and password. It is
				// marked as expand when the app's client type is Expand, and carries the caller's
				// IP address.
				AlfaLoginInfo loginInfo = new AlfaLoginInfo(alias, "", "") { IsExpand = (this.App.AppClientType == AppClientType.Expand) };
				loginInfo.LoginIp = ResponseHelper.GetUserIPAddress(context);
				if (null != bm)
				{
					loginInfo.IsVisitor = bm.IsVisitor();
					bAuthSingleSignOn = !loginInfo.IsVisitor;
					if (!String.IsNullOrEmpty(bm.UserName))
					{
						loginInfo.Username = bm.UserName;
						loginInfo.IsVisitor = false;
						try
						{
							subSession.LoginUser(loginInfo);
							return false;
						}
						catch
						{
							if (subSession.ContainsKey("IsPerformanceTest"))
							{
								bRes = true;
								return false;
							}
							CreateLoginForm();
							return true;
						}
					}
				}
				// Logs in from the credentials of the request context, then has
				// RequestSecurityHelper adjust the session's recorded request address for single
				// sign-on.
				if (alias.SingleSignOn && !loginInfo.IsVisitor)
				{
					//try to login the user from IIS cridentials
					loginInfo.CheckCredentialsParameter = context;
					subSession.LoginUser(loginInfo);

					/*!!!! Request address must be equal to login ip address !!!*/
					RequestSecurityHelper.ChangeSsoRequestAddress(context, Session);
					return false;
				}
				if (bAuthSingleSignOn)
				{
					CreateLoginForm();
					return true;
				}
				subSession.LoginUser(loginInfo);  //try to login as visitor (Not SSO config)
				return false;
			}
			finally
			{
				if (bRes)
				{
					//perform ip address validation
					RequestSecurityHelper.CheckRequestAddress(context, session);
				}
			}

		}

		/// <summary>
		/// Signs in from a design-test operation once: a subsession that already has a user and a
		/// design guide returns at once. ContextArgs must be a registered design GUID. It is
		/// removed from the registry after login and kept on the subsession, so the same link fails
		/// on a second use. Password checking is off and the password-change flag is cleared.
		/// </summary>
		public void LoginUserForDesignTest(AlfaHtmlOperation anOper)
		{
			if (!string.IsNullOrEmpty(subSession.UserName) && !string.IsNullOrEmpty(subSession.DesignGuide))
			{
				return;
			}

			String s = anOper.ContextArgs;
			if (String.IsNullOrWhiteSpace(s))
				throw new AlfaException(AlfaCore.Tr.Translate("Your design page is not valid. Please return to Briritor Expand to open the design page again."));

			if (!AlfaWebApplication.IsDesignGuidRegistered(s))
				throw new AlfaException(AlfaCore.Tr.Translate("Your design page is no longer valid. Please return to Briritor Expand to open the design page again."));

			var smi = new AlfaLoginInfo();
			smi.IsCheckPassword = false;
			smi.Username = anOper.UserName;
			smi.Profile = anOper.UserProfile;
			smi.IsDesignTest = true;

			subSession.LoginUser(smi);

			AlfaWebApplication.RemoveDesignGuide(s);
			subSession.DesignGuide = s;
			App.ModelSource.User.ChangePassword = false;

			if(!String.IsNullOrWhiteSpace(anOper.Locale ))
			{
				var culture = new CultureInfo(anOper.Locale);
				App.ModelSource.SetMMCulture(culture.LCID);
				App.ModelSource.SetDataCulture(culture.LCID);
				smi.Locale = anOper.Locale;
			}
		}
		protected virtual void CreateMainToolBar(GenericControl aParent, bool bAddButtons)
		{
			var tlb = MainToolbar.CreateMainToolbar(this, bAddButtons);
			aParent.Controls.Add(tlb);
		}

		/// <summary>
		/// Events of type None are dropped. Navigate and CloseMDEView events set HideShield to
		/// false, and closing an MDE view also turns off EnsureFocus.
		/// </summary>
		public virtual void PutEventIntoResponce(PresentationEvent ev)
		{
			if (ev.Type == PresentationEventType.None)
				return;
			ContentObject co = new ContentObject(ev);
			contentObjects.Add(co);
			if (ev.SubType == ButtonOperation.Navigate || ev.Type == PresentationEventType.CloseMDEView)
				co.HideShield = false;
			if(ev.Type == PresentationEventType.CloseMDEView)
				co.EnsureFocus = false;

		}
		/// <summary>
		/// Resets the event to None, so a later PutEventIntoResponce with it writes nothing.
		/// </summary>
		protected void ClearEvent(PresentationEvent ev)
		{
			ev.Type = PresentationEventType.None;
			ev.SubType = ButtonOperation.None;
			ev.ActionInfo = null;
			ev.ClearXmlDocument();
		}
		/// <summary>
		/// Never returns. Stores a return URL with the session-expired marker added, then throws
		/// AlfaLoginException WEB_SESSION_EXPIRED with the expire logo. CheckLoginRequired later
		/// sees the marker and queues its removal.
		/// </summary>
		protected virtual void HandleSessionExpired()
		{
			subSession.LastSuccessUrl = ControlRenderingHelper.AddSessionExpiredUrlParam(pageUrl);
			string sMsg = Tr.Translate("Your session has expired. The Briritor Web Application will be automatically restarted.");
			
			AlfaLoginException ex = new AlfaLoginException(AlfaError.WEB_SESSION_EXPIRED, sMsg, "");
			ex.SessionExpireLogoFileName = this.SubSession.ModelSource.GuiScheme.ExpireLogoRuntimeFileName;
			throw ex;
		}

		/// <summary>
		/// When the subsession's main model source is out of date, the application's current one is
		/// put in under the global lock and the guide-page menu is rebuilt. True tells callers the
		/// metamodel was reloaded, for example so they can call ShowMMRereadWarning.
		/// </summary>
		protected bool EnsureMetamodel()
		{
			bool bReloaded = false;
			if (!subSession.IsMainSourceOk())
			{
				lock (AlfaWebApplication.LockObject)
				{
					subSession.ReplaceMainModelSource(AlfaWebApplication.MainMS);
					App.CreateGudePageMenuFromProfile();
					bReloaded = true;
				}
			}
			return bReloaded;
		}
		protected void ShowMMRereadWarning()
		{
			string s = "";
			s = Tr.Translate("The meta-model has been re-read. Your page will be reloaded.");
			Reload(s);
		}

		/// <summary>
		/// A call with no arguments binds to this overload, because C# prefers a candidate that
		/// needs no optional parameters.
		/// </summary>
		public void Reload()
			=> Reload(string.Empty);

		/// <summary>
		/// Queues a client script that shows the message and reloads the page. An empty message
		/// calls ShowMessageAndReload with no argument.
		/// </summary>
		public ContentObject Reload(string msg="")
		{
			ContentObject contentObj;
			if (!string.IsNullOrEmpty(msg))
				contentObj = AddContentObject("", null, "ShowMessageAndReload(\"" + msg + "\");");
			else
				contentObj = AddContentObject("", null, "ShowMessageAndReload();");

			return contentObj;
		}

		/// <summary>
		/// Applies password and profile changes recorded for this web session. Old entries are
		/// purged using the session timeout first, and nothing more happens without a current user.
		/// Then every subsession of every web user session is checked. Any error inside is logged
		/// at debug level and not raised again.
		/// </summary>
		public virtual void CheckWidespreadChanges()
		{
			int iWcCount = 0;

			try
			{
				AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangesCollection.RemoveOldEntries(Session.Timeout);

				if (ModelSource.User == null)
					return;

				var arChanges = AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangesCollection.FindWidespreadChangesBySessionId(session.SessionID);
				if (null != arChanges && arChanges.Count > 0)  //check for widespread changes by this subsession
				{
					iWcCount = arChanges.Count;
					String s = ModelSource.User.Name;
					String webSessionId = ModelSource.WebSessionID;

					bool bLogoutCurrentSession = false;

					List<SubSession> arSubSessionsToLogout = new List<SubSession>();
					List<SubSession> arSubSessionsToDispose = new List<SubSession>();

					//Find all user subsessions and logout the user
					//Try the current subsession at the end

					foreach (Code.AlfaWebUserSession sess in Global.WebUserSessions)
					{
						SubSessionManager mgr = SubSessionManager.GetFromSession(sess.Session);
						// Per manager: subsessions are only collected while its subsessions are
						// enumerated; logout of the current user's subsessions and all disposals
						// happen after the enumeration has finished.
						if (mgr.SubSessions.Count > 0)
						{
							arSubSessionsToLogout.Clear();
							arSubSessionsToDispose.Clear();
							var it = mgr.SubSessions.GetEnumerator();
							while (it.MoveNext())
							{
								try
								{
									var ss = it.Value as SubSession;
									// Subsessions without a logged-in user or without a profile
									// are never affected.
									if (!ss.IsUserLoggedIn())
									{
										continue;
									}
									if (String.IsNullOrEmpty(ss.LoginInfo.Profile))
									{
										continue;
									}
									var userName = ss.ModelSource.User.Name;
									// Any password change for this subsession's user logs it out
									// and queues it for disposal.
									var listPassChanges = arChanges.FindAll( p => { var wp = p as AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangeUserPassword; return (wp != null && wp.UserName == userName); });
									if (listPassChanges != null && listPassChanges.Count > 0)
									{
										for (int i = 0; i < listPassChanges.Count; i++)
										{
											var wcp = listPassChanges[i] as AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangeUserPassword;

											ss.LogoutUser(true);
											arSubSessionsToDispose.Add(ss);
										}
									}
									// A profile change applies when it names this user or has an
									// empty user reference (so it concerns every user), and when
									// the subsession holds that profile reference. The first match
									// ends the loop.
									var listProfileChanges = arChanges.FindAll( p => { var wp = p as AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangeUserProfile; return ( wp != null && (wp.UserName == userName || AlfaReference.IsNullOrEmpty(wp.UserRef)));});
									if (listProfileChanges != null && listProfileChanges.Count > 0)
									{
										for (int i = 0; i < listProfileChanges.Count; i++)
										{
											var wc = listProfileChanges[i] as AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangeUserProfile;
											if (ss.LoginInfo.ProfileRefs.Contains(wc.ProfileRef))
											{
												// The current user's own subsession is recognized by
												// the same user name and the same web session id.
												// Its logout is put off until the scan of this
												// manager is done.
												if (userName == s && webSessionId == ss.Session.SessionID)
												{
													bLogoutCurrentSession = true;
													arSubSessionsToLogout.Add(ss);
												}
												else
												{
													ss.LogoutUser(true);
													arSubSessionsToDispose.Add(ss);
												}
												break;
											}
										}									
									}
								}
								catch (Exception ex)
								{
									LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
								}
							}

							if (bLogoutCurrentSession)
							{
								foreach (SubSession ss in arSubSessionsToLogout)
								{
									if (ss != null)
									{
										ss.LogoutUser(true);
										arSubSessionsToDispose.Add(ss);
									}
								}
							}
							
							foreach (SubSession ss in arSubSessionsToDispose)
							{
								mgr.DisposeSubSession(ss);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}

			//Remove widespread changes for this session
			if (iWcCount > 0)
				AlfaCore.Infrastructure.WidspreadChanges.WidespreadChangesCollection.RemoveFromWidespreadChangesBySessionId(session.SessionID);						
		}

		/// <summary>
		/// Never returns. If other subsessions remain, only this one is disposed and the client
		/// gets WEB_SESSION_EXPIRED. If it is the last one, or no manager exists, WEB_KILL_SESSION
		/// ends the whole session. The expire logo is set only when a manager exists.
		/// </summary>
		protected virtual void HandleKillSession()
		{
			subSession.LastSuccessUrl = pageUrl;
			SubSessionManager mgr = SubSessionManager.GetFromSession(Session);
			AlfaError ae = AlfaError.UNKNOWN_ERROR;
			string logoFileName = "";

			if (null != mgr)
			{
				logoFileName = this.SubSession.ModelSource.GuiScheme.ExpireLogoRuntimeFileName;
				if (mgr.SubSessions.Count > 1)
				{
					ae = AlfaError.WEB_SESSION_EXPIRED;
					if (null != subSession)
						mgr.DisposeSubSession(subSession);
				}
				else
				{
					ae = AlfaError.WEB_KILL_SESSION;
				}
			}
			else
			{
				ae = AlfaError.WEB_KILL_SESSION;
			}
			AlfaLoginException ex = new AlfaLoginException(ae, "", "");
			ex.SessionExpireLogoFileName = logoFileName;
			throw ex;
		}
		/// <summary>
		/// Virtual so a derived provider can send FlushContent's XML somewhere other than the
		/// response stream.
		/// </summary>
		protected virtual Stream GetContentOutputStream()
		{
			return context.ResponseOutputStream;
		}
		/// <summary>
		/// Full-size page root with the login control stretched to all four edges. It is added as
		/// the body content with the slide-in toolbar allowed, then the user-dependent styles and
		/// scripts are queued.
		/// </summary>
		public virtual void CreateLoginForm()
		{
			var pageRoot = CreatePageRootDiv();
			pageRoot.Style["width"] = "100%";
			pageRoot.Style["height"] = "100%";
			LoginControl lc = new LoginControl(this, "div");
			lc.Style["left"] = "0px";
			lc.Style["top"] = "0px";
			lc.Style["right"] = "0px";
			lc.Style["bottom"] = "0px";

			lc.CreateContent();
			pageRoot.Controls.Add(lc);

			AddRootDiv(pageRoot, true);

			AddUserDependentInfo();
		}
		/// <summary>
		/// Page root absolutely positioned over the whole window with the usage-terms control,
		/// added without the slide-in toolbar.
		/// </summary>
		public virtual void CreateUsageTermsAknowledgementForm()
		{
			var pageRoot = CreatePageRootDiv();
			pageRoot.Style["position"] = "absolute";
			pageRoot.Style["left"] = "0px";
			pageRoot.Style["top"] = "0px";
			pageRoot.Style["right"] = "0px";
			pageRoot.Style["bottom"] = "0px";

			UsageTermsAknowledgementControl uac = new UsageTermsAknowledgementControl(this);
			uac.CreateContent(true);
			pageRoot.Controls.Add(uac);

			AddRootDiv(pageRoot,false);

			AddUserDependentInfo();
		}
		/// <summary>
		/// Builds the same layout and control as the usage-terms form, again without the slide-in
		/// toolbar.
		/// </summary>
		public virtual void CreateLicenseWarningForm(String aMessage)
		{
			var pageRoot = CreatePageRootDiv();
			pageRoot.Style["position"] = "absolute";
			pageRoot.Style["left"] = "0px";
			pageRoot.Style["top"] = "0px";
			pageRoot.Style["right"] = "0px";
			pageRoot.Style["bottom"] = "0px";

			UsageTermsAknowledgementControl uac = new UsageTermsAknowledgementControl(this);
			uac.CreateContent(true);
			pageRoot.Controls.Add(uac);

			AddRootDiv(pageRoot,false);

			AddUserDependentInfo();
		}
		/// <summary>
		/// Writes the queue in a fixed kind order: CSS 10, HTML control 20, JSON 30, event 40,
		/// script 50, other 60. Styles and markup therefore come before the scripts in the XML. An
		/// object is ranked by the first kind it matches, so one with both a control and a script
		/// ranks 20. OrderBy is stable, so insertion order holds within a rank.
		/// </summary>
		public virtual void FlushContent(WebXmlObject aXml)
		{
			var orderedContent = contentObjects.OrderBy(co => {
				if (!String.IsNullOrEmpty(co.Css))
					return 10;
				else if (co.HmlControl != null)
					return 20;
				else if (!String.IsNullOrEmpty(co.Json))
					return 30;
				else if (co.Event != null)
					return 40;
				else if (!String.IsNullOrEmpty(co.Script))
					return 50;
				return 60;
			});
			foreach (ContentObject coObj in orderedContent)
			{
				coObj.CreateXml(aXml);
			}
			// The countdown script follows all queued objects and is left out for polls. With no
			// model source or user, GetStartSessionCountdownScript uses a 60 s countdown.
			ContentObject startSessionCountdownScript = null;
			if (!bPollingRequest)
			{
				startSessionCountdownScript = new ContentObject();
				startSessionCountdownScript.Script = GetStartSessionCountdownScript(App?.ModelSource, session);
				startSessionCountdownScript.CreateXml(aXml);
			}
			// ExecutePendingEvent is written last. HideShield is the inverse of
			// DisableInteraction, so an action that disables interaction keeps the shield up.
			if (PresentationManager.PendingEvent != null)
			{
				ContentObject coObj = new ContentObject();
				coObj.Script = "ExecutePendingEvent();";
				PrideRen.AlfaActionInfo ai = PresentationManager.PendingEvent.ActionInfo;
				if (ai != null)
				{
					coObj.HideShield = !ai.DisableInteraction;
				}
				coObj.CreateXml(aXml);
			}
			// The queue is emptied only after Save returns; if saving throws, the objects stay
			// queued.
			aXml.Save(GetContentOutputStream());
			contentObjects.Clear();
		}

		/// <summary>
		/// Looks the id up only among the objects that the current presentation object's
		/// GetChildObjects supplies, so senders outside the current object are not found.
		/// </summary>
		public IPresentationObject FindSenderByID(string anId)
		{
			PrideRen.IPresentationObject po = PresentationManager.GetCurrentPresentationObject();
			PrideRen.PresentationObjectArray arObjs = new PrideRen.PresentationObjectArray(100);
			po.GetChildObjects(arObjs);
			return arObjs.FindByID(anId);
		}
		/// <summary>
		/// Queues the client hook that tells the performance manager the page is complete, only for
		/// subsessions marked as performance tests.
		/// </summary>
		protected void AddPerformanceTestScript()
		{
			if (subSession.ContainsKey("IsPerformanceTest"))
			{
				string script = "PerformanceManager_OnPageComplete();";
				AddContentObject("", null, script);
			}
		}
		#endregion
		#region ---------------- Utility functions -------------------
		/// <summary>
		/// The id page_root is fixed, so each of the form builders produces an element with the
		/// same id.
		/// </summary>
		protected GenericControl CreatePageRootDiv()
		{
			GenericControl crPageRootDiv = new GenericControl(this, "div");
			crPageRootDiv.ID = "page_root";
			return crPageRootDiv;
		}
		/// <summary>
		/// Inserted into the page body by its id. The slide-in toolbar is added only when asked for
		/// and the scheme does not hide it.
		/// </summary>
		protected void AddRootDiv(GenericControl aRoot, bool bAddSlideIn = true)
		{
			AddContentObject(HtmlPage.BodyId, aRoot, "");

			if(bAddSlideIn && GuiScheme.SlideInMode != SlideInToolbarMode.NotShown)
				MainSlideInToolbarControl.Create(this);
		}

		/// <summary>
		/// Takes the current view's caption and adds "/subcaption" except for workflow views, so
		/// "Orders" and "Open" give "Orders/Open". Guide pages and splash screens get database info
		/// added.
		/// </summary>
		protected virtual void CreatePageTitle(AlfaView aView)
		{
			string captionStr = "";
			if (App.CurrentView != null)
			{
				captionStr = (App.CurrentView as AlfaPresentationObject).Caption;
				if (App.CurrentView.ViewType != AlfaViewType.Workflow && !string.IsNullOrEmpty(App.CurrentView.SubCaption))
					captionStr += "/" + App.CurrentView.SubCaption;

				// Remove unwanted control chars from text, e.g. when echoing back a malevolent URL
				captionStr = captionStr.Replace("\r", "");
				captionStr = captionStr.Replace("\n", "");
				captionStr = captionStr.Replace("\"", "");
				// The caption is placed inside a double-quoted JavaScript string, so quotes are
				// removed and backslashes doubled before it is embedded.
				captionStr = captionStr.Replace("\\", "\\\\");

				if (App.CurrentView.IsGuidePageView || AlfaPresentationSplashScreenBuilder.IsSplashScreenView((App.CurrentView as AlfaPresentationObject).Name))
					captionStr = AlfaPresentationApp.AddDbInfoToPageTitle(App.ModelSource, captionStr);
			}

			// Invalid XML characters are stripped because the script text is written into the XML
			// response.
			AddContentObject("", null, String.Format("document.title = \"{0}\";", captionStr.CleanInvalidXmlChars()));
		}

		/// <summary>
		/// Shows a modal message form with only an OK button; ShowWarning below does the same with
		/// the warning type.
		/// </summary>
		public void ShowError(string anError)
		{
			EventMessage msg = new EventMessage(anError, MessageType.Error, MessageBoxButtons.OK);
			MessageForm.Create(this, msg, null);
		}
		public void ShowWarning(string aMesssage)
		{
			EventMessage msg = new EventMessage(aMesssage, MessageType.Warning, MessageBoxButtons.OK);
			MessageForm.Create(this, msg, null);
		}
		
		public void AddSaveLastFocusedScript()
		{
		}
		public void AddRestoreLastFocusedScript()
		{
		}
		protected void SetMobileAppClienFlags()
		{
			MobileApplicationHelper.SetMobileAppClienFlags(this, session);
		}

		/// <summary>
		/// Adds one hidden description div for each control kind under rootElement, using the IDs
		/// from AriaControlDescriptionIds and translated keyboard help. Calling it twice on the
		/// same root would create duplicate element IDs, so it belongs once per page.
		/// </summary>
		public static void AddAriaControlDescriptions(GenericControl rootElement)
		{
			AddAriaDescription(rootElement, Tr.Translate("Press CTRL + A to select all items. Press CTRL + D to deselect all items."), AriaControlDescriptionIds.CheckedListBox);
			AddAriaDescription(rootElement, Tr.Translate("When expanded, press CTRL + A to select all items, CTRL + D to deselect all items, Enter to commit changes, and the Escape key to discard changes."), AriaControlDescriptionIds.ComboboxMultisel);
			AddAriaDescription(rootElement, Tr.Translate("Edit search. Press CTRL+S to open selector dialog. Press CTRL+D to clear the value."), AriaControlDescriptionIds.EditSearch);
			AddAriaDescription(rootElement, Tr.Translate("Color input. Type in color value."), AriaControlDescriptionIds.ColorPicker);
			AddAriaDescription(rootElement, Tr.Translate("Date input. Type in the date."), AriaControlDescriptionIds.DatePicker);
		}

		/// <summary>
		/// The class ariadescrdiv marks the div as a description holder; its text is the translated
		/// help.
		/// </summary>
		private static void AddAriaDescription(GenericControl rootElement, string aDescription, string descrId)
		{
			var descrDiv = rootElement.CreateControl("div");
			descrDiv.ID = descrId;
			descrDiv.AddClass("ariadescrdiv");
			descrDiv.InnerText = aDescription;
		}
		/// <summary>
		/// Queues one-time client setup: the access-key handler with a translated ARIA label and
		/// description, the attribute name used for inplace edit sources, the CSS classes the popup
		/// stack ignores on mouse down, the popup stack's base z-index of 22500, and the help path
		/// of the current model source.
		/// </summary>
		protected void AddGlobalInitScript()
		{
			AddContentObject("", null, "window._acckh = new AccessKeyHandler();" +
				"window._acckh.arialabel=\""+Tr.Translate("Application block view.")+"\";" +
				"window._acckh.ariadescr=\""+Tr.Translate("Press TAB key to navigate to the next block. Press ENTER to navigate to the element below the block.")+"\";");
			AddContentObject("", null, "window.wu.InplaceEditSourceAttrName = \"src\";");
			AddContentObject("", null, "_popupStack.AddIgnoreMouseDownClass(\"_messageFormClass\");");
			AddContentObject("", null, "_popupStack.AddIgnoreMouseDownClass(\"ddmenu_dd\");");
			AddContentObject("", null, "_popupStack.AddIgnoreMouseDownClass(\"dtlstdd\");");
			AddContentObject("", null, "_popupStack.AddIgnoreMouseDownClass(\"popup_shield\");");
			AddContentObject("", null, "_popupStack.zIndex = " + 22500.ToString(CultureInfo.InvariantCulture) + ";");
			String s = "window.helpPath = \"" + AlfaHelpManager.GetHelpPath(App.ModelSource, false) + "\"";
			AddContentObject("", null, s);			
		}

		/// <summary>
		/// Turns the project's styles, mirrored for RTL, into a style element with id _gpdesigncss,
		/// queued with OuterHtml types so it replaces the existing element with that id.
		/// </summary>
		public void UpdateGPDesignCSS(GPProject aProject)
		{
			string CSS_ID = "_gpdesigncss";
			GenericControl styleControl = new GenericControl(this, "style");
			styleControl.ID = CSS_ID;
			string styles = aProject.Styles.GetCssString(IsRTL);
			LiteralControl lc = new LiteralControl(styles);
			styleControl.Controls.Add(lc);
			ContentObject content = AddContentObject(CSS_ID, styleControl, "");
			content.HtmlSourceType = HtmlSourceType.OuterHtml;
			content.HtmlInsertType = HtmlInsertType.OuterHtml;
		}

		/// <summary>
		/// Timeout is taken in minutes. For 20 minutes, maxCountdown = (1200 - 15) * 1000 =
		/// 1,185,000 ms. The countdown is 60,000 ms, or with a user whose setting is 120 s,
		/// min(1,155,000, 120,000) = 120,000 ms. Above 35,791 minutes the int arithmetic overflows.
		/// </summary>
		public static string GetStartSessionCountdownScript(AlfaCore.AlfaModelSource ms, QuanoLix.IAlfaSessionState aSession)
		{
			int maxCountdown = (aSession.Timeout * 60 - 15) * 1000;// (ms)=(seconds/minute)*(ms/second)

			int countdownLength = 60 * 1000; // (ms)
			if (null != ms && null != ms.User)
				countdownLength = Math.Min(maxCountdown - 30 * 1000, ms.User.UserSettings.SessExpCoundown * 1000);
			string script = "alfaSessionCountdown.Start(" + maxCountdown.ToString(CultureInfo.InvariantCulture) + ", " + countdownLength.ToString(CultureInfo.InvariantCulture) + ");";
			return script;
		}
		/// <summary>
		/// True only when the start guide page exists and its top menu has at least one item.
		/// </summary>
		public bool HasTopMenu()
		{
			bool bHas = false;
			if (App != null && HasTopMenu(App.StartGuidePage))
			{
				bHas = true;
			}
			return bHas;
		}
		public bool HasTopMenu(GPStartPageBase aStartPage)
		{
			bool bHas = false;
			if (aStartPage != null && aStartPage.TopMenu.Items.Count > 0)
			{
				bHas = true;
			}
			return bHas;
		}
		/// <summary>
		/// A fixed 37 px when a top menu exists, else 0; the overload below does the same for a
		/// given start page.
		/// </summary>
		public int GetTopMenuHeight()
		{
			int iHeight = 0;
			if (HasTopMenu())
			{
				iHeight = 37;
			}
			return iHeight;
		}
		public int GetTopMenuHeight(GPStartPageBase aStartPage)
		{
			int iHeight = 0;
			if (HasTopMenu(aStartPage))
			{
				iHeight = 37;
			}
			return iHeight;
		}
		/// <summary>
		/// Builds a new device context from the current sizes on each call. It is skipped when the
		/// subsession has no model source.
		/// </summary>
		protected void SetWebDeviceContext()
		{
			if (subSession.ModelSource != null)
			{
				WebDeviceContext wdc = new WebDeviceContext
				{
					ScreenSize = this.ScreenSize,
					Windowsize = this.WindowSize,
					DevicePixelRatio = this.DevicePixelRatio
				};
				subSession.ModelSource.WebDC = wdc;
			}
		}

		/// <summary>
		/// Works with a null provider: the last successful URL is then null.
		/// </summary>
		public static WebXmlObject CreateErrorObject(Exception ex, ContentProvider aCP)
			=> WebXmlObject.CreateErrorObject(ex,aCP,aCP?.SubSession?.LastSuccessUrl);

		public string CreateErrorUrlForJSRedirect(Exception ex, string lastUrl = "")
			=> SystemError.CreateErrorUrlForJSRedirect(ex, lastUrl);

		public virtual bool IsExpandContentProvider { get=> false; }

		/// <summary>
		/// Renames the file on disk when VetFileNameForWeb changes its base name, deleting any file
		/// already at the new path first. An empty target name defaults to the file's name after
		/// any rename, and an empty comment to a translated default. With the embedded web server
		/// the file is moved into the temp Download folder and served by relative path; otherwise a
		/// streaming path is created.
		/// </summary>
		public void PrepareFileDownload(string aRealFilePath, string aTargetFileName, string aComments)
		{
			var realFilePath = aRealFilePath;
			var realFileName = Path.GetFileName(aRealFilePath) ?? string.Empty;
			var realFileNameWithoutExt = Path.GetFileNameWithoutExtension(aRealFilePath);
			var vettedFileNameWithoutExt = DownloadManager.VetFileNameForWeb(realFileNameWithoutExt);

			if (realFileNameWithoutExt != vettedFileNameWithoutExt)
			{
				string directoryName = Path.GetDirectoryName(aRealFilePath);
				string newRealFilePath = Path.Combine(directoryName, vettedFileNameWithoutExt + Path.GetExtension(aRealFilePath));
				if (File.Exists(newRealFilePath))
					File.Delete(newRealFilePath);
				if (File.Exists(aRealFilePath))
					File.Move(aRealFilePath, newRealFilePath);
				realFilePath = newRealFilePath;
			}
			FileInfo f = new FileInfo(realFilePath);

			if(String.IsNullOrEmpty(aTargetFileName))
				aTargetFileName = f.Name;
			if(String.IsNullOrEmpty(aComments))
				aComments = Tr.Translate("Export file is ready for download.");

			if(AlfaWebApplication.IsEmbeddedWebServer)
			{
				const string dwfolder = "Download";
				// CopyTo with overwrite followed by Delete moves the file into the Download
				// folder, replacing any earlier file of the same name.
				string dwFilePath = WebUtils.NormalizeFileName(Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, dwfolder, f.Name));
				f.CopyTo(dwFilePath, true);
				f.Delete();
				aRealFilePath = WebUtils.NormalizeFileName(Path.Combine(AlfaRunTimeEnv.TmpRelativePath, dwfolder, f.Name));
			}
            else
            {
				aRealFilePath = FileExportHandler.CreateStreamFilePath(this, f.Name, aTargetFileName);
            }
			CreateDownloadForm(aRealFilePath, aTargetFileName, aComments);
		}

		/// <summary>
		/// Sets the event to None first, so PutEventIntoResponce will not write it back. The upload
		/// target shown to the user is the current document folder (or "Root Folder") for a
		/// document desktop; otherwise IDoc or external storage, or ADIF temporary storage,
		/// depending on the button. The form is then shown as a modal dialog.
		/// </summary>
		public void CreateUploadFileForm(PresentationEvent ev)
		{
			ev.Type = PresentationEventType.None;
			string sector = "";

			string whatIsUploaded = "";
			if (ev.Sender is AlfaDocumentDesktop)
			{
				AlfaDocumentDesktop dd = (ev.Sender as AlfaDocumentDesktop);
				DocNodeInfo di = dd.GetCurrentDocFolder();
				sector = di.Path;
				if (di.IsVirtualRoot)
					sector = Tr.Translate("Root Folder");
				whatIsUploaded = (dd as AlfaPresentationObject).Id;
			}
			else
			{
				if (ev.ActionInfo.Button.ClassName == "ALFA_IDOCUMENT")
				{
					sector = (App.ModelSource.Alias.DocStorageType == DocStorageType.InternalStorage ? Tr.Translate("Default IDoc Folder") : Tr.Translate("External Document Storage"));
				}
				else
				{
					if (ev.ActionInfo.Button.Tag is ADIF_Button)
					{
						sector = Tr.Translate("ADIF Temporary Storage");
					}
				}
				whatIsUploaded = ev.SenderId;
			}

			var frm = new FileUploadForm(this, sector, "", whatIsUploaded);
			// (ModalLevel + 1) * 3000 + 3000 gives 6000 at level 0 and 9000 at level 1, so each
			// dialog level starts its tab indexes above the level below.
			frm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 3000;
			frm.MultiSelect = ev.ActionInfo.Button.MultiSelect;
			frm.FileExtension = ev.FileExt;
			frm.Attributes["check_upload"] = "true";
			// A cmd attribute on the event is passed on to the form unchanged.
			string s = ev.XmlAttributes["cmd"];
			if (!string.IsNullOrEmpty(s))
				frm.Attributes["cmd"] = s;
			frm.CreateContent(true);
			ModalDialogForm.ShowDialog(this, frm);
		}
		public string GetWebVirtualRoot()
		{
			return context.RequestApplicationPath;
		}
		/// <summary>
		/// Reads the value stored under "alfaid" in the session; null when nothing is stored there.
		/// </summary>
		public string NoCacheParam => (String)Session["alfaid"];
		public string GetTextPlaceholder(GenericControl aWebControl, AlfaControl aCtrl=null)
			=> ControlRenderingHelper.GetTextPlaceholder(aWebControl, aCtrl);
		#endregion
		#region ----------------- overrides for mobileimprovements -------------------
		/// <summary>
		/// Spaces in the target name become underscores, so "My Report.xlsx" is offered as
		/// "My_Report.xlsx". The tab index uses the same formula as the upload form.
		/// </summary>
		private void CreateDownloadForm(String aRelativeFileName, String aTargetFileName, String aComments)
		{
			aTargetFileName = aTargetFileName.Replace(' ', '_');
			FileDownloadForm frm = new FileDownloadForm(this, aRelativeFileName, aTargetFileName, aComments);
			frm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 3000;
			frm.CreateContent(true);
			ModalDialogForm.ShowDialog(this, frm);
		}
		#endregion

	}
}
