/*
 * Declares the callbacks a data workbench hands off to a semantic handler. These include setup
 * with the workbench and creation and handling of operations and buttons. They also include
 * data-fetch hooks for cards, business graphics, matrices and Gantt diagrams, and matrix action
 * hooks that each receive an action info. Other members return query fragments and property arrays
 * for charts, portfolio reports and kanban views.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace PrideRen.DataWorkbench
{
    public interface IDataWorkbenchSemanticHandler
    {
        void Init(AlfaDataWorkbench _workbench);
        void CreateOperations(AlfaPresentationObject anObject);
        /// <summary>
        /// Every filter after the reference array is optional, defaulting to empty strings and a
        /// null parent reference.
        /// </summary>
        AlfaDataSet GetSecondaryDataSet(AlfaRefArray refs, string aClassName = "", string aStereotype = "", AlfaReference parentRef = null,
           string hasSublevelsSubSelect = "");

        void HandleOperation(AlfaButton aBtn);


        void OnGetPortfolioReportBusinessGraphic(AlfaPresentationBusinessGraphics anObject);


        // Card Methods
        void OnGetCardData(AlfaPresentationWidget anObject);


        // Business Graphic methods
        void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject);

        // Matrix Methods
        void OnGetMatrixData(AlfaMatrix anObject);
        /// <summary>
        /// Each matrix action hook pairs the matrix with an action info describing the action.
        /// </summary>
        void OnDetachInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnMoveItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnBeforeNavigateMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnCanDropItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnAddInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnCreateInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo);
        void OnExecuteActionMatrix(AlfaPresentationObject anObject, AlfaActionInfo anInfo);

        (string selectPart, string fromPart, string externalPropertiesPart) GetQueryPartsForChart(bool bIncludeAllColumns = false, bool bIncludeIndicators = false, string sortType = "");
        (string selectPart, string fromPart) GetQueryPartsForPortfolioReport(bool bIncludeAllColumns = false, bool bIncludeIndicators = false);
        /// <summary>
        /// Returns its two query fragments as a Tuple read through Item1 and Item2, unlike the
        /// named value tuples of the chart and portfolio-report methods.
        /// </summary>
        Tuple<string, string> GetQueryPartsForKanban(bool bIncludeAllColumns = false, bool bIncludeIndicators = false);
        AlfaQueryPropArray GetPropertiesForKanban(bool bForImage = false);
        AlfaQueryPropArray GetPropertiesForPortfolioChart(bool bForImage = false);

        // Gantt Methods
        void OnGetGanttData(AlfaPresentationGanttDiagram anObject);

        // Other
        void Cleanup();
    }
}
