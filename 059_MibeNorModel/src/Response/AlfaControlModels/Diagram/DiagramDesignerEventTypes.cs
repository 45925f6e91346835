/*
 * String constants naming diagram designer events, such as Save, Cut, Move, Select or
 * CloseDesigner. Each constant's value equals its own name, so code can compare against
 * DiagramDesignerEventTypes.Save instead of a literal. Because these are const, their values are
 * copied into calling assemblies at build time, and changing a value requires rebuilding those
 * assemblies.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerEventTypes
    {
        /// <summary>
        /// None is the string "None", not null or empty, so a test for no event must compare
        /// against this value.
        /// </summary>
        public const string None = "None";
        public const string Save = "Save";
        public const string Cut = "Cut";
        public const string Copy = "Copy";
        public const string Paste = "Paste";
        public const string Rescan = "Rescan";
        public const string Move = "Move";
        public const string Create = "Create";
        public const string Delete = "Delete";
        public const string Chunk = "Chunk";
        public const string Unload = "Unload";
        public const string Edit = "Edit";
        public const string HideSelected = "HideSelected";
        public const string ShowAllHidden = "ShowAllHidden";
        public const string UpdateAllSubordinates = "UpdateAllSubordinates";
        /// <summary>
        /// Differs from UpdateAllSubordinates only by the Rec suffix, so the two must be told apart
        /// by exact comparison, not by prefix.
        /// </summary>
        public const string UpdateAllSubordinatesRec = "UpdateAllSubordinatesRec";
        /// <summary>
        /// HideAssocLinks and ShowAssocLinks form a pair, as do CollapseSimLinks and
        /// ExpandSimLinks, SaveWorkInProgress and OpenWorkInProgress, and AttachNavigationDiagram
        /// and DetachNavigationDiagram.
        /// </summary>
        public const string HideAssocLinks = "HideAssocLinks";
        public const string ShowAssocLinks = "ShowAssocLinks";
        public const string CollapseSimLinks = "CollapseSimLinks";
        public const string ExpandSimLinks = "ExpandSimLinks";
        public const string ConfirmUpdateGroup = "ConfirmUpdateGroup";
        public const string UpdateSubordinates = "UpdateSubordinates";
        public const string ClearSync = "ClearSync";
        public const string Details = "Details";
        public const string Substitute = "Substitute";
        public const string GenerateNet = "GenerateNet";
        public const string ViewSettings = "ViewSettings";
        public const string StandardReorder = "StandardReorder";
        /// <summary>
        /// Has the same name as the DiagramSettings type used by DGraph.Settings. Inside this class
        /// the name refers to this constant, not to the type.
        /// </summary>
        public const string DiagramSettings = "DiagramSettings";
        public const string Select = "Select";
        public const string SelectWithGrid = "SelectWithGrid";
        public const string SelectSource = "SelectSource";
        public const string AddSubordinates = "AddSubordinates";
        public const string PageSplitSettings = "PageSplitSettings";
        public const string SaveWorkInProgress = "SaveWorkInProgress";
        public const string OpenWorkInProgress = "OpenWorkInProgress";
        public const string GenerateDefObjects = "GenerateDefObjects";
        public const string AttachNavigationDiagram = "AttachNavigationDiagram";
        public const string DetachNavigationDiagram = "DetachNavigationDiagram";
        public const string EditFontProperties = "EditFontProperties";
        public const string EditFillColor = "EditFillColor";
        public const string EditOutlineColor = "EditOutlineColor";
        public const string EditPoolSettings = "EditPoolSettings";
        public const string CloseDesigner = "CloseDesigner";
        public const string ExecuteCustomAction = "ExecuteCustomAction";
    }
}
