/*
 * Drives the interactive solution map matrix, where solution business supports are placed at cells
 * defined by X and Y objects. OnGetData builds the map with fixed settings, then caches the
 * retired state name, the class IDs and the retired colour before items are created. Item creation
 * reads these cached values to grey out retired supports and to decide which items can be dragged.
 * Add, detach, duplicate, selector, navigate and edit actions change the map or redirect the
 * action. Retired supports are copies that carry a Base link back to their source.
 */
using System;
using System.Drawing;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ITSOLMAP_MatrixHandler : ITMap_Handler
{
    /// <summary>
    /// Captured from the matrix in OnGetData; item creation uses it to allow dragging only in Edit
    /// mode.
    /// </summary>
    protected AppViewMode viewMode;
    /// <summary>
    /// Class IDs stay -1 until OnGetData looks them up, so no item matches them before then.
    /// </summary>
    protected int sbsClassId = -1;
    protected int opbsClassId = -1;
    protected string retiredState = "";
    protected Color retiredColor = Color.FromArgb(178, 178, 178);

    public ITSOLMAP_MatrixHandler()
    {
        // Makes the inherited map handling work with SolutionBusinessSupport as its business
        // support class.
        bsClassName = "SolutionBusinessSupport";
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(PrideRen.AlfaMatrix anObject)
    {
        try
        {
            // Order matters: settings are read before the fixed overrides below, and Read then
            // loads data using those overrides.
            Init(anObject);

            map = new ITSolutionMap(Cntx, anObject.BaseReference);
            map.ReadSettings(anObject.ContextReference, null);
            map.AggregateStates = false;
            map.XLevel = 0;
            map.YLevel = 0;
            map.Axis = "XY";
            map.AppConsolidation = false;
            map.ICTConsolidation = false;
            map.ShowNotepad = false;
            map.Read();

            SetButtons(anObject);

            map.ReadBluePrint();
            // The blueprint offset is kept because OnAddInstance subtracts it from the clicked row
            // to get the map Y coordinate.
            bluePrintOffset = map.BluePrintOffset;
            SetMatrixSize(anObject);
            // These values must be set before CreateMapItems, because CompleteMapItemCreation
            // reads them for every item.
            retiredState = ObjectStateManager.GetRetiredStateName(Cntx);
            sbsClassId = Cntx.GetClassId("SolutionBusinessSupport");
            opbsClassId = Cntx.GetClassId("BusinessSupport");
            retiredColor = map.MapDef.GetSolutionRetired_BColor(anObject);
            viewMode = anObject.ViewMode;
            bool xObjectMoveable = map.IsXObjectMoveable();
            bool yObjectMoveable = map.IsYObjectMoveable();
            CreateMapItems(anObject, anObject.ViewMode,
                xObjectMoveable, yObjectMoveable,
                map.ShowTimeInfo, map.ShowServices);

            MatrixUtil util = new MatrixUtil();
            // Horizontal layout optimisation runs only when the condensed layout is off.
            if (!map.CondensedLayout)
            {
                util.OptimizeLayoutHor(anObject, "UserData");
            }
            map.CrateCustomColorMap(anObject.BaseReference);
            SetItemsCustomColor(anObject);
            // Items equal to the last marker are highlighted again after the rebuild, when a
            // marker is set.
            if (!string.IsNullOrEmpty(lastMarker))
            {
                util.MarkEqualItems(anObject, lastMarker);
            }
            CreateCellHints(anObject);
            ShowDirecrRelationships(anObject);
            CreateLegend(anObject);
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            // The button's Parameters string chooses the action; names that match no case go to
            // the inherited handler.
            switch (anInfo.Button.Parameters)
            {
                case "XObject":
                    map.AddXObject(
                        anInfo.Reference);
                    break;
                case "YObject":
                    map.AddYObject(
                        anInfo.Reference);
                    break;
                case "StateObject":
                    // Column 0 and row 0 hold the axis headers, so a state cannot be dropped
                    // there.
                    if (anInfo.Column == 0 || anInfo.Row == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Invalid action"));
                    }

                    int x = anInfo.Column - 1;
                    // Converts matrix cells to map coordinates. Column 3, row 5 with an offset of
                    // 2 gives x = 2, y = 2; row 2 with the same offset gives y = -1 and is
                    // rejected below.
                    int y = anInfo.Row - 1 - bluePrintOffset;

                    if (x < 0 || y < 0)
                    {
                        throw new AlfaSolutionException(
                            SolTr.Translate("Add the object to the matrix via drag-and-drop."));
                    }

                    anInfo.Instance = map.CreateNewState(anInfo.Reference, x, y);
                    break;
                default:
                    base.OnAddInstance(anObject, anInfo);
                    break;
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public void OnDuplicateInstance(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo,
        AlfaReference aSrcRef)
    {
        try
        {
            // Only the RetireBS action is handled; for any other name the duplicate is left as the
            // caller made it.
            if (anInfo.Name == "RetireBS")
            {
                AlfaInstance srcInstance = Cntx.GetInstance(aSrcRef);
                if (srcInstance == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                }

                ITSolutionMap solMap = map as ITSolutionMap;
                AlfaInstance newInstance = anInfo.Instance;
                // Copies the axis positions, the object, the public properties and the dates, so
                // the retired copy occupies the same cell as its source.
                Cntx.ModelSource.CopyInstance(srcInstance, newInstance, "XObject,YObject");
                Cntx.ModelSource.CopyInstance(srcInstance, newInstance, "Object");
                Cntx.ModelSource.CopyInstancePublicProperties(srcInstance, newInstance);
                Cntx.ModelSource.CopyInstance(srcInstance, newInstance, "StartDate,EndDate");
                Cntx.AddRelation(newInstance.Reference, "Project", solMap.BaseProjectRef);
                // The Base link ties the retired copy to the active support; navigation and detach
                // use it to recognise and resolve retired copies.
                Cntx.AddRelation(newInstance, "Base", srcInstance);
                newInstance.PutValue("ObjectState", retiredState);
                // Sets the retired state and the Deleted flag on the copy, which makes item
                // creation colour it as retired.
                newInstance.PutValue("Deleted", true);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public virtual void OnDetachInstance(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            AlfaReference refToRemove = anInfo.Reference;
            // A click in header column 0 removes a Y object, and one in header row 0 removes an X
            // object. A click on the corner cell falls through to the class checks below.
            if (anInfo.Column == 0 && anInfo.Row > 0)
            {
                map.RemoveYObject(anInfo.Reference);
                return;
            }

            if (anInfo.Row == 0 && anInfo.Column > 0)
            {
                map.RemoveXObject(anInfo.Reference);
                return;
            }

            string className = Cntx.GetClassName(refToRemove);
            if (className == "ITMapNotepad")
            {
                // Notepad items are cleared from their cell instead of being deleted.
                ClearCellNotepad(anObject);
                return;
            }
            if (className != "SolutionBusinessSupport")
            {
                throw new AlfaSolutionException(
                    SolTr.Translate("The business support cannot be removed from the solution map."));
            }

            // A support with a Base link is a retired copy. It is deleted only when the Object it
            // refers to is not flagged Deleted; supports without a Base link are deleted directly.
            if (!Cntx.GetRefValue(refToRemove, "Base").IsEmpty)
            {
                AlfaReference refOp = Cntx.GetRefValue(refToRemove, "Object");
                if (Cntx.GetBoolValue(refOp, "Deleted"))
                {
                    throw new AlfaSolutionException(
                        SolTr.Translate("The application is planned to be retired. The business support cannot be deleted."));
                }

                Cntx.DeleteInstance(refToRemove);
            }
            else
            {
                Cntx.DeleteInstance(refToRemove);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            // For the application selector, offers the applications linked to the map's project
            // through ProjectArch, added to the to-be applications of that project.
            if (anInfo.Name == "&Application")
            {
                AlfaReference refToArch = Cntx.GetRefValue(anObject.BaseReference, "Project");
                AlfaSql sql = new AlfaSql(
                    "Application",
                    "Application.ShortName,Application.Name,Application.Version",
                    "Application.Name,Application.Version");
                sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR";
                sql.Where = "ProjectArch.Project CONTAINS '" + refToArch + "'";
                AlfaDataSet applicationDataSet = Cntx.GetDataSet(sql);

                AlfaDataSet toBeDataSet = ArchitecturePlanManager.GetToBeApplications(Cntx, refToArch,
                    "ShortName,Name,Version",
                    "Name,Version");
                toBeDataSet.AddDataSet(applicationDataSet, true);
                anInfo.SelectorInfo.DataSet = toBeDataSet;

                anInfo.SelectorInfo.Caption = "Select Application";
                anInfo.SelectorInfo.SelectableClasses.Add("Application");
                anInfo.SelectorInfo.SelectableClasses.Add("SolutionApplication");
                // Shows the prepared data set and allows selecting both Application and
                // SolutionApplication rows.
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
            else
            {
                base.OnGetSelector(anObject, anInfo);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public override void OnBeforeNavigate(
        PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo
    )
    {
        try
        {
            // Returning here also skips the base navigation call at the end, because it lies after
            // the try block.
            if (map == null)
            {
                return;
            }

            if (anInfo.Name == "NavigateToState")
            {
                AlfaReference targetRef = anInfo.Reference;
                // Navigating to the state of a retired support goes to the active support it was
                // copied from.
                if (Cntx.GetClassName(anInfo.Reference) == "SolutionBusinessSupport" &&
                    Cntx.GetStrValue(anInfo.Reference, "ObjectState", false) == ObjectStateManager.GetRetiredStateName(Cntx))
                {
                    targetRef = Cntx.GetRefValue(anInfo.Reference, "Base");
                    anInfo.Reference = targetRef;
                }
            }

            if (anInfo.Name == "NavigateToObject")
            {
                AlfaReference targetRef = anInfo.Reference;
                string className = Cntx.GetClassName(targetRef);
                // A support is replaced by the object it refers to, so navigation opens the
                // application instead of the support.
                if (className == "SolutionBusinessSupport")
                {
                    targetRef = Cntx.GetRefValue(anInfo.Reference, "Object");
                    anInfo.Reference = targetRef;
                    className = Cntx.GetClassName(targetRef);
                }

                // A solution application flagged Deleted opens its Base original read-only. When
                // there is no Base, the error is recorded but the reference already set above is
                // kept.
                if (className == "SolutionApplication" && Cntx.GetBoolValue(targetRef, "Deleted"))
                {
                    AlfaReference origAppRef = Cntx.GetRefValue(targetRef, "Base");
                    if (origAppRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                    }

                    anInfo.ViewMode = AppViewMode.ReadOnly;
                    anInfo.Reference = origAppRef;
                }
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }

        // Runs after any error as well, using whatever reference and view mode were set before it.
        base.OnBeforeNavigate(anObject, anInfo);
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public override void OnBeforeEdit(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            if (anInfo.Name == "Edit")
            {
                // Retired supports open in a separate editor view. Other Edit targets keep their
                // view and do not reach the base handler, which receives only other action names.
                if (Cntx.GetClassName(anInfo.Reference) == "SolutionBusinessSupport" &&
                    Cntx.GetStrValue(anInfo.Reference, "ObjectState", false) == ObjectStateManager.GetRetiredStateName(Cntx))
                {
                    anInfo.View = "SOLBSP_Retired_Editor";
                }
            }
            else
            {
                base.OnBeforeEdit(anObject, anInfo);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    protected override void CompleteMapItemCreation(
        AlfaDataSet ds,
        int iRow,
        PrideRen.AlfaMatrixItem anItem
    )
    {
        // Items start out not draggable. Only active solution supports in Edit mode become
        // draggable, and they get the DraggableSolBS category.
        anItem.CanDrag = false;
        if (anItem.Reference.ClassId == sbsClassId)
        {
            if (ds.GetString(iRow, "BSState", false) == retiredState)
            {
                // Retired supports are greyed out but keep the SolutionBS category.
                anItem.BColor = retiredColor;
                anItem.Category = "SolutionBS";
            }
            else
            {
                anItem.CanDrag = viewMode == AppViewMode.Edit;
                anItem.Category = "SolutionBS";
                if (anItem.CanDrag)
                {
                    anItem.Categories.Add("DraggableSolBS");
                }
            }
        }
        else
        {
            if (anItem.Reference.ClassId == opbsClassId)
            {
                // Operational business supports get the OpBS category only when they are not
                // retired.
                if (ds.GetString(iRow, "BSState", false) != retiredState)
                {
                    anItem.Categories.Add("OpBS");
                }
            }
        }
    }
}
