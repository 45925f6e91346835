/*
 * Gathers names shared between client and server: request header names for file uploads, tree-list
 * alignment CSS classes, and a push operation name. The two alignment arrays map an index to a CSS
 * class, and index 0 gives no class.
 */
using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    public class ClientServerExchangeCommonModel
    {
        public string FileUploadRequestContentHeaderName => "alfa-file-upload-content";
        public string FileUploadRequestClientUrlHeaderName => "alfa-file-upload-url";
        public string FileUploadRequestClientUrlQueryHeaderName => "alfa-file-upload-url-query";

        /// <summary>
        /// An instance of the nested class, kept so that its instance member
        /// DataSetPushOperationRefresh can be read from this model. The nested constants are
        /// reached through the type instead.
        /// </summary>
        public DataSet DataSetConstants = new DataSet();

        public class DataSet
        {
            public const string ColumnHeaderAlignStartCssClass = "dxTreeList-column-header-start-alignment";
            public const string ColumnHeaderAlignEndCssClass = "dxTreeList-column-header-end-alignment";
            public const string ColumnHeaderAlignCenterCssClass = "dxTreeList-column-header-center-alignment";

            public const string DataCellAlignStartCssClass = "dxTreeList-data-cell-start-alignment";
            public const string DataCellAlignEndCssClass = "dxTreeList-data-cell-end-alignment";
            public const string DataCellAlignCenterCssClass = "dxTreeList-data-cell-center-alignment";

            public string DataSetPushOperationRefresh => "refresh";
        }

        /// <summary>
        /// Order matters here: index 0 is empty, 1 is start, 2 is end and 3 is center. For example,
        /// index 2 yields the end-alignment header class, and any index above 3 is out of range.
        /// </summary>
        public string[] DataSetColumnHeaderAlignment = new []
        {
            string.Empty,
            DataSet.ColumnHeaderAlignStartCssClass,
            DataSet.ColumnHeaderAlignEndCssClass,
            DataSet.ColumnHeaderAlignCenterCssClass
        };

        /// <summary>
        /// Uses the same index order as the header array, so one alignment index picks a matching
        /// header class and cell class.
        /// </summary>
        public string[] DataSetDataCellAlignment = new[]
        {
            string.Empty,
            DataSet.DataCellAlignStartCssClass,
            DataSet.DataCellAlignEndCssClass,
            DataSet.DataCellAlignCenterCssClass
        };
    }
}
