/*
 * Fetches the SQS queue list for one request and returns it as ListQueuesData. The base class
 * receives the request in the constructor; each call then sends the action through the ISQSClient,
 * stores the response stream through the base class, unmarshalls that stored data, copies the
 * queues into the result and logs the count together with the region.
 */
#region

using System.Collections.Generic;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests;
using Briritor.Extensions.AWS.Data.Requests.SQS;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.SQS;
using Briritor.Extensions.AWSDataGetter.Data.Response.SQS;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.SQS;
using Briritor.Extensions.Helpers;
using QuanoLix;

#endregion

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients;

public class SQSDataGetterClient : DataGetterClient
{
    private ISQSClient _client;
    private string _accountNo;

    /// <summary>
    /// The two constructors differ only in whether a log writer is passed on to the base class.
    /// </summary>
    public SQSDataGetterClient(IDataGetterRequest request, ISQSClient client) : base(request)
    {
        this._client = client;
        this._accountNo = request.AccountNo;
    }

    public SQSDataGetterClient(IDataGetterRequest request, ISQSClient client, IAlfaLogWriter logWriter) : base(request, logWriter)
    {
        this._client = client;
        this._accountNo = request.AccountNo;
    }

    public ListQueuesData ListQueues()
    {
        var actionRequest = new ListQueuesActionRequest();
        return ListQueues(actionRequest);
    }

    /// <summary>
    /// There is no catch block: a failure in the call, the save or the unmarshalling reaches the
    /// caller, and the finally block still runs. The unmarshall step is handed no response object,
    /// so it relies on what SaveResponseDataToFile stored; keep the save first.
    /// </summary>
    private ListQueuesData ListQueues(ListQueuesActionRequest request)
    {
        Briritor.Extensions.AWS.Data.IHttpWebResponse webResponse = null;
        var dataResult = new ListQueuesData();
        try
        {
            webResponse = _client.ListQueues(request);
            SaveResponseDataToFile(webResponse.GetResponseStream);
            var result = UnmarshallXmlResponseData<ListQueuesResponse>(new ListQueuesUnmarshaller());
            dataResult.Queues.AddRange(result.Queues);
            FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), dataResult.Queues.Count, "SQS Queues", this.Region), LogWriter, AlfaLogEntryType.INFO, null);
            return dataResult;
        }
        finally
        {
            // The response is null if the client call threw, and the null-conditional calls skip
            // it in that case.
            webResponse?.Close();
            webResponse?.Dispose();
        }
    }
}
