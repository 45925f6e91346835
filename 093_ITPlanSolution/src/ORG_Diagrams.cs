/*
 * Presentation handlers for an organisation unit: an application report, two demo cost charts, an
 * ICT object list, two mirrored legal ownership lists and an organigram diagram. The application
 * report builds one query from the unit's owned or consumed applications and joins in business
 * functions and processes. The ICT object actions change which unit an object is owned by. The two
 * legal lists read LegalOwnership records from opposite sides of the same owning/owned pair. The
 * organigram first reads Orientation and Levels from the context in Init, then walks the
 * ConsistsOf tree into DiagramStructureItem nodes that a structure shape lays out.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Data-set handler listing the applications linked to the base organisation unit, one row per
    /// application, business function and business process combination.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ApplicationReport : ObjectRelationDataSet
    {
        public ORG_ApplicationReport()
        {
        }

        /// <summary>
        /// Picks the application references according to the OrgaType setting and queries them with
        /// left joins to business data. It then gives each two-part column a caption. Any exception
        /// is stored in ErrorState rather than thrown.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an early return or an exception leaves no data set from an
                // earlier call.
                anObject.DataSet = null;
                ReadDefinition(anObject);
                int bpClassId = Cntx.GetClassId("BusinessProcess");
                // Used below to keep only Application references in the list gathered from either
                // branch.
                int appClassId = Cntx.GetClassId("Application");
                int ictClassId = Cntx.GetClassId("ICTObject");

                AlfaDataSet dSet = null;
                // Any value other than exactly "Owner", including an empty one, takes the consumer
                // branch.
                string orgaType = Cntx.GetStrValue(anObject.ContextReference, "OrgaType");
                string state = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                AlfaRefArray refArr = null;

                // Legyenek azok az Application-ok, amelyek az adott OrgaUnit-hoz
                // vannak rendelve vagy belógnak ide.
                if (orgaType == "Owner")
                {
                    // Owner: application objektumok, amelyek az OrgaUnit-hoz tartoznak/belógnak.
                    refArr = OrgaUnitManager.GetICTObjects(Cntx, anObject.BaseReference);
                    refArr = ICTObjectManager.GetObjects(Cntx, refArr);
                }
                else
                {
                    // Consumer: az app. megkeresése, amit az OrgaUnit használ,
                    // business szinten
                    refArr = BusinessSupportManager.GetOrgaUnitApplications(Cntx, anObject.BaseReference);
                }

                // Meghagyjuk az Application referenciákat
                refArr.RemoveIfClass(appClassId, false);

                // With no applications the handler returns, and DataSet stays null from the start
                // of the method.
                if (refArr.Count == 0)
                    return;

                // Falls back to Name and Version when the model defines no show or sort properties
                // for Application.
                string osList = vx.GetClassShowProps("Application");
                if (osList == "")
                    osList = "Name,Version";
                string sortList = vx.GetClassSortProps("Application");
                if (sortList == "")
                    sortList = "Name,Version";

                // Each bare property gets the class prefix, e.g. "Name,Version" becomes
                // "Application.Name,Application.Version", and the business function and process
                // columns are then appended.
                AlfaStrArray propList = new AlfaStrArray(osList);
                propList.AddPrefix("Application.");
                osList = propList.ToCommaString();
                osList += ",BusinessFunction.Name,BusinessProcess.LevelID,BusinessProcess.Name";
                propList = new AlfaStrArray(sortList);
                propList.AddPrefix("Application.");
                sortList = propList.ToCommaString();
                AlfaSql sql = new AlfaSql("Application", osList, sortList);
                // The condition uses prefix form: for two references a and b it reads "(OR
                // Application.RefStr = 'a' Application.RefStr = 'b' )".
                sql.Where = "(OR ";
                for (int i = 0; i < refArr.Count; i++)
                {
                    sql.Where += "Application.RefStr = '" + refArr[i] + "' ";
                }
                sql.Where += ")";

                // An empty state adds no state filter.
                if (state != "")
                {
                    // Wraps the reference list as "(AND stateCondition (OR ...))". Any single
                    // quote in the state value is doubled so it stays inside the literal.
                    sql.Where = "(AND Application.ObjectState = '" + (state ?? "").Replace("'", "''") + "' " + sql.Where + ")";
                }

                // BS1 is a service provided by the application, and its Function gives the
                // business function. A second BusinessService that consumes BS1 gives the business
                // process through its Object. Left joins keep applications that have no services,
                // with empty business columns.
                sql.Join = "LeftJoin BusinessService AS BS1 ON BS1.Provider = Application.RefStr\r\n" +
                    "LeftJoin BusinessFunction ON BS1.Function = BusinessFunction.RefStr\r\n" +
                    "LeftJoin BusinessService ON BusinessService.ConsumedServices = BS1.RefStr\r\n" +
                    "LeftJoin BusinessProcess ON BusinessService.Object = BusinessProcess.RefStr";

                dSet = Cntx.GetDataSet(sql);
                // Combines the process level ID and name under the BusinessProcess.Name column.
                dSet.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                // Only done when both columns exist, since configured show properties may leave
                // out Version.
                if (dSet.GetColIndex("Application.Name") != -1 && dSet.GetColIndex("Application.Version") != -1)
                {
                    dSet.JoinColumns("Application.Name,Application.Version", "Application.Name");
                }
                dSet.Info = new AlfaDataSetInfo();
                // The number of frozen columns comes from the presentation definition.
                dSet.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Only names with exactly two dot-separated parts get a caption. For example,
                // "Application.Version" gives the part "Version".
                for (int i = 0; i < dSet.Columns.Count; i++)
                {
                    string colName = dSet.Columns[i];
                    propList = new AlfaStrArray(colName, '.');
                    if(propList.Count == 2)
                    {
                        string alias = propList[1];
                        switch(colName)
                        {
                            // The function column is labelled with the translated "Business
                            // Service" rather than a property alias.
                            case "BusinessFunction.Name":
                                alias = SolTr.Translate("Business Service");
                                break;
                            case "BusinessProcess.Name":
                                alias = SolTr.Translate("Business Process");
                                break;
                            default:
                                // Other columns use the Application property alias, or the raw
                                // property name when no alias is defined.
                                alias = vx.GetClassPropertyAlias("Application", propList[1]);
                                if(alias == "")
                                {
                                    alias = propList[1];
                                }
                                break;
                        }
                        // GetColIndex(colName) is the current loop index i, because colName was
                        // read from that position.
                        dSet.Info.CreateColInfo(alias, dSet.GetColIndex(colName)); 
                    }
                }
                anObject.DataSet = dSet;
            }
            catch (System.Exception ex)
            {
                // Failures are stored on the presentation object, so the caller sees an error
                // state and no data set.
                anObject.ErrorState.Set(ex);
            }
        }

    }

    /// <summary>
    /// Demo chart handler that passes the base unit and its Name to BusinessChartGenerator and
    /// displays the returned graphic.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_CostChart_Demo : AlfaExecutable
    {
        public ORG_CostChart_Demo()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                BusinessChartGenerator businessChartGenerator = new BusinessChartGenerator(Cntx);
                string orgaName = Cntx.GetStrValue(anObject.BaseReference, "Name");
                anObject.GraphicObject = businessChartGenerator.ORG_CostChartDemo(anObject.BaseReference, orgaName);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

    /// <summary>
    /// Same pattern as the cost chart demo, but asks the generator for the dynamic cost demo
    /// graphic.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_CostDynamic_Demo : AlfaExecutable
    {
        public ORG_CostDynamic_Demo()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                BusinessChartGenerator businessChartGenerator = new BusinessChartGenerator(Cntx);
                string orgaName = Cntx.GetStrValue(anObject.BaseReference, "Name");
                anObject.GraphicObject = businessChartGenerator.ORG_CostDynamicDemo(anObject.BaseReference, orgaName);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

    /// <summary>
    /// ICT object list for a unit. Create, add and detach actions move an object's ownership
    /// instead of only changing list membership.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ICTObjects : ObjectRelationDataSet
    {
        /// <summary>
        /// Per handler instance, so the vendor product button check runs only on the first data
        /// request this instance serves.
        /// </summary>
        private bool bInitialized = false;
        public ORG_ICTObjects()
        {
        }

        /// <summary>
        /// Runs the one-time button check before the inherited data loading.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            if(!bInitialized)
            {
                bInitialized = true;
                VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
            }
            base.OnGetData(anObject);
        }

        /// <summary>
        /// A newly created ICT object is made owned by the unit shown as the base reference.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ICTObjectManager.ChangeICTObjectOwner(Cntx, anInfo.Reference, anObject.BaseReference);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Runs in two phases. During the enable check, an object that already has an owner makes
        /// the handler throw ActionEnableException with a translated question, and nothing is
        /// changed in that phase. During the actual add, the object's owner becomes the base unit,
        /// replacing any previous one.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (anInfo.EnableAction)
            {
                if (!Cntx.GetRefValue(anInfo.Reference, "Owner").IsEmpty)
                {
                    // Thrown outside the try block, so it reaches the caller instead of being
                    // stored in ErrorState.
                    throw new ActionEnableException(SolTr.Translate("Would you like to change the owner of the selected ICT object?"));
                }
                return;
            }
            try
            {
                ICTObjectManager.ChangeICTObjectOwner(Cntx, anInfo.Reference, anObject.BaseReference);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Detaching clears the owner to an empty reference rather than deleting the object.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ICTObjectManager.ChangeICTObjectOwner(Cntx, anInfo.Reference, AlfaReference.Empty);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Deletion is handed to ICTObjectManager.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ICTObjectManager.OnDeleteICTObject(Cntx, anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

    /// <summary>
    /// Lists the organisations that own the base unit, read from LegalOwnership records whose
    /// OwnedOrganization is the base unit.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_LegalOwnerships : ObjectRelationDataSet
    {
        public ORG_LegalOwnerships()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // The class definition is needed to look up property captions. A missing class
                // raises a translated error that ends up in ErrorState.
                AlfaClass legalClass = Cntx.ModelSource.FindClassByName("LegalOwnership");
                if (legalClass == null)
                    throw new AlfaSolutionException(SolTr.Translate("Class LegalOwnership not found"));
                AlfaSql sql = new AlfaSql("LegalOwnership",
                    "OrgaUnit.Name,LegalOwnership.Ownership,LegalOwnership.OwnershipType,LegalOwnership.StartDate,LegalOwnership.EndDate", "OrgaUnit.Name");
                // Inner join, so records without a matching owning unit are left out.
                sql.Join = "INNERJOIN OrgaUnit ON LegalOwnership.OwningOrganization = OrgaUnit.REFSTR";
                sql.Where = "LegalOwnership.OwnedOrganization = " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dSet = Cntx.GetDataSet(sql);
                dSet.Info = new AlfaDataSetInfo();
                // Column names are mapped to LegalOwnership property names to find captions.
                // "OrgaUnit.Name" stands for the OwningOrganization property, and
                // "LegalOwnership.StartDate" becomes "StartDate". Columns with no matching
                // property get no caption info.
                for (int i = 0; i < dSet.Columns.Count; i++)
                {
                    string colName = dSet.Columns[i];
                    if (colName == "OrgaUnit.Name")
                        colName = "LegalOwnership.OwningOrganization";
                    colName = colName.Replace("LegalOwnership.", "");
                    AlfaProperty prop = legalClass.GetProperty(colName);
                    if (prop != null)
                    {
                        dSet.Info.CreateColInfo(Cntx.GetPropertyCaption(legalClass, prop, true), i);
                    }
                }
                anObject.DataSet = dSet;
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// aSrcRef is the organisation chosen as owner. If a record for the same owned/owning pair
        /// already exists, the handler raises an error naming that organisation. Otherwise it links
        /// the new record anInfo.Reference to both units.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaSql sql = new AlfaSql("LegalOwnership", "OrgaUnit.Name");
                sql.Join = "INNERJOIN OrgaUnit ON LegalOwnership.OwningOrganization = OrgaUnit.REFSTR";
                // Prefix-form AND that matches the base unit as owned and the source as owning.
                sql.Where = "(AND LegalOwnership.OwnedOrganization = " + anObject.BaseReference.ToSqlString() +
                    " LegalOwnership.OwningOrganization = " + aSrcRef.ToSqlString() + ")";
                AlfaDataSet dSet = Cntx.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(dSet))
                {
                    string orgaName = dSet.GetString(0, "OrgaUnit.Name");
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The definition of legal ownership already exists for the organization '{0}'."), orgaName));
                }
                // Runs only after the duplicate check found no existing pair.
                Cntx.AddRelation(anInfo.Reference, "OwnedOrganization", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "OwningOrganization", aSrcRef);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// NavigateToLegal keeps the selected LegalOwnership record as the target. NavigateToOrg
        /// replaces it with the record's owning organisation. Other action names leave the
        /// reference unchanged.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "NavigateToLegal":
                        break;
                    case "NavigateToOrg":
                        anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "OwningOrganization");
                        break;
                }
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

    /// <summary>
    /// Mirror of the ownership list with the roles swapped: it shows units owned by the base unit,
    /// joined through OwnedOrganization.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_LegalSubordinations : ObjectRelationDataSet
    {
        public ORG_LegalSubordinations()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                AlfaClass legalClass = Cntx.ModelSource.FindClassByName("LegalOwnership");
                if (legalClass == null)
                    throw new AlfaSolutionException(SolTr.Translate("Class LegalOwnership not found"));
                AlfaSql sql = new AlfaSql("LegalOwnership",
                    "OrgaUnit.Name,LegalOwnership.Ownership,LegalOwnership.OwnershipType,LegalOwnership.StartDate,LegalOwnership.EndDate", "OrgaUnit.Name");
                // The join goes through OwnedOrganization here, so the name column shows the
                // subordinate unit.
                sql.Join = "INNERJOIN OrgaUnit ON LegalOwnership.OwnedOrganization = OrgaUnit.REFSTR";
                sql.Where = "LegalOwnership.OwningOrganization = " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dSet = Cntx.GetDataSet(sql);
                dSet.Info = new AlfaDataSetInfo();
                for (int i = 0; i < dSet.Columns.Count; i++)
                {
                    string colName = dSet.Columns[i];
                    // The name column maps to OwnedOrganization and so takes that property's
                    // caption.
                    if (colName == "OrgaUnit.Name")
                        colName = "LegalOwnership.OwnedOrganization";
                    colName = colName.Replace("LegalOwnership.", "");
                    AlfaProperty prop = legalClass.GetProperty(colName);
                    if (prop != null)
                    {
                        dSet.Info.CreateColInfo(Cntx.GetPropertyCaption(legalClass, prop, true), i);
                    }
                }
                anObject.DataSet = dSet;
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Here the base unit is the owner and aSrcRef the owned organisation. The same pair check
        /// runs before both relations are added.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaSql sql = new AlfaSql("LegalOwnership", "OrgaUnit.Name");
                sql.Join = "INNERJOIN OrgaUnit ON LegalOwnership.OwnedOrganization = OrgaUnit.REFSTR";
                sql.Where = "(AND LegalOwnership.OwningOrganization = " + anObject.BaseReference.ToSqlString() +
                    " LegalOwnership.OwnedOrganization = " + aSrcRef.ToSqlString() + ")";
                AlfaDataSet dSet = Cntx.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(dSet))
                {
                    string orgaName = dSet.GetString(0, "OrgaUnit.Name");
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The definition of legal ownership already exists for the organization '{0}'."), orgaName));
                }
                Cntx.AddRelation(anInfo.Reference, "OwningOrganization", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "OwnedOrganization", aSrcRef);
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// NavigateToOrg goes to the owned organisation of the selected record.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "NavigateToLegal":
                        break;
                    case "NavigateToOrg":
                        anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "OwnedOrganization");
                        break;
                }
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

    /// <summary>
    /// Organigram diagram that draws the base unit and its ConsistsOf descendants as a box tree.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_Organigram : ObjectNavigationDiagram
    {
        /// <summary>
        /// Set by Init on every GetDiagram call and read when the structure shape is configured.
        /// </summary>
        private AlfaOrientation orientation;
        /// <summary>
        /// Tree depth limit, counting the root as the first level.
        /// </summary>
        private int levels = 3;

        public ORG_Organigram()
        {
        }

        /// <summary>
        /// Any Orientation value other than "Vertical", including an empty one, gives a horizontal
        /// layout. A missing Levels value (int.MinValue) or a negative one falls back to 3. Zero is
        /// kept and draws only the root.
        /// </summary>
        private void Init(AlfaReference contextRef)
        {
            if (Cntx.GetStrValue(contextRef, "Orientation") == "Vertical")
            {
                orientation = AlfaOrientation.Vertical;
            }
            else
            {
                orientation = AlfaOrientation.Horizontal;
            }
            levels = Cntx.GetIntValue(contextRef, "Levels");
            if(levels == int.MinValue || levels < 0)
            {
                levels = 3;
            }
        }


        /// <summary>
        /// Init has to run before CreateDiagram, because CreateDiagram reads the orientation and
        /// levels fields.
        /// </summary>
        protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
        {
            Init(anObject.ContextReference);
            AlfaDiagram diagram = CreateDiagram(anObject, aBaseRef);
            if (diagram != null)
            {
                diagram.Dirty = true;
                diagram.Rescan();
            }
            return diagram;
        }

        /// <summary>
        /// Only OrgaUnit objects count as navigation targets in this diagram.
        /// </summary>
        protected override bool IsNavigatorObject(AlfaReference aRef)
        {
            string className = Cntx.GetClassName(aRef);
            AlfaStrArray classes = new AlfaStrArray("OrgaUnit");
            return classes.Contains(className);
        }

        /// <summary>
        /// Sets up a landscape diagram from the OrganigramTemplateDef definition and loads the unit
        /// tree through ConsistsOf. It then lays out the structure and adds its items to the
        /// diagram.
        /// </summary>
        protected AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
        {
            AlfaDiagram diagram = anObject.CreateDiagram();
            diagram.AdjustableSize = true;
            diagram.ObjectRescanProperties = true;
            diagram.DiagramDefName = "OrganigramTemplateDef";
            diagram.InitDiagramDefinition(Cntx.ModelSource.AssemblyManager);
            diagram.BaseReference = aBaseRef;
            diagram.FormatSize = new System.Drawing.Size(297, 210);
            diagram.Landscape = true;

            // The ratios set the box width and height, the horizontal and vertical gaps, and the
            // shadow offset for the structure layout.
            DiagramStructureShape structure = new DiagramStructureShape(diagram.State);
            structure.Orientation = orientation;
            structure.ItemLinkColor = System.Drawing.Color.Gray;
            structure.AutoMaximize = false;
            structure.AutoSize = true;
            structure.ProportionDef = false;
            structure.WidthRatio = 50.0;
            structure.HeightRatio = 25.0;
            structure.HorzRatio = 7.0;
            structure.VertRatio = 7.0;
            structure.ShadowRatio = 2.0;
            structure.ItemShadow = true;
            structure.ItemShadowColor = System.Drawing.Color.DarkGray;

            string className = Cntx.GetClassName(diagram.BaseReference.ClassId);
            DiagramStructureItem root = structure.CreateRoot(diagram.BaseReference);
            AlfaDataTree tree = new AlfaDataTree();
            // Follows the ConsistsOf relation starting from the base unit's class, and GetDataTree
            // fills in the matching objects.
            tree.AddClassEntry(className, "ConsistsOf", "");
            Cntx.GetDataTree(diagram.BaseReference, tree);

            // With no tree roots, the diagram shows just the base unit.
            if (tree.Roots.Count > 0)
            {
                AlfaDataTreeNode treeRoot = tree.Roots[0];
                int currLevel = 1;

                CreateChildren(root, treeRoot, currLevel, levels);
            }
            // Order matters: positions and box sizes are computed after the whole tree exists,
            // screen positions are computed from them, and only then are diagram items created.
            structure.SetItemPositions();
            structure.UpdateBoxSize();
            structure.CalculateScreenPos();
            structure.CreateDiagramItems(diagram);
            diagram.Dirty = true;
            diagram.Rescan();

            return diagram;
        }

        /// <summary>
        /// Stops once currLevel reaches levels. With levels 3, the call at level 1 adds children,
        /// the call at level 2 adds grandchildren, and the call at level 3 adds nothing, giving
        /// three tiers. Levels of 0 or 1 leave only the root.
        /// </summary>
        private void CreateChildren(DiagramStructureItem parent, AlfaDataTreeNode treeParent, int currLevel, int levels)
        {
            if (currLevel >= levels)
            {
                return;
            }
            for (int i = 0; i < treeParent.Nodes.Count; i++)
            {
                AlfaDataTreeNode treeItem = treeParent.Nodes[i];
                DiagramStructureItem child = parent.CreateChild(treeItem.Reference);
                CreateChildren(child, treeItem, currLevel + 1, levels);
            }
        }
    }

    /// <summary>
    /// One node of the organigram layout tree. Box holds its position in layout units, and Rect
    /// holds the position after conversion by SetScreenPos.
    /// </summary>
    public class DiagramStructureItem
    {
        private DiagramStructureItem parent;
        private int opened;
        private AlfaDiagramNodeShape shape;
        private List<DiagramStructureItem> children = new List<DiagramStructureItem>();
        private AlfaReference reference = AlfaReference.Empty;
        private AlfaItemActiveArea area;
        private AlfaDRect box = AlfaDRect.Empty;
        private AlfaDRect rect = AlfaDRect.Empty;
        private string text = "";

        public DiagramStructureItem()
        {
        }

        /// <summary>
        /// Adds itself to the parent's children, so building a node with a parent is what links it
        /// into the tree.
        /// </summary>
        public DiagramStructureItem(DiagramStructureItem aParent)
        {
            parent = aParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        public List<DiagramStructureItem> Children
        {
            get { return children; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public AlfaDiagramNodeShape Shape
        {
            get { return shape; }
            set { shape = value; }
        }

        public double BoxLeft
        {
            get { return box.Left; }
            set { box.Left = value; }
        }

        public double BoxRight
        {
            get { return box.Right; }
            set { box.Right = value; }
        }

        public double BoxTop
        {
            get { return box.Top; }
            set { box.Top = value; }
        }

        public double BoxBottom
        {
            get { return box.Bottom; }
            set { box.Bottom = value; }
        }

        public int Opened
        {
            get { return opened; }
            set { opened = value; }
        }

        public AlfaDRect Rect
        {
            get { return rect; }
            set { rect = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public DiagramStructureItem Parent
        {
            get { return parent; }
        }

        public AlfaItemActiveArea Area
        {
            get { return area; }
            set { area = value; }
        }

        /// <summary>
        /// Creates a child linked to an object reference, with empty text.
        /// </summary>
        public DiagramStructureItem CreateChild(AlfaReference aRef)
        {
            DiagramStructureItem item = new DiagramStructureItem(this);
            item.Reference = aRef;
            return item;
        }

        /// <summary>
        /// Creates a child that carries only text, with an empty reference.
        /// </summary>
        public DiagramStructureItem CreateChild(string aText)
        {
            DiagramStructureItem item = new DiagramStructureItem(this);
            item.Text = aText;
            return item;
        }

        /// <summary>
        /// Scales the box and offsets it by the origin. For example, origin X 10, width ratio 2,
        /// box left 5 and box width 4 give rect left 20 and width 8. The result goes to the shape
        /// when one is assigned, and the call recurses so that calling it on the root positions the
        /// whole subtree.
        /// </summary>
        public void SetScreenPos(AlfaStructurePositionInfo info)
        {
            rect.Left = info.LogOrigin.X + box.Left * info.LogRatio.Width;
            rect.Width = box.Width * info.LogRatio.Width;
            rect.Top = info.LogOrigin.Y + box.Top * info.LogRatio.Height;
            rect.Height = box.Height * info.LogRatio.Height;
            if (shape != null)
            {
                shape.Box = rect;
            }
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetScreenPos(info);
            }
        }
    }
}
