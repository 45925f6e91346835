/*
 * Builds a read-only report matrix from an IT map. OnGetData gets the map through the overridable
 * CreateObjectMap, aggregates and filters it, and lays out and optionally joins equal items
 * horizontally or vertically by orientation. It then adds time info, colors, the legend,
 * relationships and hints. Subclasses supply other map sources by overriding CreateObjectMap and
 * set bShowBaseItemOnly before calling the base OnGetData. The map stays in the inherited map
 * field, which OnExecuteAction needs for the 3D XML export.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_MatrixReport : ITMap_Handler
    {
        /// <summary>
        /// False unless a subclass sets it from the context before the base OnGetData runs.
        /// </summary>
        protected bool bShowBaseItemOnly = false;

        public ITMPM_MatrixReport()
            : base()
        {
        }

        #region Property OnGetData

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                // Start time for the timing caption shown for large maps.
                DateTime start = DateTime.Now;

                Init(anObject);

                map = CreateObjectMap(anObject);
                // A null map ends the method without error, leaving an empty matrix.
                if (map == null)
                    return;

                ITMap.AggregateDataSet(map);
                SetButtons(anObject);
                map.SetMapViewObjectFilter();

                // For a map view base object, the caption counts the references in HiddenObjects;
                // for example, 3 entries give "3 objects are hidden."
                if (baseClassName == "ITMapView")
                {
                    anObject.CaptionBarString = SolTr.Translate("No objects are hidden.");
                    AlfaRefArray array = Cntx.GetRefArrayValue(anObject.BaseReference, "HiddenObjects");
                    if (array.Count != 0)
                        anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects are hidden."), array.Count);
                }

                ITMap.ClearAspects(Cntx, map.States, map.Aspects, map.HideMissmatchedAspects);

                // Process orientation gives a horizontal matrix and any other value a vertical
                // one; the same test later picks the layout and join direction.
                if (map.Orientation == "Process")
                    anObject.Orientation = POOrientation.Horizonatl;
                else
                    anObject.Orientation = POOrientation.Vertical;

                map.ReadBluePrint();
                bluePrintOffset = map.BluePrintOffset;

                if (map.ShowBusinessAppraisal)
                    ReadBusinessAppraisalIndicators();

                SetMatrixSize(anObject);
                if (anObject.MatrixSize.Width == 0 && anObject.MatrixSize.Height == 0)
                    return;

                // Items cannot be moved in the report; the last two arguments take the map's
                // ShowTimeInfo and ShowServices flags, which CreateObjectMap clears when
                // consolidation or joining is on.
                CreateMapItems(anObject, AppViewMode.Normal, false, false, map.ShowTimeInfo, map.ShowServices);

                MatrixUtil mu = new MatrixUtil();
                mu.RemoveEqualItems(anObject, map.JoinItems);

                if (map.Orientation == "Process")
                {
                    // Layout is optimized when the map is not condensed or when items are joined,
                    // and joining always follows the optimization.
                    if (!map.CondensedLayout || map.JoinItems)
                        mu.OptimizeLayoutHor(anObject, "UserData");

                    if (map.JoinItems)
                        mu.JoinItemsHor(anObject, true);
                }
                else
                {
                    if (!map.CondensedLayout || map.JoinItems)
                        mu.OptimizeLayoutVer(anObject, "UserData");

                    if (map.JoinItems)
                        mu.JoinItemsVer(anObject, true);
                }

                CreateTimeInfo(anObject);
                map.CrateCustomColorMap(anObject.BaseReference);
                SetItemsCustomColor(anObject);

                if (!string.IsNullOrEmpty(lastMarker))
                    mu.MarkEqualItems(anObject, lastMarker);

                CreateLegend(anObject);
                // The hidden-objects caption set earlier is kept for map views; other views get a
                // blank caption. Large maps get timing text instead.
                if (baseClassName != "ITMapView")
                    anObject.CaptionBarString = "";
                // Above 1000 states, the caption is replaced by the state count and the elapsed
                // TimeSpan text; 1000 or fewer keep the caption set above.
                if (map.States != null && map.States.Count > 1000)
                {
                    DateTime end = DateTime.Now;
                    TimeSpan ts = end.Subtract(start);
                    string dd = ts.ToString();
                    anObject.CaptionBarString = string.Format(SolTr.Translate("The matrix contains {0} objects. The matrix was created in {1}."), map.States.Count, dd);
                }

                ShowDirecrRelationships(anObject);
                CreateCellHints(anObject);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Default map source: the stored map in mapRef, read with the view's settings and with
        /// notepad off, and set up from the map view before Read when the base object is an
        /// ITMapView.
        /// </summary>
        protected virtual ITMap CreateObjectMap(AlfaPresentationObject anObject)
        {
            ITMap result = ITMap.CreateITMap(Cntx, mapRef);
            result.ReadSettings(anObject.ContextReference, anObject.View);
            result.ShowNotepad = false;

            // Consolidation or joining turns off time info and services for the items.
            if (result.AppConsolidation || result.ICTConsolidation || result.JoinItems)
            {
                result.ShowTimeInfo = false;
                result.ShowServices = false;
            }

            if (baseClassName == "ITMapView")
                result.InitializeFromMapView(anObject.BaseReference);

            result.Read();

            return result;
        }

        #endregion

        #region Property SetButtons

        protected override void SetButtons(AlfaPresentationObject anObject)
        {
            base.SetButtons(anObject);
            
            // MapView is shown only when the base object's class is ITMapView, checked directly
            // through Cntx rather than through baseClassName.
            AlfaButton button = anObject.FindButtonByName("MapView");
            if (button != null)
            {
                if (Cntx.GetClassName(anObject.BaseReference) == "ITMapView")
                    button.Visible = true;
                else
                    button.Visible = false;
            }
        }
        #endregion

        #region Property OnExecuteAction

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a map, no action runs, not even the base one.
                if (map == null)
                    return;

                if (anInfo.Name == "Generate3DXml")
                {
                    // Generate3DXml passes the map's X objects, Y objects and states to the
                    // generator, which labels items by ObjectName and carries ObjectName,
                    // StartDate and EndDate as attributes.
                    Matrix3DXmlGenerator generator = new Matrix3DXmlGenerator(map.XObjects, map.YObjects, map.States);
                    generator.ContentName = "ObjectName";
                    generator.ContentAttributes = "ObjectName,StartDate,EndDate";
                    generator.GetXml();
                }
                else
                    base.OnExecuteAction(anObject, anInfo);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion
    }
}
