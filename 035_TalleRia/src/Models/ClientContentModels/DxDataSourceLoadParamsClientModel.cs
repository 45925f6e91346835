/*
 * Load parameters for a data source: sender id, event type, string parameters, response type and
 * selected values. All of them are optional, and every one except selected values is explicitly
 * null by default.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels

{
    public class DxDataSourceLoadParamsClientModel
    {

        public DxDataSourceLoadParamsClientModel()
        {
        }

        public string? Senderid { get; set; } = null;

        public string? EventType { get; set; } = null;

        public List<string>? Params { get; set; } = null;

        public string? ResponseType { get; set; } = null;

        public IList<string>? SelectedValues { get; set; }
    }
}
