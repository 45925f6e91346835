/*
 * Lists and maintains the architecture elements linked to a value node through ValueNodeArch link
 * instances, each link holding an Object and a ValueNode reference. OnInitObject builds the New
 * menu once per handler; it offers add-existing and create-new entries only for classes of the
 * node's stereotype that match, or descend from, the item classes of the presentation object.
 * OnGetData reads the node's links, lets the AffectedArchManager load and group the linked objects
 * by class, and lays them out as a two-level tree with one category row per class. The add, create
 * and detach handlers create or delete link instances, not the elements, and OnBeforeEdit sends
 * edits on element rows to their link instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMND_ArchitectureElements : ObjectRelationDataSet
    {
        protected AlfaDataSet dsComments;
        protected ValueManager vm;

        /// <summary>
        /// Created and initialised on the first OnGetData and reused on later refreshes.
        /// </summary>
        private DemandManager demMngr;
        /// <summary>
        /// Set in OnInitObject and used by OnGetData to load and group the linked elements, so
        /// OnInitObject has to run first.
        /// </summary>
        private AffectedArchManager aam;

        protected string commentType = "VMND_WORKELEMENT";

        /// <summary>
        /// Class names of the presentation object's items; a class is offered only if it or one of
        /// its parents appears here.
        /// </summary>
        protected AlfaStrArray poAllowedClasses = new AlfaStrArray();
        /// <summary>
        /// Sorted mapping classes that passed the filter; each one can get an "Add Existing"
        /// button.
        /// </summary>
        protected AlfaStrArray classNames = new AlfaStrArray();
        /// <summary>
        /// Sorted create classes that passed the filter; a mapping class also listed here can get a
        /// "Create New" button as well.
        /// </summary>
        protected AlfaStrArray classNamesCreate = new AlfaStrArray();

        private AlfaClassEntryArray classEntries = new AlfaClassEntryArray();

        /// <summary>
        /// Next id for the placeholder references of category rows; it starts at 1 and is never
        /// reset, so ids keep growing across refreshes.
        /// </summary>
        private int dummyId = 1;

        public VMND_ArchitectureElements()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            // Must exist before OnGetData runs, since that method loads the linked elements
            // through it.
            aam = new AffectedArchManager(Cntx);
            CreateDynamicMenuButtons(anObject);
        }

        /// <summary>
        /// Collects the class name of every item in the object definition, in item order, keeping
        /// duplicates.
        /// </summary>
        private AlfaStrArray GetItemNames(AlfaPresentationObject anObject)
        {
            AlfaStrArray retVal = new AlfaStrArray();
            for (int i = 0; i < anObject.ObjectDef.Items.Count; i++)
                retVal.Add(anObject.ObjectDef.Items[i].ClassName);
            return retVal;
        }

        /// <summary>
        /// True when the class itself or any parent returned by GetAllParents is in
        /// poAllowedClasses; a null class, as for an unknown name, is rejected. With only a
        /// parent's name allowed, each of its subclasses passes.
        /// </summary>
        private bool IsValidClass(AlfaClass aClass)
        {
            bool retVal = false;
            if (aClass != null)
            {

                if (poAllowedClasses.Contains(aClass.Name))
                {
                    retVal = true;
                }
                else
                {
                    AlfaClassArray parentClasses = new AlfaClassArray();
                    aClass.GetAllParents(parentClasses);
                    for (int i = 0; i < parentClasses.Count; i++)
                        if (poAllowedClasses.Contains(parentClasses[i].Name))
                        {
                            retVal = true;
                            break;
                        }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Keeps the entries whose part before the first ':' names a known, allowed class; the
        /// whole entry, colon part included, is kept, so "X:Y" is checked as X but stored as "X:Y".
        /// Returns an empty array when either list is null.
        /// </summary>
        private AlfaStrArray RemoveInvalidClasses(AlfaStrArray valueManagerClasses)
        {
            AlfaStrArray retVal = new AlfaStrArray();
            if (poAllowedClasses != null && valueManagerClasses != null)
            {

                for (int i = 0; i < valueManagerClasses.Count; i++)
                {
                    string className = valueManagerClasses[i].Split(':')[0];
                    AlfaClass aClass = Cntx.FindClassByName(className);
                    if (IsValidClass(aClass))
                    {
                        retVal.Add(valueManagerClasses[i]);
                    }
                }
            }

            return retVal;
        }

        private void CreateDynamicMenuButtons(AlfaPresentationObject anObject)
        {
            // The null check on vm makes the menu build run once per handler, so later calls do
            // not add the buttons again.
            if (vm == null)
            {
                vm = SolutionFactory.CreateValueManager(Cntx);

                // Offered classes come from the stereotype of the base object; with no matching
                // stereotype both lists stay empty and the New button ends up disabled.
                string stereotypeName = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                ValueStereotype vs = vm.GetStereotype(stereotypeName);
                if (vs != null)
                {
                    // poAllowedClasses has to be filled before the filtering calls, because
                    // IsValidClass reads it.
                    poAllowedClasses = GetItemNames(anObject);
                    classNames.AddRange(RemoveInvalidClasses(vs.MappingClasses));
                    classNames.Sort();
                    classNamesCreate.AddRange(RemoveInvalidClasses(vs.CreateClasses));
                    classNamesCreate.Sort();
                }

                AlfaNameValueCollection classSelectorMapping = new AlfaNameValueCollection();
                // Parameters are comma-separated Class:Selector pairs; for example "A:S1,B" maps A
                // to "StandardSelector:S1" and ignores B, which has no colon. A later pair for the
                // same class overwrites an earlier one.
                AlfaStrArray configurationOptions = new AlfaStrArray(anObject.Parameters, ',');
                for (int i = 0; i < configurationOptions.Count; i++)
                {
                    AlfaStrArray classSelector = new AlfaStrArray(configurationOptions[i], ':');
                    if (classSelector.Count == 2)
                        classSelectorMapping[classSelector[0]] = "StandardSelector:" + classSelector[1];
                }

                // Child buttons are added only when the New button exists and at least one class
                // is offered.
                AlfaButton nwmnu = anObject.FindButtonByName("&New");
                if (nwmnu != null)
                    nwmnu.Enabled = classNames.Count > 0;
                if (nwmnu != null && nwmnu.Enabled)
                {
                    anObject.CustomizedButtons.Add(nwmnu);

                    for (int i = 0; i < classNames.Count; i++)
                    {
                        if (!Cntx.ModelSource.Solution.IsClassExcluded(classNames[i]))
                        {
                            string selectorname = classSelectorMapping[classNames[i]];
                            // Without a parameter override the selector comes from the class
                            // settings; a class without settings is skipped, so it gets neither
                            // button.
                            if (String.IsNullOrEmpty(selectorname))
                            {
                                var sels = Cntx.ModelSource.Solution.GetClassSettings(classNames[i], false);
                                if (sels == null)
                                    continue;
                                selectorname = sels.Selector;
                            }

                            // An empty selector suppresses both buttons, so even a class in
                            // classNamesCreate needs a selector to appear.
                            if (selectorname != "")
                            {

                                AlfaButton ab;
                                string caption;

                                // Add Existing runs in a transaction, lets the user pick instances
                                // through the selector and opens no editor; OnAddInstance then
                                // links the picked references to the node.
                                ab = nwmnu.CreateChildButton();
                                ab.ClassName = classNames[i];
                                ab.Name = "Add" + classNames[i];
                                caption = string.Format(SolTr.Translate("Add Existing {0}..."), CommonUtil.GetClassTrCaption(Cntx, classNames[i]));
                                ab.Caption = caption;
                                ab.Operation = ButtonOperation.AddObject;
                                ab.DisableInShowMode = true;
                                ab.Transaction = true; // PO transaction is default true will be overwritten just here
                                ab.EditAfterCreate = false;
                                ab.ApplyTo = "BaseInstance";
                                ab.ObjectSelector = selectorname;

                                anObject.CustomizedButtons.Add(ab);
                                // Create New opens the new instance for editing, and
                                // OnCreateInstance links it to the node.
                                if (classNamesCreate.Contains(classNames[i]))
                                {
                                    ab = nwmnu.CreateChildButton();
                                    ab.ClassName = classNames[i];
                                    ab.Name = "AddNew" + classNames[i];
                                    caption = string.Format(SolTr.Translate("Create New {0}..."), CommonUtil.GetClassTrCaption(Cntx, classNames[i]));
                                    ab.Caption = caption;
                                    ab.Operation = ButtonOperation.Create;
                                    ab.DisableInShowMode = true;
                                    ab.Transaction = true; // PO transaction is default true will be overwritten just here
                                    ab.EditAfterCreate = true;
                                    ab.ApplyTo = "BaseInstance";

                                    anObject.CustomizedButtons.Add(ab);
                                }
                            }
                        }
                    }

                    nwmnu.SetId(nwmnu.Id);
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                TextAttributes af = Cntx.ModelSource.GuiScheme.AppFont;

                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }

                AlfaButton fgnew = anObject.FindButtonByName("&New");
                // New stays disabled when no child items were added, for example when every class
                // was excluded or had no selector.
                if (fgnew != null)
                    fgnew.Enabled = (classNames.Count > 0) && (fgnew.MenuItems.Count > 0);

                demMngr.UpdateCreateButton(anObject, "");

                ReadDefinition(anObject);

                // Without a ValueNodeArch entry the method returns before any dataset is assigned.
                AlfaClassEntry archnodeve = vx.Entries.Find("ValueNodeArch");
                if (archnodeve == null)
                    return;

                // Object is queried with the configured columns so each link can be mapped to its
                // element; it is removed again below so it does not become a display column.
                AlfaStrArray properies = new AlfaStrArray(archnodeve.ShowProps, ',');
                properies.Adjoin("Object");

                AlfaClassEntry artifactve = vx.Entries.Find("Artifact");
                // The Artifact entry only decides whether Name and ID get column infos; without
                // that entry both get one.
                AlfaStrArray wecols = AlfaStrArray.FromCommaString("ID,Name");
                if (artifactve != null)
                    wecols = AlfaStrArray.FromCommaString(artifactve.ShowProps);

                AlfaSql nsql = new AlfaSql("ValueNodeArch");
                nsql.Show = properies.ToCommaString();
                nsql.Where = "ValueNode CONTAINS " + anObject.BaseReference.ToSqlString();

                AlfaDataSet archnodeds = Cntx.GetDataSet(nsql);
                // Maps each linked object reference to the row indices of its link rows, so the
                // link row of an element can be found below.
                Hashtable objectToArchDsTable = archnodeds.CreateHashTableForColumn("Object");
                AlfaRefArray aiarr = archnodeds.GetColumnRefArray("Object");
                // An element linked more than once is loaded only once.
                aiarr.RemoveDuplications();

                // The manager fills archetypesDs with the linked objects and returns the classes
                // involved and, for each class, the row indices of its objects in archetypesDs.
                var archetypesDs = aam.CreateEmptyObjectDataSet();

                (AlfaStrArray InvolvedClasses, Dictionary<string, AlfaIntArray> ClassToRowMapping) = aam.FillObjectDataSet(archetypesDs, aiarr);

                // layout

                AlfaDataSet aresds = Cntx.CreateDataSet();
                // Rows form a tree by row id, with category rows at the top and element rows added
                // under them.
                aresds.IsTree = true;
                aresds.TreeInfoType = DSTreeInfoType.RowId;

                aresds.AddColumn("Name", AlfaValueType.String, false);
                aresds.AddColumn("ID", AlfaValueType.String, false);
                aresds.AddColumn("ValueNodeArch", AlfaValueType.Reference, false);

                aresds.Info = new AlfaDataSetInfo();
                aresds.Info.FixedColCount = vx.NumberOfFixedColumns;
                aresds.Info.TreeLevel = 2;

                if (wecols.Contains("Name"))
                {
                    AlfaDataSetColInfo nameSofi = aresds.Info.CreateColInfo(SolTr.Translate("Architecture Element"), aresds.GetColIndex("Name"), 50);
                    // Names are rendered as links only in normal rescan mode.
                    if (anObject.View.RescanMode == PORescanMode.Normal)
                        nameSofi.SubType = AlfaDataSetColSubType.Url;
                }

                if (wecols.Contains("ID"))
                    aresds.Info.CreateColInfo(SolTr.Translate("ID"), aresds.GetColIndex("ID"), 10);

                AlfaDataSetRowInfo categoryDefaultStyle = DSStyle.GetCategoryInfo(aresds);

                properies.Remove("Object");

                // Extra columns are added only for names that are real ValueNodeArch properties,
                // typed and captioned like the property.
                AlfaClass vnadef = Cntx.ModelSource.FindClassByName("ValueNodeArch");
                for (int i = 0; i < properies.Count; i++)
                {
                    AlfaProperty aprop = vnadef.GetProperty(properies[i]);
                    if (aprop != null)
                    {
                        aresds.AddColumn(properies[i], aprop.Type, false);
                        aresds.Info.CreateColInfo(Cntx.GetPropertyCaption(vnadef, aprop), aresds.GetColIndex(properies[i]), 20);
                    }
                }

                int nameci = aresds.GetColIndex("Name");
                int refimageci = aresds.GetColIndex("ID");
                int archnodeci = aresds.GetColIndex("ValueNodeArch");

                var detachRows = new AlfaRefArray();

                for (int k = 0; k < InvolvedClasses.Count; k++)
                {
                    var classname = InvolvedClasses[k];
                    // Each class gets a category row keyed by a placeholder reference with class
                    // id 1, which OnBeforeEdit uses to tell category rows from element rows.
                    AlfaDataSetRow rootelem = aresds.AddEmptyRow(GetDummyRef());
                    rootelem.RowInfo = categoryDefaultStyle;

                    AlfaIntArray instances;
                    if (ClassToRowMapping.TryGetValue(classname, out instances))
                    {
                        if (instances.Count == 0)
                            continue;
                        // If the class id of the first object is not found in the model, the
                        // category gets no name and no element rows.
                        vnadef = Cntx.ModelSource.FindClassById(archetypesDs[instances[0]].Reference.ClassId);
                        if (vnadef == null)
                        {
                            continue;
                        }

                        // Count - 1 is the category row just added, since no row has been added
                        // after it.
                        aresds.PutValue(aresds.Count - 1, "Name", classname);
                        for (int j = 0; j < instances.Count; j++)
                        {
                            int i = instances[j];
                            AlfaDataSetRow infonoderow;
                            infonoderow = aam.CreateSubRowWithBasicValues(aresds, rootelem, archetypesDs, i);
                            AlfaIntArray applvci = (AlfaIntArray)objectToArchDsTable[archetypesDs[i].Reference];
                            // When an element has several link rows for this node, only the first
                            // fills the link reference and property columns.
                            if (applvci != null)
                            {
                                // This link reference is what OnBeforeEdit later hands to the
                                // editor.
                                infonoderow[archnodeci].Set(archnodeds[applvci[0]].Reference);
                                for (int coli = 0; coli < properies.Count; coli++)
                                {
                                    AlfaValue nval = archnodeds.GetValue(applvci[0], properies[coli]);
                                    infonoderow[aresds.GetColIndex(properies[coli])].Set(nval);
                                }
                            }
                        }

                    }
                }

                // The dataset is assigned only after the whole tree is built; an exception skips
                // the assignment and is recorded in the error state.
                anObject.DataSet = aresds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Existing links of this node are read first, so selected objects already linked
                // before the call are skipped. Each new link is a ValueNodeArch instance joining
                // the object to the node; the object itself is not changed.
                AlfaSql regsql = new AlfaSql("ValueNodeArch");
                regsql.Show = "Object";
                regsql.Where = "ValueNode CONTAINS '" + anObject.BaseReference?.ToString() + "'";
                AlfaDataSet regs = Cntx.GetDataSet(regsql);
                AlfaRefArray arr = regs.GetColumnRefArray("Object");

                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    AlfaReference ar = anInfo.RefBlock[i];
                    if (!arr.Contains(ar))
                    {
                        AlfaInstance na = Cntx.CreateInstance("ValueNodeArch");
                        na.PutValue("Object", ar);
                        na.PutValue("ValueNode", anObject.BaseReference);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Links the newly created instance in anInfo.Reference to the node, unless a link
                // for it already exists.
                AlfaSql regsql = new AlfaSql("ValueNodeArch");
                regsql.Show = "Object";
                regsql.Where = "ValueNode CONTAINS '" + anObject.BaseReference?.ToString() + "'";
                AlfaDataSet regs = Cntx.GetDataSet(regsql);
                AlfaRefArray arr = regs.GetColumnRefArray("Object");
                
                AlfaReference ar = anInfo.Reference;
                if (!arr.Contains(ar))
                {
                    AlfaInstance na = Cntx.CreateInstance("ValueNodeArch");
                    na.PutValue("Object", ar);
                    na.PutValue("ValueNode", anObject.BaseReference);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletes only the link rows joining this element to this node; the element and
                // its links to other nodes are not touched by this statement.
                AlfaDeleteSql anarchdelsql = new AlfaDeleteSql("ValueNodeArch");
                anarchdelsql.Where = "( AND Object CONTAINS " + anInfo.Reference.ToSqlString()
                    + " ValueNode CONTAINS " + anObject.BaseReference.ToSqlString() + ")";
                Cntx.ModelSource.ExecuteCommandSql(anarchdelsql);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string stereotypeName = "";
                // ParseClassName splits a stereotype off the class name; when there is one, the
                // selector lists only instances of that class with that stereotype, otherwise the
                // selector is left as is.
                string className = AlfaClass.ParseClassName(anInfo.ClassName, ref stereotypeName);
                if (stereotypeName != "")
                {
                    anInfo.SelectorInfo.Caption = "Select " + stereotypeName;
                    anInfo.SelectorInfo.AddClassSql(className, "Stereotype = '" + stereotypeName + "'");
                }
            }
            catch (Exception err)
            {
                anObject.ErrorState.SetError(err.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = anObject.DataSet;

                // Configure edits the presentation object itself, so it takes the base path
                // unchanged.
                if (anInfo.Name == "Configure")
                {
                    base.OnBeforeEdit(anObject, anInfo);
                    return;
                }

                // row clicked in the dataset
                int r = ds.Rows.IndexOf(anInfo.Reference);
                // Category rows carry placeholder references with class id 1 and are left alone;
                // for an element row the reference is swapped for its ValueNodeArch link, so the
                // editor opens the link and its properties. A reference not found in the dataset
                // is also left unchanged.
                if (r != -1 && anInfo.Reference.ClassId != 1)
                {
                    // get reference of the arch. node variable
                    AlfaReference ar = ds.GetReference(r, "ValueNodeArch");
                    anInfo.Reference = ar;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Adds each row's class name to classNames and rewrites Name: with a Version it becomes
        /// "Name Version", otherwise with a LevelID it becomes "LevelID Name", otherwise it stays.
        /// For example, Name "CRM" with Version "2" gives "CRM 2".
        /// </summary>
        private void RebuildArchitectureDataSet(AlfaDataSet ds, AlfaStrArray classNames)
        {
            for (int r = 0; r < ds.Count; r++)
            {
                string cn = ds.GetString(r, "<ClassName>");
                classNames.Adjoin(cn);
                string name = ds.GetString(r, "Name");
                string version = ds.GetString(r, "Version");
                if (version != "")
                {
                    name = name + " " + version;
                    ds.PutValue(r, "Name", name);
                }
                else
                {
                    version = ds.GetString(r, "LevelID");
                    if (version != "")
                    {
                        name = version + " " + name;
                        ds.PutValue(r, "Name", name);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a caption by joining the images of Object (Name, Version), XObject (LevelID,
        /// Name) and YObject (Name) with '/'. A part whose dataset is empty adds neither text nor
        /// its '/', so a missing Object gives a caption starting with '/'. Returns "???" when the
        /// instance cannot be loaded.
        /// </summary>
        private string GetBusinessSupportImage(AlfaReference bsRef)
        {
            AlfaInstance bsInst = Cntx.GetInstance(bsRef);
            if (bsInst != null)
            {
                AlfaReference di = Cntx.GetRefValue(bsInst, "Object");
                AlfaReference xi = Cntx.GetRefValue(bsInst, "XObject");
                AlfaReference yi = Cntx.GetRefValue(bsInst, "YObject");

                string img = "";
                AlfaDataSet ds = Cntx.GetDataSet(di, "Name,Version", "");
                if (ds.Count > 0)
                {
                    img = ds.GetRefImage(0, "Name,Version", " v.").Image;
                }

                ds = Cntx.GetDataSet(xi, "LevelID,Name", "");
                if (ds.Count > 0)
                {
                    img = img + "/" + ds.GetRefImage(0, "LevelID,Name", " v.").Image;
                }

                ds = Cntx.GetDataSet(yi, "Name", "");
                if (ds.Count > 0)
                {
                    img = img + "/" + ds.GetString(0, "Name");
                }
                return img;
            }
            return "???";
        }

        /// <summary>
        /// Placeholder references use class id 1 and ids 1, 2, 3 and so on taken from dummyId; they
        /// only mark category rows in the tree.
        /// </summary>
        private AlfaReference GetDummyRef()
        {
            return new AlfaReference(1, dummyId++);
        }

    }
}
