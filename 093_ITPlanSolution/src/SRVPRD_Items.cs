/*
 * Lists the items of a service product and lets the user add new items through one "Add ..."
 * button per sub-stereotype of the product's stereotype. On the first OnGetData call the handler
 * loads the base instance and a ServiceProductManager, then builds those child buttons under the
 * New button. Each button carries its sub-stereotype in Tag and the parameter "CreateNewItem".
 * OnDuplicateInstance reads the Tag to check the object the user picked and to set the stereotype
 * and name of the new item. The duplicate check in OnDuplicateInstance reads the dataset that
 * OnGetData last set on the view.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRVPRD_Items : ObjectRelationDataSet
    {
        /// <summary>
        /// Loaded together with the manager on the first data request; CreateButtons reads its
        /// Stereotype value.
        /// </summary>
        protected AlfaInstance baseInst = null;
        /// <summary>
        /// A null value marks the first OnGetData call, so the base instance lookup, manager
        /// creation and button creation run once for each handler instance.
        /// </summary>
        protected ServiceProductManager mngr = null;

        public SRVPRD_Items()
        {
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Order matters here: CreateButtons reads both baseInst and mngr.Stereotypes, so
                // both must be set before it runs.
                if (mngr == null)
                {
                    baseInst = Cntx.ModelSource.GetInstance(anObject.BaseReference);
                    this.CreateManager();
                    this.CreateButtons(anObject);
                }

                this.ReadDefinition(anObject);

                // The comma-separated property list picks the manager's columns and is reused
                // below to caption them, so the two stay in step.
                AlfaStrArray props = new AlfaStrArray(vx.GetClassShowProps("ServiceItem"), ',');
                AlfaDataSet dataSet = mngr.GetProductItemsDataSet(anObject.BaseReference, props);
                // With no rows the view's dataset is replaced and no columns are set up.
                if (AlfaDataSet.IsNullOrEmpty(dataSet))
                {
                    (anObject as PageableDataSetBasedPO).DataSet = dataSet;
                    return;
                }

                // Every column becomes a sort column before the rows are ordered by item name.
                dataSet.SortColumns.Set(dataSet.Columns);
                dataSet.SortByColumn("itmName");
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

                AlfaClass cl = Cntx.FindClassByName("ServiceItem");
                // Each listed property maps to a column named "itm" plus the property, e.g. "Name"
                // to "itmName". Names that are not properties of ServiceItem are skipped, so their
                // columns get no column info.
                for (int i = 0; i < props.Count; i++)
                {
                    AlfaProperty pr = cl.GetProperty(props[i]);
                    if (pr == null)
                        continue;

                    int index = dataSet.GetColIndex("itm" + props[i]);
                    int defWidth = AlfaDataSet.GetDataSetColDefaultWidth(pr);
                    // The Name column gets the fixed "Service Product Item" caption instead of the
                    // class property caption.
                    if (pr.Name == "Name")
                        dataSet.Info.CreateColInfo(Tr.TranslateMM("Service Product Item"), index, defWidth);
                    else
                        dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cl, pr, true), index, defWidth);
                }

                // The linked object's name column is always added last, with width 20, after the
                // item columns.
                dataSet.Info.CreateColInfo(Tr.TranslateMM("Object"), dataSet.GetColIndex("objName"), 20);
                (anObject as PageableDataSetBasedPO).DataSet = dataSet;
            }
            catch (Exception ex)
            {
                // Failures are recorded on the presentation object instead of propagating to the
                // caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only buttons made by CreateButtons pass "CreateNewItem"; any other creation is
                // left unchanged here.
                if (anInfo.Parameters == "CreateNewItem")
                {
                    anInfo.Instance.PutValue("Owner", anObject.BaseReference);
                    anInfo.Instance.PutValue("Object", aSrcRef);

                    // If the selected reference resolves to no instance, Owner and Object are
                    // still set, but no checks run and no stereotype or name is set.
                    AlfaInstance inst = Cntx.GetInstance(aSrcRef);
                    if (inst != null)
                    {
                        string errMsg = SolTr.Translate("Selected provider type is not allowed for the current service product.");
                        // Tag holds the sub-stereotype attached to the clicked button in
                        // CreateButtons.
                        ArtifactStereotype stereotype = (ArtifactStereotype)anInfo.Button.Tag;
                        // The duplicate check looks only at the objRef column of the rows
                        // currently loaded in the view.
                        if (!stereotype.GetBoolProperty("AllowDuplications"))
                        {
                            AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
                            if (!AlfaDataSet.IsNullOrEmpty(ds))
                            {
                                if (ds.GetColumnRefArray("objRef").Contains(aSrcRef))
                                    throw new AlfaSolutionException(SolTr.Translate("The selected service provider is already added to the service product."));
                            }
                        }

                        // The selected object must have exactly the button's class. When the
                        // sub-stereotype has a name, it must also equal the object's Stereotype
                        // value; otherwise errMsg is thrown.
                        if (!stereotype.ClassName.Equals(inst.Class.Name))
                            throw new AlfaSolutionException(errMsg);

                        string strStereotype = Cntx.GetStrValue(aSrcRef, "Stereotype");
                        if (!String.IsNullOrEmpty(stereotype.Name) && !stereotype.Name.Equals(strStereotype))
                            throw new AlfaSolutionException(errMsg);

                        // The stereotype is chosen in this order. An unnamed sub-stereotype with
                        // class X gives "X", and a named one keeps the object's own stereotype. A
                        // non-empty ServiceItemStereotype property overrides either result.
                        if (string.IsNullOrEmpty(stereotype.Name))
                            strStereotype = stereotype.ClassName;

                        string itemStereotype = stereotype.GetStringProperty("ServiceItemStereotype");
                        if (!string.IsNullOrEmpty(itemStereotype))
                            strStereotype = itemStereotype;

                        anInfo.Instance.SetStereotypeAndID(strStereotype);

                        // The item name copies the object's name and, when the class has a
                        // non-empty Version, appends the "v." text and the version. For example,
                        // "Mail" with version "2" becomes "Mail v. 2".
                        string strNewName = Cntx.GetStrValue(inst, "PropName_");
                        if (inst.Class.HasProperty("Version"))
                        {
                            string strVer = Cntx.GetStrValue(inst, "Version");
                            if (!String.IsNullOrEmpty(strVer))
                                strNewName += " " + SolTr.Translate("v.") + " " + strVer;
                        }
                        anInfo.Instance.PutValue("PropName_", strNewName);

                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// ReadXml must follow construction, because the stereotypes and item queries used later
        /// come from the loaded manager.
        /// </summary>
        protected void CreateManager()
        {
            mngr = new ServiceProductManager(Cntx);
            mngr.ReadXml();
        }

        /// <summary>
        /// Returns without adding buttons when the view has no "&amp;New" button, the base instance
        /// has no stereotype, or the manager does not know that stereotype.
        /// </summary>
        protected void CreateButtons(AlfaPresentationObject anObject)
        {
            AlfaButton newButton = anObject.FindButtonByName("&New");
            if (newButton == null)
                return;

            string strStereotype = Cntx.GetStrValue(baseInst, "Stereotype");
            if (string.IsNullOrEmpty(strStereotype))
                return;

            ArtifactStereotype stereotype = mngr.Stereotypes.Find(strStereotype, false);
            if (stereotype == null)
                return;

            for (int i = 0; i < stereotype.SubStereotypes.Count; i++)
            {
                ArtifactStereotype substereotype = stereotype.SubStereotypes[i];
                // Sub-stereotypes without a caption, or whose class is not in the model, get no
                // button.
                if (string.IsNullOrEmpty(substereotype.Caption) || Cntx.FindClassByName(substereotype.ClassName) == null)
                    continue;

                // Without a sub-stereotype name, the key and button name are the class name. With
                // name N they become "Class:N" and "Class_N".
                string key = substereotype.ClassName;

                AlfaButton addButton = newButton.CreateChildButton();
                addButton.Name = substereotype.ClassName;
                if (!string.IsNullOrEmpty(substereotype.Name))
                {
                    addButton.Name += "_" + substereotype.Name;
                    key += ":" + substereotype.Name;
                }

                addButton.ClassName = "ServiceItem";
                addButton.Parameters = "CreateNewItem";
                addButton.Caption = string.Format(
                    SolTr.Translate("Add {0}"),
                    Tr.TranslateMM(substereotype.Caption));

                addButton.Operation = ButtonOperation.Create;
                addButton.ApplyTo = "BaseInstance";
                addButton.EditAfterCreate = true;
                addButton.Transaction = true;

                // The selector comes from the sub-stereotype's Selector property or else from the
                // solution's selector for the key. With neither, the button is still added but
                // disabled.
                string selector = substereotype.GetStringProperty("Selector");
                if (string.IsNullOrEmpty(selector))
                    selector = Cntx.ModelSource.Solution.GetClassSelector(key);
                if (string.IsNullOrEmpty(selector))
                    addButton.Enabled = false;

                addButton.ObjectSelector = selector;
                addButton.ShowStereotypeDlg = false;
                // OnDuplicateInstance reads this Tag back to validate the selection.
                addButton.Tag = substereotype;
            } //for i

            // The root button id is derived from the presentation object's id plus "B".
            anObject.RootButton.SetId(anObject.Id + "B");
        }
    }
}
