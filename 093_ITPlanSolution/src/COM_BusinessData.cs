/*
 * Shows the business data linked to an object through BusinessDataUsage instances, and handles the
 * platform events that add, create, copy, edit, navigate, detach and delete those links. OnGetData
 * calls GetDataSet once for the object itself and once for each assigned sub component, and nests
 * the sub component rows under header rows. OnGetSelector offers usages from a base component, an
 * owner or owned local components, leaving out data the object already links. The usage the user
 * picks then reaches OnDuplicateInstance as the source reference, and its properties are copied to
 * the new usage. The handlers do not rethrow exceptions; they record them in the presentation
 * object's ErrorState.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Business data presentation object handler.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class COM_BusinessData : ObjectRelationDataSet
    {
        /// <summary>
        /// Create CRUD column set.
        /// </summary>
        protected bool bCreateCRUDColumns = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public COM_BusinessData()
        {
        }

        /// <summary>
        /// Current object data formatting.
        /// </summary>
        /// <param name="anObject">Current object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                string class_name = Cntx.GetClassName(anObject.BaseReference);
                AlfaButton button = null;
                SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);
                // The copy-from-local-components button is hidden first and shown again only for
                // Application or Component objects, so any other class leaves it invisible.
                button = anObject.FindButtonByName("CopyDataFromLC");
                if (button != null)
                {
                    button.Visible = false;
                    if (class_name.Equals("Application")
                     || class_name.Equals("Component"))
                    {
                        button.Visible = true;
                    }
                }

                AlfaPresentationItemDef businessData_Def = anObject.ObjectDef.Items.FindByName("BusinessData");
                // If the solution option forbids creating business data outside a business object,
                // the create button is hidden and BusinessData rows cannot be deleted. Otherwise
                // deletion is switched on explicitly.
                if (!options.CreateBusinessDataOutsideBO)
                {
                    button = anObject.RootButton.FindButtonByName("CreateNewBusinessData");
                    if (button != null)
                    {
                        button.Visible = false;
                    }

                    if (businessData_Def != null)
                    {
                        businessData_Def.CanDelete = false;
                    }
                }
                else if (businessData_Def != null)
                {
                    businessData_Def.CanDelete = true;
                }

                // Both copy buttons are offered only for LocalComponent or SolutionLocalComponent.
                // Copy from base also needs a Component reference: a LocalComponent with an empty
                // Component shows only CopyDataFromParent.
                bool buttonBase = false;
                bool buttonParent = false;
                if (class_name.Equals("LocalComponent") 
                 || class_name.Equals("SolutionLocalComponent"))
                {
                    if (!Cntx.GetRefValue(anObject.BaseReference, "Component").IsEmpty)
                    {
                        buttonBase = true;
                    }

                    buttonParent = true;
                }

                button = anObject.RootButton.FindButtonByName("CopyDataFromBase");
                if (button != null)
                {
                    button.Visible = buttonBase;
                }

                button = anObject.RootButton.FindButtonByName("CopyDataFromParent");
                if (button != null)
                {
                    button.Visible = buttonParent;
                }

                //business data of this component
                AlfaDataSet dataSet = GetDataSet(anObject, anObject.BaseReference);
                if (dataSet != null)
                {
                    // Only the object's own rows get the Level1 category; rows added below from
                    // sub components are not tagged here.
                    dataSet.SetRowsCategory("Level1");
                }

                //add business data of the assigned sub components
                AlfaRefArray sub_component_references = Cntx.GetRefArrayValue(anObject.BaseReference, "AssignedComponents");
                if (sub_component_references.Count > 0)
                {
                    // The references are resolved into instances in one call, and references that
                    // yield no instance are dropped. This lets the loop use Instance without a
                    // null check.
                    AlfaInstRefArray sub_components = new AlfaInstRefArray(sub_component_references);
                    Cntx.ModelSource.GetInstances(sub_components);
                    sub_components.RemoveNullInstances();

                    for (int i = 0; i < sub_components.Count; i++)
                    {
                        AlfaInstance sub = sub_components[i].Instance;
                        AlfaDataSet sub_component_data = GetDataSet(anObject, sub.Reference);
                        if (!AlfaDataSet.IsNullOrEmpty(sub_component_data))
                        {
                            // If the object has no data set of its own, the first non-empty sub
                            // component set supplies the column layout through an empty copy, so
                            // every header and child row added later shares that layout.
                            if (dataSet == null)
                            {
                                dataSet = sub_component_data.CreateEmptyCopy(true);
                            }
                            
                            //header
                            AlfaDataSetRow header = dataSet.AddEmptyRow();
                            // The header row carries the sub component's reference and its Name in
                            // the BusinessData.Name column. Count - 1 is the index of the row
                            // AddEmptyRow has just appended.
                            header.Reference = sub.Reference;
                            string name = Cntx.GetStrValue(sub, "Name");
                            dataSet.PutValue(dataSet.Count - 1, "BusinessData.Name", name);

                            //add sub_dataset rows
                            header.AddRows(sub_component_data.Rows);
                            // IsTree marks that at least one sub component contributed rows, which
                            // triggers the tree setup after the loop.
                            dataSet.IsTree = true;
                        }
                    }
                }
                if (dataSet != null)
                {
                    // Sorting is cleared so the header-then-children order built above is kept.
                    // The first column holds the tree, and all rows start expanded.
                    if (dataSet.IsTree)
                    {
                        dataSet.SetTreeColumns(dataSet.Columns[0]);
                        dataSet.SortColumns.Clear();
                        dataSet.Info.TreeLevel = 2;
                        dataSet.ExpandAllRows();
                    }
                    dataSet.TreeInfoType = DSTreeInfoType.RowId;
                }
                // The data set is still null if neither the object nor any assigned sub component
                // returned a data set.
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Duplicates instance.
        /// Checks the existing data usage.
        /// </summary>
        /// <param name="anObject">Presentation object.</param>
        /// <param name="anInfo">Action info.</param>
        /// <param name="aSrcRef">Source reference.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Action names not listed here leave the new instance untouched.
                switch (anInfo.Name)
                {
                    case "AddBusinessData":
                        // For AddBusinessData the source reference is an existing BusinessData.
                        // CheckExistingDataUsage runs before any value is written, so an exception
                        // from it leaves the new usage unfilled and ends up in ErrorState.
                        BusinessObjectManager.CheckExistingDataUsage(Cntx, anObject.BaseReference, aSrcRef);
                        anInfo.Instance.PutValue("Object", anObject.BaseReference);
                        anInfo.Instance.PutValue("Data", aSrcRef);
                        break;
                    case "CreateNewBusinessData":
                        // The stereotype is read before the copy and applied again afterwards, so
                        // the one chosen for the new instance is the one it keeps after
                        // CopyBusinessData.
                        string stereotype = Cntx.GetStrValue(anInfo.Instance, "Stereotype");
                        anInfo.Instance.PutValue("Type", aSrcRef);
                        BusinessObjectManager.CopyBusinessData(Cntx, aSrcRef, anInfo.Reference);
                        anInfo.Instance.SetStereotypeAndID(stereotype);
                        // The new BusinessData is linked to the current object by creating a
                        // separate BusinessDataUsage instance.
                        AlfaInstance usage = Cntx.CreateInstance("BusinessDataUsage");
                        usage.PutValue("Data", anInfo.Reference);
                        usage.PutValue("Object", anObject.BaseReference);
                        break;
                    case "CopyDataFromLC":
                    case "CopyDataFromBase":
                    case "CopyDataFromParent":
                        // For the copy actions, aSrcRef is a BusinessDataUsage row chosen from the
                        // selector that OnGetSelector built.
                        BusinessObjectManager.CheckExistingDataUsage(Cntx, anObject.BaseReference, aSrcRef);
                        AlfaInstance srcInstance = Cntx.GetInstance(aSrcRef);
                        if (srcInstance != null)
                        {
                            anInfo.Instance.PutValue("Object", anObject.BaseReference);
                            // The property list leaves out Object, so the new usage stays on the
                            // current object. It does copy Data, so the new usage points to the
                            // same BusinessData as the source, along with the CRUD, processing,
                            // input/output flags and description.
                            Cntx.ModelSource.CopyInstance(srcInstance, anInfo.Instance, "Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Deletes business data.
        /// </summary>
        /// <param name="anObject">Presentation object.</param>
        /// <param name="anInfo">Action info.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // anInfo.Reference is a usage row; what gets deleted is the BusinessData it points
                // to.
                if (anInfo.Name == "DeleteBusinessData")
                {
                    AlfaReference business_data_reference = Cntx.GetRefValue(anInfo.Reference, "Data");
                    // A count above 1 means other usages still point to this data. For example,
                    // with a count of 2 the delete is refused with a translated message; only a
                    // count of 1 or less lets the deletion go ahead.
                    if (BusinessObjectManager.GetBusinessDataRefCount(Cntx, business_data_reference) > 1)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("This data is being used by other objects and therefore cannot be deleted."));
                    }
                    Cntx.DeleteInstance(business_data_reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Detaches business data usage from the business object.
        /// </summary>
        /// <param name="anObject">Platform presentation object.</param>
        /// <param name="anInfo">Action information</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the usage is removed; unlike OnDeleteInstance, the BusinessData it pointed to
            // remains.
            try
            {
                //delete the usage instance
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Called before object editing.
        /// </summary>
        /// <param name="anObject">Current object.</param>
        /// <param name="anInfo">Action information.</param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // The base call sits outside the try block, so exceptions it raises are not caught by
            // this handler.
            base.OnBeforeEdit(anObject, anInfo);
            try
            {
                switch (anInfo.Name)
                {
                    case "EditBusinessData":
                        // Editing opens the BusinessData behind the selected usage row for update,
                        // not the usage itself.
                        AlfaReference refKey = Cntx.GetRefValue(anInfo.Reference, "Data");
                        anInfo.Instance = Cntx.GetInstanceForUpdate(refKey);
                        break;
                    case "DataUsageGroupEdit":
                        // With no rows there is nothing to group-edit, so the handler returns
                        // without setting the global.
                        if (anObject.DataSet == null || anObject.DataSet.Count == 0)
                        {
                            return;
                        }

                        anInfo.Reference = anObject.BaseReference;
                        // The selected rows are used; if nothing is selected, every row of the
                        // data set is used. The references are published in Globals under
                        // BusinessDataUsageArray.
                        AlfaRefArray refArray = anObject.GetSelection();
                        if (refArray.Count == 0)
                        {
                            refArray = anObject.DataSet.GetRowsReferences();
                        }
                        anObject.Globals["BusinessDataUsageArray"] = refArray;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Before navigation to the business data.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "NavigateToBusinessData")
                {
                    // Navigation goes to the BusinessData the usage points to; other action names
                    // keep the original reference.
                    AlfaReference refKey = Cntx.GetRefValue(anInfo.Reference, "Data");
                    anInfo.Reference = refKey;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Executes button action.
        /// </summary>
        /// <param name="anObject">Current object.</param>
        /// <param name="anInfo">Information about action (AlfaActionInfo instance).</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Nothing is added to the base behaviour except routing its exceptions into
                // ErrorState.
                base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Selector for "CopyDataFromBase"
        /// SQL "BusinessDataUsage" where BusinessDataUsage.Object == base components
        /// or
        /// selector for "CopyDataFromLC"
        /// SQL "BusinessDataUsage" join BusinessData where BusinessDataUsage.Data == BusinessData.REFSTR and BusinessDataUsage.Object IN SET(connected local components)
        /// or
        /// selector for "CopyDataFromParent"
        /// SQL "BusinessDataUsage" where BusinessDataUsage.Object == owner components
        /// Default: 
        /// For other actions the default selector is used.
        /// </summary>
        /// <param name="anObject"> Data set reference.</param>
        /// <param name="anInfo">Action information</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CopyDataFromBase":
                        // The base of a local component is its Component reference. If it is
                        // empty, an exception is thrown, it is recorded in ErrorState, and no
                        // selector is set.
                        AlfaReference refKey = Cntx.GetRefValue(anObject.BaseReference, "Component");
                        if (refKey.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The base component is not defined for the local component."));
                        }
                        // This collects the Data references already linked to the current object
                        // so they can be left out. For example, if the base has usages for data A,
                        // B and C and the object already links B, only A and C are offered.
                        string sql_text_from_base = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
                        AlfaRefArray refs_from_base = Cntx.ModelSource.GetDataSetSql(sql_text_from_base).GetColumnRefArray("DATA");
                        AlfaSql sql_from_base = new AlfaSql("BusinessDataUsage", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
                        sql_from_base.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR";
                        // If nothing is linked yet, the NOT IN clause is left out. Otherwise both
                        // conditions are combined in the prefix form "(AND first second)".
                        if (refs_from_base.Count == 0)
                        {
                            sql_from_base.Where = string.Format("BusinessDataUsage.Object = '{0}'", refKey);
                        }
                        else
                        {
                            sql_from_base.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})", refKey, refs_from_base.ToString_AQL());
                        }
                        AlfaDataSet result_from_base = Cntx.GetDataSet(sql_from_base);
                        // An empty result means nothing is left to copy. A translated message is
                        // thrown instead of opening an empty selector.
                        if (AlfaDataSet.IsNullOrEmpty(result_from_base))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Either the base component does not contain business data, or all business data from the base component are already assigned to the local component."));
                        }

                        // The selector rows are BusinessDataUsage instances, and the chosen one is
                        // passed on as aSrcRef to OnDuplicateInstance.
                        anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
                        anInfo.SelectorInfo.DataSet = result_from_base;
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        break;
                    case "CopyDataFromLC":
                        // Here the current object is the owner. The candidates are usages whose
                        // Object is a LocalComponent, joined as LC, whose Owner is this object.
                        AlfaReference owner_from_LC = anObject.BaseReference;
                        string owner_class_name = Cntx.GetClassName(owner_from_LC);
                        string sql_text_from_LC = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", owner_from_LC);
                        AlfaRefArray refs_from_LC = Cntx.ModelSource.GetDataSetSql(sql_text_from_LC).GetColumnRefArray("DATA");
                        AlfaSql sql_from_LC = new AlfaSql("BusinessDataUsage", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
                        sql_from_LC.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\nINNERJOIN LocalComponent AS LC ON LC.REFSTR = BusinessDataUsage.Object";
                        if (refs_from_LC.Count == 0)
                        {
                            sql_from_LC.Where = string.Format("LC.Owner = '{0}'", owner_from_LC);
                        }
                        else
                        {
                            sql_from_LC.Where = string.Format("(AND LC.Owner = '{0}' BusinessDataUsage.Data NOT IN {1})", owner_from_LC, refs_from_LC.ToString_AQL());
                        }
                        AlfaDataSet result_from_LC = Cntx.GetDataSet(sql_from_LC);
                        if (AlfaDataSet.IsNullOrEmpty(result_from_LC))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Either no business data is assigned to the local components, or all of the local component's business data are already assigned to the application or component."));
                        }

                        anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
                        anInfo.SelectorInfo.DataSet = result_from_LC;
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        break;
                    case "CopyDataFromParent":
                        // The parent of a local component is its Owner. An empty Owner is reported
                        // as an error before any query runs.
                        AlfaReference owner_from_LocalBO = Cntx.GetRefValue(anObject.BaseReference, "Owner");
                        if (owner_from_LocalBO.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Owner is not defined for local component."));
                        }
                        string sql_text_from_LocalBO = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
                        AlfaRefArray refs_from_LocalBO = Cntx.ModelSource.GetDataSetSql(sql_text_from_LocalBO).GetColumnRefArray("DATA");
                        AlfaSql sql_from_LocalBO = new AlfaSql("BusinessDataUsage", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
                        sql_from_LocalBO.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR";
                        if (refs_from_LocalBO.Count == 0)
                        {
                            sql_from_LocalBO.Where = string.Format("BusinessDataUsage.Object = '{0}'", owner_from_LocalBO);
                        }
                        else
                        {
                            // As with the base case, data the local component already links is
                            // excluded by its Data reference.
                            sql_from_LocalBO.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})", owner_from_LocalBO, refs_from_LocalBO.ToString_AQL());
                        }
                        AlfaDataSet result_from_LocalBO = Cntx.GetDataSet(sql_from_LocalBO);
                        if (AlfaDataSet.IsNullOrEmpty(result_from_LocalBO))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Either no business data is assigned to the owner, or all of the owner's business data are already assigned to the local component."));
                        }

                        anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
                        anInfo.SelectorInfo.DataSet = result_from_LocalBO;
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        break;
                    default:
                        // Any other action name falls back to the base selector.
                        base.OnGetSelector(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Creates dataset.
        /// </summary>
        /// <param name="anObject">Presentation object.</param>
        /// <param name="aRef">For which ref dataset is.</param>
        /// <returns>Dataset.</returns>
        private AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject, AlfaReference aRef)
        {
            // The BusinessData display properties are prefixed with the class name. REFSTR is
            // appended so the stereotype can be translated, and it is removed again afterwards.
            AlfaStrArray properties = new AlfaStrArray(vx.GetClassShowProps("BusinessData"), ',');
            properties.AddPrefix("BusinessData.");
            properties.Adjoin("BusinessData.REFSTR");

            // fixed_column_count tracks how many BusinessData columns end up in front. For
            // example, with Name, Version and Stereotype plus REFSTR it starts at 4, becomes 3
            // after REFSTR is removed and 2 after Name and Version are joined. CRUDP and In/Out
            // are then inserted at positions 2 and 3.
            int fixed_column_count = properties.Count;

            // These flag columns are queried so the CRUDP and In/Out strings can be built. The
            // caption loop also uses them to skip the raw flag columns.
            AlfaStrArray crudp_columns = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput", ',');

            if (bCreateCRUDColumns)
            {
                AlfaStrArray sub_properties = new AlfaStrArray(vx.GetClassShowProps("BusinessDataUsage"), ',');
                sub_properties.Adjoin(crudp_columns);
                sub_properties.AddPrefix("BusinessDataUsage.");
                properties.Add(sub_properties);
            }

            string dataRetentionPolicyPorps = vx.GetClassShowProps("DataRetentionPolicy");
            // Retention policy columns are added only when that class has display properties.
            if (!String.IsNullOrWhiteSpace(dataRetentionPolicyPorps))
            {
                AlfaStrArray dataRetentionPolicyProperties = new AlfaStrArray(dataRetentionPolicyPorps, ',');
                dataRetentionPolicyProperties.AddPrefix("DataRetentionPolicy.");
                properties.Add(dataRetentionPolicyProperties);
            }
            //create query
            AlfaSql sql = new AlfaSql("BusinessDataUsage", properties.ToCommaString(), properties.ToCommaString());

            sql.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n";

            if (!String.IsNullOrWhiteSpace(dataRetentionPolicyPorps))
            {
                // A left join is used so usages without a retention policy still return rows.
                sql.Join += "\r\nLEFTJOIN DataRetentionPolicy ON DataRetentionPolicy.REFSTR = BusinessDataUsage.DataRetentionPolicy";
            }


            // Only usages whose Object is aRef are returned, which lets OnGetData call this method
            // for the object and for each sub component.
            sql.Where = "BusinessDataUsage.Object = '" + aRef + "'";

            AlfaDataSet dataSet = Cntx.GetDataSet(sql);
            if (dataSet == null)
            {
                return null;
            }

            //Translate the stereotype
            dataSet.TranslateStereotype(Cntx.ModelSource, "BusinessData.REFSTR", "BusinessData.Stereotype");
            // Once the stereotype has been translated, REFSTR is not needed for display, so it is
            // removed and the fixed count shrinks by one.
            dataSet.RemoveColumn("BusinessData.REFSTR");
            fixed_column_count--;

            if (dataSet.Columns.Contains("BusinessData.Name") && dataSet.Columns.Contains("BusinessData.Version"))
            {
                // Version is merged into the Name column with " v." between them, which removes
                // one column from the fixed part.
                dataSet.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
                fixed_column_count--;
            }

            if (bCreateCRUDColumns)
            {
                // Both text columns are inserted right after the remaining BusinessData columns.
                dataSet.InsertColumn(fixed_column_count, "CRUDP", AlfaValueType.String, true);
                dataSet.InsertColumn(fixed_column_count + 1, "In/Out", AlfaValueType.String, true);
                // The letters always appear in the order C, R, U, D, P. For example, a row with
                // Create, Update and Processing set gets "CUP".
                for (int i = 0; i < dataSet.Count; i++)
                {
                    string prop = "";
                    if (dataSet.GetBool(i, "BusinessDataUsage.Create"))
                    {
                        prop += "C";
                    }
                    if (dataSet.GetBool(i, "BusinessDataUsage.Read"))
                    {
                        prop += "R";
                    }
                    if (dataSet.GetBool(i, "BusinessDataUsage.Update"))
                    {
                        prop += "U";
                    }
                    if (dataSet.GetBool(i, "BusinessDataUsage.Delete"))
                    {
                        prop += "D";
                    }
                    if (dataSet.GetBool(i, "BusinessDataUsage.Processing"))
                    {
                        prop += "P";
                    }
                    dataSet.PutValue(i, "CRUDP", prop);

                    prop = "";
                    // "In" and "Out" are joined by "/" only when both flags are set. IsOutput
                    // alone gives "Out", and neither flag gives an empty string.
                    if (dataSet.GetBool(i, "BusinessDataUsage.IsInput"))
                    {
                        prop += "In";
                    }
                    if (dataSet.GetBool(i, "BusinessDataUsage.IsOutput"))
                    {
                        if (prop != "")
                        {
                            prop += "/";
                        }
                        prop += "Out";
                    }
                    dataSet.PutValue(i, "In/Out", prop);
                }
            }

            // The Info object is replaced. Its fixed column count comes from
            // vx.NumberOfFixedColumns, not from fixed_column_count.
            dataSet.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
            // The CRUDP, In/Out and policy name columns get translated captions with width 10.
            // Other columns named Class.Property (two parts and not a flag) get the property
            // caption and its default width. Any other column gets no column info.
            for (int i = 0; i < dataSet.Columns.Count; i++)
            {
                if (dataSet.Columns[i].Equals("CRUDP"))
                {
                    dataSet.Info.CreateColInfo(SolTr.Translate("CRUDP"), i, 10);
                }
                else if (dataSet.Columns[i].Equals("In/Out"))
                {
                    dataSet.Info.CreateColInfo(SolTr.Translate("In/Out"), i, 10);
                }
                else if (dataSet.Columns[i].Equals("DataRetentionPolicy.Name"))
                {
                    dataSet.Info.CreateColInfo(SolTr.Translate("Data Retention Policy"), i, 10);
                }
                else
                {
                    properties = new AlfaStrArray(dataSet.Columns[i], '.');
                    if (properties.Count == 2
                     && !crudp_columns.Contains(properties[1]))
                    {
                        // The first part of the column name is looked up as a class and the second
                        // as its property.
                        AlfaClass alfaClass = Cntx.FindClassByName(properties[0]);
                        AlfaProperty property = alfaClass.GetProperty(properties[1]);
                        int width = AlfaDataSet.GetDataSetColDefaultWidth(property);

                        dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(alfaClass, property, true), i, width);
                    }
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Describes data of the object for display.
        /// </summary>
        /// <param name="anObject">Platform presentation object.</param>
        /// <param name="anInfo">Action information parameters.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public void OnGetDetailsHtml(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For usage rows, the details are shown for the BusinessData they point to;
                // references of any other class are left unchanged.
                if (Cntx.GetClassName(anInfo.Reference).Equals("BusinessDataUsage"))
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Data");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
