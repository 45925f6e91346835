/*
 * Builds client dialog models for message boxes. Create folds any number of event messages into
 * one dialog. The message with the highest type decides title, conclusion and button set, and
 * every message adds an icon-and-text element. Header and button colours come from the GUI scheme
 * for that type, and the event the client sends on close comes from the caller or is derived from
 * the show event. CreateButtons turns a button set into ordered button models, and
 * CreateDesignInfoMessageDialog builds a fixed single-message information dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using Microsoft.Extensions.Options;

namespace PrideRen.NextGen.PresentationModelFactories {
    public class MessageDialogFactory {
        /// <summary>
        /// Read once from the presentation manager's model source when the factory is constructed.
        /// </summary>
        protected readonly AlfaGuiScheme _scheme;
        protected readonly IRuntimePathManager _runtimePathManager;

        /// <summary>
        /// Copied from the runtime Debug option; when it is set, each message element also carries
        /// the message's details text.
        /// </summary>
        protected readonly bool _debugMode;

        public MessageDialogFactory(IAlfaPresentationManagerAccessor pmAccessor, IRuntimePathManager runtimePathManager, IOptions<BriritorRuntimeOptions> rtOptions) {
            _scheme = pmAccessor.PresentationManager.ModelSource.GuiScheme;
            _runtimePathManager = runtimePathManager;
            _debugMode = rtOptions.Value.Debug;
        }

        /// <summary>
        /// Both icon maps are keyed only by Error, Stop, Warning, Question and Info, so a message
        /// of any other type makes the lookups in Create throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<MessageType, string> _msgTypeToIconNameMap = new Dictionary<MessageType, string> {
            { MessageType.Error, "error32" },
            { MessageType.Stop, "stop32" },
            { MessageType.Warning, "warning32" },
            { MessageType.Question, "questionmark32" },
            { MessageType.Info, "info32" }
        };

        /// <summary>
        /// Icon font classes placed in each message element; Error and Stop share the same class.
        /// </summary>
        private static readonly Dictionary<MessageType, string> _msgTypeToIconClassMap = new Dictionary<MessageType, string> {
            { MessageType.Error, "dlt dlt-icon-error" },
            { MessageType.Stop, "dlt dlt-icon-error" },
            { MessageType.Warning, "dlt dlt-icon-warning" },
            { MessageType.Question, "alfa alfa-icon-help" }, //Question icon not found, question from alfa withrounded sq used instead
            { MessageType.Info, "alfa alfa-icon-tooltip" }
        };

        /// <summary>
        /// Default closing event for each show event, used only when Create gets no explicit
        /// closing event. Entries mapped to None produce no close event name for the client.
        /// </summary>
        protected static readonly Dictionary<PresentationEventType, PresentationEventType> _showToClosingEventMap = new Dictionary<PresentationEventType, PresentationEventType> {
            { PresentationEventType.Message_Show, PresentationEventType.Message_Close },
            { PresentationEventType.Editor_Message_Show, PresentationEventType.Editor_Message_Close },
            { PresentationEventType.Wizard_Message_Show, PresentationEventType.Wizard_Message_Close },
            { PresentationEventType.Wizard_CancelStepMessage_Show, PresentationEventType.Wizard_CancelStepMessage_Close },
            { PresentationEventType.Wizard_TrToPrimaryMessage_Show, PresentationEventType.Wizard_TrToPrimaryMessage_Close },
            { PresentationEventType.Editor_TrToPrimaryMessage_Show, PresentationEventType.Editor_TrToPrimaryMessage_Close },
            { PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show, PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close },
            { PresentationEventType.SolutionMessage_Show, PresentationEventType.None }, //null == close executed right now, no need to send response from client after closing.
            { PresentationEventType.LicenseMessage_Show, PresentationEventType.LicenseMessage_Close },
            { PresentationEventType.ExceptionMessage_Show, PresentationEventType.ExceptionMessage_Close },
            { PresentationEventType.Editor_Validation_Error, PresentationEventType.None}, //null == close executed right now, no need to send response from client after closing.
            { PresentationEventType.AboutDialog_Show, PresentationEventType.None }, //null == close executed right now, no need to send response from client after closing.
            { PresentationEventType.Explorer_Prompt_Show, PresentationEventType.Explorer_Prompt_Close }
        };

        /// <summary>
        /// messages is enumerated once, sorted by descending type; bReloadOnClose is passed through
        /// unchanged.
        /// </summary>
        public DialogModel Create(IEnumerable<EventMessage> messages, PresentationEventType? showEventType, PresentationEventType? closingEventType, bool bReloadOnClose) {
            string conclusionText = null;
            string titleText = null;
            MessageBoxButtons buttons = MessageBoxButtons.None;
            MessageType msgType = MessageType.None;
            var messageBoxButtonTexts = new AlfaStrArray();
            var messageElements = new List<DialogMessageElementModel>();

            foreach(EventMessage evtMsg in messages.OrderByDescending(em => em.MessageType)) {
                MessageType curMessageType = evtMsg.MessageType;
                // Only a strictly greater type replaces the header fields. After the descending
                // sort, the first message therefore sets title, buttons, conclusion and button
                // names, and later messages of equal type keep them. If no message's type exceeds
                // MessageType.None, buttons stay None, which yields a single Close button.
                if(curMessageType > msgType) {
                    msgType = curMessageType;
                    buttons = evtMsg.Buttons;
                    titleText = evtMsg.Caption;
                    conclusionText = evtMsg.Conclusion;
                    messageBoxButtonTexts = evtMsg.ButtonNames;
                } 
                
                string iconSrc = _runtimePathManager.GetSystemIconVirtualPath(_msgTypeToIconNameMap[curMessageType] + ".png");

                // One element is added per message in the sorted order, so elements with the
                // highest type come first.
                var messageElement = new DialogMessageElementModel {
                    Parts = new DialogMessageElementPart[] {
                        new DialogMessageElementPartIcon {Icon = new IconModel {
                            IconSourceType = IconModel.IconSourceTypes.Name,
                            IconSource = _msgTypeToIconClassMap[curMessageType]
                        }},
                        new DialogMessageElementPartDetailsText {
                            MessageText = evtMsg.Message,
                            MessageDetailsText = _debugMode ? evtMsg.Details : null
                        }
                    }
                };

                messageElements.Add(item: messageElement);
            }

            string buttonColor = null;
            string buttonTextColor = null;
            // Window header colours are the default. The four styled types below replace them and
            // also set the button colours, which otherwise stay null.
            string titleColor = AlfaColorTranslator.ToHtml(_scheme.WindowHeaderBackColor);
            string titleTextColor = AlfaColorTranslator.ToHtml(_scheme.WindowHeaderForeColor);

            switch(msgType) {
                case MessageType.Stop:
                case MessageType.Error:
                    titleColor = AlfaColorTranslator.ToHtml(_scheme.ErrorBackColor);
                    titleTextColor = AlfaColorTranslator.ToHtml(_scheme.ErrorForeColor);
                    buttonTextColor = AlfaColorTranslator.ToHtml(_scheme.ErrorForeColor);
                    buttonColor = AlfaColorTranslator.ToHtml(_scheme.ErrorBackColor);
                    break;
                case MessageType.Info:
                    titleColor = AlfaColorTranslator.ToHtml(_scheme.InfoBackColor);
                    titleTextColor = AlfaColorTranslator.ToHtml(_scheme.InfoForeColor);
                    buttonTextColor = AlfaColorTranslator.ToHtml(_scheme.InfoForeColor);
                    buttonColor = AlfaColorTranslator.ToHtml(_scheme.InfoBackColor);
                    break;
                case MessageType.Question:
                    titleColor = AlfaColorTranslator.ToHtml(_scheme.QuestionBackColor);
                    titleTextColor = AlfaColorTranslator.ToHtml(_scheme.QuestionForeColor);
                    buttonTextColor = AlfaColorTranslator.ToHtml(_scheme.QuestionForeColor);
                    buttonColor = AlfaColorTranslator.ToHtml(_scheme.QuestionBackColor);
                    break;
                case MessageType.Warning:
                    titleColor = AlfaColorTranslator.ToHtml(_scheme.WarningBackColor);
                    titleTextColor = AlfaColorTranslator.ToHtml(_scheme.WarningForeColor);
                    buttonTextColor = AlfaColorTranslator.ToHtml(_scheme.WarningForeColor);
                    buttonColor = AlfaColorTranslator.ToHtml(_scheme.WarningBackColor);
                    break;

            }

            // An explicit closing event wins; otherwise the show event is looked up in the map,
            // and the result is null when neither gives one. Example: show Editor_Message_Show
            // with no closing event resolves to Editor_Message_Close.
            PresentationEventType? resultedClosingEventType = closingEventType.HasValue
                ? closingEventType.Value
                : showEventType.HasValue && _showToClosingEventMap.TryGetValue(showEventType.Value, out PresentationEventType evtType)
                    ? evtType : null;

            // None is a resolved value meaning no close event, so it becomes a null name just like
            // an unresolved one.
            string closingEventName = resultedClosingEventType.HasValue&& resultedClosingEventType.Value!= PresentationEventType.None ? resultedClosingEventType.Value.ToString() : null;

            // ToArray enumerates CreateButtons here, so an unknown button set throws inside
            // Create; the dialog size is fixed at 600 by 400.
            return new DialogModel {
                Title = titleText,
                ButtonBackColor = buttonColor,
                ButtonTextColor = buttonTextColor,
                TitleBackColor = titleColor,
                TitleTextColor = titleTextColor,
                ConclusionText = conclusionText,
                Messages = messageElements,
                Buttons = CreateButtons(buttons, messageBoxButtonTexts).ToArray(),
                StylingMessageType = msgType.ToString(),
                CloseEventTypeName = closingEventName,
                ReloadOnClose = bReloadOnClose,
                Width = 600,
                Height = 400,
            };
        }

        /// <summary>
        /// Shows the object's design information as one Info message titled with the object name
        /// and the translated label, with a single Close button returning cancel.
        /// </summary>
        public DialogModel CreateDesignInfoMessageDialog(AlfaPresentationObject po) {
            string messageText = po.GetDesignInfo();
            string titleText = po.Name + " " + Tr.Translate("Design Information");

            return new DialogModel {
                Title = titleText,
                Messages = new[] {
                        new DialogMessageElementModel {
                            Parts = new DialogMessageElementPart[] {
                                new DialogMessageElementPartDetailsText {
                                    MessageText = messageText
                                }
                            },
                            MessageType = DialogMessageElementModel.MessageTypes.Info
                        }
                },
                Buttons = new[] {
                    new DialogButtonElementModel {
                        Result = "cancel",
                        Text = Tr.Translate("Close")
                    }
                },
                Width = 600,
                Height = 400
            };
        }

        /// <summary>
        /// Lazy iterator: no button is built, and the default case does not throw, until it is
        /// enumerated. The closing or cancelling button comes first, and Result holds the string
        /// the client reports. buttonTexts is read only for YesNo.
        /// </summary>
        protected IEnumerable<DialogButtonElementModel> CreateButtons(MessageBoxButtons btns, AlfaStrArray buttonTexts = null) {
            switch(btns) {
                case MessageBoxButtons.None:
                    // No explicit buttons still gives the user one way out: a Close button
                    // reporting cancel.
                    yield return new DialogButtonElementModel { Result = "cancel", Text = Tr.Translate("Close") };
                    break;
                case MessageBoxButtons.OKCancel:
                    yield return new DialogButtonElementModel {
                        Result = "cancel",
                        Text = Tr.Translate("Cancel"),
                        IsCloseButton = true
                    };
                    yield return new DialogButtonElementModel {
                        Result = "ok",
                        Text = Tr.Translate("OK"),
                        IsDefault = true
                    };
                    break;
                case MessageBoxButtons.YesNo:
                    // ElementAtOrDefault behind ?. yields null for a null or too short array, so a
                    // missing or blank second entry falls back to the translated No.
                    string str = string.IsNullOrWhiteSpace(buttonTexts?.ElementAtOrDefault(1))
                        ? Tr.Translate("No") : buttonTexts[1];
                    yield return new DialogButtonElementModel {
                        Result = "cancel",
                        Text = str,
                        IsCloseButton = true
                    };
                    str = string.IsNullOrWhiteSpace(buttonTexts?.ElementAtOrDefault(1))
                        ? Tr.Translate("Yes") : buttonTexts[0];
                    yield return new DialogButtonElementModel {
                        Result = "yes",
                        Text = str
                    };
                    break;
                case MessageBoxButtons.OK:
                    // The single OK button is the default and reports yes.
                    yield return new DialogButtonElementModel {
                        Result = "yes",
                        Text = Tr.Translate("OK"),
                        IsDefault = true
                    };
                    break;
                case MessageBoxButtons.NoYes:
                    yield return new DialogButtonElementModel {
                        Result = "no",
                        Text = Tr.Translate("No"),
                        IsCloseButton = true
                    };
                    yield return new DialogButtonElementModel {
                        Result = "yes",
                        Text = Tr.Translate("Yes"),
                    };
                    break;
                case MessageBoxButtons.YesNoCancel:
                    // Three buttons: Cancel closes the dialog, while No and Yes report their own
                    // results.
                    yield return new DialogButtonElementModel {
                        Result = "cancel",
                        Text = Tr.Translate("Cancel"),
                        IsCloseButton = true
                    };
                    yield return new DialogButtonElementModel {
                        Result = "no",
                        Text = Tr.Translate("No"),
                    };
                    yield return new DialogButtonElementModel {
                        Result = "yes",
                        Text = Tr.Translate("Yes"),
                    };
                    break;
                case MessageBoxButtons.OKDelete:
                    // Here Ok is the closing button and reports cancel, while Delete reports yes.
                    yield return new DialogButtonElementModel {
                        Result = "cancel",
                        Text = Tr.Translate("Ok"),
                        IsCloseButton = true
                    };
                    yield return new DialogButtonElementModel {
                        Result = "yes",
                        Text = Tr.Translate("Delete"),
                    };
                    break;
                default:
                    // Any other MessageBoxButtons value throws once enumeration reaches it.
                    throw new InvalidOperationException($"Unexpected buttons set: '{btns}'");
            }
        }
    }
}
