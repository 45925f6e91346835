/*
 * Takes the Newtonsoft serializer settings carried by the host's MVC options, from the shared host
 * fixture, and serializes three client models with them. Each result is compared as exact JSON
 * text. The expected strings require camel-case property names, lower-case string enum values and
 * plain integers for the cursor offset.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using TalleRia.Models.ClientContentModels.DxCommon;
using TalleRia.Models.ClientContentModels.DxDataGrid;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// Client models written with the JSON settings of 034's host, as its answers reach the
    /// browser's DevExtreme widgets.
    /// </summary>
    public class ClientContentModelTests : IClassFixture<WebHostTests.NoRepositoryHost>
    {
        private readonly JsonSerializerSettings _settings;

        /// <summary>
        /// The settings are resolved from IOptions&lt;MvcNewtonsoftJsonOptions&gt; in the host's
        /// services, so the test follows whatever the host configures.
        /// </summary>
        public ClientContentModelTests(WebHostTests.NoRepositoryHost host) =>
            _settings = host.Services.GetRequiredService<IOptions<MvcNewtonsoftJsonOptions>>().Value.SerializerSettings;

        [Fact]
        public void Position_cursor_offset_and_group_summary_reach_the_client_as_the_widgets_read_them()
        {
            var position = new DxPositionConfigClientModel
            {
                At = new DxRelativePositionClientModel { X = DxRelativePositionClientModel.XPositionType.Left, Y = DxRelativePositionClientModel.YPositionType.Top },
                My = new DxRelativePositionClientModel { X = DxRelativePositionClientModel.XPositionType.Left, Y = DxRelativePositionClientModel.YPositionType.Top },
                Of = "#target"
            };
            // A negative Y checks that signed values are written as they are.
            var cursorOffset = new DxCursorOffset { X = 5, Y = -3 };
            var groupItem = new DataGridSummaryGroupItemClientModel { Column = "Name", SummaryType = DataGridSummaryType.Count };

            // Exact string equality also fixes the property order and rules out any extra member,
            // null or default, in the output.
            Assert.Equal("{\"at\":{\"x\":\"left\",\"y\":\"top\"},\"my\":{\"x\":\"left\",\"y\":\"top\"},\"of\":\"#target\"}", JsonConvert.SerializeObject(position, _settings));
            Assert.Equal("{\"x\":5,\"y\":-3}", JsonConvert.SerializeObject(cursorOffset, _settings));
            Assert.Equal("{\"column\":\"Name\",\"summaryType\":\"count\"}", JsonConvert.SerializeObject(groupItem, _settings));
        }
    }
}
