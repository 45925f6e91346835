/*
 * Takes an edited control value from the client, saves it and sends the refreshed control back.
 * The Start event resolves the control, its base class and its property into fields.
 * SaveChangedData then picks a path by control subtype: GenericAttribute, Role, Indicator, or an
 * ordinary property value read from the client payload. An ordinary value is either saved at once
 * in a transaction or, when a reference is cleared, held in pendingSave until a Yes/No
 * confirmation comes back as Message_Close. The fields set on Start are reused by later events, so
 * Start must come first.
 */
namespace PrideRen.PresentationEventHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using QuanoLix;
    using AlfaCore;
    using AlfaCore.DataActionRules;
    using PrideRen.Exceptions;
    using PrideRen.Model;
    using MibeNor.Model.Response;
    using MibeNor.ResourceProviders;
    using Microsoft.Extensions.DependencyInjection;
    using Newtonsoft.Json.Linq;

    public class AlfaPresentationHandlerGenericInplaceEdit : AlfaPresentationHandlerEdit
    {
        private AlfaContext cntx;
        private GenericInlineEditHelper genericInlineEditHelper;
        private AlfaView view;
        private AlfaControl ctrl;
        private AlfaClass baseClass;
        private AlfaProperty property;
        /// <summary>
        /// Holds the value built on Start and the content area to recreate after saving. It is kept
        /// until the confirmed Message_Close that saves it.
        /// </summary>
        private (AlfaValue value, AlfaObjectView objectView) pendingSave;
        private GenericAttributeManager genAttrManager;
        private readonly IUploadDownloadFileStorageProvider _storageProvider;

        public AlfaPresentationHandlerGenericInplaceEdit(AlfaPresentationManager aMngr)
          : base(aMngr)
        {
            this.cntx = new AlfaContext(this.ms);
            this.genericInlineEditHelper = this.ms.ServiceProvider.GetService<GenericInlineEditHelper>();
            this._storageProvider = this.ms.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
            this.genAttrManager = new GenericAttributeManager(this.ms);
        }

        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            // Starts true and turns false only when the sender is not a control or when the dialog
            // reply is false. When it is false, the rescan and refresh step at the end is skipped.
            bool validationError = true;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    this.ctrl = e.Sender as AlfaControl;
                    if (this.ctrl == null)
                    {
                        validationError = false;
                        e.Stop = true;
                        break;
                    }
                    this.view = this.ctrl.View;
                    this.baseClass = this.GetBaseInstance(this.ctrl).Class;
                    this.property = this.baseClass.GetProperty(this.ctrl.PropertyName);

                    e.CurrentObject = this.ctrl;

                    // An OpenRecord action skips saving and goes straight to the base handler.
                    if (e.ActionInfo != null && e.ActionInfo.Operation == ButtonOperation.OpenRecord)
                    {
                        base.HandleEvent(e);
                        break;
                    }

                    // True means the value was saved or a validation error message was prepared,
                    // so the event stops here. False comes from a cleared reference, which now
                    // needs confirmation, or from a generic attribute update that failed inside
                    // its try block.
                    if (this.SaveChangedData(e))
                    {
                        e.Stop = true;
                        break;
                    }

                    // Reaching this point needs an action, such as the clear-reference action that
                    // SaveChangedData builds.
                    if (e.ActionInfo == null)
                    {
                        throw new InvalidOperationException("Incorrect state: ActionInfo cannot be null.");
                    }

                    // With confirmation, the event becomes a Yes/No question and the reply comes
                    // back as Message_Close. Without it, the action runs now through the base
                    // handler.
                    if (e.ActionInfo.ShowConfirmation)
                    {
                        this.SetModalEvent(e);
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
                    }
                    else
                    {
                        e.Type = PresentationEventType.Start;
                        base.HandleEvent(e);
                    }
                    break;
                case PresentationEventType.Message_Close:
                    // This is an assignment: the boolean dialog reply is stored in
                    // validationError. Yes saves pendingSave and lets the closing step run. No
                    // leaves the event as it is.
                    if (validationError = (bool)e.Arg)
                    {
                        e.Stop = true;
                        this.SavePropertValueInInstance(this.pendingSave);
                    }
                    break;
                default:
                    base.HandleEvent(e);
                    break;
            }

            // If SetNeedRescan does not ask for a full rescan, only this control's model is
            // rebuilt and appended to ResponseParts. This cast needs ResponseParts to be a List.
            if (e.Stop && validationError)
            {
                this.SetNeedRescan(e);

                if (!e.NeedRescan)
                {
                    var dataModel = this.manager.BriritorServicesProvider.GetRequiredService<ValueControlModelFactory>()
                        .Create(this.ctrl);

                    ((List<ResponseModelPart>)e.ResponseParts).Add(dataModel);
                }
            }
        }

        /// <summary>
        /// The control's own artifact reference wins over the view's base instance. The view field
        /// must already be set, which Start does before calling this.
        /// </summary>
        private AlfaInstance GetBaseInstance(AlfaControl ctrl)
        {
            if (ctrl != null && !AlfaReference.IsNullOrEmpty(ctrl.Wfs_ArtifactRef))
            {
                return this.ms.GetInstance(ctrl.Wfs_ArtifactRef);
            }

            return this.view.BaseInstance;
        }

        /// <summary>
        /// Uses the same precedence as GetBaseInstance, so the value is read from and written to
        /// the same object.
        /// </summary>
        private AlfaReference GetBaseReference(AlfaControl ctrl)
        {
            if (ctrl != null && !AlfaReference.IsNullOrEmpty(ctrl.Wfs_ArtifactRef))
            {

                return ctrl.Wfs_ArtifactRef;
            }

            return this.view.BaseReference;
        }

        /// <summary>
        /// The GenericAttribute path is taken before the payload is read, because that method reads
        /// the payload itself. Other paths use only the first element of the "data" array. A
        /// missing or empty array throws AlfaSolutionException.
        /// </summary>
        private bool SaveChangedData(PresentationEvent ev)
        {
            if (this.ctrl.SubType == "GenericAttribute")
            {
                return this.SaveGenericAttributeData(ev);
            }

            var data = (ev.EventPayload["data"] as JArray)?.FirstOrDefault();

            if (data == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Invalid client request."));
            }

            if (this.ctrl.SubType == "Role")
            {
                return this.SaveRoleValue(data);
            }

            var extractorHelper = new GenericInlineEditHelper.UpdatedValuesExtractorHelper(data, ev, this._storageProvider);

            if (this.ctrl.SubType == "Indicator")
            {
                return this.SaveIndicatorValue(data, extractorHelper);
            }

            bool result = true;
            AlfaValue aVal = this.GetBaseInstance(this.ctrl).GetValue(this.property.Name);

            AlfaValue newValue = AlfaValue.MakeValue(aVal.Type);

            var valueControlDef = this.ctrl.ControlDef as ValueControlDef;

            // True only for string values whose property has no defined default. It is handed to
            // the helper as a delegate.
            Func<bool> fromDb = () => aVal.Type == AlfaValueType.String && this.property.DefaultValue?.Defined() != true;

            var setNewValueResult = this.genericInlineEditHelper.SetNewValueFromClientData(
                data,
                extractorHelper,
                aVal,
                newValue,
                valueControlDef.RangeDataset,
                valueControlDef.ChoicePresentationStyle,
                fromDb
                );

            var errorMessage = setNewValueResult.Item1;
            // Rich text is checked only for Text values that the class marks as rich text for this
            // property, and only when there is no error. The validated HTML is stored as a
            // translated rich-text value for the current culture, and its plain text becomes the
            // datum. An empty datum clears the value.
            if (aVal.Type == AlfaValueType.Text && this.ms.FindClassById(this.GetBaseInstance(this.ctrl).ClassId).GetEffectiveHasRichText(this.property.Name) && string.IsNullOrEmpty(errorMessage))
            {
                var newAlfaTextValue = (AlfaTextValue)newValue;

                if (!string.IsNullOrEmpty(newAlfaTextValue.Datum))
                {
                    var validatedHtml = HtmlContentValidator.ValidateRichTextHtmlFragmentWithUserFriendlyExceptionMessage(newAlfaTextValue.Datum, this.ms.ViewManager);

                    newAlfaTextValue.Set(validatedHtml.ClearText);
                    newAlfaTextValue.PutRichTextTrValue(validatedHtml.Html, this.ms.CurrentCulture.LCID, this.ms.MultiCultureManager.DefaultOrConfigCultureCode);
                }
                else
                {
                    newAlfaTextValue.Clear();
                }
            }
            // The message joins the error and the translated caption. For example, "Too long" and
            // caption "Name" give "Too long. Name.". Returning true stops the event and nothing is
            // saved.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                string errMsg = errorMessage + ". " + Tr.TranslateMM(this.ctrl.Caption) + ".";
                ev.Type = PresentationEventType.Message_Show;
                ev.EventMessage = new EventMessage(errMsg, MessageType.Error, MessageBoxButtons.OK);
                ValidationResultModel valRes = new ValidationResultModel
                {
                    Id = this.ctrl.Id,
                    IsValid = false,
                    ValidationErrorMessage = errMsg
                };
                ((List<ResponseModelPart>)ev.ResponseParts).Add(valRes);
                return true;
            }


            var fileUids = ev.FileIDs;
            AlfaObjectView owner = null;
            // Only a ValueControl records its hosting content area. After saving,
            // SavePropertValueInInstance recreates that area's view.
            if (this.ctrl.Type == "ValueControl")
            {
                owner = this.view.HostingContentArea;
            }

            this.pendingSave = (newValue, owner);

            // Files listed in the event are removed from storage, the method waits for every
            // removal, and then the list is cleared.
            if (fileUids != null)
            {
                Task[] tasks = ev.FileIDs.Select(fid => this._storageProvider.RemoveFileAsync(fid)).ToArray();
                Task.WaitAll(tasks);
                ev.FileIDs = null;
            }
            // An undefined reference, a deleted picture, is not saved yet. The action is replaced
            // by a clear-reference operation that asks for confirmation, and false is returned so
            // HandleEvent shows the question. pendingSave is kept for the reply.
            if (newValue.Type == AlfaValueType.Reference && !newValue.Defined())
            {
                ev.ActionInfo = new AlfaActionInfo(new AlfaButton
                {
                    Operation = ButtonOperation.ClassOfDocumentRef_ClearReferenceValue,
                    RescanAfterExecution = false,
                })
                {
                    ShowConfirmation = true,
                    Message = Tr.Translate("Are you sure you want to delete this picture?"),
                };
                result = false;
            }
            else
            {
                // Before saving, the qualified name of the parent button's view entry is recorded
                // on the owner as LastActionViewEntry.
                if ((owner != null) && (this.ctrl != null) && (this.ctrl.View != null) && (this.ctrl.View.HostingContentAreaItemButton != null))
                {
                    var parentBtn = this.ctrl.View.HostingContentAreaItemButton;

                    if (parentBtn.OvRuntimeOptions().ViewEntry != null)
                    {
                        owner.LastActionViewEntry = parentBtn.OvRuntimeOptions().ViewEntry.QualifiedName;
                    }
                }
                this.SavePropertValueInInstance(this.pendingSave);
            }

            return result;
        }

        /// <summary>
        /// The "value" field must be an array of instance reference strings, which is passed with
        /// the base reference to the role service. Always returns true.
        /// </summary>
        private bool SaveRoleValue(JToken data)
        {
            this.ctrl.GetRoleValue();
            string[] updatedInstancesRefs = data["value"]!.ToObject<string[]>();
            this.view.AssociatedObjectsSupportService.SaveUpdatedRoleValue(this.ctrl, updatedInstancesRefs, this.GetBaseReference(this.ctrl));
            return true;
        }

        /// <summary>
        /// A blank LinearIndicator stands in as the current value. The converted indicator is
        /// passed as a string to the indicator service. Always returns true.
        /// </summary>
        private bool SaveIndicatorValue(JToken data, GenericInlineEditHelper.UpdatedValuesExtractorHelper extractorHelper)
        {
            var indicatorTypeProperties = ((IndicatorValueControlDef)this.ctrl.ControlDef).IndicatorTypeProperties;
            AlfaValue indicatorValue = AlfaValue.MakeValue(AlfaValueType.LinearIndicator);
            AlfaValue tmpValue = AlfaValue.MakeValue(AlfaValueType.LinearIndicator);

            this.genericInlineEditHelper.SetNewValueFromClientData(
                data,
                extractorHelper,
                tmpValue,
                indicatorValue,
                indicatorTypeProperties.RangeDataSet,
                null,
                () => false);


            this.view.AssociatedObjectsSupportService.SaveUpdatedIndicatorValue(this.ctrl, string.Concat(indicatorValue), this.GetBaseReference(this.ctrl));

            return true;
        }

        /// <summary>
        /// The transaction commits only if result was set after SetNewPropertyValue succeeded,
        /// because the finally block ends it with that flag. Range validation errors are rethrown
        /// without logging. Other exceptions are logged at debug level, then rethrown. A
        /// transaction that did not execute raises its last error message.
        /// </summary>
        private bool SavePropertValueInInstance((AlfaValue value, AlfaObjectView objectView) pendingSave)
        {
            AlfaValue value = pendingSave.value;
            AlfaTransactionResult tres = null;
            bool result = false;
            this.cntx.StartTransaction();
            try
            {
                var baseReference = this.GetBaseReference(this.ctrl);
                this.genericInlineEditHelper.SetNewPropertyValue(this.baseClass, this.property, value, baseReference);
                result = true;

                // после сохранения данных необходимо реализовать действия при изменении одного свойства
                var dataActions = this.ms.DataActionManager.GetDataActionsForInlineEditing(this.baseClass.Name, this.property.Name);
                // Data actions defined for inline editing of this class and property are attached
                // to the active transaction. This replaces any list that was already there.
                if (dataActions.Count > 0)
                {
                    var dataActionRulesExecutionInfo = new DataActionRulesExecutionInfo
                    {
                        DataActions = dataActions,
                        BaseObject = baseReference
                    };

                    this.ms.GetActiveTransaction().DataActionRulesExecInfos = new List<DataActionRulesExecutionInfo> {
                        dataActionRulesExecutionInfo
                    };
                }
            }
            catch (PropertyRangeValidationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                throw;
            }
            finally
            {
                tres = this.cntx.EndTransaction(result);
            }
            if (tres != null && !tres.Executed)
            {
                throw new AlfaSolutionException(tres.LastErrorMessage);
            }

            if (pendingSave.objectView is not null)
            {
                pendingSave.objectView.View.RecreateObjectView();
            }

            return result;
        }

        /// <summary>
        /// Loads the attribute with its translations and converts the client data against its
        /// current value type. An error message goes into the response the same way as for ordinary
        /// properties.
        /// </summary>
        private bool SaveGenericAttributeData(PresentationEvent ev)
        {
            var baseReference = this.GetBaseReference(this.ctrl);
            ValueControlDef aControlDef = this.ctrl.ControlDef as ValueControlDef;
            var attrRef = ((AlfaObjectDef)aControlDef).Reference;

            var attr = genAttrManager.GetAttributeForEditWithTranslations(attrRef);
            var curValue = attr.GetAlfaValue();
            AlfaValue newValue = AlfaValue.MakeValue(curValue.Type);

            var data = (ev.EventPayload["data"] as JArray)?.FirstOrDefault();
            if (data == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Invalid client request."));
            }

            var extractorHelper = new GenericInlineEditHelper.UpdatedValuesExtractorHelper(data, ev, this._storageProvider);

            var setNewValueResult = this.genericInlineEditHelper.SetNewValueFromClientData(
                data,
                extractorHelper,
                curValue,
                newValue,
                aControlDef.RangeDataset,
                aControlDef.ChoicePresentationStyle,
                () => false);

            var errorMessage = setNewValueResult.Item1;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                string errMsg = errorMessage + ". " + Tr.TranslateMM(this.ctrl.Caption) + ".";
                ev.Type = PresentationEventType.Message_Show;
                ev.EventMessage = new EventMessage(errMsg, MessageType.Error, MessageBoxButtons.OK);
                ValidationResultModel valRes = new ValidationResultModel
                {
                    Id = this.ctrl.Id,
                    IsValid = false,
                    ValidationErrorMessage = errMsg
                };
                ((List<ResponseModelPart>)ev.ResponseParts).Add(valRes);
            }

            this.cntx.StartTransaction();
            AlfaTransactionResult tres = null;
            bool result = false;
            try
            {
                AlfaInstance inst = this.ms.GetInstanceForUpdate(attrRef);
                AlfaValue ownerVal = inst.GetValue("Owner");

                bool removeValue = false;
                // A value counts as removed when it is null, undefined, or only whitespace.
                if (newValue == null || !newValue.Defined() || newValue.ToString().Trim() == "")
                {
                    removeValue = true;
                }

                // If this object already owns the attribute, its Value is changed or cleared in
                // place. Otherwise a copy owned by this object is created, and the control
                // definition is pointed at the copy, so later edits go to the copy.
                if (ownerVal.ToString().Equals(baseReference.ToString()))
                {
                    if (removeValue)
                    {
                        attr.Value = "";
                    }
                    else
                    {
                        attr.SetAlfaValue(newValue);
                    }
                    if (!String.IsNullOrEmpty(attr.Value))
                    {
                        inst.PutValue("Value", attr.Value);
                    }
                    else
                    {
                        inst.ClearValue("Value");
                    }
                }
                else
                {
                    var cloneInst = genAttrManager.CreateInstance(attr);
                    cloneInst.PutValue("Owner", baseReference);

                    if (!removeValue)
                    {
                        cloneInst.PutValue("Value", newValue);
                    }
                    // The new instance keeps a reference to the attribute it was derived from
                    // in its Base property
                    cloneInst.PutValue("Base", attr.Reference);
                    ((AlfaObjectDef)aControlDef).Reference = cloneInst.Reference;
                }
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            finally
            {
                tres = this.cntx.EndTransaction(result);
            }
            if (tres != null && !tres.Executed)
            {
                throw new AlfaSolutionException(tres.LastErrorMessage);
            }

            return result;

        }
    }
}
