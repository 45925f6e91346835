/*
 * Builds a layer-by-tier matrix of a platform's elements and handles the edit, drop, add, move,
 * delete, detach and navigate actions the presentation framework raises on it. OnGetData must run
 * first: it fills the shared state (platView, layerRefs, tierRefs, selfElDict, dsUnassignedLocal,
 * topSPLDict) that the later handlers read. Row 0 and column 0 hold the layer and tier headers, so
 * each handler turns a cell at row r, column c into layerRefs[r-1] and tierRefs[c-1]. Elements
 * listed in selfElDict count as local and may be dragged, edited and deleted. Elements owned by
 * embedded platforms are shown but protected. Every handler catches its exceptions and reports
 * them through the object's ErrorState instead of rethrowing.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
    /// <summary>
    /// Provides a platform matrix view with drill-down support and handles user interactions for managing platform elements.
    /// </summary>
    /// <remarks>Use this class to visualize and manipulate platform elements within a matrix structure,
    /// supporting actions such as adding, moving, deleting, and validating platform components. All user actions
    /// that modify the matrix should be performed through the appropriate event handler methods to ensure correct
    /// integration with the underlying presentation framework and data model. This class is not thread-safe and should
    /// be accessed from a single thread context, typically the UI thread.</remarks>
    [AlfaClass("PresentationObjectHandler")]
    public class SPL_Matrix : PlatformMatrixBase {
        /// <summary>
        /// Platform view for the base reference, assigned in OnGetData before UpdateButtons is
        /// called there; UpdateButtons reads Defined() on it, so that order must be kept.
        /// </summary>
        PlatformManager.PlatformView platView;

        public SPL_Matrix() {
        }

        /// <summary>
        ///  Called from the presentation framework to initialize client's representation of the matrix.
        ///  All logic of creating granular representation of the matrix is performed at the client.
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaMatrix anObject) {
            try {
                // Kept on the instance so that the legend can leave the base platform out of the
                // list of base standard platforms.
                platRef = anObject.BaseReference;
                AlfaReference catRef = Cntx.GetRefValue(anObject.ContextReference, "CatalogRef");
                // DateTime.MinValue here means no search date, and compliance is then not
                // evaluated at all.
                DateTime myDate = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
                string status = Cntx.GetStrValue(anObject.ContextReference, "Status");

                ReadViewOptions(anObject);

                // acquire values for drill down buttons
                anObject.SetBaseReference(anObject.BaseReference);

                // The local elements of the base platform, rebuilt on every call; selfElDict is
                // the lookup that drag, edit and delete use to tell local elements from embedded
                // ones.
                selfElements = StandardPlatformManager.GetPlatformElements(Cntx, anObject.BaseReference);

                selfElDict.Clear();
                foreach (AlfaReference element in selfElements) {
                    selfElDict[element] = element;
                }

                platView = PlatformManager.GetPlatformView(Cntx, anObject.BaseReference);

                // Stored so that OnGetSelector can offer these elements when &AddPlatformElement
                // is invoked.
                dsUnassignedLocal = StandardPlatformManager.GetUnassignedPlatformElements(Cntx, anObject.BaseReference, "", platView);

                // Fills topSPLDict with embedded platforms as keys, each mapped to an array of
                // references, and returns the embedded platforms; adding the base reference gives
                // the full set of owners whose elements appear in the matrix.
                AlfaRefArray allElements = PlatformManager.FillEmbeddedPlatformDictionary(Cntx, anObject.BaseReference, topSPLDict);
                allElements.Adjoin(anObject.BaseReference);

                var sql = new AlfaSql("PlatformElement",
                    "PlatformElement.Name,PlatformElement.Version,PlatformElement.Tier,PlatformElement.Layer,PlatformElement.IsMandatory," +
                        "PlatformElement.Icon,Component.Name,Component.Version,Component.REFSTR,PlatformElement.Owner,PlatformElement.StandardPlatform");
                sql.Join = "LEFTJOIN Component ON Component.REFSTR = PlatformElement.Component";
                // Selects elements whose Owner is any of the collected platforms, so elements of
                // embedded platforms are loaded together with the local ones.
                sql.Where = "PlatformElement.Owner CONTAINSOR '" + allElements.ToCommaString() + "'";

                var dataSet = Cntx.GetDataSet(sql);
                // The distinct referenced components are the input to validation; the left join
                // can yield rows without a component.
                var refArray = dataSet.GetColumnRefArray("Component.REFSTR");
                refArray.RemoveDuplications();

                AlfaDataSet complCat = null;
                AlfaDataSet complGen = null;

                // Compliance is computed only when there are components and a search date;
                // category compliance also needs a non-empty catalog reference, and later takes
                // precedence over the general result.
                if (refArray.Count > 0 && myDate != DateTime.MinValue) {
                    complGen = ComponentManager.ValidateComponents(Cntx, status, myDate, refArray);
                    if (!catRef.IsEmpty) {
                        complCat = CCManager.ValidateComponents(Cntx, catRef, status, myDate, refArray);
                    }
                }

                // Runs after platView is assigned because the override reads it.
                UpdateButtons(anObject);

                int standardPlatformClassId = Cntx.GetClassId("StandardPlatform");
                Hashtable standardPlatformsMap = new Hashtable();

                AlfaDataSet standardPlatformDataSet = null;
                ObjectColorMap objectColorMap = null;

                // Collects the standard platforms that elements derive from, plus the base and
                // embedded platforms, to color cells and build the legend.
                if (ShowStandardPlatform) {
                    var splRefs = dataSet.GetColumnRefArray("PlatformElement.StandardPlatform");
                    splRefs.RemoveEmpty();

                    var allRefs = new RefHashArray();
                    allRefs.Adjoin(splRefs);
                    allRefs.Adjoin(allElements); // all embedded + base platforms

                    if (allRefs.Count > 0) {
                        // Loads Name and Version for those platforms, sorted by the same columns;
                        // the legend is built in this order.
                        sql = new AlfaSelectSql("StandardPlatform", allRefs.RefArray, "Name,Version", "Name,Version");
                        standardPlatformDataSet = Cntx.GetDataSet(sql);

                        // Add the "label" column, obtained by joining two columns
                        standardPlatformDataSet.JoinColumns("Name,Version", "Name", " v.");

                        objectColorMap = Cntx.ModelSource.Solution.ObjectColorMap;
                        // The shared color map is cleared and then reloaded for just these
                        // platforms, so colors from a previous load do not carry over.
                        objectColorMap.Clear();
                        objectColorMap.LoadColors(allRefs.RefArray);

                        // Maps each platform reference to its row index; the cell loop uses this
                        // only as a membership test. The color returned here is discarded, and the
                        // same lookup is repeated when cells and legend entries are colored.
                        for (int i = 0; i < standardPlatformDataSet.Count; i++) {
                            AlfaReference spRef = standardPlatformDataSet[i].Reference;
                            objectColorMap.GetObjectColor(spRef);
                            standardPlatformsMap.Add(spRef, i);
                        }
                    }
                }

                AlfaDataSet layers = platView.Layers;
                AlfaDataSet tiers = platView.Tiers;

                layerRefs = layers.GetRowsReferences();
                tierRefs = tiers.GetRowsReferences();

                // One extra row and column for the headers: with 3 tiers and 2 layers the size is
                // (4, 3), and layer index 1 lands in row 2.
                int cols = tierRefs.Count + 1;
                int rows = layerRefs.Count + 1;

                anObject.MatrixSize = new Size(cols, rows);

                // Empty cell
                var item = anObject.CreateItem(0, 0, anObject.BaseReference);
                item.Picture = Cntx.ModelSource.GetInstanceIcon(anObject.BaseReference, "");

                for (int i = 0; i < layers.Count; i++) {
                    // Layer headers fill column 0 and tier headers fill row 0, so CreateItem takes
                    // the row (layer) first and the column (tier) second.
                    item = anObject.CreateItem(i + 1, 0, layers.GetRefImage(i, "Name", " "));
                    item.Picture = layers.GetString(i, "Icon");
                }

                for (int i = 0; i < tiers.Count; i++) {
                    item = anObject.CreateItem(0, i + 1, tiers.GetRefImage(i, "Name", " "));
                    item.Picture = tiers.GetString(i, "Icon");
                }

                // Places each element in its layer and tier cell. Rows with an empty layer or
                // tier, or one that is not on the current view's axes, are not shown.
                for (int i = 0; i < dataSet.Count; i++) {
                    AlfaReference splRef = dataSet.GetReference(i, "PlatformElement.StandardPlatform");
                    AlfaReference layRef = dataSet.GetReference(i, "PlatformElement.Layer");
                    AlfaReference tierRef = dataSet.GetReference(i, "PlatformElement.Tier");

                    int lay = -1;
                    int tier = -1;

                    if (!layRef.IsEmpty && !tierRef.IsEmpty) {
                        lay = layerRefs.IndexOf(layRef);
                        tier = tierRefs.IndexOf(tierRef);

                        if (lay != -1 && tier != -1) {
                            lay++; // layers and tier start from 1.
                            tier++;

                            // Example: component name "DB" and version "12" give a caption such as
                            // "DB v.12"; when this is empty, which happens when no component is
                            // linked, the element's own name and version are used.
                            string pelName = dataSet.GetCombinedString(i, "Component.Name,Component.Version", " v.");

                            if (pelName is null or "") {
                                pelName = dataSet.GetCombinedString(i, "PlatformElement.Name,PlatformElement.Version", " v.");
                            }

                            item = anObject.CreateItem(lay, tier, new AlfaRefImage(dataSet[i].Reference, pelName));
                            // The categories added to the item mark what it is: WITHBASE on every
                            // element, CANDRAG and DERIVED on local ones, BASESPL for derived or
                            // foreign-owned ones, SUBSPL when the owner is an embedded platform.
                            item.Categories.Add("WITHBASE");

                            string img = dataSet.GetString(i, "PlatformElement.Icon");
                            if (img != "") {
                                item.Picture = img;
                            }

                            // An element is local when it is among the base platform's own
                            // elements. Other elements are shaded gray, and the standard-platform
                            // coloring below can override that.
                            bool bLocalPE = selfElDict.ContainsKey(dataSet[i].Reference);

                            if (!bLocalPE) {
                                item.BColor = Color.LightGray;
                            }

                            if (bLocalPE) { // Allow only local PLEs to be dragged
                                item.CanDrag = true;
                                item.Categories.Add("CANDRAG");

                                if (!splRef.IsEmpty) {
                                    item.Categories.Add("DERIVED");
                                }
                            }

                            // Adds the "!" badge only when IsMandatory is true.
                            CreateMandatoryDecoration(item, dataSet.GetBool(i, "PlatformElement.IsMandatory"));

                            AlfaReference compRef = dataSet.GetReference(i, "Component.REFSTR");
                            AlfaReference ownerSpRef = dataSet.GetReference(i, "PlatformElement.Owner");

                            // Marked as coming from a base platform when the element derives from
                            // a standard platform, or when it is foreign and has an owner.
                            if (!splRef.IsEmpty || (!bLocalPE && !ownerSpRef.IsEmpty)) {
                                item.Categories.Add("BASESPL");
                            }

                            // Owners found as keys in topSPLDict are embedded platforms;
                            // OnDetachInstance uses the same dictionary to detach one.
                            if (topSPLDict.TryGetValue(ownerSpRef, out AlfaRefArray refArr)) {
                                item.Categories.Add("SUBSPL");
                            }

                            if (ShowStandardPlatform) {
                                AlfaReference basePlatformRef = AlfaReference.Empty;

                                if (bShowBasePlatform) {
                                    // Derived elements are colored by their source platform.
                                    // Foreign elements without one are colored by their owner.
                                    // Local, non-derived elements get no color.
                                    basePlatformRef = !splRef.IsEmpty ? splRef : !bLocalPE ? ownerSpRef : AlfaReference.Empty;
                                }

                                // Bug 306 - override color if embedded platform element is selected
                                if (bShowEmbeddedPlatform && !ownerSpRef.IsEmpty && !bLocalPE) {
                                    // When embedded platforms are shown, a foreign element's owner
                                    // wins over its source platform.
                                    basePlatformRef = ownerSpRef;
                                }

                                // Only platforms loaded into standardPlatformDataSet have an
                                // entry; the Hashtable indexer yields null for others, and their
                                // cell keeps its previous color.
                                if (!basePlatformRef.IsEmpty && standardPlatformsMap[basePlatformRef] != null) {
                                    Color splColor = objectColorMap.GetObjectColor(basePlatformRef);
                                    item.BColor = splColor;
                                }
                            }

                            // When the category validation contains the component, its result is
                            // the only compliance badge shown; continue skips the general check,
                            // which is otherwise used.
                            if (complCat is not null) {
                                var index = complCat.Rows.IndexOf(compRef);
                                if (index != -1) {
                                    var bOk = complCat.GetBool(index, "Complient");
                                    CreateComplientDecoration(item, bOk);
                                    continue; // if Category assigned - ignore General
                                }
                            }

                            if (complGen is not null) {
                                var index = complGen.Rows.IndexOf(compRef);
                                if (index != -1) {
                                    var bOk = complGen.GetBool(index, "Complient");
                                    CreateComplientDecoration(item, bOk);
                                }
                            }
                        }
                    }
                }

                // Bug 324: Sort cell items by icons
                anObject.SortCellItemsByImage();

                // Font used for the small corner badges drawn on cells.
                anObject.DecorationFont = new Font("Tahoma", 3);

                AlfaPOLegend legend = anObject.CreateLegend();

                AlfaPOLegendGroup group = null;

                // The compliance group appears only when general validation returned rows. The
                // mandatory group is always added.
                if (!AlfaDataSet.IsNullOrEmpty(complGen)) {
                    group = legend.CreateGroup();
                    group.Text = SolTr.Translate("Component Compliance");

                    group.ColumnCount = 2;
                    group.CreateRectangle(SolTr.Translate("Compliant"), Color.Green);
                    group.CreateRectangle(SolTr.Translate("Not Compliant"), Color.Red);
                }

                group = legend.CreateGroup();
                group.Text = SolTr.Translate("Mandatory Components");

                group.ColumnCount = 1;
                AlfaPOLegendItem o = group.CreateRectangleWithCaption(SolTr.Translate("Mandatory"), "!", true);
                o.BackgroundColor = Color.Yellow;
                o.ForeColor = Color.Red;
                // Bug 260 - create color legend for base platforms
                if (ShowStandardPlatform && standardPlatformDataSet is not null) {
                    group = legend.CreateGroup();
                    group.Text = SolTr.Translate("Base Standard Platforms");
                    group.ColumnCount = 1;

                    // Each remaining standard platform gets a colored swatch captioned with the
                    // combined "Name v.Version" text.
                    for (int i = 0; i < standardPlatformDataSet.Count; i++) {
                        AlfaReference itemKey = standardPlatformDataSet[i].Reference;
                        if (!itemKey.Equals(platRef)) {
                            string indexString = standardPlatformDataSet.GetString(i, "Name");
                            Color indexColor = objectColorMap.GetObjectColor(itemKey);
                            group.CreateRectangleWithCaption(indexString, "", indexColor, Color.Black, new Size(32, 16));
                        }
                    }
                }
            } catch (Exception e) {
                // Any failure while building the matrix is reported to the client, which is left
                // with whatever items were created before the error.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
        public virtual void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo) {
            try {
                // Drops onto the header row or header column are refused; any other cell is
                // accepted here.
                if (anInfo.Row == 0 || anInfo.Column == 0) {
                    anObject.ErrorState.SetError("The operation is not allowed.");
                }
            } catch (Exception ex) {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// This method is not used in StandardPlatformManager, but guarantees that in ITPlan derived PlatformManager
        /// logic (StandardPlatformManager overrides it) for inserting existing components is not called by mistake.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        }

        /// <summary>
        /// Overrides the behavior of the PlatformElementMatrix to duplicate "PlatformElement" instances.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        /// <param name="aSrcRef"></param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef) {
            try {
                // Header cells have no tier or layer, so they are rejected before any change is
                // made.
                if (anInfo.Row < 1 || anInfo.Column < 1) {
                    throw new AlfaSolutionException(SolTr.Translate("The target cell is not valid. Components may not be placed in the selected target cell."));
                }

                // Only &AddComponent is handled; other action names pass through with no effect.
                if (anInfo.Name == "&AddComponent") {
                    AlfaReference tier = AlfaReference.Empty;
                    AlfaReference layer = AlfaReference.Empty;

                    // A column or row beyond the axes leaves that coordinate empty. For example,
                    // column 4 with 3 tiers gives an empty tier rather than an index error.
                    if (anInfo.Column - 1 < tierRefs.Count) {
                        tier = tierRefs[anInfo.Column - 1];
                    }

                    if (anInfo.Row - 1 < layerRefs.Count) {
                        layer = layerRefs[anInfo.Row - 1];
                    }

                    // Here we add component to this platform
                    StandardPlatformManager.AttachElement(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance, tier, layer);
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }


        /// <summary>
        /// Overrides the standard behavior for adding platforms and its elements instances.
        /// To add new platform (from Standard Platform Dialog) there has to be base platform attached to class method.
        /// To copy included platform element new method CopyPlatformFromMenu is defined.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                string actionName = anInfo.Name;

                // Action names not listed here are ignored.
                switch (actionName) {
                    case "AddPlatformFromMenu":
                        var platMa = new StandardPlatformManager(Cntx);
                        // This method is called from StandardPlatformDialog through RelationNavigator
                        platMa.AddPlatform(anObject.BaseReference, anInfo.Reference);
                        break;

                    case "CopyPlatformFromMenu":
                        var copyMa = new StandardPlatformManager(Cntx);
                        copyMa.CopyElementsFromPlatform(anObject.BaseReference, anInfo.Reference);
                        break;

                    case "&AddPlatformElement": {
                            if (anInfo.Row < 1 || anInfo.Column < 1) {
                                throw new AlfaSolutionException(SolTr.Translate("The target cell is not valid. Components may not be placed in the selected target cell."));
                            }

                            // Indexes the axes without a bounds check; OnSelectionCommited enables
                            // this button only for cells that lie within both axes.
                            AlfaReference newTierRef = tierRefs[anInfo.Column - 1];
                            AlfaReference newLayerRef = layerRefs[anInfo.Row - 1];

                            // Moves the chosen existing element to the target cell by rewriting
                            // its Tier and Layer; nothing is written when no instance is returned.
                            AlfaInstance inst = Cntx.GetInstanceForUpdate(anInfo.Reference);

                            if (inst is not null) {
                                inst.PutValue("Tier", newTierRef);
                                inst.PutValue("Layer", newLayerRef);
                            }
                            break;
                        }

                    case "&AddPlatform": {
                            if (anInfo.Row < 1 || anInfo.Column < 1) {
                                throw new AlfaSolutionException(SolTr.Translate("The target cell is not valid. Components may not be placed in the selected target cell."));
                            }

                            AlfaReference tier = AlfaReference.Empty;
                            AlfaReference layer = AlfaReference.Empty;

                            // Same bounds handling as in OnDuplicateInstance, so out-of-range
                            // cells pass an empty tier or layer.
                            if (anInfo.Column - 1 < tierRefs.Count) {
                                tier = tierRefs[anInfo.Column - 1];
                            }

                            if (anInfo.Row - 1 < layerRefs.Count) {
                                layer = layerRefs[anInfo.Row - 1];
                            }

                            StandardPlatformManager.InsertPlatformAsCopy(Cntx, anObject.BaseReference, anInfo.Reference, tier, layer);
                            break;
                        }
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Deletes a component/ platform element. The associated platform must not use the component. Not allowed for derived platform elements.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                // DeleteDerived removes every element the base platform took from the clicked
                // element's standard platform; nothing happens if that element has none.
                if (anInfo.Name == "DeleteDerived") {
                    AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
                    if (!splRef.IsEmpty) {
                        StandardPlatformManager.DeleteAssociatedPlatformElements(Cntx, anObject.BaseReference, splRef);
                    }
                } else {
                    AlfaReference plRef = anInfo.Reference;
                    // For other deletes, only local elements pass; an element of an embedded
                    // platform raises an error that is shown to the user.
                    if (!selfElDict.ContainsKey(plRef)) {
                        throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be deleted."));
                    }
                }
            } catch (Exception ex) {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Detach Standard Platform (base platform)
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                if (anInfo.Name == "DetachSPL") {
                    AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
                    // The clicked element's owner must be an embedded platform known from the last
                    // OnGetData; every reference listed for it is removed from the base platform's
                    // ConsistsOf relation.
                    if (!splRef.IsEmpty && topSPLDict.TryGetValue(splRef, out AlfaRefArray platElRefs)) {
                        foreach (AlfaReference platElRef in platElRefs) {
                            Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", platElRef);
                        }
                    }
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Override this function to handle action invocations before they are performed by the Presentation Interface.
        /// </summary>
        /// <remarks>
        /// Use this method to override the default action processing. Any modification of the action information returned in the parameter <i>anInfo</i>,
        /// will affect the performed operation.
        /// </remarks>
        /// <param name="anObject">The presentation object for which the action was invoked.</param>
        /// <param name="anInfo">The information about the invoked action.</param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                string actionName = anInfo.Name;

                // Navigate object - omits usage of the new OnBeforeNavigate, instead reference will be changed here
                switch (actionName) {
                    // Navigation goes to the element's component instead of to the element itself.
                    case "NavigateToBase": {
                            AlfaReference compRef = Cntx.GetRefValue(anInfo.Reference, "Component");
                            anInfo.Reference = compRef;
                            break;
                        }
                    case "NavigateToSPL": {
                            // Falls back to the owner when the element has no source standard
                            // platform.
                            AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
                            if (splRef.IsEmpty) {
                                splRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
                            }
                            anInfo.Reference = splRef;
                            break;
                        }
                    default:
                        break;
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                if (anInfo.Name == "&AddPlatformElement") {
                    // Raises an error when there is nothing to pick; otherwise the selector shows
                    // the unassigned elements gathered in OnGetData.
                    if (AlfaDataSet.IsNullOrEmpty(dsUnassignedLocal)) {
                        throw new AlfaSolutionException(SolTr.Translate("There are no local components to add to the platform."));
                    }

                    anInfo.SelectorInfo.SelectableClasses.Add("PlatformElement");
                    anInfo.SelectorInfo.DataSet = dsUnassignedLocal;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = "Select existing platform element";
                }
            } catch (Exception ex) {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo) {
            try {
                AlfaActionDropInfo actionInfo = (AlfaActionDropInfo)anInfo.Argument;

                // Drops onto header cells are ignored without an error.
                if (actionInfo.Row >= 1 && actionInfo.Column >= 1) {
                    AlfaReference newTierRef = AlfaReference.Empty;
                    AlfaReference newLayerRef = AlfaReference.Empty;

                    if (actionInfo.Row - 1 < layerRefs.Count) {
                        newLayerRef = layerRefs[actionInfo.Row - 1];
                    }

                    if (actionInfo.Column - 1 < tierRefs.Count) {
                        newTierRef = tierRefs[actionInfo.Column - 1];
                    }

                    AlfaReference platRef = Cntx.GetRefValue(anInfo.Reference, "Platform");
                    AlfaReference compRef = Cntx.GetRefValue(anInfo.Reference, "Component");

                    // Copy drops change nothing here; only a move rewrites the element's Tier and
                    // Layer.
                    if (!actionInfo.Copy) {
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(anInfo.Reference);

                        // An empty target coordinate clears the value instead of storing an empty
                        // reference.
                        if (newTierRef.IsEmpty) {
                            inst.ClearValue("Tier", false);
                        } else {
                            inst.PutValue("Tier", newTierRef);
                        }

                        if (newLayerRef.IsEmpty) {
                            inst.ClearValue("Layer", false);
                        } else {
                            inst.PutValue("Layer", newLayerRef);
                        }
                    }
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                if (anInfo.Name == "AxesQuickEdit") {
                    // Quick editing of the axes is redirected to the platform view instance of the
                    // base reference.
                    AlfaInstance platViewInst = PlatformManager.GetPlatformViewInstance(Cntx, anObject.BaseReference, true);
                    anInfo.Reference = platViewInst.Reference;
                } else {
                    AlfaReference reference = anInfo.Reference;
                    // Only platform elements are checked; local ones and instances of other
                    // classes may be edited.
                    if (Cntx.GetClassName(reference) == "PlatformElement" && !selfElDict.ContainsKey(reference)) {
                        throw new AlfaSolutionException(SolTr.Translate("The component belongs to an included platform and cannot be edited."));
                    }
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
        public void OnSelectionCommited(AlfaMatrix anObject) {
            try {
                if (anObject.CurrentCell is not null) {
                    AlfaMatrixCell matrixCell = anObject.CurrentCell;

                    // Enabled only for body cells within both axes. With 2 layers and 3 tiers,
                    // cell (2, 3) enables the buttons and cell (3, 1) does not.
                    bool bEnable = matrixCell.Row >= 1 && matrixCell.Row - 1 < layerRefs.Count &&
                                   matrixCell.Column >= 1 && matrixCell.Column - 1 < tierRefs.Count;

                    AlfaButton b = anObject.FindButtonByName("&AddPlatformElement");
                    if (b is not null) {
                        b.Enabled = bEnable;
                    }

                    b = anObject.FindButtonByName("&AddComponent");
                    if (b is not null) {
                        b.Enabled = bEnable;
                    }

                    b = anObject.FindButtonByName("&AddPlatform");
                    if (b is not null) {
                        b.Enabled = bEnable;
                    }
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Draws an "X" in the top right corner of the cell, green when compliant and red when not,
        /// with fill and text in the same color.
        /// </summary>
        private void CreateComplientDecoration(AlfaMatrixItem anItem, bool bComplient) {
            MatrixTextItem item1 = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "X", MatrixTextItemType.TopRight);

            if (bComplient) {
                item1.BColor = Color.Green;
                item1.FColor = Color.Green;
            } else {
                item1.BColor = Color.Red;
                item1.FColor = Color.Red;
            }

            anItem.TextItems.Add(item1);
        }

        /// <summary>
        /// Adds the yellow "!" badge with a red border in the top left corner, and nothing when the
        /// flag is false.
        /// </summary>
        private void CreateMandatoryDecoration(AlfaMatrixItem anItem, bool bMandatory) {
            if (bMandatory) {
                MatrixTextItem item1 = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "!", MatrixTextItemType.TopLeft);
                item1.BColor = Color.Yellow;
                item1.BorderColor = Color.Red;
                anItem.TextItems.Add(item1);
            }
        }

        /// <summary>
        /// After the base logic runs, adding components or platforms is switched off when the
        /// platform has no defined view, because there are no axes to place them on.
        /// </summary>
        protected override void UpdateButtons(AlfaMatrix anObject) {
            base.UpdateButtons(anObject);

            if (!platView.Defined()) {
                anObject.EnableButton("&AddComponent", false);
                anObject.EnableButton("&AddPlatform", false);
            }
        }
    }
}
