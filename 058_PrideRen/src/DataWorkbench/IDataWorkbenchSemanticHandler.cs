using QuanoLix;
using TorlafenCore;
using PrideRen;
using System;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Contract for the handler behind the data workbench's views. Through it the workbench gets
    /// matrix, card, business graphic and Gantt data, matrix action callbacks, button operations,
    /// and query parts for charts, portfolio reports and kanban.
    /// </summary>
    public interface IDataWorkbenchSemanticHandler
    {
        void Init(TorlafenDataWorkbench _workbench);
        void CreateOperations(TorlafenPresentationObject anObject);
        /// <summary>
        /// Every parameter after refs is optional. The three string filters default to empty
        /// strings and parentRef to null, so a caller that passes only refs depends on how the
        /// implementation treats those defaults.
        /// </summary>
        TorlafenDataSet GetSecondaryDataSet(TorlafenRefArray refs, string aClassName = "", string aStereotype = "", TorlafenReference parentRef = null,
           string hasSublevelsSubSelect = "");

        void HandleOperation(TorlafenButton aBtn);


        void OnGetPortfolioReportBusinessGraphic(TorlafenPresentationBusinessGraphics anObject);


        // Card Methods
        void OnGetCardData(TorlafenPresentationWidget anObject);


        // Business Graphic methods
        void OnGetBusinessGraphic(TorlafenPresentationBusinessGraphics anObject);

        // Matrix Methods
        void OnGetMatrixData(TorlafenMatrix anObject);
        void OnDetachInstanceMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnMoveItemMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnBeforeNavigateMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnCanDropItemMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnAddInstanceMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnCreateInstanceMatrix(TorlafenMatrix anObject, TorlafenActionInfo anInfo);
        void OnExecuteActionMatrix(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo);

        (string selectPart, string fromPart, string externalPropertiesPart) GetQueryPartsForChart(bool bIncludeAllColumns = false, bool bIncludeIndicators = false, string sortType = "");
        (string selectPart, string fromPart) GetQueryPartsForPortfolioReport(bool bIncludeAllColumns = false, bool bIncludeIndicators = false);
        /// <summary>
        /// This returns Tuple&lt;string, string&gt; rather than a named tuple, so callers read
        /// Item1 and Item2 instead of named parts.
        /// </summary>
        Tuple<string, string> GetQueryPartsForKanban(bool bIncludeAllColumns = false, bool bIncludeIndicators = false);
        TorlafenQueryPropArray GetPropertiesForKanban(bool bForImage = false);
        TorlafenQueryPropArray GetPropertiesForPortfolioChart(bool bForImage = false);

        // Gantt Methods
        void OnGetGanttData(TorlafenPresentationGanttDiagram anObject);

        // Other
        void Cleanup();
    }
}
