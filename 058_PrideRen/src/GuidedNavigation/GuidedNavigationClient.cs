/*
 * Turns a named guided-navigation model stored in the database into an ordered list of steps, and
 * executes the steps the user selects. Create builds a one-control runtime view and links that
 * control to a new client. GetNavigationSteps loads the model's detail rows into the step list,
 * caches the list per model name and resets the selection and visited steps on each reload.
 * ExecuteCommand reads the selected index from a presentation event, records it as visited and
 * turns that step into a chat-bot navigation response, so GetNavigationSteps must have filled the
 * list first. CanShowPlayTool reports whether any steps are loaded.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrideRen.GuidedNavigation
{
    /// <summary>
    /// Holds one navigation step: its display name, a step-reference description, a fixed action
    /// text, the presentation type read from the database, the chat command chosen from that type,
    /// and the reference of the object to open.
    /// </summary>
    public class GuidedNavContent
    {
        #region members

        private string sStepName = string.Empty;
        private string sStepDescription = string.Empty;
        private string sStepAction = string.Empty;
        private string sStepType = string.Empty;
        /// <summary>
        /// Stays at the enum's default value when StepType matches none of the types checked in
        /// GetNavigationSteps.
        /// </summary>
        private ChatItemBase.Commands eChatItemCommand;
        private AlfaReference anReference = AlfaReference.Empty;
        #endregion

        #region constructor

        public GuidedNavContent()
        { }


        #endregion

        #region public properties

        public string StepName
        {
            get { return sStepName; }
            set { sStepName = value; }
        }

        public string StepDescription
        {
            get { return sStepDescription; }
            set { sStepDescription = value; }
        }

        public string StepAction
        {
            get { return sStepAction; }
            set { sStepAction = value; }
        }

        public string StepType
        {
            get { return sStepType; }
            set { sStepType = value; }
        }
        public ChatItemBase.Commands NavCommand
        {
            get { return eChatItemCommand; }
            set { eChatItemCommand = value; }
        }

        public AlfaReference BaseReference
        {
            get { return anReference; }
            set { anReference = value; }
        }
        #endregion
    }

    /// <summary>
    /// Presentation object for the guided-navigation popup; the constructor always sets its Id to
    /// CtrlId, so every instance has the same Id.
    /// </summary>
    public class GuidedNavigationClient : AlfaPresentationObject
    {
        public GuidedNavigationClient(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            Id = CtrlId;
        }

        #region members
        public const string CtrlId = "_guidedNav_popup";
        public const string ActionButtonName = "_guidedNav_popup";

        /// <summary>
        /// Table and column names for the two queries in GetNavigationSteps; ALFA_INSTID orders the
        /// detail rows and so fixes each step's index.
        /// </summary>
        public const string GuidedNavModelTable = "ALFA_GUIDEDNAV_MODELS";
        public const string GuidedNavModelDetailsTable = "ALFA_GUIDEDNAV_MODELDETAILS";
        public const string colName = "NAME";
        public const string colREFSTR = "REFSTR";
        public const string colParent = "PARENT";
        public const string colStepRef = "STEPREF";
        public const string  colInstID = "ALFA_INSTID"; 

        /// <summary>
        /// Name of the model whose steps are cached. It holds the name as read back from the
        /// database, not the caller's argument, and is compared ignoring case.
        /// </summary>
        public string _sCurrentGuidedID = string.Empty;
        /// <summary>
        /// -1 means no step is selected; ExecuteCommand sets it from the event, and every reload
        /// resets it.
        /// </summary>
        private int _selIndex = -1;
        /// <summary>
        /// Indexes of steps already executed, each recorded once.
        /// </summary>
        private List<int> _lstVisitedSteps = new List<int>();

        /// <summary>
        /// Cached steps in detail-row order; null until GetNavigationSteps runs, and the selected
        /// index points into this list.
        /// </summary>
        private List<GuidedNavContent> _lstGuidedNavContens;

        #endregion

        #region public properties


        public int selIndex
        {
            get { return _selIndex; }
            set { _selIndex = value; }
        }

        public List<int> VisitedSteps
        {
            get { return _lstVisitedSteps; }
            set { _lstVisitedSteps = value; }
        }

        #endregion

        /// <summary>
        /// Create Instance of GuidedNav Container, itelf is registered as a PresentationObject
        /// </summary>
        public static GuidedNavigationClient Create(AlfaModelSource ms)
        {
            // Presentation objects are always tied to an AlfaView, so create one - it will be reusable, so we don't need to create it for each instance
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Name = "GuidedNavClientRuntimeViewDef";
            AlfaControlDef ctrlDef = new AlfaControlDef();
            ctrlDef.Type = "Presentation";
            ctrlDef.SubType = "GuidedNavigation";
            // The control def is added to the view def and the runtime control to the view, so the
            // view holds its single control.
            viewDef.Controls.Add(ctrlDef);
            AlfaView view = new AlfaView(ms, viewDef, "guidedNavtClientRuntimeView");
            AlfaControl aControl = new AlfaControl(view, ctrlDef, CtrlId);
            view.Controls.Add(aControl);
            // Create
            GuidedNavigationClient ipro = new GuidedNavigationClient(view, aControl);
            // Links the control back to the client, so the client can be reached through the
            // control.
            aControl.PresentationObject = ipro;
            return ipro;
        }

        /// <summary>
        /// Create List of navigation steps from the model1
        /// </summary>
        /// <param name="sGuidedID">Id of Guided Model</param>
        public List<GuidedNavContent> GetNavigationSteps(string sGuidedID)
        {
            // Cache hit: the same model name, ignoring case, with a non-empty list returns the
            // existing list without a query. An earlier failed load leaves the list empty, so that
            // load is tried again.
            if (!string.IsNullOrWhiteSpace(_sCurrentGuidedID) && string.Equals(_sCurrentGuidedID, sGuidedID, StringComparison.OrdinalIgnoreCase))
            {
                if (_lstGuidedNavContens.Count > 0)
                {
                    return _lstGuidedNavContens;
                }
            }

            // A reload starts with no selection and no visited steps, because old indexes would
            // point into the old list.
            _selIndex = -1;
            _lstVisitedSteps = new List<int>();
            _lstGuidedNavContens = new List<GuidedNavContent>();

            AlfaSql sql = new AlfaSql(GuidedNavModelTable, colName + "," + colREFSTR);

            // Single quotes are doubled so the name fits inside a SQL literal, e.g. O'Neil becomes
            // 'O''Neil'. A blank ID adds no filter, and the first row of the whole table is used.
            if (!string.IsNullOrWhiteSpace(sGuidedID))
                sql.Where = colName+" = '"+sGuidedID.Replace("'", "''")+"'";
            AlfaDataSet dataSetNavModel = this.ModelSource.Context.GetDataSet(sql);
            // On a missing or empty result the empty list is returned and the cached name is left
            // as it was.
            if (dataSetNavModel == null || dataSetNavModel.Rows == null || dataSetNavModel.Rows.Count<=0)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, "Unable to fetch navigation model ID.");
                return _lstGuidedNavContens;
            }

            // Only row 0 is used; its reference is the parent key of the detail rows.
            AlfaReference aModelID = dataSetNavModel.GetReference(0,colREFSTR);

            _sCurrentGuidedID = dataSetNavModel.GetString(0, colName);

            // Ordering by instance ID ascending keeps the list order, and so the indexes sent back
            // in sel_index, the same across reloads.
            string sSqlModelDetails = $"Select * from {GuidedNavModelDetailsTable} where {colParent} = {aModelID.ToSqlString()} order by {colInstID} asc";
            AlfaDataSet dataSetModelDetails = this.ModelSource.GetDataSetSql(sSqlModelDetails);
            if (dataSetModelDetails == null || dataSetModelDetails.Rows == null || dataSetModelDetails.Rows.Count<=0)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, "Unable to fetch navigation model details for " + aModelID.ToRefString()+".");
                return _lstGuidedNavContens;
            }
            for (int nRow = 0; nRow < dataSetModelDetails.Rows.Count; nRow++)
            {
                // Every step gets the action text Navigate. Name, type and base object come from
                // detail-row columns, and the description holds the STEPREF column.
                GuidedNavContent navContent = new GuidedNavContent()
                {
                    StepAction = "Navigate",
                    StepName = dataSetModelDetails.GetString(nRow, "PRESENTATION_NAME"),
                    StepDescription = dataSetModelDetails.GetString(nRow, colStepRef),
                    StepType = dataSetModelDetails.GetString(nRow, "PRESENTATION_TYPE"),
                    BaseReference = dataSetModelDetails.GetReference(nRow,"BASEOBJECT_ID")
                };
                // The type is matched ignoring case, so "report" maps to NavigateReport; View and
                // ObjectCockpit both map to NavigateGraphicView.
                if (String.Equals(navContent.StepType, "BusinessFunction", StringComparison.OrdinalIgnoreCase))
                {
                    navContent.NavCommand = PrideRen.ChatBot.ChatItemBase.Commands.NavigateBusinessFunction;
                }
                else if (String.Equals(navContent.StepType, "Report", StringComparison.OrdinalIgnoreCase))
                {
                    navContent.NavCommand = PrideRen.ChatBot.ChatItemBase.Commands.NavigateReport;
                }
                else if (String.Equals(navContent.StepType, "View", StringComparison.OrdinalIgnoreCase))
                {
                    navContent.NavCommand = PrideRen.ChatBot.ChatItemBase.Commands.NavigateGraphicView;
                }
                else if (String.Equals(navContent.StepType, "ObjectCockpit", StringComparison.OrdinalIgnoreCase))
                {
                    navContent.NavCommand = PrideRen.ChatBot.ChatItemBase.Commands.NavigateGraphicView;
                }
                _lstGuidedNavContens.Add(navContent);
            }
            return _lstGuidedNavContens;
        }

        /// <summary>
        /// Create Html and verbal response for navigation with respect to PresentationObjectType for Web Presentation Engine.
        /// </summary>
        public PrideRen.ChatBot.ChatBotResponseForWeb ExecuteCommand(PresentationEvent ev)
        {
            PrideRen.ChatBot.ChatBotResponseForWeb oResult = null;
            // A user-owned chat item only carries the step's command and reference into the
            // response constructor.
            ChatItemBase oChatItemBase = new ChatItemBase(PrideRen.ChatBot.ChatItemBase.Owner.User);

            // The index arrives as text in the sel_index attribute; a negative value returns null
            // and leaves the visited steps unchanged.
            _selIndex = int.Parse(ev.XmlAttributes["sel_index"]);
            if (_selIndex < 0)
                return oResult;

            // Visited steps stay unique, so running step 2 twice records it once.
            if (!_lstVisitedSteps.Contains(_selIndex))
                _lstVisitedSteps.Add(_selIndex);

            // Requires the list loaded by GetNavigationSteps and an index below its count.
            GuidedNavContent navContent = this._lstGuidedNavContens[_selIndex];
            oChatItemBase.Command = navContent.NavCommand;
            oChatItemBase.BaseReference = navContent.BaseReference;         

            oResult = new ChatBot.ChatBotResponseForWeb(oChatItemBase.Command,oChatItemBase.BaseReference);

            oResult.ViewName = navContent.StepName;
            // The reference is assigned to the response's BaseReference only when it is non-empty;
            // the view name is always the step's name.
            if (!AlfaReference.IsNullOrEmpty(oChatItemBase.BaseReference))
            {
                oResult.BaseReference = oChatItemBase.BaseReference;
            }           

            return oResult;
        }

        /// <summary>
        /// To check if PlayTool button can be shown in guided nav structure chat or not.
        /// </summary>
        public bool CanShowPlayTool()
        {
            // True only when a load has produced at least one step.
            if (_lstGuidedNavContens != null && _lstGuidedNavContens.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
