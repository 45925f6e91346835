/*
 * Shows and manages the Feature instances whose Demand relation contains the base demand.
 * OnInitObject adds one create button per available class under the &New button, each named with a
 * CreateAffected prefix. OnDuplicateInstance recognises that prefix, fills the new feature from
 * the demand and, when the chosen object is not linked yet, links it to the demand through
 * DemandArch. For the CreateFeature action, OnGetSelector offers the demand's affected
 * architecture objects of the available classes as a flat list or a class tree. Detaching a
 * feature removes only its Demand relation to the base demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_Features : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on each OnInitObject call; its AvailableClasses drive both the create buttons
        /// and the CreateFeature selector.
        /// </summary>
        protected FeatureManager mngr;

        public DEM_Features()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
            try
            {
                mngr = new FeatureManager(Cntx);
                mngr.Init();
                AlfaButton newButton = anObject.FindButtonByName("&New");
                if (newButton != null && newButton.Visible)
                {
                    // A separator is inserted once, before the first added button, and only if
                    // &New already had menu entries.
                    bool separator = newButton.MenuItems.Count > 0;
                    foreach (string clsName in mngr.AvailableClasses)
                    {
                        AlfaClass cls = Cntx.ModelSource.FindClassByName(clsName);
                        if (cls == null)
                            continue;
                        // Classes unknown to the model, or with no object selector in the
                        // solution, get no button.
                        string selector = Cntx.ModelSource.Solution.GetClassSelector(clsName);
                        if (selector == "" || cls == null)
                            continue;

                        if (separator)
                        {
                            var sepBut = newButton.CreateChildButton();
                            sepBut.Transaction = false;
                            sepBut.Operation = ButtonOperation.SEPARATOR;
                            sepBut.Name = "Separator";
                            sepBut.Caption = "-";
                            separator = false;
                        }
                        var cBtn = newButton.CreateChildButton();
                        cBtn.Transaction = true;
                        cBtn.Operation = ButtonOperation.Create;
                        // OnDuplicateInstance matches the CreateAffected prefix to copy demand
                        // values into the new Feature and add the DemandArch link.
                        cBtn.Name = "CreateAffected" + cls.Name;
                        cBtn.ClassName = "Feature";
                        cBtn.ObjectSelector = selector;
                        // The button creates a Feature for the base instance, uses the class's
                        // selector to pick the object, and opens the new feature for editing.
                        cBtn.ApplyTo = "BaseInstance";
                        cBtn.EditAfterCreate = true;
                        cBtn.ShowStereotypeDlg = true;
                        cBtn.Caption = string.Format(SolTr.Translate("Create New Feature for {0}..."),
                                                     Tr.TranslateMM(cls.Caption));
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        // Created for set of requested relations.
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);

                // Demands features filling
                anObject.DataSet = null;

                string show = vx.GetClassShowProps("Feature");
                string sort = vx.GetClassSortProps("Feature");

                AlfaDataSet ds = null;
                AlfaSql rsql = new AlfaSql("Feature", show, sort);
                // Only features whose Demand contains the base demand are read, with the view's
                // show and sort properties.
                rsql.Where = "Demand Contains " + anObject.BaseReference.ToSqlString();
                ds = Cntx.GetDataSet(rsql);

                AlfaStrArray colNames = new AlfaStrArray(show, ',');
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Column captions come from the view's property aliases, translated, and each is
                // placed at that column's index in the data set.
                for (int i = 0; i < colNames.Count; i++)
                {
                    string caption = vx.GetClassPropertyAlias("Feature", colNames[i]);
                    ds.Info.CreateColInfo(Tr.TranslateMM(caption), ds.Columns.IndexOf(colNames[i]), 10);
                }
                // Translate the Statuses
                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
                ds.TreeInfoType = DSTreeInfoType.RowId;
                anObject.DataSet = ds;
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateFeature")
                {
                    // The selector is built from a copy of the available classes.
                    // CreateAffectedArchitectureDataSet replaces that copy with the class names it
                    // actually found, so only those become selectable.
                    AlfaStrArray array = new AlfaStrArray(mngr.AvailableClasses);
                    AlfaDataSet ds = CreateAffectedArchitectureDataSet(anObject.BaseReference, array);
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataTree;
                    anInfo.SelectorInfo.SelectableClasses.AddRange(array);
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        protected AlfaDataSet CreateAffectedArchitectureDataSet(AlfaReference aDemRef, AlfaStrArray classes)
        {
            AlfaClass cls = null;

            AlfaSql sql = new AlfaSql("DemandArch", "Object");
            // The query starts from the relations of the given demand; the classes narrow it
            // further below.
            sql.Where = "Demand CONTAINS " + aDemRef.ToSqlString();

            if (classes.Count > 0)
            {
                string cPart = "";
                // Each class name the model resolves adds a TYPEOF term, and unknown names are
                // skipped. Example: two classes with ids 12 and 15 give (AND Demand CONTAINS
                // <demand>(OR Object TYPEOF '12' Object TYPEOF '15')). If none resolve, only the
                // demand filter is kept.
                foreach (string clName in classes)
                {
                    cls = Cntx.ModelSource.FindClassByName(clName);
                    if (cls == null)
                        continue;
                    if (cPart != "") cPart += " ";
                    cPart += "Object TYPEOF '" + cls.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "'";
                }
                if (cPart != "")
                    sql.Where = "(AND " + sql.Where + "(OR " + cPart + "))";
            }

            AlfaRefArray objectIds = Cntx.GetDataSet(sql).GetColumnRefArray("Object");
            // An object linked through several relations is loaded once.
            objectIds.RemoveDuplications();

			AlfaDataSet ds = Cntx.CreateDataSet();
			ds.AddColumn("<ClassName>", AlfaValueType.String, true);
			ds.AddColumn("Name", AlfaValueType.String, true);
			ds.AddColumn("ID", AlfaValueType.String, false);
			ds.AddColumn("Version", AlfaValueType.String, false);
			ds.AddColumn("LevelID", AlfaValueType.String, false);

			Cntx.FillDataSet(ds, objectIds);
			// Sorting happens before RebuildArchitectureDataSet rewrites names with version
			// suffixes or level prefixes.
			ds.Sort();

			AlfaStrArray classNames = new AlfaStrArray();
			RebuildArchitectureDataSet(ds, classNames);

			AlfaDataSet result = Cntx.CreateDataSet();
			result.AddColumn("Name", AlfaValueType.String, false);
			result.AddColumn("ID", AlfaValueType.String, false);
			result.AddColumn("DemandArch", AlfaValueType.Reference, false);
		
			result.Info = new AlfaDataSetInfo();
			result.Info.CreateColInfo(SolTr.Translate("Name"), result.GetColIndex("Name"), 50);
			result.Info.CreateColInfo(SolTr.Translate("ID"), result.GetColIndex("ID"), 10);

			// With a single class the objects are listed flat. Otherwise, including when no
			// objects were found, a two-level tree with one category row per class is built.
			if (classNames.Count == 1)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaDataSetRow row = result.AddEmptyRow();
					row.Reference = ds[i].Reference;
					row[result.GetColIndex("Name")].Set(ds.GetString(i, "Name"));
					row[result.GetColIndex("ID")].Set(ds.GetString(i, "ID"));
				}
			}
			else
			{
				result.IsTree = true;
				result.Info.TreeLevel = 2;
				AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(result);
				Hashtable idx = ds.CreateHashTableForColumn("<ClassName>");
				AlfaRefArray objects = new AlfaRefArray();
				for (int i = 0; i < classNames.Count; i++)
				{
					AlfaDataSetRow catRow = result.AddEmptyRow();
					catRow.RowInfo = catInfo;
					cls = Cntx.ModelSource.FindClassByName(classNames[i]);
					// A class that no longer resolves keeps an empty category row.
					if (cls == null)
						continue;
					result.PutValue(result.Count - 1, "Name", Tr.TranslateMM(cls.Caption));

					// The index maps each class name to the ds rows of that class, so each
					// category gets its objects as sub rows.
					if (idx[cls.Name] is AlfaIntArray inds)
					{
						for (int j = 0; j < inds.Count; j++)
						{
							int ind = inds[j];
							AlfaDataSetRow row = catRow.CreateSubRow();
							row.Reference = ds[ind].Reference;
							row[result.GetColIndex("Name")].Set(ds.GetString(ind, "Name"));
							row[result.GetColIndex("ID")].Set(ds.GetString(ind, "ID"));
						}
					}
				}
				result.ExpandAllRows();
			}
			// Replaces the caller's class list with the class names actually found; OnGetSelector
			// relies on this for its selectable classes.
			classes.Set(classNames);
			return result;
		}

		/// <summary>
		/// Collects each row's class name into classNames through Adjoin and rewrites Name for
		/// display. A Version is appended, as in Billing with 2.1 giving "Billing 2.1"; failing
		/// that, a LevelID is prefixed, as in L2 giving "L2 Billing". With neither, the name stays
		/// as it is.
		/// </summary>
		private void RebuildArchitectureDataSet(AlfaDataSet ds, AlfaStrArray classNames)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				string className = ds.GetString(i, "<ClassName>");
				classNames.Adjoin(className);
				string name = ds.GetString(i, "Name");
				string version = ds.GetString(i, "Version");
				if (version != "")
				{
					name = name + " " + version;
					ds.PutValue(i, "Name", name);
				}
				else
				{
					version = ds.GetString(i, "LevelID");
					if (version != "")
					{
						name = version + " " + name;
						ds.PutValue(i, "Name", name);
					}
				}
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo,
                                        AlfaReference aSrcRef)
        {
            try
            {
                // Both the CreateFeature action and the CreateAffected buttons fill the new
                // Feature from the base demand. They set Demand and Object, copy the demand's Name
                // and Description, and copy its TargetDate as TargetCompletionDate.
                if (anInfo.Name == "CreateFeature")
                {
                    AlfaInstance anInstance = Cntx.GetInstance(anObject.BaseReference);
                    // If the demand instance cannot be read, the new feature is left unfilled.
                    if (anInstance == null)
                        return;

                    anInfo.Instance.PutValue("Demand", anObject.BaseReference);
                    anInfo.Instance.PutValue("Object", aSrcRef);
                    anInfo.Instance.PutValue("Name", anInstance.GetValue("Name"));
                    anInfo.Instance.PutValue("Description", anInstance.GetValue("Description"));
                    anInfo.Instance.PutValue("TargetCompletionDate", anInstance.GetValue("TargetDate"));
                }
                else if (anInfo.Name.StartsWith("CreateAffected"))
                {
                    AlfaInstance anInstance = Cntx.GetInstance(anObject.BaseReference);
                    if (anInstance == null)
                        return;

                    anInfo.Instance.PutValue("Demand", anObject.BaseReference);
                    anInfo.Instance.PutValue("Object", aSrcRef);
                    anInfo.Instance.PutValue("Name", anInstance.GetValue("Name"));
                    anInfo.Instance.PutValue("Description", anInstance.GetValue("Description"));
                    anInfo.Instance.PutValue("TargetCompletionDate", anInstance.GetValue("TargetDate"));

                    // A CreateAffected button may pick an object not yet linked to the demand. A
                    // DemandArch relation is then created for it, so it appears among the affected
                    // architecture.
                    AlfaSql sql = new AlfaSql("DemandArch", "Object");
                    sql.Where = "Demand CONTAINS " + anObject.BaseReference.ToSqlString();
                    AlfaRefArray safeObjects = Cntx.GetDataSet(sql).GetColumnRefArray("Object");
                    if (!safeObjects.Contains(aSrcRef))
                    {
                        AlfaInstance instA = Cntx.CreateInstance("DemandArch");
                        instA.PutValue("Demand", anObject.BaseReference);
                        instA.PutValue("Object", aSrcRef);
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the feature's Demand relation to the base demand is removed; the feature
                // instance itself is not deleted.
                Cntx.RemoveRelation(anInfo.Reference, "Demand", anObject.BaseReference);
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }
    } // End of class DEM_Features
} // End of namespace ITPlanSolution
