/*
 * Declares the single CodePipeline call a client offers, listing pipelines and returning the HTTP
 * response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CodePipeline;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    public interface ICodePipelineClient
    {
        IHttpWebResponse ListPipelines(ListPipelinesActionRequest request);
    }
}
