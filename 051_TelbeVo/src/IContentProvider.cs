/*
 * Describes the page context that controls use while rendering. It collects content objects
 * together with their scripts, lists CSS and script files, and reports facts about the browser,
 * the device, the text direction and the session. It also keeps column filters and data set pages
 * in per-subsession storage, offers helpers for file download and upload, HTML encoding and error
 * display, and gives access to the current model, view and presentation manager.
 */
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo {
	public interface IContentProvider {
		/// <summary>
		/// Adds a control under a source element id together with its script; aHtmlType picks how
		/// the HTML is inserted, and the second overload leaves that choice to the implementation.
		/// </summary>
		ContentObject AddContentObject(string aSourceId, GenericControl aControl, string aScript, HtmlInsertType aHtmlType);
		ContentObject AddContentObject(string aSourceId, GenericControl aControl, string aScript);
		AlfaStrArray CssFiles { get; }
		AlfaStrArray ScriptFiles { get; }
		List<ClientScript> HeaderScripts { get; }

		bool UseAria { get; }

		bool IsApplicationDebugMode { get; }
		bool IsEmbeddedWebServer { get; }
		bool IsRTL { get; }
		bool IsMobileBrowser { get; }
		bool IsIE { get; }
		bool IsFirefox { get; }
		bool IsFireFoxOrChromeV86OrLater { get; }
	    bool MobileApp { get; }

		IAlfaSessionState Session { get; }
		AlfaGuiScheme GuiScheme { get; }
		IList<ContentObject> ContentObjects { get; }
		AlfaModelSource ModelSource { get; }
		AlfaModelSource MainModelSource { get; }

		AlfaPresentationManager PresentationManager { get; }
		string Url { get; }
		string SubSessionUid { get; }
		AlfaPresentationApp App { get; }

		AlfaWebAppMode GlobalWebAppMode { get; }
		InternetBrowser Browser { get; }
		string CurrentSessionInfoPosition { get; }
		AlfaView CurrentView { get; }
		Size WindowSize { get; }
		Size ScreenSize { get; }
		float DevicePixelRatio { get; }
		bool Text2SpeechEnabled { get; }

		ObjectViewInplaceEditHelper ObjeViewInplaceHelper { get; }
		string ProfileId { get; }

		bool UseNcUrlParam { get; }

		void GetEditControlsForClass(AlfaClass aClass);
		/// <summary>
		/// Filters and data set pages are stored under a presentation object filters key; the Save
		/// methods take the same kind of key that the Get methods read.
		/// </summary>
		InplaceColumnFilterSet GetFiltersFromSubSession(string aPresentationObjectFiltersKey);
		int GetDataSetPageFromSubSession(string aPresentationObjectFiltersKey);
		void SaveDataSetPageToSubSession(int page, string aPresentationObjectFiltersKey);
		void SaveFiltersToSubSession(InplaceColumnFilterSet aFilterSet, string aPresentationObjectFiltersKey);
		string AntiXSS_HtmlEncode(string aSource);
		void InitPersInfoTopic();
		/// <summary>
		/// By default the file is deleted once it has been streamed; pass false to keep it.
		/// </summary>
		string CreateStreamFilePath(string aFileName, string aTargetFileName, bool bDeleteFileAfterStreaming = true);
		int GenerateTreeId();
	    void Reload();

		bool IsSysMenuLogoImageBriritorBySAG(AlfaGuiScheme aScheme);
		string GetSysMenuLogo(AlfaGuiScheme aScheme);

	    void RefreshExplorer(AlfaPresentationExplorer poExpl, PresentationEvent ev, bool bSelectRoot);
		void AddSaveLastFocusedScript();
        GenericControl CreateUserDependentStyleControl();
        void ShowError(string aMessage);
        bool CheckAndRememberIfMobileClient();
        bool IsMobileClient { get; }
        bool IsAndroidMobileApp { get; }
        bool IsIOSMobileApp { get; }
        bool IsWinMobileApp { get; }

        string SolutionTitle { get; }
        string RuntimeStyleId { get; }
        string CreateErrorUrlForJSRedirect(System.Exception ex, string lastUrl = "");
        string ProductInfo { get; }
        EncryptedLoginData RecreateEncryptedLoginData();
        EncryptedLoginData GetEncryptedLoginDataFromSession();
        void SetDefaultBrowserCulture();
        string EasyIn { get; }
        string PageUrl { get; }

        bool IsExpandContentProvider { get; }
        void PrepareFileDownload(string aRealFilePath, string aTargetFileName, string aComments);
        void CreateUploadFileForm(PresentationEvent ev);

        string GetWebVirtualRoot();
        string NoCacheParam { get; }
        /// <summary>
        /// aCtrl is optional and defaults to null.
        /// </summary>
        string GetTextPlaceholder(GenericControl aWebControl, AlfaControl aCtrl = null);
    }
}
