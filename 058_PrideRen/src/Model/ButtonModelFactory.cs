/*
 * Builds a ButtonModel, marking default buttons and turning a download-exported-file operation
 * into a client-side file download.
 */
using QuanoLix;
using MibeNor.Model.Common;
using MibeNor.Model.Response;
using System.Collections.Generic;

namespace PrideRen.Model
{
    internal class ButtonModelFactory : AlfaControlModelFactoryBase
    {
        public ButtonModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new ButtonModel();
            AlfaControlDef ctrlDef = aControl.ControlDef;
            if (ctrlDef != null)
            {
                // For this operation the button gets a "download-file" client action whose
                // fileToken argument is the definition's Parameters, closes the view after it
                // runs, and has its server command event name cleared.
                if (aControl.ControlDef.Operation == ButtonOperation.DownloadExportedFile)
                {
                    model.ClientSideAction = new ClientSideActionModel()
                    {
                        ActionType = "download-file",
                        Arguments = new Dictionary<string, object>()
                        {
                            { "fileToken", aControl.ControlDef.Parameters }
                        },
                        CloseViewAfterExecution = true
                    };
                    model.CommandServerEventName = null;
                }
                model.IsDefaultButton = ctrlDef.DefaultButton;
            }

            SetBaseControlProps(model, aControl);
            return model;
        }
    }
}
