/*
 * Tree list editing settings. The flags and strings here are nullable, so unset ones stay null,
 * and StartEditAction uses the DevExtreme ASP.NET enum. Texts groups the button and prompt
 * captions, and EditModes and RefreshModes list the values meant for Mode and RefreshMode.
 */
using TalleRia.Models.ClientContentModels.DxTreeList;
using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListEditingOptionsClientModel
    {
        public bool? AllowAdding { get; set; }

        public bool? AllowDeleting { get; set; }

        public bool? AllowUpdating { get; set; }

        public bool? ConfirmDelete { get; set; }

        /// <summary>
        /// EditColumnName and EditRowKey are plain strings that name a column and a row key, with
        /// no default.
        /// </summary>
        public string EditColumnName { get; set; }

        public string EditRowKey { get; set; }

        /// <summary>
        /// Holds an EditModes value, such as "row" or "batch". Any string is accepted.
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// Holds a RefreshModes value. Like Mode, it is a free string with no default.
        /// </summary>
        public string RefreshMode { get; set; }

        public bool? SelectTextOnEditStart { get; set; }

        /// <summary>
        /// Nullable, so leaving it null is distinct from choosing either enum value.
        /// </summary>
        public GridStartEditAction? StartEditAction { get; set; }

        /// <summary>
        /// Null unless assigned. It takes an EditTexts instance whose unset captions also stay
        /// null.
        /// </summary>
        public EditTexts Texts { get; set; }

        public bool? UseIcons { get; set; }

        public class EditTexts
        {
            public string AddRow{ get; set; }
            public string AddRowToNode { get; set; }
            public string CancelAllChanges { get; set; }
            public string CancelRowChanges { get; set; }
            public string ConfirmDeleteMessage { get; set; }
            public string ConfirmDeleteTitle { get; set; }
            public string DeleteRow { get; set; }
            public string EditRow { get; set; }
            public string SaveAllChanges { get; set; }
            public string SaveRowChanges { get; set; }
            public string UndeleteRow { get; set; }
            public string ValidationCancelChanges { get; set; }
        }

        public static class EditModes
        {
            public const string Batch = "batch";
            public const string Cell = "cell";
            public const string Row = "row";
            public const string Form = "form";
            public const string Popup = "popup";
        }

        public static class RefreshModes
        {
            public const string Full = "full";
            public const string Reshape = "reshape";
            public const string Repaint = "repaint";
        }
    }
}
