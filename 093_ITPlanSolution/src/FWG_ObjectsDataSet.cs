/*
 * Lists the objects related to the base object through its "Objects" relation as a two-level tree.
 * Each class present gets one category row, with one child row per object under it. The Object
 * column holds the name, plus the version when the class has a Version property. The State column
 * is filled only for classes with ObjectState. OnAddInstance and OnDetachInstance add and remove
 * entries of that same relation, and OnBeforeNavigate chooses the view opened for a clicked
 * object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FWG_ObjectsDataSet : AlfaExecutable
    {
        public FWG_ObjectsDataSet() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                AlfaRefArray raRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Objects");
                AlfaModelSource src = Cntx.ModelSource;
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = true;
                ds.AddColumn("Object", AlfaValueType.String, true);
                ds.AddColumn("State", AlfaValueType.String, true);
                AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);
                // On each pass, SortReferencesByClass fills raObjects and returns the class id of
                // those references. The loop ends only when raObjects comes back empty.
                while (true)
                {
                    AlfaRefArray raObjects = new AlfaRefArray();
                    int classId = src.SortReferencesByClass(raRefs, raObjects);
                    if (raObjects.Count == 0)
                        break;

                    AlfaClass aClass = src.FindClassById(classId);
                    // A class id with no known class is skipped, and no category row is added for
                    // it.
                    if (aClass == null) 
                        continue;
                    // Only properties the class actually has are requested. A class with Version
                    // but no ObjectState, for example, reads "Name,Version" and leaves State empty
                    // for its objects.
                    string props = "Name";
                    if (aClass.GetProperty("Version") != null) 
                        props += ",Version";
                    if (aClass.GetProperty("ObjectState") != null) 
                        props += ",ObjectState";

                    // The same property list serves as both columns and sort order, so objects are
                    // ordered by name first.
                    AlfaDataSet dsObjs = Cntx.GetDataSet(raObjects, props, props);
                    // A class whose objects return no data gets no empty category row.
                    if (dsObjs.Count == 0) continue;

                    AlfaDataSetRow aRow = ds.AddEmptyRow();
                    // The category row is the last row just added; its index is needed for
                    // SetValue and ExpandRow.
                    int catRow = ds.Count - 1;
                    ds.SetValue(catRow, "Object", aClass.Name.TranslateMM());
                    aRow.RowInfo = rowInfo;
                    for (int i = 0; i < dsObjs.Count; i++ )
                    {
                        AlfaDataSetRow subRow = aRow.CreateSubRow();
                        subRow.Reference = dsObjs[i].Reference;
                        string sName = dsObjs.GetString(i, "Name");
                        // Version is appended after a space. For example, Name "Server" with
                        // Version "2.1" shows as "Server 2.1".
                        if (aClass.GetProperty("Version") != null) 
                            sName += " " + dsObjs.GetString(i, "Version");
                        subRow[ds.Columns.IndexOf("Object")].Set(sName);
                        if (aClass.GetProperty("ObjectState") != null)
                            subRow[ds.Columns.IndexOf("State")].Set(dsObjs.GetValue(i, "ObjectState"));
                    }
                    // Each category is expanded so its objects are visible without a click.
                    ds.ExpandRow(catRow);
                    
                }   // while true
                // The raw ObjectState values are turned into translated enum captions after all
                // rows exist.
                ds.TranslateEnumValues("State");
                ds.Info = new AlfaDataSetInfo();
                // The column widths are set to 80 for Object and 20 for State.
                ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("Object"), 80);
                ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.Columns.IndexOf("State"), 20);
                anObject.DataSet = ds;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Objects", anInfo.Reference);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.RemoveRelation(anObject.BaseReference, "Objects", anInfo.Reference);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string strClass = Cntx.GetClassName(anInfo.Reference);
                (AlfaViewType viewType, string viewName) =
                    Cntx.ModelSource.Solution.GetClassNavigationView(strClass);
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(viewName))
                    throw new AlfaSolutionException((SolTr.Translate("The object view has not been defined for the class") + " " + strClass));
                // Only the view link is set here. A class with no navigation view raises an error,
                // which is recorded on the object.
                anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName);                
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
