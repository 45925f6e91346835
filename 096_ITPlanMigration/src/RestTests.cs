/*
 * Design-time script entry points that each call one platform REST endpoint or register one event,
 * using fixed scheme names, file paths and folder paths. Every method reads only
 * this.Cntx.ModelSource. The REST methods build a new AlfaRestClient on that model source and call
 * Init on it before the request. RegisterEvent and AdifImportContentBased skip the client and go
 * through the model source's EventManager instead. IDocDownload and AdifExportIDocBased use the
 * folders and file names written by IDocUpload and RegisterEvent. AdifExportFileBased is the only
 * method that reads a response, saving its returned bytes to a temporary file.
 */
using System.Collections.Generic;
using System.IO;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Rest.v2;
using ZendeLin;
using Microsoft.Data.SqlClient;

namespace ITPlanMigration
{
    /// <summary>
    /// Each public method carries the same AlfaMethod attribute, so every one is a separate
    /// OnExecuteDesignScript entry point that takes the design helper.
    /// </summary>
    [AlfaClass("ScriptHandler")]
    public class RestTests : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateMMConfig(AlfaMMDesignHelper aHelper)
        {
            // The client is bound to the current model source, and Init runs before any Call
            // method; every REST method here repeats this pair.
            var rest = new AlfaRestClient(this.Cntx.ModelSource);
            rest.Init();
            // The config file path is a fixed local path, so the update only succeeds on a machine
            // where that file exists.
            RestUpdateMMRequest request = new RestUpdateMMRequest()
            {
                ConfigFile = @"D:\tmp\Config.amm"
            };
            rest.CallUpdateMM(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void TestUserHash(AlfaMMDesignHelper aHelper)
        {
            // Reads the USER_HASH column of the Person class, filtered on USER_NAME below.
            AlfaSql sql = new AlfaSql("Person", "USER_HASH", "");
            // The name goes through AlfaSql.GetSqlString and is then wrapped in single quotes to
            // form the literal.
            sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString("CUSTOMER") + "'";

            AlfaDataSet ds = this.Cntx.ModelSource.GetDataSet(sql);
            // Takes row 0 of the result, so only the first matching user's hash is read, and only
            // into a local variable.
            string hash = ds.GetString(0, "USER_HASH");
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void IDocUpload(AlfaMMDesignHelper aHelper)
        {
            // OverwriteExistingFile is true, so running the script again replaces Test.zip in the
            // TEST folder.
            RestIDocUploadRequest request = new RestIDocUploadRequest()
            {
                FolderPath = "IDOC:\\TEST\\",
                Name = "Test.zip",
                OverwriteExistingFile = true,
                UploadFile = @"C:\tmp\32GB ZIP Bomb fIle.zip"
            };

            var rest = new AlfaRestClient(this.Cntx.ModelSource);
            rest.Init();
            rest.CallIDocUpload(AlfaReference.Empty, request, true);

            // The second upload reuses the request variable but gets its own new client, which is
            // also initialised before its call.
            request = new RestIDocUploadRequest()
            {
                FolderPath = "IDOC:\\TEST\\",
                Name = "Person.xlsx",
                OverwriteExistingFile = true,
                UploadFile = @"C:\tmp\PERSONS.XLSX"
            };
            var rest2 = new AlfaRestClient(this.Cntx.ModelSource);
            rest2.Init();
            rest2.CallIDocUpload(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void IDocFileList(AlfaMMDesignHelper aHelper)
        {
            // Lists the same folder that IDocUpload writes to.
            RestIDocFileListRequest request = new RestIDocFileListRequest()
            {
                Path = "IDOC:\\TEST\\"
            };
            var rest = new AlfaRestClient(this.Cntx.ModelSource);
            rest.Init();
            rest.CallIDocFileList(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void IDocDownload(AlfaMMDesignHelper aHelper)
        {
            // The path is the folder and file name of the first upload in IDocUpload, so that
            // script must run first for a file to exist.
            RestIDocDownloadRequest request = new RestIDocDownloadRequest()
            {
                Path = "IDOC:\\TEST\\Test.zip"
            };
            var rest = new AlfaRestClient(this.Cntx.ModelSource);
            rest.Init();
            rest.CallIDocDownload(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RegisterEvent(AlfaMMDesignHelper aHelper)
        {
            // The scheme, file name and IDoc folder match those used by AdifExportIDocBased, and
            // ExecuteImmediately is set to true.
            AEMF_AdifExportEventTemplate eventTemplate = new AEMF_AdifExportEventTemplate()
            {
                Name = "ADIFExportTempl",
                Scheme = "Export_Applications",
                FileName = "Test.zip",
                FolderPath = @"IDOC:\WSDL\",
                FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback,
                Verbose = true,
                ConnectionType = AEMF_EventTemplate.ConnectionTypes.None,
                State = DefStates.Active,
                ExecuteImmediately = true
            };
            // The empty dictionary means the event gets no extra arguments.
            Dictionary<string, string> arguments = new Dictionary<string, string>();

            // This overload takes the template object itself, with empty references, empty
            // strings, default and zero for the remaining positional parameters.
            this.Cntx.ModelSource.EventManager.RegisterEvent(
                eventTemplate,
                AlfaReference.Empty,
                AlfaReference.Empty,
                AlfaReference.Empty,
                arguments,
                "",
                default,
                0,
                EventTriggerTypes.BRIRITOR,
                "",
                "",
                false,
                null);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AdifExportIDocBased(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;

            // The as cast yields null when the stored scheme is not an export scheme, and
            // scheme.Name below then throws.
            ADIF_ExportScheme scheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "Export_Applications") as ADIF_ExportScheme;

            var rest = new AlfaRestClient(this.Cntx.ModelSource);
            rest.Init();

            // Setting ExportFileName and FolderPath sends the export result into the IDoc folder,
            // and the response is not read.
            RestAdifExportRequest request = new RestAdifExportRequest();
            request.Scheme = scheme.Name;
            request.Verbose = true;
            request.ExportFileName = "Test.zip";
            request.FolderPath = "IDOC:\\WSDL\\";
            request.SetCurrentUserData(ms);

            rest.CallAdifExport(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AdifExportFileBased(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;

            ADIF_ExportScheme scheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "BusinessApplication_Export") as ADIF_ExportScheme;

            var rest = new AlfaRestClient(ms);
            rest.Init();

            // No file name or folder is set here, unlike the IDoc-based export, and the exported
            // data is read back from the response instead.
            RestAdifExportRequest request = new RestAdifExportRequest();
            request.Scheme = scheme.Name;
            request.Verbose = true;
            request.SetCurrentUserData(ms);

            RestAdifExportResponse response = rest.CallAdifExport(AlfaReference.Empty, request, true);
            // The file is written only when ResultData is not null; File.Create replaces any
            // existing temp file of the same name, such as BusinessApplication_Export.zip when the
            // scheme's Name equals its key.
            if (response.ResultData != null)
            {
                using (FileStream fs = File.Create(AlfaRunTimeEnv.GetTmpPhysFileName(scheme.Name + ".zip")))
                {
                    fs.Write(response.ResultData, 0, response.ResultData.Length);
                }
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AdifImportFileBased(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;

            ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "Import_Test") as ADIF_ImportScheme;

            var rest = new AlfaRestClient(ms);
            rest.Init();

            // The import names the file as tmp.zip and adds a local path to UploadFiles for the
            // client to send.
            RestAdifImportRequest request = new RestAdifImportRequest();
            request.Scheme = scheme.Name;
            request.Verbose = true;
            request.ImportFileName = "tmp.zip";
            request.SetCurrentUserData(ms);
            request.UploadFiles.Add(@"d:\tmp\tmp.zip");

            rest.CallAdifImport(AlfaReference.Empty, request, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AdifImportContentBased(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;
            // An empty argument dictionary; the JSON string below is the event's only input.
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            string content = "{\"kind\":\"RESULT\",\"request\":\"abs#createObject\",\"status\":\"OK\",\"item_count\":1,\"items\":[{\"kind\":\"OBJECT\",\"guid\":\"b65450e1-5b6e-11e9-2abc-0050568c0c3a\",\"link\":{\"kind\":\"LINK\",\"method\":\"GET\",\"href\":\"http://aris-server.example:1080/abs/api/objects/Demo%20Group%20ARIS/b65450e1-5b6e-11e9-2abc-0050568c0c3a?language=en_US&methodfilter=bca4a9e0-0692-11e8-3a85-0050568c0c3a&methodlanguage=en_US\",\"rel\":\"SELF\"},\"typename\":\"Application system type\",\"type\":6,\"default_symbol\":33,\"apiname\":\"OT_APPL_SYS_TYPE\",\"attributes\":[{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=1=1033:1:s\",\"typename\":\"Name\",\"type\":1,\"apiname\":\"AT_NAME\",\"language\":\"en_US\",\"value\":\"AAA\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=268=-1252:1:s\",\"typename\":\"Release\",\"type\":268,\"apiname\":\"AT_REL_3\",\"language\":\"en_US\",\"value\":\"1\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4150=0:1:s\",\"typename\":\"Briritor - Identifier\",\"type\":4150,\"apiname\":\"AT_ALFA_REF\",\"language\":\"\",\"value\":\"76-3527-0\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4151=0:1:s\",\"typename\":\"Briritor - GUID\",\"type\":4151,\"apiname\":\"AT_ALFA_GUID\",\"language\":\"\",\"value\":\"2E2D0C12178C42B09116530EE40219BA\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4188=1033:1:s\",\"typename\":\"Briritor Navigation 1\",\"type\":4188,\"apiname\":\"AT_ALFA_NAVI1\",\"language\":\"en_US\",\"value\":\"Navigate to Application in BRIRITOR\"},{\"kind\":\"ATTRIBUTE\",\"id\":\"-19JmctXMiNu:p:L=4192=1033:1:s\",\"typename\":\"Briritor Link 1\",\"type\":4192,\"apiname\":\"AT_ALFA_LINK_1\",\"language\":\"en_US\",\"value\":\"http://localhost/pit104/Application.aspx?Navigate_OpenObjectView=76-2538-0\"}]}]}";

            // This overload picks the event by its name string and passes the JSON as content.
            ms.EventManager.RegisterEvent(
                "Create Application in ARIS - Processing Event",
                AlfaReference.Empty,
                AlfaReference.Empty,
                AlfaReference.Empty,
                arguments,
                content,
                default);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ADIFRescanIndicators(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;

            ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "RescanIndicators") as ADIF_ImportScheme;

            var rest = new AlfaRestClient(ms);
            rest.Init();

            RestAdifImportRequest request = new RestAdifImportRequest();
            request.Scheme = scheme.Name;
            request.Verbose = true;
            // ImportFileName is empty and UploadFiles stays empty, so this import receives its
            // input only through UserArgs.
            request.ImportFileName = "";
            // Dictionary-style Add throws if a key is added twice, so each key appears once.
            request.UserArgs.Add("ClassName", "Application");
            request.UserArgs.Add("ConfigFile", "File Content");
            request.SetCurrentUserData(ms);

            rest.CallAdifImport(AlfaReference.Empty, request, true);
        }
    }
}
