/*
 * Shows the license dialog and handles its closing. Start saves the event's license state, builds
 * an OpenRecord action without a transaction on a temporary CntxLicense instance carrying the
 * message, and picks the error or warning form by result. Editor_Close uses that saved state. A
 * Fatal result keeps the view open by closing the wizard instead. Otherwise the base handler
 * closes the form. An Error result then shows a message and queues a new Start so the dialog opens
 * again.
 */
namespace PrideRen.PresentationEventHandlers
{
    using QuanoLix;
    using AlfaCore;

    public class AlfaPresentationHandlerLicense : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// Сообщение о ошибке проверки лицензии
        /// </summary>
        protected AlfaLicenseValidationState licState;
        /// <summary>
        /// Ид формы лицензии для сообщения проблем с ней
        /// </summary>
        public const string LIC_WARNING_DLG = "CntxLicenseDialog_WarningMsg";
        /// <summary>
        /// Ид ошибочной формы лицензии
        /// </summary>
        public const string LIC_ERROR_DLG = "CntxLicenseDialog_ErrorMsg";

        public AlfaPresentationHandlerLicense(AlfaPresentationManager aMngr) : base(aMngr)
        {
            // The model source is taken from the manager's ModelSource.
            this.ms = aMngr.ModelSource;
        }

        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    this.licState = e.LicenseState;
                    this.SetModalEvent(e);
                    e.ActionInfo = new AlfaActionInfo();
                    e.ActionInfo.Button = new AlfaButton();
                    e.ActionInfo.Button.Transaction = false;
                    e.Type = PresentationEventType.Start;
                    e.ActionInfo.SetOperation(ButtonOperation.OpenRecord);
                    e.SubType = ButtonOperation.OpenRecord;
                    // The warning form is the default. Only an Error result switches to the error
                    // form.
                    e.ActionInfo.View = LIC_WARNING_DLG;
                    if (this.licState.Result == AlfaLicenseValidationState.Results.Error)
                    {
                        e.ActionInfo.View = LIC_ERROR_DLG;
                    }
                    e.ActionInfo.Button.Transaction = false;
                    AlfaClass cls = this.ms.FindClassByName("CntxLicense");
                    // A temporary instance carries the license message to the form through its
                    // Message value.
                    e.ActionInfo.Instance = this.ms.CreateTmpInstance(cls);
                    this.ms.Context.PutValue((IAlfaInstance)e.ActionInfo.Instance, "Message", licState.Message);
                    LogHelper.WriteInfo(LogSubjects.General, "AlfaPresentationHandlerLicense HandleEvent Start.");
                    base.HandleEvent(e);
                    break;
                case PresentationEventType.Editor_Close:
                    if (licState != null && licState.Result == AlfaLicenseValidationState.Results.Fatal)
                    {
                        // Фатальная ошибка? Не вылетаем, а оставляем окошко просмотра
                        this.licState = null;
                        // The event is reset from the saved modal event. It then becomes
                        // Wizard_Close with Arg false, so no message is shown and a rescan is
                        // requested.
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Wizard_Close;
                        e.Arg = false; // Это признак того, что не надо выводить сообщение плюс задачка вернуть предыдущее событие
                        this.SetNeedRescan(e);
                        this.ClearPostOperation(e);
                        e.Stop = true;
                        break;
                    }
                    base.HandleEvent(e);
                    if (e.PendingEvent != null)
                    {
                        e.PendingEvent.LicenseState = this.licState;
                    }
                    e.LicenseState = null;
                    // Arg is kept aside while the event is reset from the modal event, then put
                    // back before the event stops.
                    object arg = e.Arg;
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.LicenseForm_Close;
                    // On Error, the event becomes Message_Close with a "License Error" message. A
                    // new pending Start event makes the dialog open again after it.
                    if (this.licState.Result == AlfaLicenseValidationState.Results.Error)
                    {
                        // Если Invalid, то вылетаем, договорившись делать очередной Start (Сначала закрывается окно, и с шансом 50/50
                        // уже после этого событие открытие и ловит окно обратно, поэтому вылетание найдет окно в процессе открытия - что конечно будет странно)
                        e.PendingEvent = new PresentationEvent();
                        e.Type = PresentationEventType.Message_Close;
                        e.EventMessage = new EventMessage("License Error")
                        {
                            MessageType = (licState.Result == AlfaLicenseValidationState.Results.Error) ? MessageType.Error : MessageType.Info,
                        };

                        e.PendingEvent.Type = PresentationEventType.Start;
                    }
                    // The saved state is set to OK after handling, so the Error branch does not
                    // run again for this state object.
                    licState.Result = AlfaLicenseValidationState.Results.OK;
                    LogHelper.WriteInfo(LogSubjects.General, "AlfaPresentationHandlerLicense HandleEvent Close.");
                    e.Arg = arg;
                    e.Stop = true;
                    break;
            }
        }
    }
}
