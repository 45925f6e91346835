/*
 * Maps a request name to its REST request type, built from the context's server URL, username and
 * password. The products, runtime-components and platforms requests also get paging parameters
 * from the context. The created request is kept in the _request field and returned.
 */
using System;
using Briritor.Extensions.CommandCentralDataImport.Data;
using Briritor.Extensions.CommandCentralDataImport.Data.Requests;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Factories
{
    public class CommandCentralRequestFactory : ICommandCentralRequestFactory
    {
        /// <summary>
        /// This keeps the last request built, so a name that matches no case returns whatever the
        /// previous call stored, or null on a fresh factory.
        /// </summary>
        private ICommandCentralRestRequest _request;

        public ICommandCentralRestRequest Create(string requestName, ImportContext context)
        {
            if (string.IsNullOrEmpty(requestName))
            {
                throw new ArgumentNullException(nameof(requestName));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            switch (requestName)
            {
                case "ListOfEnvironmentsRest":
                    _request = new ListOfEnvironmentsRestRequest(context.ServerUrl, context.Username, context.Password);
                    break;
                case "ListOfNodesRest":
                    _request = new ListOfNodesRestRequest(context.ServerUrl, context.Username, context.Password);
                    break;
                case "ListOfProductsRest":
                    _request = new ListOfProductsRestRequest(context.ServerUrl, context.Username, context.Password);
                    AddPagingParameters(_request, context);
                    break;
                case "ListOfRuntimeComponentsRest":
                    _request = new ListOfRuntimeComponentsRestRequest(context.ServerUrl, context.Username, context.Password);
                    AddPagingParameters(_request, context);
                    break;
                case "ListOfLicensesRest":
                    _request = new ListOfLicensesRestRequest(context.ServerUrl, context.Username, context.Password);
                    break;
                case "ListOfPlatformsRest":
                    _request = new ListOfPlatformsRestRequest(context.ServerUrl, context.Username, context.Password);
                    AddPagingParameters(_request, context);
                    break;
            }

            return _request;
        }

        /// <summary>
        /// Paging is added only when PageSize is positive. For example, StartPage 0 and PageSize
        /// 100 add start=0 and size=100, while PageSize 0 adds nothing and leaves the request
        /// unpaged.
        /// </summary>
        private void AddPagingParameters(ICommandCentralRestRequest request, ImportContext context)
        {
            if (context.PageSize > 0)
            {
                request.Parameters.Add("start", context.StartPage.ToString());
                request.Parameters.Add("size", context.PageSize.ToString());
            }
        }
    }
}
