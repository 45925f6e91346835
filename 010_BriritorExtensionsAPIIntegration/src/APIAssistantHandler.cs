/*
 * Reads an OpenAPI description from a JSON file and walks it to a response schema, then hooks a
 * REST import assistant into the host's editor lifecycle. The test handler parses the document,
 * finds the path item tagged with a given resource extension, takes its operation's first response
 * schema and searches the tree built from it for a node carrying a page-link extension. The
 * assistant handler works on a copy of the scheme inside an in-memory transaction. That
 * transaction opens on entering the view and is either rolled back or saved and closed on exit.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace  Briritor.Extensions.APIIntegration
{
    [AlfaClassAttribute("ScriptHandler")]
    public class TestScriptHandler : AlfaExecutable
    {
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void Execute(AlfaMMDesignHelper aHelper)
        {
            string json = File.ReadAllText("C:\\Users\\jdoe\\Downloads\\TEMP\\openapi.json");

            OpenApiDiagnostic diagnostic;
            // Parse diagnostics are written to the out variable but not examined, so a malformed
            // document is processed as far as the reader got.
            OpenApiDocument document = new OpenApiStringReader(null).Read(json, out diagnostic);

            OpenApiOperation operation = document.Paths.Select(s => s.Value).ToList()
                                                 .SelectMany(i => i.Operations.Values).ToList()
                                                 .FirstOrDefault(op => op.OperationId == "GetOrganizationWorkItemRevisions");

            // Matches the path item whose "x-resource" extension holds the resource name; when
            // none matches, the default pair has a null Value and the next statement throws.
            KeyValuePair<string, OpenApiPathItem> resourcePath = document.Paths.FirstOrDefault(s =>
            {
                IOpenApiExtension extension;
                return s.Value.Extensions.TryGetValue("x-resource", out extension)
                       && "OrganizationWorkItemRevisions".Equals((extension as OpenApiString).Value);
            });

            OpenApiOperation resourceOperation = resourcePath.Value.Operations
                                                             .FirstOrDefault(s => s.Value.OperationId.Equals("GetOrganizationWorkItemRevisions")).Value;

            // Takes the first response and its first media type, so the schema depends on the
            // order the reader kept them in the spec.
            OpenApiSchema schema = resourceOperation.Responses.First().Value.Content.First().Value.Schema;

            // Builds the RestNode tree for the schema and looks for the node marked with an
            // "x-page-link" extension.
            RestNode.GetTree(schema).FindRestNode(n => n.Extensions != null && n.Extensions.ContainsKey("x-page-link"));
        }
    }

    [AlfaClassAttribute("ADIF_ImportHandler")]
    public class REST_Import_ADIFAssistantHandler : AlfaExecutable
    {
        [AlfaMethodAttribute("ADIF_ImportHandler", "OnGetImportData")]
        public void OnImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {

        }
    }


    public class RESTImport_ADIFAssistantHandler  : ADIF_AssistantHandlerBase
    {

        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // Returns a new ErrorState without looking at the scheme.
            return new ErrorState() ;
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Init runs first because the later calls use Cntx.
            Init(aView);

            // The scheme copy is made before the in-memory transaction is switched on.
            CreateSchemeCopy();

            CommonUtils.UpdateInMemoryTransaction(Cntx, true);

        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled view keeps nothing and rolls the in-memory transaction back.
            if (!bRes)
            {
                Cntx.EndTransaction(false);
                return;
            }

            // Changes are saved before the in-memory transaction is switched off, and only on a
            // confirmed exit.
            SaveChanges();

            CommonUtils.UpdateInMemoryTransaction(Cntx, false);

            SetResultMessage("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.".Translate(true));


        }
    }
}
