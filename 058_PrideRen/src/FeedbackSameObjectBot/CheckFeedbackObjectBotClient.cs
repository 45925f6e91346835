using System;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;

namespace PrideRen.FeedbackSameObjectBot
{
    /// <summary>
    /// Runtime presentation object that runs a report on the current view and keeps its result,
    /// caption and name for the feedback popup.
    /// </summary>
    public class CheckFeedbackObjectBotClient : AlfaPresentationObject
    {
        public const string CtrlId = "_fso_bot_popup";

        public const string ActionButtonName = "_fso_bot_popup";

        /// <summary>
        /// Holds the report result for the view last checked; CanShowBot clears it, so it stays
        /// null unless the report ran.
        /// </summary>
        private AlfaDataSet currentData;
        private string currentViewCaption = "";
        private string currentViewName = "";

        private bool bHasBeenInitialized;

        #region Public Properties
        /// <summary>
        /// Provides access to the feedback sameobject data 
        /// </summary>
        public AlfaDataSet CurrentData { get => currentData; set => currentData = value; }

        /// <summary>
        /// Provides access to the current View caption 
        /// </summary>
        public string CurrentViewCaption { get => currentViewCaption; set => currentViewCaption = value; }

        /// <summary>
        /// Provides access to the current View name 
        /// </summary>
        public string CurrentViewName { get => currentViewName; set => currentViewName = value; }
        #endregion

        #region Constructor
        /// <summary>
        /// Standard constructor
        /// </summary> 
        public CheckFeedbackObjectBotClient(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            // Control id and action button name share the same value.
            Id = CtrlId;
        }
        #endregion

        #region Public Members  

        /// <summary>
        /// Provides access to the hostinit status of the object
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return bHasBeenInitialized;
            }
        }

        /// <summary>
        /// Runs the feedback report for the given view name; on any early exit or failure
        /// CurrentData stays null and the name and caption stay empty.
        /// </summary>
        public void CanShowBot(string vName, string vCaption)
        {
            // Reset the property 
            currentData = null;
            currentViewName = "";
            currentViewCaption = "";

            if (ModelSource == null || string.IsNullOrEmpty(vName))
                return;

            if (ModelSource.Classes.Count == 0)
                return;

            if (string.IsNullOrEmpty(vName))
                return;

            var user = ModelSource.User;
            if (user == null)
                return;

            // The check must be enabled both in the user's settings and in the current profile.
            if (user.UserSettings == null || !user.UserSettings.EnableCheckFeedbackSameObject)
                return;

            var userProfile = user.CurrentProfile;

            if (userProfile == null || !userProfile.EnableCheckFeedbackSameObject)
                return;

            AlfaReport report = null;
            try
            {
                // A failure to load the report is logged and treated like a missing report.
                report = ms.ReportManager.GetReport("Feedback4SameObject_Report");
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System, Tr.Translate("Feedback Same Object Report Error. Report not loaded."), ex, false);
            }

            // Only an active report is executed.
            if (report != null && report.State == AlfaReport.States.Active)
            {
                try
                {
                    var executor = new GeneralQueryExecutor(ModelSource, AlfaDbRestrictedUserType.Undefined, report);
                    NameValueCollection paramValues = new NameValueCollection();
                    // Single quotes are doubled and the name is wrapped in quotes, so O'Brien
                    // becomes 'O''Brien'.
                    string quotedViewName = "'" + vName.Replace("'", "''") + "'";
                    // The same value is supplied under both parameter prefixes, @ and :.
                    paramValues.Add("@CURRENT_VIEW", quotedViewName);
                    paramValues.Add(":CURRENT_VIEW", quotedViewName);
                    this.currentData = executor.ExecuteQuery(report.Query, "", AlfaReference.Empty, AlfaReference.Empty, paramValues, new TimeSpan?());
                    // Caption and name are set only after the query succeeds, so they always match
                    // CurrentData.
                    this.currentViewCaption = vCaption;
                    this.currentViewName = vName;
                }
                catch (System.Exception ex)
                {
                    // Query failures are logged and not rethrown; the object stays in its reset
                    // state.
                    LogHelper.WriteError(LogSubjects.System, Tr.Translate("Feedback Same Object Report Error"), ex, false);
                }
            }
        }

        /// <summary>
        /// Creates a new runtime object when the entire solution is about to appear and the application handler is available,
        /// so the plugin will be installed
        /// </summary>
        /// <param name="ms">The model source to creat the runtime object</param>
        /// <returns>CheckFeedbackObjectBotClient plugin instance</returns>
        public static CheckFeedbackObjectBotClient Create(AlfaModelSource ms)
        {
            // Builds a private view and control definition to host the object outside any designed
            // view.
            AlfaViewDef vDef = new AlfaViewDef
            {
                Name = "CheckFeedbackObjectBotClientViewDef"
            };
            AlfaControlDef cDef = new AlfaControlDef()
            {
                Type = "Presentation",
                SubType = "CheckFeedbackObjectBot"
            };
            vDef.Controls.Add(cDef);

            var vw = new AlfaView(ms, vDef, "checkFeedbackObjectBotClientRuntimeView");
            var ctrl = new AlfaControl(vw, cDef, CheckFeedbackObjectBotClient.CtrlId);

            vw.Controls.Add(ctrl);

            var po = new CheckFeedbackObjectBotClient(vw, ctrl);
            // The control and the presentation object reference each other, so events on the
            // control reach this object.
            ctrl.PresentationObject = po;

            return po;
        }

        /// <summary>
        /// Check if the event is supposed to be sent to FeedBack Same Object Bot object
        /// </summary>
        /// <param name="ev">The event to check if the event is supported by the Bot object</param>
        /// <returns>true if the event is supposed to be sent to bot object, otherwise - false</returns>
        public static bool IsVisibleResponseBotEvent(PresentationEvent ev)
        {
            // An event is routed here when it carries a non-empty sameobject_feedback attribute.
            return !String.IsNullOrEmpty(ev.XmlAttributes["sameobject_feedback"]);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Only sets the flag; no data is loaded here.
        /// </summary>
        public override void Init()
        {
            // Don't init it on the session start.
            // Only after it is used the first time, so at the command-time
            if (!bHasBeenInitialized)
            {
                bHasBeenInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
