/*
 * Supplies the controller and action names for IControllersAndActionsNamesProvider from the
 * AlfaControllerNames and AlfaControllerActionNames constants.
 */
using TalleRia.Support;
using System;

namespace ZalvaLix.Support
{
    class ZalvaLixControllersAndActionsNamesProvider : IControllersAndActionsNamesProvider
    {
        /// <summary>
        /// Controller names go through RoutingControllerName, the same conversion Program uses for
        /// its routes, and are recomputed on each read.
        /// </summary>
        public string DataServiceControllerName => StringControllerNameExtension.RoutingControllerName(AlfaControllerNames.DataServiceController);

        public string GetAutocompleteDataMethodName => AlfaControllerActionNames.GetAutocompleteData;

        public string UploadFileMethodName => AlfaControllerActionNames.UploadFile;

        public string ChunkFileUploadMethodName => AlfaControllerActionNames.ChunkFileUpload;

        /// <summary>
        /// Matches the Index action default in the conventional route that Program registers.
        /// </summary>
        public string DefaultGetMethodName => @"Index";

        public string DefaultControllerName => StringControllerNameExtension.RoutingControllerName(AlfaControllerNames.BriritorController);

        public string ViewFileMethodName => AlfaControllerActionNames.ViewFile;

        public string GetOnDemandDataSetDataMethodName => AlfaControllerActionNames.GetOnDemandDataSetData;

        public string DownloadFileMethodName => AlfaControllerActionNames.DownloadFile;

        public string UpdateOnDemandDataSetDataMethodName => AlfaControllerActionNames.UpdateOnDemandDataSetData;

        public string StartupScriptActionName => AlfaControllerActionNames.StartupScript;
    }
}
