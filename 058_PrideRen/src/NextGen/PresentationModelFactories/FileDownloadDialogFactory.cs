/*
 * Prepares a file-download dialog from a view. It writes the ready-for-download prompt into the
 * view and wires its download button to the file token. It then builds the view model and wraps it
 * in an edit dialog that has a single Close button. CreateFileInfo returns a bare model holding
 * just the token.
 */
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.Options;
using AlfaCore.Infrastructure;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Factory create model (from server to client) for file download dialog
    /// </summary>
    internal class FileDownloadDialogFactory : BasePresentationFactory
    {
        /// <summary>
        /// The header and footer heights are added to the view height to size the dialog frame; the
        /// footer allows for the button row.
        /// </summary>
        private const int headerHeight = 30;
        private const int footerHeight = 30 + 32;
        private readonly IViewModelFactory _viewModelFactory;

        private readonly IAlfaPresentationManagerAccessor _pmAccessor;
        private readonly IRuntimePathManager _runtimePathManager;
        private readonly BriritorRuntimeOptions _runtimeOptions;
        public FileDownloadDialogFactory(IAlfaPresentationManagerAccessor pmAccessor,
            IViewModelFactory viewModelFactory,
            IRuntimePathManager runtimePathManager,
            IOptions<BriritorRuntimeOptions> rtOptions) : base(pmAccessor)
        {
            _viewModelFactory = viewModelFactory;
            _pmAccessor       = pmAccessor;
            _runtimePathManager = runtimePathManager;
            _runtimeOptions = rtOptions.Value;
        }

        public ResponseModelPart Create(AlfaView view, string finalFileName, string fileToken)
        {
            // The file name is stripped of characters invalid in XML before it is joined with the
            // translated text.
            string promptText = finalFileName.CleanInvalidXmlChars() + ", " + Tr.Translate("is ready for download.");

            // Both named controls are optional; a missing one is simply skipped.
            var p = view.FindControlByName("Prompt");
            if (p != null)
            {
                p.Caption = promptText.CleanInvalidXmlChars();
            }

            var dlb = view.FindControlByName("DownloadButton");
            if (dlb != null)
            {
                // This changes the view's own control definition, so it must happen before the
                // view model is built below, or the button would lack the token and the
                // DownloadFile operation.
                var cDef = dlb.ControlDef;
                cDef.Parameters = fileToken;
                cDef.Operation = ButtonOperation.DownloadFile;

            }
            // The cast throws InvalidCastException if the factory returns any other view model
            // type.
            var viewModel = (AlfaViewModel)_viewModelFactory.Create(view, false);
            // The Close button and the frame's cross both raise Editor_Cancel.
            var closeButtonModel = new DialogButtonModel
            {
                Caption = Tr.Translate("Close"),
                EditorEventName = PresentationEventType.Editor_Cancel.ToString(),
                IsPrimary = false
            };
            // For example, a view 200 high gives FrameHeight 30 + 62 + 200 = 292. Fractional view
            // sizes are truncated by the int casts.
            return new EditDialogModel
            {
                Id = "dl_" + Base36Utility.CreateBase36Guid(),
                DialogCaption = Tr.Translate("Download File"),
                ViewModel = viewModel,
                DialogButtons = new [] {closeButtonModel},
                FrameHeight = (int)(headerHeight + footerHeight + view.Height),
                FrameWidth = (int)(view.Width),
                ContentHeight = (int)(view.Height),
                ContentWidth = (int)(view.Width),
                CrossClickEventName = PresentationEventType.Editor_Cancel.ToString(),
            };
        }
        /// <summary>
        /// The response carries only the file token.
        /// </summary>
        public ResponseModelPart CreateFileInfo(AlfaView view, string finalFileName, string fileToken)
        {
            var model = new FileDownloadInfoResponseModel()
            {
                FileToken = fileToken
            };
            return model;
        }
    }
}
