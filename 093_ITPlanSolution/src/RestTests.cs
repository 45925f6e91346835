/*
 * Design-time scripts that each run one server call end to end, mostly through an AlfaRestClient
 * built on the current model source. They cover a generic REST call, a meta-model config update,
 * file upload, listing and download, event registration, and exports and imports driven by named
 * ADIF schemes. Every client gets Init before its first request. The upload, list and download
 * scripts use the same IDOC:\TEST\ folder and Test.zip name, so running them in that order works
 * on one file. Only the file-based import waits on its session and then fetches a log.
 */
using System.Collections.Generic;
using System.IO;
using QuanoLix;
using AlfaCore;
using AlfaCore.ADIFWorker;
using AlfaCore.Events;
using AlfaCore.Rest.v2;
using ZendeLin;

namespace ITPlanSolution;

/// <summary>
/// Every method carries the same OnExecuteDesignScript attribute and none calls another, so each
/// one is a standalone script.
/// </summary>
[AlfaClass("ScriptHandler")]
public class RestTests : AlfaExecutable
{
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void TestGenericREST(AlfaMMDesignHelper aHelper)
    {
        // Calls the generic client against the empty reference with no query parameters and no
        // request body, and ignores any result.
        GenericRestClient client = new GenericRestClient(Cntx.ModelSource);
        AlfaReference target = AlfaReference.Empty;
        IDictionary<string, string> getparams = new Dictionary<string, string>();
        string postdata = "";
        client.Init();
        client.CallMethod(target, getparams, postdata);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void UpdateMMConfig(AlfaMMDesignHelper aHelper)
    {
        AlfaRestClient restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();

        RestUpdateMMRequest request = new RestUpdateMMRequest();
        // The request carries only a local file path, and the result of the update call is not
        // kept.
        request.ConfigFile =  @"c:\tmp\APP_Wizard.amm";
        restClient.CallUpdateMM(AlfaReference.Empty, request);
   
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void TestUserHash(AlfaMMDesignHelper aHelper)
    {
        // Selects USER_HASH from Person for rows whose USER_NAME equals CUSTOMER. The value goes
        // through AlfaSql.GetSqlString before it is spliced into the Where text, and only row 0 is
        // read.
        AlfaSql sql = new AlfaSql("Person", "USER_HASH");
        sql.Where = @"USER_NAME = '"+AlfaSql.GetSqlString("CUSTOMER")+"'";
        var ds = Cntx.ModelSource.GetDataSet(sql);
        string shash = ds.GetString(0, "USER_HASH");
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void IDocUpload(AlfaMMDesignHelper aHelper)
    {
        // FolderPath and Name set where the file lands in IDOC storage, while UploadFile is the
        // local source, so the stored name differs from the local one. Overwriting is enabled, so
        // a rerun targets the same name again.
        RestIDocUploadRequest req = new RestIDocUploadRequest();
        req.FolderPath = "IDOC:\\TEST\\";
        req.Name = "Test.zip";
        req.OverwriteExistingFile = true;
        req.UploadFile = @"C:\tmp\32GB ZIP Bomb fIle.zip";

        AlfaRestClient restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();
        restClient.CallIDocUpload(AlfaReference.Empty, req);


        // The second file, Person.xlsx in the same folder, uses a new request and a new,
        // re-initialised client; nothing from the first upload is reused.
        req = new RestIDocUploadRequest();
        req.FolderPath = "IDOC:\\TEST\\";
        req.Name = "Person.xlsx";
        req.OverwriteExistingFile = true;
        req.UploadFile = @"C:\tmp\PERSONS.XLSX";

        restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();
        restClient.CallIDocUpload(AlfaReference.Empty, req);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void IDocFileList(AlfaMMDesignHelper aHelper)
    {
        RestIDocFileListRequest req = new RestIDocFileListRequest();
        // Lists the folder that IDocUpload writes to; the listing response is not kept.
        req.Path = "IDOC:\\TEST\\";

        AlfaRestClient restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();
        restClient.CallIDocFileList(AlfaReference.Empty, req);
        
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void IDocDownload(AlfaMMDesignHelper aHelper)
    {
        RestIDocDownloadRequest req = new RestIDocDownloadRequest();
        // Fetches Test.zip, the name the first upload in IDocUpload stores under IDOC:\TEST\; the
        // response is dropped.
        req.Path =  "IDOC:\\TEST\\Test.zip";

        AlfaRestClient restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();
        restClient.CallIDocDownload(AlfaReference.Empty, req);
    }
    
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void RegisterEvent(AlfaMMDesignHelper aHelper)
    {
        // Builds the event template in code instead of naming a stored one. It exports the
        // Export_Applications scheme to Test.zip under IDOC:\WSDL\, the same target
        // AdifExportIDocBased uses, and it is active, runs immediately and finishes after
        // dispatch.
        var evt=new AEMF_AdifExportEventTemplate
        {
            Name = "ADIFExportTempl",
            Scheme = "Export_Applications",
            FileName = "Test.zip",
            FolderPath = "IDOC:\\WSDL\\",
            FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterDispatch,
            Verbose = true,
            ConnectionType = AEMF_EventTemplate.ConnectionTypes.None,
            State = DefStates.Active,
            ExecuteImmediately = true
        };

        var data = new Dictionary<string, string>();
        // Registered with the empty reference for all three reference arguments and an empty data
        // dictionary.
        Cntx.ModelSource.EventManager.RegisterEvent(evt, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, data);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void AdifExportIDocBased(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;
        // The as cast turns a null or non-export result into null, and the Name access below then
        // throws NullReferenceException.
        ADIF_ExportScheme exportScheme =
            ADIF_SchemeManager.ReadScheme(Cntx, "Export_Applications") as ADIF_ExportScheme;

        AlfaRestClient restClient = new AlfaRestClient(Cntx.ModelSource);
        restClient.Init();

        RestAdifExportRequest exportRequest = new RestAdifExportRequest();
        exportRequest.Scheme = exportScheme.Name;
        exportRequest.Verbose = true;
        exportRequest.ExportFileName = "Test.zip";
        exportRequest.FolderPath = "IDOC:\\WSDL\\";

        // User data is copied from the model source onto the request just before sending. The
        // export leaves its output in IDOC:\WSDL\Test.zip, and the response is ignored.
        exportRequest.SetCurrentUserData(modelSource);
        restClient.CallAdifExport(AlfaReference.Empty, exportRequest);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void AdifExportFileBased(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;
        ADIF_ExportScheme exportScheme = ADIF_SchemeManager.ReadScheme(Cntx, "Export_Applications") as ADIF_ExportScheme;
        AlfaRestClient restClient = new AlfaRestClient(modelSource);
        restClient.Init();
        
        RestAdifExportRequest exportRequest = new RestAdifExportRequest();
        exportRequest.Scheme = exportScheme.Name;
        // Unlike the IDOC-based export, this keeps the response because its ResultData bytes are
        // saved locally.
        exportRequest.FolderPath = "IDOC:\\SYSTEM\\";
        exportRequest.ExportFileName = "Applications.zip";

        exportRequest.SetCurrentUserData(modelSource);
        RestAdifExportResponse exportResponse = restClient.CallAdifExport(AlfaReference.Empty, exportRequest);

        // When ResultData is null nothing is written. Otherwise the whole array is saved under the
        // scheme name: the scheme Export_Applications gives a temp file named
        // Export_Applications.zip, and File.Create replaces any file of that name.
        if (exportResponse.ResultData != null)
        {
            using (FileStream fs = File.Create(AlfaRunTimeEnv.GetTmpPhysFileName(exportScheme.Name + ".zip")))
            {
                fs.Write(exportResponse.ResultData, 0, exportResponse.ResultData.Length);
            }
        }
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void AdifImportFileBased(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;
        ADIF_ImportScheme importScheme =
            ADIF_SchemeManager.ReadScheme(Cntx, "Import_Applications") as ADIF_ImportScheme;

        AlfaRestClient restClient = new AlfaRestClient(modelSource);
        restClient.Init();

        RestAdifImportRequest importRequest = new RestAdifImportRequest();
        importRequest.Scheme = importScheme.Name;
        importRequest.Verbose = true;
        // ImportFileName names the import on the server side, while UploadFiles lists the local
        // file actually sent.
        importRequest.ImportFileName = "tmp.zip";

        importRequest.SetCurrentUserData(modelSource);
        importRequest.UploadFiles.Add(@"c:\tmp\APPLICATIONS.zip");
        // The import returns a session token that the status poll and the log request both reuse.
        RestAdifResponse response = restClient.CallAdifImport(AlfaReference.Empty, importRequest);

        RestAdifSessionStatusRequest statusRequest = new RestAdifSessionStatusRequest();
        statusRequest.SessionToken = response.SessionToken;

        // With an empty body, the loop re-queries the session status until it reports anything
        // other than STARTED, so the method blocks for the whole import.
        do
        {
        }
        while (restClient.CallAdifSessionStatus(AlfaReference.Empty,statusRequest).Status == "STARTED");
        
        
        // The log is requested only after polling ends, and its response is not kept.
        RestAdifLogRequest logRequest = new RestAdifLogRequest() {SessionToken = response.SessionToken};
        restClient.CallAdifLog(AlfaReference.Empty,logRequest);

    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void AdifImportContentBased(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;

        
        // The data dictionary stays empty; the content travels in the response string instead.
        IDictionary<string, string> data = new Dictionary<string, string>();
        
        // A fixed JSON result document, passed unchanged as the event's payload.
        string response =
            "{\"kind\":\"RESULT\",\"request\":\"abs#createObject\",\"status\":\"OK\",\"item_count\":1,\"items\":[{\"kind\":\"OBJECT\",\"guid\":\"b65450e1-5b6e-11e9-2abc-0050568c0c3a\",\"link\":{\"kind\":\"LINK\",\"method\":\"GET\",\"href\":\"http://aris-server.example:1080/abs/api/objects/Demo%20Database/b65450e1-5b6e-11e9-2abc-0050568c0c3a?language=en_US&methodfilter=bca4a9e0-0692-11e8-3a85-0050568c0c3a&methodlanguage=en_US\",\"rel\":\"SELF\"},\"typename\":\"Application system type\",\"type\":6,\"default_symbol\":33,\"apiname\":\"OT_APPL_SYS_TYPE\",\"attributes\":[{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=1=1033:1:s\",\"typename\":\"Name\",\"type\":1,\"apiname\":\"AT_NAME\",\"language\":\"en_US\",\"value\":\"AAA\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=268=-1252:1:s\",\"typename\":\"Release\",\"type\":268,\"apiname\":\"AT_REL_3\",\"language\":\"en_US\",\"value\":\"1\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4150=0:1:s\",\"typename\":\"Briritor - Identifier\",\"type\":4150,\"apiname\":\"AT_ALFA_REF\",\"language\":\"\",\"value\":\"76-3527-0\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4151=0:1:s\",\"typename\":\"Briritor - GUID\",\"type\":4151,\"apiname\":\"AT_ALFA_GUID\",\"language\":\"\",\"value\":\"2E2D0C12178C42B09116530EE40219BA\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4188=1033:1:s\",\"typename\":\"Briritor Navigation 1\",\"type\":4188,\"apiname\":\"AT_ALFA_NAVI1\",\"language\":\"en_US\",\"value\":\"Navigate to Application in BRIRITOR\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4192=1033:1:s\",\"typename\":\"Briritor Link 1\",\"type\":4192,\"apiname\":\"AT_ALFA_LINK_1\",\"language\":\"en_US\",\"value\":\"http://localhost/pit104/Application.aspx?Navigate_OpenObjectView=76-2538-0\"}]}]}";
        // Uses the overload that takes a template name plus a payload, unlike RegisterEvent, which
        // passes a built template object.
        modelSource.EventManager.RegisterEvent("Create Application in ARIS - Processing Event", AlfaReference.Empty,AlfaReference.Empty, AlfaReference.Empty, data, response);

    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void ADIFRescanIndicators(AlfaMMDesignHelper aHelper)
    {

        AlfaModelSource modelSource = Cntx.ModelSource;
        // Same as cast as in the other scheme reads: a result that is not an import scheme makes
        // importScheme null, and the Name access then throws.
        ADIF_ImportScheme importScheme =
            ADIF_SchemeManager.ReadScheme(Cntx, "RescanIndicators") as ADIF_ImportScheme;

        AlfaRestClient restClient = new AlfaRestClient(modelSource);
        restClient.Init();

        RestAdifImportRequest importRequest = new RestAdifImportRequest();
        importRequest.Scheme = importScheme.Name;
        importRequest.Verbose = true;
        // This import sends no file name and no upload files; its only extra inputs are the two
        // UserArgs entries below.
        importRequest.ImportFileName = "";

        importRequest.UserArgs.Add("ClassName", "Application");
        importRequest.UserArgs.Add("ConfigFile", "File Content");

        importRequest.SetCurrentUserData(modelSource);
        // Unlike AdifImportFileBased, this neither polls the session nor fetches the log, and the
        // response is discarded.
        restClient.CallAdifImport(AlfaReference.Empty, importRequest);
    }

}
