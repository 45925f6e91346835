using System;
using System.IO;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Solution-wide switches. Each field holds its built-in default until Read overrides it from
    /// stored XML attributes.
    /// </summary>
    public class SolutionOptions
    {
        #region Enums

        /// <summary>
        /// Determines how goal items of organisational units are displayed
        /// </summary>
        public enum ReportUserItemStyle
        {
            /// <summary>
            /// User has full face, also needed for EMail generation
            /// </summary>
            FullFace = 1,
            /// <summary>
            /// User has white face
            /// </summary>
            WhiteFace = 2
        }

        /// <summary>
        /// Determines what chart vendor we should show on a web client
        /// </summary>
        public enum ChartWebClientVendor
        {
            /// <summary>
            /// No charts are shown on a web client
            /// </summary>
            None = 0,
            /// <summary>
            /// FusionCharts are in use
            /// </summary>
            FusionCharts = 1,
            /// <summary>
            /// DevExpress charts are in use
            /// </summary>
            DevExpress = 2,
            AnyServer = 4,
        }
        #endregion

        #region Constants
        /// <summary>
        /// Default name of a cloud expression parameter showing the current culture
        /// </summary>
        private const string defaultAutomatedAssistantParameterName = "CURRENT_CULTURE";

        /// <summary>
        /// Default value of <see cref="MaxLayoutCalculationDuration"/> in seconds
        /// </summary>
        private const int DefaultMaxLayoutCalculationDuration = 30;

        /// <summary>
        /// Default value of <see cref="BusinessChartWebClientVendor"/>
        /// </summary>
        private const ChartWebClientVendor _defaultBusinessChartWebClientVendor = ChartWebClientVendor.DevExpress;
        #endregion

        #region Public fields
        /// <summary>
        /// Set to true in a customer restricted process scenario, when an application object <br />
        /// should follow a fixed (normal) process sequence. In this case the process of an <br />
        /// application object can only be changed by using workflow, and all other editing are disabled.
        /// </summary>
        public bool AppBusinessSupport_StrictProcess = false;

        /// <summary>
        /// Set to true in a customer restricted process scenario, when the direct set application key <br />
        /// I button is disabled.
        /// </summary>
        public bool AppBusinessSupport_SetAppProcess = true;

        /// <summary>
        /// Set to true in a customer restricted process scenario, when an application deployment object <br />
        /// should follow a fixed (normal) process sequence. In this case the process of an application deployment <br />
        /// object can only be changed by using workflow, and all other editing are disabled.
        /// </summary>
        public bool AppDeploymentBusinessSupport_Strict = true;

        // Restricts ObjectMap Read/Write to AlfaWebClient.
        public bool ObjectMap_ITPlanRestriction;

        /// <summary>
        /// Set to true if the release status is supposed to be checked on additions to releases. If <br />
        /// the release is released, an integrity status is set to false.
        /// </summary>
        public bool CheckReleaseStatus = false;

        /// <summary>
        /// Default set to true, if an assignment mail should be send on a regular basis by Alfa. <br />
        /// This is not activated, if a customer is using another mail handling.
        /// </summary>
        public bool SendAssignmentMails = true;

        /// <summary>
        /// The text which is shown in the generate password mail in the from "Your password is : ". <br />
        /// Replace this text with a custom text.
        /// </summary>
        public string GeneratePassWordMailTemplate_Pass = "";

        /// <summary>
        /// The text which is shown in the generate password mail in the from "Click here to change your password : ". <br />
        /// Replace this text with a custom text.
        /// </summary>
        public string GeneratePassWordMailTemplate_Link = "";

        /// <summary>
        /// Name of cloud expression parameter containing the current culture. Default value is "CURRENT_CULTURE".
        /// </summary>
        private string automatedAssistantParameterName = "";

        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public SolutionOptions()
        {
        }
        #endregion
        /// <summary>
        /// Enable User to request super User assistance
        /// </summary>
        public bool EnableRequestSuperUserAssistance = false;

        #region Public properties

        /// <summary>
        /// The ObjectMap business function type stored in the database.
        /// </summary>
        public string BusinessFunctionType = "BusinessFunction";

        /// <summary>
        /// Specifies whether a business service can be assigned to several business functions.
        /// </summary>
        public bool BusinessServiceUniqueness = true;

        /// <summary>
        /// Is true, if objects of a business case can be deleted. To be backward compatible <br />
        /// this is always true by default.
        /// </summary>
        public bool CreateBusinessDataOutsideBO = true;

        /// <summary>
        /// True, if the user item style in GUIOrgaUnitReport should be shown in the <br />
        /// CustomReportUserItemStyle. Otherwise use default of the GUIOrgaUnitReport <br />
        /// (which is white face).
        /// </summary>
        public ReportUserItemStyle CustomReportUserItemStyle = ReportUserItemStyle.WhiteFace;

        /// <summary>
        /// Set to true, if the organisational unit has goals. If not the IT system goals are taken <br />
        /// into account.
        /// </summary>
        public bool OrgaUnitHasGoals = false;

        /// <summary>
        /// Set to true, if the gantt should scroll to the current date.
        /// </summary>
        public bool GanttTodayScroll = false;

        /// <summary>
        /// True, if UNMARK translations of the current user should be preferred in tree string search results
        /// </summary>
        public bool SearchOnlyCurrentUserStrings = true;

        /// <summary>
        /// True, if data entered in a secondary data language may be translated to the primary
        /// language (the web editors then offer the data culture for capturing).
        /// </summary>
        public bool EnableTranslationToPrimaryLanguage = false;

        /// <summary>
        /// Name of cloud expression parameter containing the current culture
        /// </summary>
        public string AutomatedAssistantParameterName
        {
            get
            {
                // Only a name that is empty or all whitespace falls back to "CURRENT_CULTURE"; a
                // name with surrounding spaces is otherwise returned untrimmed, so " X " is used
                // as " X ".
                return string.IsNullOrEmpty(automatedAssistantParameterName.Trim())? defaultAutomatedAssistantParameterName : automatedAssistantParameterName;
            }
        }

        /// <summary>
        /// Web UI polling interval (in milliseconds). Default value is 30000.
        /// </summary>
        private int webUIPollingInterval = 30000;
        /// <summary>
        /// Web UI polling interval (in milliseconds). Default value is 30000.
        /// </summary>
        public int WebUIPollingInterval
        {
            get
            {
                return webUIPollingInterval;
            }
        }

        /// <summary>
        /// The default value for the MaxLayoutCalculationDuration in seconds is 30 seconds.
        /// The MaxLayoutCalculationDuration is used to define the maximum time in seconds
        /// that a calculation of layout may take until it aborted.
        /// </summary>
        public int? MaxLayoutCalculationDuration
            { get;
                // Null is never assigned by the reader; only positive parsed values replace the
                // default.
                private set; } = DefaultMaxLayoutCalculationDuration;

        /// <summary>
        /// The web user interface can show applications/business functions/business services/business data charts based on FusionCharts or on DevExpress.
        /// The BusinessChartWebClientVendor is for deciding what vendor is used. By default DevExpress is used.
        /// </summary>
        public ChartWebClientVendor BusinessChartWebClientVendor
            { get;
                private set; } = _defaultBusinessChartWebClientVendor;

        /// <summary>
        /// The last N executed workflow actions that should be kept. After this limit is reached they are deleted from the history.<br />
        /// - 0: not to keep any workflow action.<br />
        /// - -1: no limit<br />
        /// - any negative value good as -1
        /// </summary>
        public int ActiveWorkflowHistory = -1;

        // Use source query from report in all drilldowns, tables and bundle lists. This is performance wise not usable and therefore enhanced with a flag in SolutionOptions
        public bool UseSourceQueryFromReport = false;

        // Flag that determines if fiscal year calendar is used in gantt. Else default 1.1 - 31.12 is used
        public bool UseFiscalYearCalendarInGantt = false;

        /// <summary>
        /// This flag configures that the new version of Cockpits (or any other legacy clients) should take the GUI Scheme<br />
        /// that is in use on the user profile. It has no impact on the desktop client.<br />
        /// If it is false (default), then it is the legacy behavior that it only takes the default GUI scheme.<br />
        /// </summary>
        public bool UseGUISchemeStyleForNewCockpits = false;

        /// <summary>
        /// If true, it indicates that interface structure should be created while creating interface system<br />
        /// of version 7.2.0 and above.<br />
        /// </summary>
        public bool CreateIFForInterfaceSystemNewVersion = false;

        /// <summary>
        /// If true, it indicates that the proposed objects have to be handled.
        /// </summary>
        public bool EnableProposedObjectHandling = false;

        /// <summary>
        /// If true, it sets the status of the copied object to Default Status if "Create As Copy" is called.
        /// </summary>
        public bool SetDefaultStatusOnCreateAsCopy = false;

        /// <summary>
        /// If true, the publication should also happen asynchronously.
        /// </summary>
        public bool AsynchronousPublication = false;

        // If true, an Email to the user will be sent after user created.
        public bool SendUserOnboardingMail = false;

        /// <summary>
        /// If true, then the evaluation results for the business cases are retained after the upgrade from 10.2.2 to 10.2.3 and above.
        /// </summary>
        public bool RetainBusinessCaseValues = false;

        /// <summary>
        /// When enabled, the rich text columns will be included in the DB view.
        /// The default value "is false", then it is the legacy behavior that it does not include rich text columns.
        /// </summary>
        public bool IncludeRichTextColumnsInDBView = false;

        /// <summary>
        /// When enabled, the Express View will be visible in the root folder (Viewfolder of Folder Class) by default for all User profile of Admin profile.
        /// The default value "is false", then it will be visible for No profile.
        /// </summary>
        public bool EnableExpressViewForAdminProfiles = false;

        /// <summary>
        /// The maximum record count of a business chart.
        /// </summary>
        public int BusinessChartMaxRecordCount;

        /// <summary>
        /// Defaults to true and can be switched off through the stored XML attribute of the same
        /// name.
        /// </summary>
        public bool EnableUserPersonalInfoPictureControl = true;

        /// <summary>
        /// The default rounding rule as provided by the customer
        /// </summary>
        public QuanoLix.AlfaCustomerFacedMidPointRoundingRule MidPointRoundingRule;
        #endregion

        #region Public methods
        /// <summary>
        /// Loads option overrides from stored XML into this instance. Options not present in the
        /// XML keep their current values.
        /// </summary>
        public void Read(IAlfaContext aCntx)
        {
            QuanoLix.AlfaAppEnvDef envDef = aCntx.ModelSource.ViewManager.GetEnvironmentDef();
            string xmlDef = "";

            if (envDef != null)
                xmlDef = envDef.XmlDef;

            // The environment definition takes precedence. The stand-alone "SolutionOptions" XML
            // object is used only when the environment has no XML or does not exist.
            if (xmlDef == "")
            {
                QuanoLix.AlfaXmlObject locDef = aCntx.ModelSource.ViewManager.GetXmlObjectDef("SolutionOptions");
                if (locDef != null)
                    xmlDef = locDef.XmlDef;
            }

            // With no stored XML at all, every option keeps its field initializer default.
            if (xmlDef != "")
                ReadXml(xmlDef);
        }
        #endregion

        #region Private methods

        private void ReadXml(string aStr)
        {
            System.IO.MemoryStream ms =null;
            System.IO.StreamWriter sw =null;
            System.Xml.XmlTextReader reader =null;
            try
            {
                ms = new System.IO.MemoryStream();
                sw = new System.IO.StreamWriter(ms);
                // The string is written with the StreamWriter's UTF-8 encoding and flushed before
                // rewinding, so the reader sees the complete text from position 0.
                sw.Write(aStr);
                sw.Flush();

                ms.Position = 0;
                reader = new System.Xml.XmlTextReader(ms);
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the stored XML.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Only the root element named "SolutionOptions" is read; its child
                        // elements are not read.
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name == "SolutionOptions")
                                ReadXml(reader);
                        break;

                        case System.Xml.XmlNodeType.EndElement:
						// Reading stops at the first end tag, so anything after the first closing
						// element is ignored.
						return;

                    }
                }
            }
            finally
            {
                // The memory stream is closed before the writer and the reader. This order is
                // harmless because closing a MemoryStream only releases buffers that are no longer
                // needed.
                if (ms != null)
                    ms.Close();
                if (sw != null)
                    sw.Close();
                if (reader != null)
                    reader.Close();
            }
        }
        private void ReadXml(System.Xml.XmlTextReader reader)
        {
            // Attributes are applied in document order. If a name appears twice the later value
            // wins, and unknown names are ignored.
            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "ObjectMap_ITPlanRestriction":
                        // An unparsable flag is swallowed so that one bad attribute cannot stop
                        // the remaining attributes from loading; the field keeps its default or
                        // earlier value.
                        try { ObjectMap_ITPlanRestriction = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "AppBusinessSupport_StrictProcess":
                        try { AppBusinessSupport_StrictProcess = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "AppBusinessSupport_SetAppProcess":
                        try { AppBusinessSupport_SetAppProcess = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "AppDeploymentBusinessSupport_Strict":
                        try { AppDeploymentBusinessSupport_Strict = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "CheckReleaseStatus":
                        try { CheckReleaseStatus = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "EnableTranslationToPrimaryLanguage":
                        try { EnableTranslationToPrimaryLanguage = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "OrgaUnitHasGoals":
                        try { OrgaUnitHasGoals = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "SendAssignmentMails":
                        try { SendAssignmentMails = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "GeneratePassWordMailTemplate_Pass":
                        GeneratePassWordMailTemplate_Pass = reader.Value;
                        break;

                    case "AutomatedAssistantParameterName":
                        automatedAssistantParameterName = reader.Value;
                        break;

                    case "SendUserOnboardingMail":
                        try { SendUserOnboardingMail = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "ActiveWorkflowHistory":
                        // Any integer is accepted here; values below -1 are stored as given and
                        // mean no limit, the same as -1.
                        try { ActiveWorkflowHistory = System.Xml.XmlConvert.ToInt32(reader.Value); }
                        catch { }
                        break;

                    case "EnableRequestSuperUserAssistance":
                        try { EnableRequestSuperUserAssistance = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "GeneratePassWordMailTemplate_Link":
                        GeneratePassWordMailTemplate_Link = reader.Value;
                        break;

                    case "CreateBusinessDataOutsideBO":
                        try { CreateBusinessDataOutsideBO = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "BusinessFunctionType":
                        BusinessFunctionType = reader.Value;
                        break;

                    case "BusinessServiceUniqueness":
                        try { BusinessServiceUniqueness = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;

                    case "CustomReportUserItemStyle":
                        // Unlike the vendor and rounding cases, this parse is case sensitive, so
                        // "whiteface" is ignored and the previous style stays.
                        if (Enum.TryParse<ReportUserItemStyle>(reader.Value, out ReportUserItemStyle consItemStyle))
                        {
                            CustomReportUserItemStyle = consItemStyle;
                        }
                        break;

                    case "GanttTodayScroll":
                        try { GanttTodayScroll = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch {  }
                        break;
                    case "UseSourceQueryFromReport":
                        try { UseSourceQueryFromReport = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "UseFiscalYearCalendarInGantt":
                        try { UseFiscalYearCalendarInGantt = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "UseGUISchemeStyleForNewCockpits":
                        try { UseGUISchemeStyleForNewCockpits = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "CreateIFForInterfaceSystemNewVersion":
                        try { CreateIFForInterfaceSystemNewVersion = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "SearchOnlyCurrentUserStrings":
                        try { SearchOnlyCurrentUserStrings = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "AsynchronousPublication":
                        try { AsynchronousPublication = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "EnableProposedObjectHandling":
                        try { EnableProposedObjectHandling = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "SetDefaultStatusOnCreateAsCopy":
                        try { SetDefaultStatusOnCreateAsCopy = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                    case "WebUIPollingInterval":
                        // No range check is applied, so a zero or negative polling interval read
                        // from the settings replaces the 30000 default.
                        try { webUIPollingInterval = System.Xml.XmlConvert.ToInt32(reader.Value); }
                        catch { }
                        break;
                    case "RetainBusinessCaseValues":
                        try { RetainBusinessCaseValues = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                    case "IncludeRichTextColumnsInDBView":
                        try { IncludeRichTextColumnsInDBView = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                    case "EnableUserPersonalInfoPictureControl":
                        try { EnableUserPersonalInfoPictureControl = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                    case "EnableExpressViewForAdminProfiles":
                        try { EnableExpressViewForAdminProfiles = System.Xml.XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;

                    case "BusinessChartMaxRecordCount":
                        try { BusinessChartMaxRecordCount = System.Xml.XmlConvert.ToInt32(reader.Value); }
                        catch { }
                        break;

                    case "BusinessChartWebClientVendor":
                        // Name matching ignores case, so "fusioncharts" selects FusionCharts.
                        // Because Enum.TryParse also accepts numeric strings, "7" is taken as an
                        // undefined vendor value.
                        if (Enum.TryParse<ChartWebClientVendor>(reader.Value, true, out ChartWebClientVendor chartVendor))
                        {
                            BusinessChartWebClientVendor = chartVendor;
                        }
                        break;

                    case "MidPointRoundingRule":
                        if (Enum.TryParse<QuanoLix.AlfaCustomerFacedMidPointRoundingRule>(reader.Value, true, out QuanoLix.AlfaCustomerFacedMidPointRoundingRule ro))
                        {
                            MidPointRoundingRule = ro;
                        }
                        break;
                    case "MaxLayoutCalculationDuration":
                        int durationValue;
                        // Only positive whole numbers replace the 30-second default; "0", "-5" or
                        // "abc" leave the previous value in place.
                        if (int.TryParse(reader.Value, out durationValue))
                        {
                            if(durationValue > 0)
                            {
                                MaxLayoutCalculationDuration = durationValue;
                            }
                        }
                        break;
                }
            }
            // The reader returns to the element so the calling loop continues from the element
            // node rather than from the last attribute.
            reader.MoveToElement();
            return;
        }

        #endregion
    }
}
