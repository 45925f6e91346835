/*
 * Lists the business-data usage records that belong to the presentation's base object. Each record
 * is joined to the business object it points at, and derived CRUDP and In/Out summary columns are
 * added. OnGetData reads the definition and hands the base reference to GetDataSet, which queries,
 * reshapes and captions the table. The other handlers rewrite the action's reference or instance
 * so that adding, navigating, editing and showing details act on the linked business object or on
 * the selected usage rows. Every handler records exceptions in the object's ErrorState instead of
 * letting them propagate.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_BusinessObjectsDataSet : ObjectRelationDataSet
    {
        public BFN_BusinessObjectsDataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // ReadDefinition runs before GetDataSet, which reads column lists and the fixed
                // column count through vx.
                ReadDefinition(anObject);
                AlfaDataSet dSet = GetDataSet(anObject, anObject.BaseReference);
                anObject.DataSet = dSet;
            }
            catch (Exception e1)
            {
                // On failure the DataSet keeps whatever value it had before, and the error is
                // reported through ErrorState.
                anObject.ErrorState.Set(e1);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the AddBusinessObject action is handled; any other duplication leaves the
                // new instance untouched.
                if (anInfo.Name == "AddBusinessObject")
                {
                    // The check runs before any value is written, so if it throws, the new record
                    // gets neither Object nor Data and the error lands in ErrorState.
                    BusinessObjectManager.CheckExistingDataUsage(Cntx, anObject.BaseReference, aSrcRef);
                    anInfo.Instance.PutValue("Object", anObject.BaseReference);
                    anInfo.Instance.PutValue("Data", aSrcRef);
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "NavigateToBusinessObject")
                {
                    // The row reference is a usage record, and its Data property is the business
                    // object it is joined to in GetDataSet, so navigation opens that object
                    // instead of the usage record.
                    AlfaReference dataRef = Cntx.GetRefValue(anInfo.Reference, "Data");
                    anInfo.Reference = dataRef;
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DataUsageGroupEdit")
                {
                    // With no rows there is nothing to edit, and the action's reference is left
                    // unchanged.
                    if (anObject.DataSet == null || anObject.DataSet.Count == 0) return;
                    anInfo.Reference = anObject.BaseReference;		// grupowa edycja powi¹zania
                    AlfaRefArray aBusinessDataUsageArray = anObject.GetSelection();
                    if (aBusinessDataUsageArray.Count == 0)			// nic nie zaznaczono, to bierzemy wszystkie obiekty na liœcie
                    {
                        aBusinessDataUsageArray = anObject.DataSet.GetRowsReferences();
                    }
                    // The chosen rows are passed on through Globals under this key rather than
                    // through the action info.
                    anObject.Globals["BusinessDataUsageArray"] = aBusinessDataUsageArray;
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        /// <summary>
        /// Builds the table in three stages. It queries the usage rows joined to their business
        /// objects, then fills two summary columns from the flag columns, then creates the column
        /// infos. Returns null when the query yields no data set.
        /// </summary>
        AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject, AlfaReference aRef)
        {
            AlfaStrArray shprops = new AlfaStrArray(vx.GetClassShowProps("BusinessObject"), ',');
            shprops.AddPrefix("BusinessObject.");
            // colCount is the number of business-object columns, and the two summary columns are
            // inserted right after them.
            int colCount = shprops.Count;

            AlfaStrArray shprops2 = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput", ',');

            AlfaStrArray shprops3 = new AlfaStrArray(vx.GetClassShowProps("BusinessDataUsage"), ',');
            // The seven flag properties are always queried, even when not in the show list,
            // because CRUDP and In/Out are computed from them.
            shprops3.Adjoin(shprops2);
            shprops3.AddPrefix("BusinessDataUsage.");

            shprops.Add(shprops3);

            // The same comma list serves as both the column list and the sort order.
            AlfaSql sql = new AlfaSql("BusinessDataUsage", shprops.ToCommaString(), shprops.ToCommaString());
            sql.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";
            sql.Where = "BusinessDataUsage.Object = '" + aRef + "'";

            AlfaDataSet dSet = Cntx.GetDataSet(sql);

            if (dSet == null) return null;

            if (dSet.Columns.Contains("BusinessObject.Name") && dSet.Columns.Contains("BusinessObject.Version"))
            {
                // Name and Version are merged into the Name column with " v." between them, which
                // leaves one business-object column fewer, so colCount drops by one. With show
                // props Name,Version,Owner, colCount goes from 3 to 2 and CRUDP lands at index 2,
                // In/Out at index 3.
                dSet.JoinColumns("BusinessObject.Name,BusinessObject.Version", "BusinessObject.Name", " v.");
                colCount--;
            }

            dSet.InsertColumn(colCount, "CRUDP", AlfaValueType.String, true);
            dSet.InsertColumn(colCount + 1, "In/Out", AlfaValueType.String, true);

            for (int iRow = 0; iRow < dSet.Count; iRow++)
            {
                // Letters are appended in fixed C, R, U, D, P order. A row with Create, Read and
                // Processing set gets "CRP", and a row with no flags set gets an empty string.
                string val = "";
                if (dSet.GetBool(iRow, "BusinessDataUsage.Create") == true) val += "C";
                if (dSet.GetBool(iRow, "BusinessDataUsage.Read") == true) val += "R";
                if (dSet.GetBool(iRow, "BusinessDataUsage.Update") == true) val += "U";
                if (dSet.GetBool(iRow, "BusinessDataUsage.Delete") == true) val += "D";
                if (dSet.GetBool(iRow, "BusinessDataUsage.Processing") == true) val += "P";
                dSet.PutValue(iRow, "CRUDP", val);

                val = "";
                if (dSet.GetBool(iRow, "BusinessDataUsage.IsInput") == true) val += "In";
                if (dSet.GetBool(iRow, "BusinessDataUsage.IsOutput") == true)
                {
                    // The slash is added only when both flags are set, giving "In/Out"; a single
                    // flag gives "In" or "Out", and neither gives an empty string.
                    if (val != "") val += "/";
                    val += "Out";
                }
                dSet.PutValue(iRow, "In/Out", val);
            }
            CommonUtil.TranslateStereotype(Cntx, dSet);

            dSet.Info = new AlfaDataSetInfo();
            dSet.Info.FixedColCount = vx.NumberOfFixedColumns;

            for (int iCol = 0; iCol < dSet.Columns.Count; iCol++)
            {
                if (dSet.Columns[iCol].Equals("CRUDP"))
                {
                    dSet.Info.CreateColInfo(SolTr.Translate("CRUDP"), iCol, 10);
                    continue;
                }
                if (dSet.Columns[iCol].Equals("In/Out"))
                {
                    dSet.Info.CreateColInfo(SolTr.Translate("In/Out"), iCol, 10);
                    continue;
                }

                // shprops is reused here to split a column name at the dot into class and
                // property, so "BusinessObject.Name" becomes BusinessObject and Name.
                shprops = new AlfaStrArray(dSet.Columns[iCol], '.');
                // Columns whose name does not split into exactly two parts, such as the joined or
                // added ones, get no column info here.
                if (shprops.Count != 2) continue;
                // Raw flag columns get no column info; their content is shown through CRUDP and
                // In/Out.
                if (shprops2.Contains(shprops[1])) continue;
                AlfaClass cls = Cntx.FindClassByName(shprops[0]);

                AlfaProperty prop = cls.GetProperty(shprops[1]);
                int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);

                dSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), iCol, width);
            }
            return dSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public void OnGetDetailsHtml(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anInfo.Reference);
                // Details for a usage record are redirected to the business object in its Data
                // property; references of other classes pass through unchanged.
                if (className.Equals("BusinessDataUsage"))
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Data");
                    return;
                }

            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }
     }
}
