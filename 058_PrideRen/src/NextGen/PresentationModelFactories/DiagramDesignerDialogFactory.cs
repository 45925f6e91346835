/*
 * Builds the response model for a diagram designer dialog. Create gets a designer model for the
 * diagram and open mode from the inherited pm's DiagramDesignerModelFactory. It then wraps that
 * model with a fresh id, a translated caption, the dialog buttons and the event name raised by the
 * dialog's cross button.
 */
using MibeNor.Model.Response;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using MibeNor.Model.Configuration;
using System.Data.Common;
using PrideRen.Infrastructure;
using AlfaCore.Infrastructure;
using System.Drawing.Imaging;
using Microsoft.Extensions.Logging;
using MibeNor.Model.Request;
using MibeNor.Model.Response.AlfaControlModels;
using static QuanoLix.AlfaDiagramOpenInfo;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class DiagramDesignerDialogFactory : BasePresentationFactory
    {
        private const int headerHeight = 30;

        private const int footerHeight = 62;

        private readonly IAlfaPresentationManagerAccessor _pmAccessor;

        private readonly IRuntimePathManager _runtimePathManager;

        private readonly BriritorRuntimeOptions _runtimeOptions;

        public DiagramDesignerDialogFactory(IAlfaPresentationManagerAccessor pmAccessor, 
            IRuntimePathManager runtimePathManager, 
            IOptions<BriritorRuntimeOptions> rtOptions) : base(pmAccessor)
        {
            _pmAccessor = pmAccessor;
            _runtimePathManager = runtimePathManager;
            // Value is read once here, and the factory keeps that instance.
            _runtimeOptions = rtOptions.Value;
        }

        public ResponseModelPart Create(QuanoLix.AlfaDiagram aDiagram, OpenMode aMode)
        {
            var designerModel = pm.GetModelFactory<DiagramDesignerModelFactory>().Create(aDiagram, aMode);

            return new DiagramDesignerDialogModel()
            {
                Id = String.Join('_', new string[] { "ddForm_", QuanoLix.Cryptography.Base36Utility.CreateBase36Guid() }),
                DialogCaption = AlfaCore.Tr.Translate("Diagram Designer"),
                DesignerModel = designerModel,
                Buttons = CreateButtons(),
                CrossClickEventName = PresentationEventType.Diagram_Close.ToString()
            };
        }

        /// <summary>
        /// Returns a new list on each call; "Save Changes" is the only button marked as default.
        /// </summary>
        private IList<DialogButtonElementModel> CreateButtons()
        {
            return
            [
                new DialogButtonElementModel { Result = "cancel", Text = AlfaCore.Tr.Translate("Cancel"), IsDefault = false },
                new DialogButtonElementModel { Result = "save", Text = AlfaCore.Tr.Translate("Save Changes"), IsDefault = true },
            ];
        }
    }
}
