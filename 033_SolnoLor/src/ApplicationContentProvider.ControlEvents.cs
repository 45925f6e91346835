/*
 * Handles control and presentation-object events for the application content provider. Each method
 * takes a PresentationEvent, updates the model-side object (paging, selection, sorting, column
 * settings or Teams state), then queues HTML fragments or JavaScript snippets for the client
 * through AddContentObject. Several handlers set ev.Type to None, and some then rebuild the event
 * as an Action around a synthesized AlfaButton. That Action goes on to HandleNavigationEvent,
 * HandleADIFOperation or PresentationManager.HandleEvent. Selection commits are dispatched by
 * sender type to per-control helpers, after which any slave controls of a master control are
 * regenerated.
 */
using System;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;

namespace SolnoLor
{
    public partial class ApplicationContentProvider : SolnoLor.Common.ContentProvider
    {
        /// <summary>
        /// Returns true when the control sits in a stack-hosting layout. If the layout sets
        /// PreserveLayoutInGroupBoxes, the result becomes false when the control itself or any
        /// AlfaControl ancestor has Type "GroupBox". For example, an edit inside a GroupBox inside
        /// a stacked panel gives false with that option on and true with it off.
        /// </summary>
        protected bool IsControlInStackedLayout(PrideRen.AlfaControl aCtrl)
        {
            bool r = aCtrl.IsInStackHostingControlLayout();
            if (r)
            {
                AlfaGuiScheme.EditorRenderingOptioins layout = aCtrl.GetHostingControlLayout();
                if (layout.PreserveLayoutInGroupBoxes) // s. NH-1573
                {
                    // The walk starts at the control itself, so a GroupBox control also returns
                    // false. If this cast yields null, the loop is skipped and the result stays
                    // true.
                    IPresentationObject parent = aCtrl as IPresentationObject;

                    // The walk stops at the first ancestor that is not an AlfaControl, or at null.
                    // Only the control chain is examined, not any hosting container above it.
                    while (parent != null && parent is PrideRen.AlfaControl)
                    { // parent может оказаться контроллом, слава Гробу! = нет его скролла и таба
                        PrideRen.AlfaControl pCtrl = (PrideRen.AlfaControl)parent;

                        if (pCtrl.Type == "GroupBox")
                        {
                            r = false;
                            break;
                        }
                        parent = pCtrl.Parent;
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Next and Previous pager buttons move the view one page and re-render the containing tab
        /// control on the client. A drill-down filter button is rewritten into a CLEAR_FILTERS
        /// action and handed to HandleADIFOperation. Every other button subtype returns the event
        /// unchanged.
        /// </summary>
        protected PresentationEvent HandleSpecialButtonEvent(PrideRen.PresentationEvent ev,
                                                   PrideRen.AlfaView aView,
                                                   PrideRen.AlfaControl aBtnCtrl)
        {
            switch (aBtnCtrl.SubType_Button)
            {
                case AlfaControlDef.ButtonSubTypes.Next:
                case AlfaControlDef.ButtonSubTypes.Previous:
                    {
                        PrideRen.AlfaControl pagerText;
                        // Paging is decided by SubType "Next", not by the Next/Previous case
                        // label. Any other SubType pages backwards.
                        if (aBtnCtrl.SubType == "Next")
                            pagerText = aView.MoveToPage(aBtnCtrl, 1);
                        else
                            pagerText = aView.MoveToPage(aBtnCtrl, -1);

                        // The parent of the control returned by MoveToPage is rebuilt as a whole
                        // WebTabControl. OuterHtml insertion then replaces the existing client
                        // element with that ID, instead of filling it.
                        WebTabControl tabControl = new WebTabControl(this, (PrideRen.AlfaControl)pagerText.Parent);

                        // The view's runtime tab index is copied in before CreateContent(true)
                        // builds the markup.
                        tabControl.TabIndex = aView.RuntimeTabIndex;
                        tabControl.CreateContent(true);
                        ContentObject co = AddContentObject(tabControl.ID, tabControl, "");
                        co.HtmlInsertType = HtmlInsertType.OuterHtml;

                        // The two scripts are queued after the replaced HTML so the view's client
                        // object reattaches its handlers and focus to the new elements.
                        string viewJsVarName = GetObjectJsVarName(aView);

                        AddContentObject("", null, String.Format("{0}.AssignHandlers();", viewJsVarName));
                        AddContentObject("", null, String.Format("ViewUtil.SetFocusByJsObject('{0}');", viewJsVarName));

                        break;
                    }
                // A synthetic CLEAR_FILTERS button reuses the clicked control's XmlDef and applies
                // to the base instance without multi-select.
                case AlfaControlDef.ButtonSubTypes.DrilldownFilterButton:
                    AlfaButton buttonDef = new AlfaButton();
                    buttonDef.Operation = ButtonOperation.CLEAR_FILTERS;
                    buttonDef.XmlDef = aBtnCtrl.XmlDef;
                    buttonDef.ApplyTo = "BaseInstance";
                    buttonDef.MultiSelect = false;
                    // The incoming event survives only as PreviousEvent of a fresh Action event.
                    // The caller receives whatever HandleADIFOperation returns, not the original
                    // ev.
                    PresentationEvent evPrev = ev;
                    ev = new PresentationEvent(aView, PresentationEventType.Action, ButtonOperation.CLEAR_FILTERS);
                    ev.ActionInfo = new PrideRen.AlfaActionInfo(buttonDef);
                    ev.SenderControl = aBtnCtrl;
                    ev.PreviousEvent = evPrev;

                    return HandleADIFOperation(ev);
                default:
                    break;
            }
            return ev;
        }
        /// <summary>
        /// Only matrix senders are handled, by MatrixControl. Any other sender yields null.
        /// </summary>
        protected PresentationEvent HandleMoveEvent(PrideRen.PresentationEvent ev)
        {
            if (ev.Sender is PrideRen.AlfaMatrix)
            {
                return MatrixControl.HandleMoveEvent(this, ev);
            }
            return null;
        }
        /// <summary>
        /// Commits the client's current selection into the sender's model object through the helper
        /// for its type. Only the first matching branch runs, so if one sender type derives from
        /// another, moving the branches can change which helper is used.
        /// </summary>
        protected void CommitSelection(PrideRen.PresentationEvent ev)
        {
            // ev.Type is cleared before dispatch, so it is already None when the helpers receive
            // the event.
            ev.Type = PresentationEventType.None;  // здесь "блокируется" заход в эту функцию с клиента

            if (ev.Sender is PrideRen.AlfaPresentationPublication)
            {
                PublicationPO.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaBookmarkDesktop)
            {
                BookmarkDesktop.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaGalleryDiagram)
            {
                GalleryDiagramControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationDataTable)
            {
                DataTableControl.CommitDTSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationDataSet)
            {
                DataSetControlBase.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationCardsView)
            {
                CardsViewControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationGanttDiagram)
            {
                GanttControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaMatrix)
            {
                MatrixControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationDiagram)
            {
                DiagramControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationBusinessGraphics)
            {
                BusinessGraphicControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationHtml)
            {
                PresentationHtml.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationTreeDiagram)
            {
                TreeDiagramControl.CommitSelection(this, ev);
            }
            else if (ev.Sender is PrideRen.AlfaPresentationCalendar)
            {
                CalendarPOControl.CommitSelection(this, ev);
            }

            //MasterControl functionality
            if (ev.Sender is PrideRen.AlfaPresentationObject)
            {
                PrideRen.AlfaPresentationObject po = (PrideRen.AlfaPresentationObject)ev.Sender;
                if (po.Control != null && po.Control.IsMaster)
                {
                    UpdateMasterControlSlaves(po);
                }
            }
        }
        /// <summary>
        /// Submits the master control's value to its view and asks the view which controls must be
        /// rescanned. Each of those controls is rebuilt through ViewPanel.CreateControl and queued
        /// as a replacement. The view's handlers are reassigned once at the end, and only when the
        /// list is not empty.
        /// </summary>
        private void UpdateMasterControlSlaves(PrideRen.AlfaPresentationObject aPO)
        {
            PrideRen.AlfaView view = aPO.Control.View;
            PrideRen.AlfaControl ctrl = aPO.Control;
            view.SubmitControl(ctrl);

            PrideRen.AlfaControlArray controlsForRescan = view.GetControlsForRescanOnSubmit(ctrl);

            if (controlsForRescan.Count > 0)
            {
                for (int i = 0; i < controlsForRescan.Count; i++)
                {
                    PrideRen.AlfaControl ctrlSlave = controlsForRescan[i];
                    // Each slave gets its own copy of its runtime tab index for the by-ref
                    // parameter. Whatever CreateControl writes back is not stored on the control.
                    int runtimeTabIndex = ctrlSlave.RunTimeTabIndex;
                    GenericControl newControl = ViewPanel.CreateControl(this, controlsForRescan[i] , false, ref runtimeTabIndex);
                    // A slave for which CreateControl returns null is skipped silently. The others
                    // in the list are still rebuilt.
                    if (newControl != null)
                    {
                        ContentObject co = AddContentObject(newControl.ID, newControl, "");
                        // Memo controls replace only their inner HTML, keeping the outer element
                        // on the client. All other types swap the whole element.
                        if (ctrlSlave.Type == "Memo")
                        {
                            co.HtmlInsertType = HtmlInsertType.InnerHtml;
                            co.HtmlSourceType = HtmlSourceType.InnerHtml;
                        }
                        else
                        {
                            co.HtmlInsertType = HtmlInsertType.OuterHtml;  // AfterEnd - Заменить старый от-то-от до следующего
                            co.HtmlSourceType = HtmlSourceType.OuterHtml;
                        }
                    }
                }

                string viewJsVarName = GetObjectJsVarName(view);
                AddContentObject("", null, String.Format("{0}.AssignHandlers();", viewJsVarName));
            }
        }
        /// <summary>
        /// Sorts a data set by building its control through POControl.CreateDataset, or a cards
        /// view through a new CardsViewControl. Any other sender is ignored. In every case ev.Type
        /// ends as None.
        /// </summary>
        protected void SortDataSet(PrideRen.PresentationEvent ev)
        {
            AlfaPresentationDataSet aPO = ev.Sender as AlfaPresentationDataSet;
            if (aPO != null)
            {
                DataSetControlBase DataSetBase = POControl.CreateDataset(this, aPO);
                DataSetBase.HandleSortEvent(ev);
            }
            else
            {
                AlfaPresentationCardsView aPOCV = ev.Sender as AlfaPresentationCardsView;
                if (aPOCV != null)
                {
                    CardsViewControl cardsView = new CardsViewControl(this, aPOCV);
                    cardsView.HandleSortEvent(ev);
                }
            }
            ev.Type = PresentationEventType.None;
        }
        /// <summary>
        /// Turns a column drag into a DataSetReorderedColumnsChanged action. The source and target
        /// column keys come from the event's "src" and "trg" XML attributes. The event is
        /// preprocessed and then handled by the presentation manager, and the same event object is
        /// returned.
        /// </summary>
        private PresentationEvent ReorderDsCols(PresentationEvent ev) // 25.3.13
        {
            // The direct cast requires a data-set sender; a non-null sender of any other type
            // throws InvalidCastException here.
            AlfaPresentationDataSet dso = (AlfaPresentationDataSet)ev.Sender;
            AlfaButton button = new AlfaButton();
            button.Operation = ButtonOperation.DataSetReorderedColumnsChanged;
            button.Name = "DsReorderCols";

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.DataSetReorderedColumnsChanged;
            ev.ActionInfo = new AlfaActionInfo(button);
            // A fresh value collection replaces any values the button's action info started with,
            // so only src and trg are passed on.
            ev.ActionInfo.Values = new AlfaNameValueCollection();
            ev.ActionInfo.Values["src"] = ev.XmlAttributes["src"];
            ev.ActionInfo.Values["trg"] = ev.XmlAttributes["trg"];
            PreprocessManagerEvent(ev);

            PresentationManager.HandleEvent(ev);
            return ev;
        }

        /// <summary>
        /// Saves a user-chosen column width for a data set. The caption passed as ev.Arg selects
        /// the column, and a null or empty caption saves nothing. Always returns null, whatever the
        /// sender.
        /// </summary>
        private PresentationEvent ResizeDsCols(PresentationEvent ev)
        {
            if ((ev.Sender != null) && (ev.Sender is AlfaPresentationDataSet))
            {
                AlfaPresentationDataSet dso = (AlfaPresentationDataSet)ev.Sender;
                string caption = (string)ev.Arg;
                if (!String.IsNullOrEmpty(caption))
                {
                    dso.SaveUserColWidth(caption);
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the button named by the object's DoubleClickAction. The double-clicked row or item,
        /// given in ev.Result, becomes the action's reference and the object's selection, and the
        /// object's settings are saved. If no action is named or no button matches, the method
        /// returns with ev.Type left as None.
        /// </summary>
        protected void HandleDoubleClickEvent(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            if (ev.Sender is PrideRen.AlfaPresentationObject)
            {
                PrideRen.AlfaPresentationObject po = (PrideRen.AlfaPresentationObject)ev.Sender;
                if (string.IsNullOrEmpty(po.ObjectDef.DoubleClickAction)) return;
                AlfaButton btn = po.FindButtonByName(po.ObjectDef.DoubleClickAction);
                if (btn == null) return;

                // The reference is built from ev.Result before the type-specific branches, and it
                // is the selection used by most of them.
                AlfaReference r = new AlfaReference(ev.Result);

                ev.Type = PresentationEventType.Action;
                ev.SubType = btn.Operation;

                ev.SetButton(btn);
                ev.ActionInfo.Reference = r;

                if (po is PrideRen.AlfaPresentationDataTable)
                {
                    PrideRen.AlfaPresentationDataTable aPO = po as PrideRen.AlfaPresentationDataTable;
                    aPO.SetSelection(new AlfaRefArray(r));
                    aPO.Settings.CellPos = ev.XmlAttributes["cell-pos"];
                    // Scroll offsets arrive as decimal strings and are parsed with the invariant
                    // culture, then truncated toward zero. For example, "120.7" becomes 120 and
                    // "-3.5" becomes -3. A non-numeric value makes double.Parse throw
                    // FormatException.
                    aPO.Settings.ScrollX = (int)double.Parse
                                                                  (ev.XmlAttributes["xscroll"],
                                                                  System.Globalization.CultureInfo.InvariantCulture);
                    aPO.Settings.ScrollY = (int)double.Parse
                                                                  (ev.XmlAttributes["yscroll"],
                                                                  System.Globalization.CultureInfo.InvariantCulture);
                    aPO.SaveRunTimeSettings();
                }
                else
                {
                    if (po is PrideRen.AlfaPresentationDataSet)
                    {
                        po.SetSelection(new AlfaRefArray(r));
                        ((PrideRen.AlfaPresentationDataSet)po).SaveSettings(PresentationManager);
                    }
                    else
                    {
                        PrideRen.AlfaPresentationCardsView aPO = po as PrideRen.AlfaPresentationCardsView;
                        if (aPO != null)
                        {
                            po.SetSelection(new AlfaRefArray(r));
                            aPO.SaveRunTimeSettings();
                        }
                        else
                        {
                            if (po is PrideRen.AlfaPresentationGanttDiagram)
                            {
                                po.SetSelection(new AlfaRefArray(r));
                                GanttControl.SaveSettings(this, (PrideRen.AlfaPresentationGanttDiagram)po);
                            }
                            else
                            {
                                PrideRen.AlfaPresentationDiagram diags = po as PrideRen.AlfaPresentationDiagram;
                                if (diags != null)
                                {
                                    // For diagrams, an "itemid" attribute takes precedence over
                                    // the reference. A value like "42" selects item 42, a
                                    // non-integer value selects nothing, and an absent or empty
                                    // one falls back to the reference. Settings are saved in all
                                    // three cases.
                                    String itemid = ev.XmlAttributes["itemid"];
                                    if (!String.IsNullOrEmpty(itemid))
                                    {
                                        int itemId;
                                        if (int.TryParse(itemid, out itemId))
                                        {
                                            diags.SetSelection(itemId);
                                        }
                                    }
                                    else
                                        po.SetSelection(new AlfaRefArray(r));
                                    DiagramControl.SaveSettings(this, (PrideRen.AlfaPresentationDiagram)po);
                                }
                                else
                                {
                                    if (po is PrideRen.AlfaMatrix)
                                    {
                                        PrideRen.AlfaMatrix matrix = (PrideRen.AlfaMatrix)po;
                                        int id;
                                        // For matrices, ev.Result must parse as an integer id. On
                                        // success, the action's reference is replaced by the
                                        // selected item, else the current connection, else the
                                        // selected area, in that order. If parsing fails, nothing
                                        // is selected or saved and the reference built from
                                        // ev.Result stays.
                                        if (int.TryParse(ev.Result, out id))
                                        {
                                            matrix.SetSelection(id);
                                            if (matrix.SelectedItem != null)
                                                ev.ActionInfo.Reference = matrix.SelectedItem.Reference;
                                            else if (matrix.CurrentConnection != null)
                                            {
                                                ev.ActionInfo.Reference = new AlfaReference(matrix.CurrentConnection.Reference);
                                            }
                                            else if (matrix.SelectedArea != null)
                                            {
                                                ev.ActionInfo.Reference = new AlfaReference(matrix.SelectedArea.Reference);
                                            }

                                            TelbeVo.MatrixControl.SaveSettings(this, (PrideRen.AlfaMatrix)po);
                                        }
                                    }
                                    else
                                    {
                                        if (po is PrideRen.AlfaPresentationTreeDiagram)
                                        {
                                            po.SetSelection(new AlfaRefArray(r));
                                            po.SaveRunTimeSettings();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // For collaboration desktops, the button is switched on before the enabled check
                // below.
                if (po is PrideRen.AlfaCollaborationDesktop)
                    btn.Enabled = true;

                // Widgets skip the enabled check and record the client's selected control from
                // JSResult instead. For other objects a disabled button ends the method with ev
                // already typed as Action but not navigated.
                PrideRen.AlfaPresentationWidget aW = po as PrideRen.AlfaPresentationWidget;
                if (aW != null)
                {
                    aW.SetSelectedControl(ev.JSResult);
                }
                else if (!po.IsButtonEnabled(btn))
                    return;

                HandleNavigationEvent(ev);
            }
        }
        /// <summary>
        /// Refreshes the current user's Teams identity when the shared configuration reports
        /// TeamsEnabled, then queues client scripts. They show or hide the warning icon on the
        /// Teams menu entry and set its hint text. A failure while reading the configuration or
        /// refreshing is only written to the debug log, and the scripts are still sent.
        /// </summary>
        private void HandleGetTeamsMeInfo(PresentationEvent ev)
        {
            System.Diagnostics.Debug.WriteLine("HandleGetTeamsMeInfo");
            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "HandleGetTeamsMeInfo");
            try
            {
                AlfaMSTeamsSharedConfiguration TeamsConfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(App.ModelSource);
                if (TeamsConfig.TeamsEnabled)
                {
                    TeamsManager TMAnager = new TeamsManager(App.ModelSource);
                    TMAnager.GetCurrentUserMeInfo();
                }
            }
            catch (Exception m)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, m.Message);
            }
            String hint = Tr.Translate("Please, use this button to request a MS Teams authorization code.");
            String teamstext;

            // The comparison lowercases both ids with the current culture, so ids differing only
            // in case count as the same account. Two empty ids also match and hide the icon.
            if (App.ModelSource.User.teamsInfo.TeamsMeId.ToLower() == App.ModelSource.User.teamsInfo.TeamsUserId.ToLower())
            {
                System.Diagnostics.Debug.WriteLine("hide warning icon for teams");
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "hide warning icon for teams");

                teamstext = "_teamsRefreshToken.HideMenuImage()";
                AddContentObject("", null, teamstext);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Show warning icon for teams");
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "Show warning icon for teams");
                teamstext = "_teamsRefreshToken.ShowMenuImage()";
                AddContentObject("", null, teamstext);

                // When the ids differ, one line is put in front of the base hint. It names the
                // account the token was granted for, or says there is no access when TeamsMeId is
                // empty.
                if (!string.IsNullOrEmpty(App.ModelSource.User.teamsInfo.TeamsMeId))
                    hint = string.Format(Tr.Translate("Your current MS Teams Token was granted for '{0}'"), App.ModelSource.User.teamsInfo.TeamsMeId) + "\r\n" + hint;
                else
                    hint = Tr.Translate("You do not have access to MS Teams Collaborations.") + "\r\n" + hint;
            }
            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "hint for Teams button: " + hint);
            // The hint is JavaScript-string encoded because it is spliced between single quotes in
            // the RefreshMenuHint call. An apostrophe or line break in the text would otherwise
            // end the literal.
            hint = AlfaRunTimeEnv.RuntimePlatformService.JavaScriptStringEncode(hint);
            teamstext = "_teamsRefreshToken.RefreshMenuHint('" + hint + "')";
            AddContentObject("", null, teamstext);
        }
        /// <summary>
        /// Exchanges the stored Teams authorization code for a refresh token and then refreshes the
        /// menu state through HandleGetTeamsMeInfo. An empty code returns early, without any
        /// exchange or client script.
        /// </summary>
        private void HandleGetTeamsRefreshToken(PresentationEvent ev)
        {
            System.Diagnostics.Debug.WriteLine("HandleGetTeamsRefreshToken");
            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "HandleGetTeamsRefreshToken");
            string code = App.ModelSource.User.teamsInfo.TeamsAuthCode;
            if (string.IsNullOrEmpty(code))
            {
                System.Diagnostics.Debug.WriteLine("HandleGetTeamsRefreshToken auth code is empty");
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "HandleGetTeamsRefreshToken auth code is empty");
                return;
            }
            try
            {
                System.Diagnostics.Debug.WriteLine("HandleGetTeamsRefreshToken get token from code");
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, "HandleGetTeamsRefreshToken get token from code");
                AlfaMSTeamsSharedConfiguration TeamsConfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(App.ModelSource);
                if (TeamsConfig.TeamsEnabled)
                {
                    TeamsManager TMAnager = new TeamsManager(App.ModelSource);
                    TMAnager.SaveCurrentUserRefreshTokenFromAuthCode();
                }
            }
            catch (Exception m)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Debug, m.Message);
            }

            // This call runs even if the exchange threw, so the client always gets an updated icon
            // and hint after a code was present.
            HandleGetTeamsMeInfo(ev);
        }
        /// <summary>
        /// Rewrites a presentation-object event into an OpenBookmark action whose reference comes
        /// from ev.Result, then navigates. Existing action info is kept and only its reference
        /// replaced. A new OpenBookmark button is created only when none is attached. Events from
        /// other senders are left untouched.
        /// </summary>
        private void HandleNavigateToBookmark(PrideRen.PresentationEvent ev)
        {
            if (ev.Sender is PrideRen.AlfaPresentationObject)
            {
                PrideRen.AlfaPresentationObject po = (PrideRen.AlfaPresentationObject)ev.Sender;

                AlfaReference r = new AlfaReference(ev.Result);

                ev.Type = PresentationEventType.Action;
                ev.SubType = ButtonOperation.OpenBookmark;

                if (ev.ActionInfo == null)
                {
                    AlfaButton btn = new AlfaButton(ButtonOperation.OpenBookmark);
                    ev.ActionInfo = new AlfaActionInfo(btn);
                }
                ev.ActionInfo.Reference = r;


                HandleNavigationEvent(ev);
            }
        }
        /// <summary>
        /// Switches a selector to the class whose id is in ev.Result. The id is read with int.Parse
        /// using the current culture, so a non-integer result throws. The direct cast likewise
        /// requires a selector sender.
        /// </summary>
        protected void ChangeSelectorClass(PrideRen.PresentationEvent ev)
        {
            PrideRen.AlfaPresentationSelector selector = (PrideRen.AlfaPresentationSelector)ev.Sender;
            int classId = int.Parse(ev.Result);
            SelectorControl.ChangeSelectorClass(this, selector, classId);
            ev.Type = PresentationEventType.None; // Если делать  ODBExecuteEvent(ev), будет обработан XML для WindowsForms, ф-ция HandleGUIDepSelector.  NH-11, 2008.09.03
        }
        /// <summary>
        /// Handles toolbar commands for pivot-table and grid objects. The two fixed command ids get
        /// synthesized VoiceCommand buttons, and only the selector command also sets SubType.
        /// Without a button or a sender the method returns with ev.Type set to None.
        /// </summary>
        protected void HandleDevExpressEvent(PrideRen.PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            if (DevExpressHideTableCustomizerCommand.Equals(ev.ButtonId))
            {
                AlfaButton btn = new AlfaButton()
                {
                    Name = DevExpressHideTableCustomizerCommand,
                    ApplyTo = "BaseInstance",
                    Operation = ButtonOperation.VoiceCommand
                };
                ev.ActionInfo = new AlfaActionInfo(btn);
            }
            else if (DevExpressSelectorCommand.Equals(ev.ButtonId))
            {
                AlfaButton btn = new AlfaButton()
                {
                    Name = DevExpressSelectorCommand,
                    ApplyTo = "BaseInstance",
                    Operation = ButtonOperation.VoiceCommand,
                };
                ev.ActionInfo = new AlfaActionInfo(btn);
                ev.SubType = ev.ActionInfo.Operation;
            }
            if (!(ev.ActionInfo != null && ev.ActionInfo.Button != null) || ev.Sender == null) return;

            PrideRen.AlfaPresentationObject po = (PrideRen.AlfaPresentationObject)ev.Sender;
            string name = ev.ActionInfo.Name;

            // Toggle actions flip the button's Checked flag and send its new state to the client.
            // The state is formatted as "True" or "False", for example
            // ExecuteDevExpressAction('X', 'True'). The toolbar enabler is queued even when no
            // button with that name exists.
            if (_devExpressToggleActions.Contains(name))
            {
                AlfaButton button = po.FindButtonByName(name);
                if (button != null)
                {
                    button.Checked = !button.Checked;
                    string jsString = String.Format("ExecuteDevExpressAction('{0}', '{1}');", name, button.Checked);
                    AddContentObject("", null, jsString);
                }
                string toolbarEnabler = TelbeVo.POToolBar.GetEnablerScript(this, po);
                AddContentObject("", null, toolbarEnabler);
            }
            else
            {
                // Any name starting with "ExportTo" is left entirely to the client script. The
                // method returns here, before po.ExecuteEvent.
                if (name.StartsWith("ExportTo"))
                {
                    // Show dialog and export to required format
                    string jsString = "ExecuteDevExpressAction('" + name + "', null);";
                    AddContentObject("", null, jsString);
                    return;
                }
                // The case labels for the two command ids are constants, as C# switch labels must
                // be. Names matching no case fall through to po.ExecuteEvent unchanged.
                switch (name)
                {
                    case "ShowTableCustomizer":
                        {
                            // Show pivot-table field list
                            string jsString = "ExecuteDevExpressAction('" + name + "', null);";
                            AddContentObject("", null, jsString);
                            // The save buttons stay disabled while the field list is shown, and
                            // the hide command below re-enables them. Each change is pushed to the
                            // client through a fresh toolbar enabler script.
                            po.EnableButton("SavePivotTable", false);
                            po.EnableButton("SaveAsPivotTable", false);
                            string toolbarEnabler = TelbeVo.POToolBar.GetEnablerScript(this, po);
                            AddContentObject(String.Empty, null, toolbarEnabler);
                            break;
                        }
                    case DevExpressHideTableCustomizerCommand:
                        // Hide pivot-table field list
                        po.EnableButton("SavePivotTable", true);
                        po.EnableButton("SaveAsPivotTable", true);
                        string toolBarEnablerScript = TelbeVo.POToolBar.GetEnablerScript(this, po);
                        AddContentObject(String.Empty, null, toolBarEnablerScript);
                        break;
                    case DevExpressSelectorCommand:
                        // Only the selector command turns the event back into an Action. It
                        // becomes a NavigateToExternalUrl drill-down on the base instance, with no
                        // transaction and no rescan, handled by the presentation manager before
                        // the response is processed.
                        ev.Type = PresentationEventType.Action;
                        ev.SubType = ButtonOperation.NavigateToExternalUrl;
                        ev.ActionInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);

                        ev.ActionInfo.Button = new AlfaButton()
                        {
                            Operation = ButtonOperation.NavigateToExternalUrl,
                            ApplyTo = "BaseInstance",
                            ObjectSelector = "SimpleSelector:EMPTY_SelectorDef",
                            Name = "DrillDown", // 15.4.21
                            Transaction = false,
                            RescanAfterExecution = false
                        };
                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                        break;
                }
            }
            // Every path except the export branch and the early guard ends here. The event
            // therefore reaches the object with Type None, except for the selector command.
            po.ExecuteEvent(ev);
        }

        /// <summary>
        /// Lets a dashboard object process a client interaction. Afterwards it either rescans the
        /// application, when the object sets NeedRescan, or refreshes the toolbar if the object has
        /// one. The presentation manager response is handled in both cases. Senders that are not
        /// dashboards return with ev.Type set to None.
        /// </summary>
        private void HandleDevExpressDashboardInteraction(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            PrideRen.AlfaDevExpDashboardPresentationObject po = ev.Sender as PrideRen.AlfaDevExpDashboardPresentationObject;
            if (po is null) return;
            po.HandleDashboardInteraction(ev);
            if (ev.NeedRescan)
            {
                RescanApplication(ev);
            }
            else
            {
                if (po.HasToolBar)
                {
                    string toolbarEnabler = TelbeVo.POToolBar.GetEnablerScript(this, po);
                    AddContentObject(String.Empty, null, toolbarEnabler);
                }
            }
            HandlePresentationManagerResponse(ev);
        }
        /// <summary>
        /// Sets ev.Type to None. Whether or not the guard's return is taken, the method does
        /// nothing further with the event.
        /// </summary>
        protected void HandleFavouritesEvent(PrideRen.PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            if (!(ev.ActionInfo != null && ev.ActionInfo.Button != null) || ev.Sender == null) return;
        }
    }
}
