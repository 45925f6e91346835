/*
 * Builds a REST client for one named request. After checking its arguments, it asks RequestFactory
 * for the request object and copies the proxy, certificate and temp-directory settings from the
 * import context into an ExecutionContext. It then attaches the unmarshaller whose name case
 * matches the request factory's cases, so each request is paired with the parser for its response.
 * A name matched by no case here leaves Unmarshaller null on the context given to the client.
 */
using System;
using Briritor.Extensions.CommandCentralDataImport.Clients;
using Briritor.Extensions.CommandCentralDataImport.Data;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Factories
{
    public class CommandCentralClientFactory : ICommandCentralClientFactory
    {
        /// <summary>
        /// This is settable, so a different ICommandCentralRequestFactory can replace the default
        /// one created in the constructor.
        /// </summary>
        public ICommandCentralRequestFactory RequestFactory { get; set; }

        public CommandCentralClientFactory()
        {
            RequestFactory = new CommandCentralRequestFactory();
        }

        public ICommandCentralClient Create(string requestName, ImportContext importContext)
        {
            if (string.IsNullOrEmpty(requestName))
            {
                // An empty string is rejected with ArgumentNullException as well as null.
                throw new ArgumentNullException(nameof(requestName));
            }

            if (importContext == null)
            {
                throw new ArgumentNullException(nameof(importContext));
            }

            // The request is created before the name is examined below, so the request factory's
            // own checks and choice run first.
            var executionContext = new ExecutionContext
            {
                Request = RequestFactory.Create(requestName, importContext),
                ProxyDetail = importContext.ProxyInfo,
                ServerCertificatePath = importContext.ServerCertificatePath,
                TempResponseDirPath = importContext.TempDirToSaveResponse
            };

            // The names are compared exactly and case-sensitively; "listofnodesrest" matches no
            // case.
            switch (requestName)
            {
                case "ListOfEnvironmentsRest":
                    executionContext.Unmarshaller = new ListOfEnvironmentsJsonUnmarshaller();
                    break;
                case "ListOfNodesRest":
                    executionContext.Unmarshaller = new ListOfNodesJsonUnmarshaller();
                    break;
                case "ListOfProductsRest":
                    executionContext.Unmarshaller = new ListOfProductsJsonUnmarshaller();
                    break;
                case "ListOfRuntimeComponentsRest":
                    executionContext.Unmarshaller = new ListOfRuntimeComponentsJsonUnmarshaller();
                    break;
                case "ListOfLicensesRest":
                    executionContext.Unmarshaller = new ListOfLicensesJsonUnmarshaller();
                    break;
                case "ListOfPlatformsRest":
                    executionContext.Unmarshaller = new ListOfPlatformsJsonUnmarshaller();
                    break;
            }

            return new CommandCentralRestClient(executionContext);
        }
    }
}
